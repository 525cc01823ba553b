/*
 * Coroutine yield instruction that keeps waiting for as long as the loading screen reports it is
 * working.
 */
using LansaLix.Loading;
using UnityEngine;

public class WaitForLoadingDone : CustomYieldInstruction
{
    public override bool keepWaiting => LoadingScreen.IsWorking();
}
