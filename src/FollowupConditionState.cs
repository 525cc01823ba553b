/*
 * Pairs a serialized condition description with the distance at which it was created. Each check
 * builds a fresh condition object from the stored type name and configures it from the data. It
 * then writes the start distance into the passed ConditionParams before evaluating.
 */
using System;
using UnityEngine;

[Serializable]
public class FollowupConditionState : IFromFileLoadable
{
    [SerializeField]
    private FollowupConditionData data;

    [SerializeField]
    private int startDistance;

    public FollowupConditionState(FollowupConditionData data, int currentDistance)
    {
        this.data = data;
        // Captures the card ID that LoadFromFile needs after a reload.
        this.data.Initialize();
        startDistance = currentDistance;
    }

    public bool LoadFromFile(AllGameData allGameData, SaveManager saveManager)
    {
        return this.data.LoadFromFile(allGameData, saveManager);
    }

    public bool IsConditionMet(ConditionParams conditionParams)
    {
        var condition = (IFollowupCondition)Activator.CreateInstance(Type.GetType(this.data.ConditionName));
        condition.Setup(this.data);
        // Overwrites startDistance on a params object that may be shared by several conditions, so
        // each check sees its own value.
        conditionParams.startDistance = this.startDistance;
        return condition.IsConditionMet(conditionParams);
    }
}
