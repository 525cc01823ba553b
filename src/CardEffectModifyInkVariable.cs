/*
 * Adds the int param to the named integer variable in the ink story state and then saves the
 * story. For example, a variable at 3 with a param of 2 becomes 5.
 */
using System.Collections;

public class CardEffectModifyInkVariable : CardEffectBase
{
    public override bool CanApplyInPreviewMode => false;

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        string inkKey = cardEffectState.GetParamStr();
        int value = cardEffectState.GetParamInt();
        int startingValue = cardEffectParams.saveManager.StoryManager.InkWriter.GetVariable<int>(inkKey);
        cardEffectParams.saveManager.StoryManager.InkWriter.SetVariable<int>(inkKey, startingValue + value);
        cardEffectParams.saveManager.StoryManager.InkWriter.SaveCurrentStory();
        yield return null;
    }
}
