/*
 * Tracks the player's energy in memory and forwards tower health and gold changes to the
 * SaveManager. It registers itself as a provider in Start and receives the SaveManager through
 * NewProviderAvailable, and the energy, tower and gold methods dereference that field. A static
 * heal signal is wired to AdjustTowerHP while the component lives. Energy changes are announced
 * through energyChangedSignal only when the clamped value differs from the old one.
 */
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

public sealed class PlayerManager : MonoBehaviour, IProvider, IClient
{
    private int energy;
    public Signal<int> energyChangedSignal = new Signal<int>();
    /// <summary>
    /// Static, so any code can raise it; each live instance listens, and OnDestroy removes that
    /// listener again.
    /// </summary>
    public static Signal<int> healPlayerSignal = new Signal<int>();

    private SaveManager saveManager;

    void Start()
    {
        AppManager.LogManagerStartBegin(GetType());

        DepInjector.AddProvider(this);
        healPlayerSignal.AddListener(AdjustTowerHP);

        AppManager.LogManagerStartEnd(GetType());
    }

    void OnDestroy()
    {
        DepInjector.Remove<PlayerManager>(this);
        healPlayerSignal.RemoveListener(AdjustTowerHP);
    }
    
    #region DepInjector_Section
    public void NewProviderAvailable(IProvider newProvider)
    {
        DepInjector.MapProvider(newProvider, ref saveManager);
    }

    public void NewProviderFullyInstalled(IProvider newProvider)
    {

    }

    public void ProviderRemoved(IProvider removeProvider)
    {

    }
    #endregion

    public void AddEnergy(int addEnergy)
    {
        int oldEnergy = energy;

        energy += addEnergy;
        // Clamped to the balance maximum. For example, with a maximum of 10, energy 8 plus 5 gives
        // 10; adding to a full 10 leaves it unchanged and sends no signal.
        energy = Mathf.Min(saveManager.GetBalanceData().GetMaxEnergy(), energy);

        if(energy != oldEnergy)
        {
            energyChangedSignal.Dispatch(energy);
        }
    }

    public void RemoveEnergy(int removeEnergy)
    {
        int oldEnergy = energy;
        energy -= removeEnergy;
        // Floors at zero: energy 3 minus 5 gives 0.
        energy = Mathf.Max(0, energy);

        if (energy != oldEnergy)
        {
            energyChangedSignal.Dispatch(energy);
        }
    }

    public int GetEnergy()
    {
        return energy;
    }

    public int GetTowerHP()
    {
        return saveManager.GetTowerHP();
    }

    public void AdjustTowerHP(int addHP)
    {
        // In preview mode every adjustment, positive or negative, is ignored.
        if(saveManager.PreviewMode)
        {
            return;
        }

        // Only positive amounts are blocked when healing is disabled; damage still applies.
        if (addHP > 0 && saveManager.GetRelicModifiedRules().GetTowerHealingDisabled())
        {
            return;
        }

        if (addHP != 0)
        {
            Log.Verbose(LogGroups.Gameplay, $"Adjusting health by {addHP}");
            saveManager.AdjustTowerHP(addHP);
        }
    }

    public void HealTowerHP(int healAmount)
	{
        if (healAmount > 0 && saveManager.GetRelicModifiedRules().GetTowerHealingDisabled())
        {
            return;
        }
        if (healAmount > 0)
        {
            int towerHP = saveManager.GetTowerHP();
            int maxTowerHP = saveManager.GetMaxTowerHP();
            // either we get the amount we said, or the max health - the current health. THIS MEANS for example, we can't go OVER MAX HEALTH with our heal.
            healAmount = Mathf.Min(healAmount, maxTowerHP - towerHP);
            // Zero or negative when the tower is already at or above its maximum, so nothing is
            // applied. With max 50 and current 45, a heal of 10 becomes 5.
            if(healAmount > 0)
            {
                saveManager.AdjustTowerHP(healAmount);

                Log.Verbose(LogGroups.Gameplay, $"Healing train by {healAmount}");
            }
        }
    }

	public void AdjustGold(int count, bool isReward = false)
    {
        saveManager.AdjustGold(count, isReward);
    }
}
