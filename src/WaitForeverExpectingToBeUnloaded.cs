/*
 * A yield instruction that never finishes. Each poll of keepWaiting checks the time, and once more
 * than five seconds have passed since construction, it logs one assertion with the given message
 * and keeps waiting.
 */
using UnityEngine; 

public class WaitForeverExpectingToBeUnloaded : CustomYieldInstruction
{
    public override bool keepWaiting { get { Update(); return true; } }

    public WaitForeverExpectingToBeUnloaded(string errorMsg)
    {
        _errorMsg = errorMsg;
        _timeBegun = Time.time;
    }

    void Update()
    {
        const float MaxTimeItShouldTakeToUnloadSceneSecs = 5f;
        if (!_hasShownError && Time.time - _timeBegun > MaxTimeItShouldTakeToUnloadSceneSecs)
        {
            LansaLix.Logging.Log.Assert(false, LansaLix.Logging.LogGroups.Engine, "WaitForeverExpectingToBeUnloaded: " + _errorMsg);
            _hasShownError = true;
        }
    }

    bool _hasShownError;
    string _errorMsg;
    float _timeBegun;
}
