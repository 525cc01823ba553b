/*
 * Shows one card in a choice list, either from a ready card state or from raw card data, and hides
 * itself when handed null. Set with a CardState renders it on the card UI at once. Set with
 * CardData only stores the data and drops any state, so SetupCardUIWithHelpers must follow to
 * build a state, apply relic modifiers and render it. Interactability, input matching and floating
 * rewards all go through the wrapped card UI.
 */
using LansaLix;
using System;
using UnityEngine;

public class CardChoiceItem : MonoBehaviour, IDataView<CardData>, IDataView<CardState>
{
    public CardUI cardUI => _cardUI;
    public bool interactable
    {
        get => _cardUI.IsCardInteractable();
        set => _cardUI.EnableInteractivity(value);
    }
    public CardState cardState { get; private set; }
    public CardData cardData { get; private set; }
    public IGameUIComponent SelectableUI => cardUI.SelectableUI;


    #region Inspector
    [SerializeField] protected CardUI _cardUI;
    #endregion Inspector

    /// <summary>
    /// Hides the item and forgets both data and state; both Set overloads send null input here.
    /// </summary>
    public virtual void Clear()
    {
        this.gameObject.SetActive(false);
        this.cardData = null;
        this.cardState = null;
    }

    public void Set(CardState data, int index = 0)
    {
        if (data == null)
        {
            Clear();
            return;
        }

        this.gameObject.SetActive(true);
        // Each Set turns interaction back on, so a disabled state left from an earlier use of this
        // item does not carry over.
        this.interactable = true;

        this.cardState = data;
        this.cardUI.ApplyStateToUI(new CardUI.StateParams()
        {
            cardState = this.cardState,
            uiState = CardUI.CardUIState.Screen
        });
    }

    public void Set(CardData data, int index)
    {
        if (data == null)
        {
            Clear();
            return;
        }

        this.gameObject.SetActive(true);
        this.interactable = true;

        this.cardData = data;
        // Dropping the state makes SetupCardUIWithHelpers rebuild it from this new data instead of
        // reusing the previous card's state.
        this.cardState = null;
    }

    public void SetupCardUIWithHelpers(CardStatistics cardStats, MonsterManager monsterManager, HeroManager heroManager, RelicManager relicManager, SaveManager saveManager, bool enable)
    {
        // A state supplied through Set(CardState) is kept as is; only a data-only item gets a
        // fresh state built here.
        if(cardState == null)
        {
            cardState = new CardState(this.cardData, relicManager, saveManager, true);
        }
        
        if(cardState != null)
        {
            // Passing enable as false shows the card locked instead of on screen. Relic modifiers
            // are applied before the state is rendered, so the UI shows modified values, and
            // mastery is read from the save for this state.
            this.cardUI.SetUIState(enable ? CardUI.CardUIState.Screen : CardUI.CardUIState.Locked);
            relicManager.ApplyCardStateModifiers(cardState);
            this.cardUI.ApplyStateToUI(cardState, cardStats, monsterManager, heroManager, relicManager, saveManager, saveManager.GetMastery(cardState));
            this.cardUI.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// True only when a non-null triggered component is this card's own selectable.
    /// </summary>
    public bool WasCardTriggered(IGameUIComponent triggeredUI) => triggeredUI != null && triggeredUI.IsGameUIComponent(cardUI.SelectableUI);

    public void CreateFloatingReward(FloatingRewardManager floatingRewardManager, System.Action callback = null)
    {
        floatingRewardManager.CreateFloatingRewardFromObject(new FloatingRewardUI.Data { type = RewardType.Card }, cardUI.gameObject, callback);
    }
}
