/*
 * Shows the current energy count, and plays a sound and the ember effect whenever the value rises.
 */
using DG.Tweening;
using LansaLix;
using LansaLix.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class EnergyUI : MonoBehaviour
{
    [SerializeField]
    private Image background;
    [SerializeField]
    private TMP_Text count;
    [SerializeField]
    private ParticleSystem gainEmberVfx;

    private int currentEnergy = 0;

    public void SetEnergy(int setEnergy)
    {
        Log.Assert(setEnergy >= 0, LogGroups.UI);

        // Only increases trigger feedback: 2→3 plays the effects, while 3→1 just updates the text.
        // Because currentEnergy starts at 0, the first positive value also plays them.
        if (setEnergy > currentEnergy)
        {
            SoundManager.PlaySfxSignal.Dispatch("UI_EmberGain");
            gainEmberVfx.OrNull()?.Play();
        }

        currentEnergy = setEnergy;
        count.SetTextSafe(currentEnergy.ToString());
    }
}
