/// <summary>
/// Passes when the integer Ink variable named by paramString is strictly greater than paramInt; an
/// equal value fails.
/// </summary>
public class FollowupConditionInkVariable : FollowupConditionBase
{
    private string paramString;
    private int paramInt;

    public override bool IsConditionMet(ConditionParams conditionParams)
    {
        return conditionParams.saveManager.StoryManager.InkWriter.GetVariable<int>(paramString) > paramInt;
    }

    public override void Setup(FollowupConditionData data)
    {
        this.paramString = data.ParamString;
        this.paramInt = data.ParamInt;
    }
}
