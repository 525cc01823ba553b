/*
 * Lets a currency absorb damage dealt to the pyre. Initialize picks the currency once from the
 * boolean parameter. ApplyModifiedDamage takes the incoming damage and returns what remains. In
 * gold mode a fixed price cancels the whole hit, and in crystal mode crystals are spent one for
 * one against the damage. The crystals spent on the last hit are kept so that
 * GetActivatedDescription can report them afterwards.
 */
using UnityEngine;
using LansaLix;

public sealed class RelicEffectCurrencyForPyreDamage : RelicEffectBase, ITowerDamageTakenModifiedRelicEffect, IRelicEffect
{
    public override bool CanApplyInPreviewMode { get { return true; } }
    public MerchantData.Currency Currency { get; private set; }
    public override void Initialize(RelicState relicState, RelicData srcRelicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, srcRelicData, relicEffectData);
        this.Currency = (relicEffectData.GetParamBool() ? MerchantData.Currency.Crystals : MerchantData.Currency.Gold);
        // In gold mode this is the fixed price for cancelling one hit; the crystal branch never
        // reads it.
        this.amountToBlockDamage = relicEffectData.GetParamInt();
    }

    public int ApplyModifiedDamage(int previousDamage, RelicEffectParams relicEffectParams)
    {
        int modifiedDamage = previousDamage;
        // Zero or negative damage is returned unchanged and costs nothing.
        if (modifiedDamage <= 0)
        {
            return modifiedDamage;
        }
        SaveManager saveManager = relicEffectParams.saveManager;
        switch (this.Currency)
        {
            case MerchantData.Currency.Gold:
                // If gold is below the price, nothing is spent and the full damage passes through.
                if (saveManager.GetGold() >= this.amountToBlockDamage)
                {
                    saveManager.AdjustGold(-this.amountToBlockDamage, false);
                    base.NotifyRelicTriggered(relicEffectParams.relicManager, relicEffectParams.roomManager.GetPyreRoom());
                    modifiedDamage = 0;
                }
                break;
            case MerchantData.Currency.Crystals:
            {
				HellforgedSaveData dlcSaveData = saveManager.GetDlcSaveData<HellforgedSaveData>(DLC.Hellforged);
                if (dlcSaveData != null && dlcSaveData.GetCrystals() > 0)
                {
                    // Example: 10 damage against 4 crystals spends 4 and lets 6 through; 3 damage
                    // against 4 crystals spends 3 and lets 0 through.
                    int crystalsSpent = Mathf.Min(previousDamage, dlcSaveData.GetCrystals());
                    this.lastDamageAmount = crystalsSpent;
                    dlcSaveData.RemoveCrystals(crystalsSpent);
                    // Announces the new crystal total; the null-conditional skips the dispatch
                    // when no signal is set.
                    saveManager.pactCrystalsChangedSignal?.Dispatch(dlcSaveData.GetCrystals());
                    base.NotifyRelicTriggered(relicEffectParams.relicManager, relicEffectParams.roomManager.GetPyreRoom());
                    modifiedDamage = Mathf.Max(previousDamage - crystalsSpent, 0);
                }
                break;
            }
        }
        return modifiedDamage;
    }

    public override string GetActivatedDescription()
    {
        if (this.Currency == MerchantData.Currency.Crystals)
        {
            // Crystal mode formats the activated text with the crystals spent on the last hit;
            // gold mode uses the base description.
            return string.Format(LocalizationExtensions.Localize(this._srcRelicState.GetRelicActivatedKey(), null), this.lastDamageAmount);
        }
        return base.GetActivatedDescription();
    }

    private int amountToBlockDamage;
    private int lastDamageAmount;
}
