/*
 * Runs the post-battle victory screen. Show stores the managers and callback, fills the score list
 * and total, sorts and lists the rewards, then starts music after a delay. Collecting first lets
 * pending class unlocks show, then opens the reward screen for whatever is unclaimed, and each
 * time that screen completes the check repeats. Finish is reached from that check, or from Update
 * once every reward is claimed. It runs the completion callback once per Show and hides the
 * screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LansaLix;
using LansaLix.Audio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VictoryUI : MonoBehaviour
{
    [SerializeField]
    private TMP_Text totalScoreLabel;
    [SerializeField]
    private LayoutGroup scoreEntryContainer;
    [SerializeField]
    private LayoutGroup rewardsContainer;
    [SerializeField]
    private GameUISelectableButton collectButton;
    [SerializeField]
    private TMP_Text collectButtonLabel;
    [SerializeField]
    private Image scoreEventIcon;
    [Space]
    [SerializeField]
    private float secondsBeforeMusic;
    [SerializeField]
    private float musicFadeTime;
    [Space]
    [SerializeField]
    [LocalizedTextKey( false )]
    private string collectButtonKey;
    [SerializeField]
    [LocalizedTextKey( false )]
    private string continueButtonKey;

    [Space]
    [SerializeField]
    private List<ClassIconMapping> overrideClanDraftIcons;
    [Serializable]
    private class ClassIconMapping
    {
        public ClassData classData;
        public Sprite icon;
    }

    private ScreenManager screenManager;
    private GameStateManager gameStateManager;
    private SoundManager soundManager;
    private SaveManager saveManager;
    private Action onCompleteCallback;
    private List<RewardState> _rewards;
    /// <summary>
    /// Read from _rewards each time it is enumerated, so claims made on the reward screen show up
    /// at once; a null list gives an empty sequence.
    /// </summary>
    private IEnumerable<RewardState> UnclaimedRewards => _rewards?.Where( r => !r.Claimed ) ?? Enumerable.Empty<RewardState>();
    private List<RewardItemUI> rewardUIs;
    private readonly RewardStateComparer _rewardStateComparer = new RewardStateComparer();
    /// <summary>
    /// Reset by Show and set by Finish, so the callback runs once per Show even when both Update
    /// and the reward-screen path reach Finish.
    /// </summary>
    private volatile bool hasCalledFinish;

    public void PreloadAssets()
    {
        // Switching an inactive object on and straight off again lets Unity run its first
        // activation now, and leaves the object inactive as before.
        if ( !gameObject.activeSelf )
        {
            gameObject.SetActive( true );
            gameObject.SetActive( false );
        }
    }

    public void Show( CompletedBattleRecord battleRecord, List<RewardState> rewards, ScoringData scoringData, ScreenManager screenManager, SoundManager soundManager, GameStateManager gameStateManager, SaveManager saveManager, Action onCompleteCallback = null )
    {
        LansaLix.Logging.Log.Verbose( LansaLix.Logging.LogGroups.Gameflow, "Entered Post-battle Rewards" );

        gameObject.SetActive( true );
        this.screenManager = screenManager;
        this.soundManager = soundManager;
        this.gameStateManager = gameStateManager;
        this.saveManager = saveManager;
        this.onCompleteCallback = onCompleteCallback;
        hasCalledFinish = false;

        SetUpScoreSection( battleRecord, scoringData );

        rewardsContainer.gameObject.SetActive( !rewards.IsNullOrEmpty() );        

        collectButtonLabel.OrNull()?.SetLocKey( rewards.IsNullOrEmpty() ? continueButtonKey : collectButtonKey );

        if ( !rewards.IsNullOrEmpty() )
        {
            // List.Sort reorders the caller's list in place, and that same list becomes _rewards
            // below.
            rewards.Sort( _rewardStateComparer );
            rewardUIs = rewardsContainer.PopulateViewList<RewardState, RewardItemUI>( rewards );

            Sprite mainClassIcon = overrideClanDraftIcons.Find( d => d.classData == saveManager.GetMainClass() )?.icon;
            Sprite subClassIcon = overrideClanDraftIcons.Find( d => d.classData == saveManager.GetSubClass() )?.icon;
            rewardUIs.ForEach( ui => ui.TryOverrideDraftIcon( mainClassIcon, subClassIcon ) );
        }

        // Stored after sorting. With no rewards, Update never finishes on its own, so only the
        // collect path can reach Finish.
        _rewards = rewards;
        ToggleCollectButton( true );
        StartCoroutine( StartMusic() );
    }

    public void PlayStatBoom()
    {
        soundManager.PlaySfx( "UI_StatBoom", AudioSfxPriority.Normal );
    }

    private void SetUpScoreSection( CompletedBattleRecord battleRecord, ScoringData scoringData )
    {
        ScoreEventData scoreEventData = battleRecord.HasScoreEvent() ? scoringData.GetData( battleRecord.scoreEvent ) : null;

        float totalScore = scoringData.CalculateBattleScore( battleRecord );
        List<ScoreEntryUI.Data> data = scoringData.GetBattleScoreEntries( battleRecord );
        scoreEntryContainer.PopulateViewList<ScoreEntryUI.Data, ScoreEntryUI>( data );

        // RoundToInt rounds halves to even, so a total of 12.5 shows as 12 and 13.5 shows as 14.
        totalScoreLabel.SetTextSafe( Mathf.RoundToInt( totalScore ).FormatNumber() );

        // Without a score event, the icon keeps whatever sprite it already had.
        if ( scoreEventData != null )
            scoreEventIcon.sprite = scoreEventData.icon;
    }

    private void ToggleCollectButton( bool show )
    {
        collectButton.interactable = show;
        // Falls back to the first text under the button when no label was assigned.
        collectButtonLabel = collectButtonLabel ?? collectButton.GetComponentInChildren<TMP_Text>();
        if ( collectButtonLabel )
            collectButtonLabel.enabled = show;

        if ( show && InputManager.Inst.currentInputModeUsesNavigation )
            InputManager.Inst.SelectGameUIComponent( collectButton );
    }

    public bool ApplyScreenInput( CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID )
    {
        // While the screen is active, every control is reported as handled, including ones no case
        // matches; while inactive, the input is left to others.
        if ( !gameObject.activeSelf )
            return false;

        switch ( triggeredMappingID )
        {
            case InputManager.Controls.Cheat:
            case InputManager.Controls.Settings:
            case InputManager.Controls.Escape:
                screenManager.HandleCommonInputs( triggeredMappingID );
                break;
            case InputManager.Controls.Close:
            case InputManager.Controls.Cancel:
                HandleCollectButton();
                break;
            case InputManager.Controls.Submit:
                // With a mouse, any Submit collects; otherwise only a Submit on the collect button
                // does.
                if ( InputManager.Inst.currentInputDeviceMode == InputDeviceType.Mouse || ( triggeredUI != null && triggeredUI.IsGameUIComponent( collectButton ) ) )
                {
                    SoundManager.PlayButtonActivatedSfxSignal.Dispatch( collectButton );
                    HandleCollectButton();
                }
                break;
        }

        return true;
    }

    private void HandleCollectButton()
    {
        // Pending class unlocks are shown first, with ShowUnclaimedRewardsOrFinish passed as the
        // continuation.
        gameStateManager.TryShowPendingUnlocks(ShowUnclaimedRewardsOrFinish, new List<MetagameSaveData.UnlockedFeature>(){ MetagameSaveData.UnlockedFeature.Class });
    }

    private void ShowUnclaimedRewardsOrFinish()
    {
        
        // Abort winning battle popups because we're in a fresh game
        if ( !saveManager.IsInActiveGameplay() || screenManager.GetScreenActive( ScreenName.MainMenu ) )
            return;

        if ( !UnclaimedRewards.IsNullOrEmpty() )
        {
            ShowUnclaimedRewards();
        }
        else
        {
            Finish();
        }
    }

    private void ShowUnclaimedRewards()
    {
        if ( rewardUIs != null )
        {
            foreach ( RewardItemUI rewardItemUI in rewardUIs )
                rewardItemUI.SetFloatingRewardPosition();
        }

        ToggleCollectButton( false );
        // The reward screen gets a snapshot of what is still unclaimed. Its completion re-enters
        // ShowUnclaimedRewardsOrFinish, which either reopens it or finishes.
        screenManager.ShowScreen( ScreenName.Reward, screen => ( ( RewardScreen )screen ).Show( UnclaimedRewards.ToList(), GrantableRewardData.Source.Battle, HandleRewardGranted ) );
        screenManager.OnScreenCompleted( ScreenName.Reward, _ => ShowUnclaimedRewardsOrFinish() );
    }

    private void HandleRewardGranted( GrantResult result )
    {
        // Every reward item rechecks its claimed state; the grant result itself is not used.
        foreach ( RewardItemUI rewardUI in rewardUIs )
        {
            rewardUI.RefreshClaimed();
        }
    }    

    private void Finish()
    {
        // Handle multiple calls to finish, which sometimes occur when we have multi-rewards.
        if ( hasCalledFinish )
            return;

        hasCalledFinish = true;

        onCompleteCallback?.Invoke();

        gameObject.SetActive( false );
    }

    private void Update()
    {
        // For example, three rewards that are all claimed, with the reward screen closed, finish
        // here.
        bool prevRewardClaimed = !screenManager.GetScreenActive( ScreenName.Reward ) && !_rewards.IsNullOrEmpty() && UnclaimedRewards.Count() == 0;
        if ( prevRewardClaimed )
        {
            Finish();
        }
    }

    private IEnumerator StartMusic()
    {
        yield return new WaitForSeconds( secondsBeforeMusic );

        soundManager.PlayMusic( "Spoils", musicFadeTime );
    }

    private class RewardStateComparer : IComparer<RewardState>
    {
        /// <summary>
        /// A reward type's index in this list is its sort rank, and types not listed sort after all
        /// of them.
        /// </summary>
        private readonly List<Type> REWARD_TYPE_ORDER = new List<Type>
        {
            typeof(GoldRewardData),
            typeof(RelicRewardData),
            typeof(DraftRewardData),
            typeof(RelicDraftRewardData)
        };

        public int Compare( RewardState x, RewardState y )
        {
            // Two drafts are ordered by x alone: a main-class x comes first and a sub-class x
            // last. Any other class type falls through to the type rank, where the two tie.
            if (x.RewardData?.GetType() == typeof(DraftRewardData))
            {
                if (y.RewardData?.GetType() == typeof(DraftRewardData))
                {
                    // first main class, then sub class
                    if (((DraftRewardData)x.RewardData).ClassType == RunState.ClassType.MainClass)
                    {
                        return -1;
                    }

                    if (((DraftRewardData)x.RewardData).ClassType == RunState.ClassType.SubClass)
                    {
                        return 1;
                    }
                }
            }
            
            return GetRewardTypeOrder(x.RewardData).CompareTo( GetRewardTypeOrder(y.RewardData) );
        }

        private int GetRewardTypeOrder(GrantableRewardData rewardData)
        {
            // Null reward data gives a null type and index -1, so it ranks as int.MaxValue. Gold
            // (0) against a relic draft (3) compares 0 to 3 and puts gold first.
            int order = REWARD_TYPE_ORDER.IndexOf(rewardData?.GetType());
            if (order != -1)
            {
                return order;
            }

            return int.MaxValue;
        }
    }
}
