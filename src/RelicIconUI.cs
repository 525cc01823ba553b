/*
 * Shows one relic as a small icon with an optional count label and selection highlight. Set binds
 * a relic state and shows the object, Clear hides it, and ApplyStateToUI copies the icon and
 * divine-variant background from the state. The count label is filled from card statistics either
 * on request or whenever a tracked stat is incremented. SetHidden blanks the images, disables
 * tooltips and blocks highlight changes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class RelicIconUI : RelicTooltipProvider
{
    [SerializeField] bool allowLoreTooltips = true;
    [SerializeField] TooltipSide _tooltipSide = default;
    [SerializeField] Image icon = default;
    [SerializeField] Image variantBG = default;
    [SerializeField] GameObject selectedHighlight = default;
    [SerializeField] TMP_Text countLabel = default;

    private bool hidden = false;

    public override TooltipSide tooltipSide => this._tooltipSide;

    /// <summary>
    /// Every tooltip includes the main item; lore is added only when allowLoreTooltips is set.
    /// </summary>
    protected override TooltipGenerator.OptionalFlags tooltipFlags
    {
        get
        {
            TooltipGenerator.OptionalFlags optionalFlags = TooltipGenerator.OptionalFlags.MainItem;
            if (this.allowLoreTooltips)
                optionalFlags |= TooltipGenerator.OptionalFlags.Lore;

            return optionalFlags;
        }
    }

    void Start()
    {
        if (countLabel)
        {
            countLabel.SetTextSafe(string.Empty);
        }
    }

    public override void Set(RelicState setRelicState, int index)
    {
        // A null state is ignored, leaving the icon as it was rather than clearing it.
        if (setRelicState != null)
        {
            base.Set(setRelicState, index);
            
            if (countLabel)
            {
                countLabel.SetTextSafe(string.Empty);
            }
            gameObject.SetActive(true);

            ApplyStateToUI(setRelicState);
        }
    }

    public override void Clear()
    {
        base.Clear();
        gameObject.SetActive(false);
    }

    public void ApplyStateToUI(RelicState relicState)
    {
        if (relicState != null)
        {
            SetIcon(relicState.GetIcon());

            if (variantBG != null)
            {
                variantBG.gameObject.SetActive(relicState.IsDivineVariant);
            }
        }
    }

    public void RefreshConditionLabel(CardStatistics cardStatistics, bool forceUpdateCountLabel)
    {
        // Updates only for relics with a meta condition, unless forceUpdateCountLabel is set.
        if (relicState != null && (relicState.GetContainsMetaCondition() || forceUpdateCountLabel) &&
            countLabel != null)
        {
            countLabel.SetTextSafe(relicState.GetConditionCountDisplay(cardStatistics));
        }
    }

    void SetIcon(Sprite sprite)
    {
        icon.sprite = sprite;
    }

    public void SetHidden(bool hidden)
    {
        this.hidden = hidden;
        icon.enabled = !hidden;
        variantBG.enabled = !hidden;
        this.tooltipsEnabled = !hidden;
    }

    public void SetSelected(bool selected)
    {
        // Skips the change while hidden, so the highlight keeps whatever state it already had.
        if (selectedHighlight && selectedHighlight.activeSelf != selected && !this.hidden)
        {
            selectedHighlight.SetActive(selected);
        }
    }
    
    /// <summary>
    /// Unlike RefreshConditionLabel, this updates the label on every increment with no
    /// meta-condition check.
    /// </summary>
    public void HandleStatIncremented(CardStatistics cardStatistics, CardStatistics.TrackedValueType trackedValueType)
    {
        if (relicState != null && countLabel != null)
        {
            countLabel.SetTextSafe(relicState.GetConditionCountDisplay(cardStatistics));
        }
    }
}
