/*
 * Shows a relic's icon, name, description and type in a panel that can be drafted and revealed.
 * Setting from RelicData builds a new RelicState and hands it to the RelicState overload, which
 * fills the labels and toggles the icon, root and divine-variant background. Reveal tints the
 * images and hides the text until AnimateReveal squashes the panel, reveals it and stretches it
 * back. EnableInteractivity switches the selectable and the tooltips together.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RelicInfoUI : RelicTooltipProvider, IDataView<CollectableRelicData>, IDraftableUI
{
    [SerializeField] private Image icon = default;
    [SerializeField] private Image variantBG = default;
    [SerializeField] private Transform iconRoot = default;
    [SerializeField] TMP_Text titleLabel = default;
    [SerializeField] private TMP_Text descriptionLabel = default;
    [SerializeField] private Color iconDisabledColor = default;

    [Space]
    [SerializeField] GameObject typeLabelRoot = default;
    [SerializeField] private TMP_Text typeLabel = default;

    /// <summary>
    /// Starts on the right; SetTooltipSide changes it, while tooltipSidePivot stays fixed at 1.
    /// </summary>
    private TooltipSide _tooltipSide = TooltipSide.Right;

    public override TooltipSide tooltipSide => _tooltipSide;

    public override float tooltipSidePivot => 1;

    public Transform IconRoot => this.iconRoot;

    public RelicData relicData { get; private set; }

    Transform IDraftableUI.rootTransform => this.transform;
    Transform IDraftableUI.contentTransform => this.transform;


    void IDataView<CollectableRelicData>.Set(CollectableRelicData data, int index)
    {
        Set(data);
    }

    /// <summary>
    /// Returns the newly built state so callers can keep the instance shown here; null input clears
    /// the panel and returns null.
    /// </summary>
    public RelicState Set(RelicData setRelicData)
    {
        if (setRelicData == null)
        {
            Clear();
            return null;
        }

        relicData = setRelicData;

        RelicState state = new RelicState(setRelicData);
        Set(state, 0);

        return state;
    }

    public override void Set(RelicState setRelicState, int index = 0)
    {
        // Unlike the RelicData overload, a null state here leaves the panel untouched instead of
        // clearing it.
        if (setRelicState == null)
        {
            return;
        }

        base.Set(setRelicState, index);

        gameObject.SetActive(true);

        titleLabel.OrNull()?.SetTextSafe(relicState.GetName());
        descriptionLabel.OrNull()?.SetTextSafe(relicState.GetDescription(this.statusEffectManager?.GetRelicManager()));

        if (icon)
        {
            icon.gameObject.SetActive(true);
            icon.sprite = relicState.GetIcon();
        }

        if (iconRoot)
        {
            iconRoot.gameObject.SetActive(true);
        }

        if (variantBG)
        {
            variantBG.gameObject.SetActive(setRelicState.IsDivineVariant);
        }

        // The type row shows only when the relic's type key has a translation.
        typeLabelRoot.OrNull()?.SetActive(relicState.RelicTypeKey.HasTranslation());
        if (typeLabel && relicState.RelicTypeKey.HasTranslation())
        {
            typeLabel.SetTextSafe(relicState.RelicTypeKey.Localize());
        }
    }

    protected override void SetupTooltips()
    {
        base.SetupTooltips();

        // Rewrites the description after base tooltip setup, using the relic manager when
        // statusEffectManager is present.
        if (GetRelicState() != null)
        {
            descriptionLabel.OrNull()?.SetTextSafe(GetRelicState().GetDescription(this.statusEffectManager?.GetRelicManager()));
        }
    }

    public override void Clear()
    {
        base.Clear();
        gameObject.SetActive(false);
        titleLabel.OrNull()?.SetTextSafe(string.Empty);
        descriptionLabel.OrNull()?.SetTextSafe(string.Empty);
    }

    /// <summary>
    /// When unrevealed, both images take iconDisabledColor and all three text labels are hidden;
    /// revealed restores white.
    /// </summary>
    public void SetRevealed(bool revealed)
    {
        icon.color = revealed ? Color.white : this.iconDisabledColor;
        variantBG.color = revealed ? Color.white : this.iconDisabledColor;
        titleLabel.OrNull()?.gameObject.SetActive(revealed);
        descriptionLabel.OrNull()?.gameObject.SetActive(revealed);
        typeLabel.OrNull()?.gameObject.SetActive(revealed);
    }

    public Tween AnimateReveal()
    {
        var seq = DOTween.Sequence();

        // Squash first
        seq.Append(transform.DOScale(new Vector3(0.1f, 1f, 1f), 0.2f)
            .SetEase(Ease.InQuad));

        // Show the data
        seq.AppendCallback(() =>
        {
            // Runs after the 0.2 s squash to an x scale of 0.1 and before the 0.2 s stretch back,
            // so the content appears while the panel is narrowest.
            SetRevealed(true);
        });

        // Stretch out
        seq.Append(transform.DOScale(1f, 0.2f)
            .SetEase(Ease.OutQuad));

        return seq;
    }

    public void ForceCurvedTextRedraw()
    {
        // Toggling enabled off and on forces the active title label to redraw.
        if (titleLabel != null && titleLabel.gameObject.activeSelf)
        {
            titleLabel.enabled = false;
            titleLabel.enabled = true;
        }
    }

    public void EnableInteractivity(bool interactive)
    {
        ((object)this.SelectableUI as Selectable).interactable = interactive;
        this.tooltipsEnabled = interactive;

        if (!interactive)
        {
            // Open tooltips are closed when interactivity is turned off.
            this.clearTooltipsSignal.Dispatch();
        }
    }

    public void SetTooltipSide(TooltipSide tooltipSide)
    {
        _tooltipSide = tooltipSide;
    }
}
