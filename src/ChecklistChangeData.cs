/*
 * Holds one recorded checklist change: which feature moved from oldValue to newValue, for which
 * main and sub class, at what level and under which DLC.
 */
using LansaLix;

public class ChecklistChangeData
{
    public ChecklistFeature feature;
    public int oldValue;
    public int newValue;
    public string mainClassId;
    public string subClassId;
    public int level;
    public DLC dlc;

    public override string ToString()
    {
        return $"{feature} ({mainClassId}): {oldValue} -> {newValue}";
    }
}
