/*
 * Relic state for a mutator that also keeps the mutator data's required DLC, captured when
 * constructed.
 */
using LansaLix;


[System.Serializable]
public sealed class MutatorState : RelicState
{
    private DLC requiredDLC;

    public MutatorState(MutatorData mutatorData, MutableRules mutableRules = null) 
    {
        Setup(mutatorData, mutableRules);
        requiredDLC = mutatorData.GetRequiredDLC();
    }

    public DLC GetRequiredDLC()
    {
        return requiredDLC;
    }
}
