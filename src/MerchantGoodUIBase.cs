/*
 * Base view for one merchant item, binding a MerchantGoodState to a buy button and a sold
 * indicator. Set must come first: the Refresh methods and ShowAsClaimed return early while no
 * state is bound, and Clear unbinds and hides the view. Affordability, purchasability, forced
 * disabling and claimed status are each stored in their own property and combined in
 * RefreshBuyButton, so callers can update one at a time and the button still reflects them all.
 * Subclasses supply SetGood to display the reward, and can override how claiming looks and where
 * floating rewards start.
 */
using LansaLix;
using UnityEngine;

public abstract class MerchantGoodUIBase : MonoBehaviour, IDataView<MerchantGoodState>
{
    [SerializeField] private GameObject buttonRoot;
    [SerializeField] private BuyButton buyButton;
    [SerializeField] [LocalizedTextKeyAttribute] private string soldButtonKey;
    
    [Space]
    [SerializeField] private GameObject soldIndicator;

    public MerchantGoodState GoodState { get; private set; }

    public virtual Transform FloatingRewardRoot => this.transform;
    public IGameUIComponent SelectableUI => this.buyButton.button;
    public bool Affordable { get; private set; }

    public bool Claimed { get; private set; }
    public bool Purchasable { get; private set; } = true;

    public bool ForceDisableAffordable { get; private set; }

    public MerchantData.Currency Currency { get; private set; }

    public void RefreshAffordable(int ownedGold, MerchantData.Currency currency)
    {
        if (GoodState == null)
        {
            return;
        }

        Currency = currency;
        // Only gold is compared with the cost; any other currency counts as affordable here.
        Affordable = currency == MerchantData.Currency.Gold ? ownedGold >= GoodState.Cost : true;
        RefreshBuyButton();
    }

    public void RefreshPurchasable(SaveManager saveManager)
    {
        if (GoodState == null)
        {
            return;
        }
        Purchasable = GoodState.CanPurchase(saveManager);
        RefreshBuyButton();
    }
    
    public void RefreshClaimed(bool animate = false)
    {
        ShowAsClaimed(GoodState != null && GoodState.Claimed, animate);
    }

    public void ToggleForceDisableAffordability(bool value)
    {
        ForceDisableAffordable = value;
        if (GoodState == null)
        {
            return;
        }
        RefreshBuyButton();
    }

    public virtual void ShowTooltips()
    {
        // custom in subclasses
    }

    /// <summary>
    /// Called only while a state is bound. Order matters: a locked good is first made unaffordable
    /// and labelled as locked. Then a claimed or unpurchasable good overrides that label and loses
    /// interaction, showing sold text if claimed and otherwise the reward's no-effect description.
    /// </summary>
    private void RefreshBuyButton()
    {
        SetBuyButton(GoodState);
        bool trueAffordable = Affordable && !ForceDisableAffordable;
        if (GoodState.Unlocked == false)
        {
            buttonRoot.SetActive(true);
            buyButton.SetAffordable(false);
            
            buyButton.ShowAlternateText("CardLocked_TooltipTitle".Localize());
        }
        else
        {
            buyButton.SetAffordable(trueAffordable);
        }
        
        if (Claimed
            || !Purchasable)
        {
            buyButton.Interactable = false;
            buyButton.ShowAlternateText(Claimed 
                ? soldButtonKey.Localize() 
                : GoodState?.RewardData?.NoEffectDescription);
        }
    }

    public virtual void ShowAsClaimed(bool claimed, bool animate)
    {
        if (GoodState == null)
        {
            return;
        }

        Claimed = claimed;

        // With a sold indicator, claiming hides the button outright. Without one, the button stays
        // visible and RefreshBuyButton shows it disabled with sold text.
        if (soldIndicator)
        {
            soldIndicator.SetActive(claimed);
            buttonRoot.SetActive(!claimed);
        }
        else
        {
            RefreshBuyButton();
        }
    }
    
    public void Set(MerchantGoodState goodState, int index = 0)
    {
        if (goodState?.RewardData == null)
        {
            Clear();
            return;
        }

        gameObject.SetActive(true);

        GoodState = goodState;
        
        // Set only fills in the price and the reward display. Affordable, Purchasable and Claimed
        // keep their earlier values until the matching Refresh methods run.
        SetBuyButton(goodState);

        SetGood(goodState.RewardData, goodState.Unlocked);
    }

    private void SetBuyButton(MerchantGoodState goodState)
    {
        // Shows the gold cost or the crystal price depending on Currency, which keeps its default
        // until RefreshAffordable sets it.
        var value = this.Currency == MerchantData.Currency.Gold ? goodState.Cost : goodState.Crystals;
        this.buyButton.SetValue(value, this.Currency);
    }

    public void Clear()
    {
        GoodState = null;
        gameObject.SetActive(false);
    }

    protected abstract void SetGood(GrantableRewardData data, bool unlocked);

    public virtual void CreateFloatingReward(FloatingRewardManager floatingRewardManager,
        FloatingRewardUI.Data floatingRewardData, System.Action callback = null)
    {
        // The start point comes from FloatingRewardRoot, so a subclass can change it without
        // overriding this method.
        floatingRewardData.startPos = this.FloatingRewardRoot.position;
        floatingRewardManager.CreateFloatingReward(floatingRewardData, callback);
    }
}
