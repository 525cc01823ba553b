/*
 * Runtime form of one CardTriggerData entry. Setup finds the effect class named in the data by its
 * type name and creates a new instance, so each CardTriggerState owns its own effect object. It
 * also copies the persistence mode and parameters for the getters to return.
 */
using LansaLix.Logging;
using System;

public sealed class CardTriggerState
{
    #region Members MetaData
    private PersistenceMode persistenceMode;
    private ICardTriggerEffect cardTriggerEffect;
    private Type buffEffectType;
    private int paramInt;
    private CardUpgradeData paramUpgrade;
    #endregion

    public void Setup(CardTriggerData triggerData)
    {
        Log.Verbose(LogGroups.Gameplay, "Running CardTriggerState.Setup for card trigger effect " + triggerData.cardTriggerEffect);

        this.persistenceMode = triggerData.persistenceMode;

        // Activator.CreateInstance needs the named type to have a public parameterless
        // constructor. The buff type below is only looked up, never instantiated.
        Type cardEffectType = Type.GetType(triggerData.cardTriggerEffect);
        this.cardTriggerEffect = (ICardTriggerEffect)Activator.CreateInstance(cardEffectType);
        this.buffEffectType = Type.GetType(triggerData.buffEffectType);

        this.paramInt = triggerData.paramInt;
        this.paramUpgrade = triggerData.paramUpgrade;
    }

    #region Getters
    public PersistenceMode GetPersistenceMode() { return persistenceMode; }
    public ICardTriggerEffect GetCardTriggerEffect() { return cardTriggerEffect; }
    public Type GetBuffEffectType() { return buffEffectType; }
    public int GetParamInt() { return paramInt; }
    public CardUpgradeData GetParamUpgrade() { return paramUpgrade; }
    #endregion
}
