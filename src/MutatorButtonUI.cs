/*
 * Shows one mutator as a button, with an icon, title, description, dimming when chosen, and
 * relic-style tooltips. Set fills the view from a MutatorState and picks the tooltip side from the
 * item's index. Tooltips are built only once both the state and a StatusEffectManager are present,
 * so Set and SetStatusEffectManager can be called in either order. Clear hides the object and
 * drops the state.
 */
using DG.Tweening;
using System.Collections.Generic;
using LansaLix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(GameUISelectableButton))]
public class MutatorButtonUI : MonoBehaviour, ITooltipProvider, IDataView<MutatorState>, IDataViewBase, IGameUISubComponent
{
    [SerializeField] private Image icon;
    [SerializeField] private TMP_Text titleLabel;
    [SerializeField] private TMP_Text descriptionLabel;
    [SerializeField] private ColorSwapper selectedColorSwapper;

    [Space]

    
    [SerializeField ] private int columnCountForTooltipSideAdjustment;

    public List<TooltipContent> tooltips { get; } = new List<TooltipContent>();
    public Signal clearTooltipsSignal { get; } = new Signal();
    [SerializeField] private TooltipSide _tooltipSide;
    [SerializeField] private float _tooltipDelay;

    private StatusEffectManager statusEffectManager;
    private GameUISelectableButton _button;


    public bool Chosen { get; private set; }
    public MutatorState mutatorState { get; private set; }
    public bool tooltipsEnabled => true;
    public TooltipSide tooltipSide => _tooltipSide;
    public float tooltipSidePivot => 0.5f;
    public float tooltipDelay => _tooltipDelay;
    /// <summary>
    /// Looked up lazily and cached; RequireComponent ensures the component exists.
    /// </summary>
    public GameUISelectableButton Button => _button ?? (_button = GetComponent<GameUISelectableButton>());


    public void Clear()
    {
        gameObject.SetActive(false);
        mutatorState = null;
    }


    public void Set(MutatorState data, int index)
    {
        gameObject.SetActive(true);
        mutatorState = data;
        
        // Basic data
        if (icon)
        {
            icon.sprite = data.GetIcon();
        }
        
        titleLabel?.SetTextSafe(data.GetName());
        descriptionLabel?.SetTextSafe(data.GetDescription());

        // Setup tooltip side for each column: first is left, the others are right
        if (columnCountForTooltipSideAdjustment > 1)
        {
            // With 3 columns, indices 0, 3 and 6 give Left, while 4 gives 4 % 3 = 1 and so Right.
            _tooltipSide = (index % columnCountForTooltipSideAdjustment > 0) ? TooltipSide.Right : TooltipSide.Left;
        }

        TrySetupTooltips();
    }

    public void SetStatusEffectManager(StatusEffectManager setStatusEffectManager)
    {
        statusEffectManager = setStatusEffectManager;
        TrySetupTooltips();
    }
    
    public void ToggleClickable(bool interactable)
    {
        // Only hides the target graphic and mutes the click sound; interactable is left unchanged.
        Button.targetGraphic?.gameObject.SetActive(interactable);
        Button.audible = interactable;
    }

    public void ToggleChosenState(bool chosen)
    {
        Chosen = chosen;
        // A chosen mutator has its labels dimmed to half alpha, and the color swapper switches to
        // its alternative color.
        var targetAlpha = chosen ? 0.5f : 1f;
        if (titleLabel)
        {
            titleLabel.color = titleLabel.color.SetAlpha(targetAlpha);
        }
        if (descriptionLabel)
        {
            descriptionLabel.color = descriptionLabel.color.SetAlpha(targetAlpha);
        }
        selectedColorSwapper.OrNull()?.SetAlternativeColor(chosen, 0f, default, 0f);
    }

    private void TrySetupTooltips()
    {
        // Cleared first so repeated calls do not accumulate entries; if either dependency is
        // missing, the list stays empty.
        tooltips.Clear();
        
        if (mutatorState != null && this.statusEffectManager != null)
        {
            TooltipGenerator.GetRelicTooltips(tooltips, mutatorState, this.statusEffectManager, this.statusEffectManager.GetRelicManager(), flags:TooltipGenerator.OptionalFlags.Lore);
        }
    }
}
