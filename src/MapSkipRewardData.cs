/*
 * Moves the run forward one distance step. It marks the sequence as leaving battle, raises the
 * distance, regenerates rewards, resets the node and then reports an empty grant result.
 */
#nullable enable
public class MapSkipRewardData : GrantableRewardData
{
  public override void GrantReward(GrantableRewardData.GrantParams grantParams)
  {
    int currentDistance = grantParams.saveManager.GetRunState().GetCurrentDistance();
    grantParams.saveManager.SetGameSequence(SaveData.GameSequence.LeavingBattle, true);
    grantParams.saveManager.GetRunState().SetDistance(currentDistance + 1);
    // Rewards are regenerated only after the distance has been raised, so they are built for the
    // new distance.
    grantParams.saveManager.GenerateRewardsForCurrentDistance();
    grantParams.saveManager.ResetNode();
    if (grantParams.rewardGrantedCallback != null)
      grantParams.rewardGrantedCallback(new GrantResult());
    if (grantParams.interactionCompleteCallback == null)
      return;
    grantParams.interactionCompleteCallback();
  }
}
