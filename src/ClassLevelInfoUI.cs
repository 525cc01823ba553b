/*
 * Shows one class slot of a run setup in one of two modes. The editable mode has an edit button
 * and a champion picker; the read-only mode has a champion sprite, a level meter and a hover card
 * preview. Initialize fixes the mode through the editable flag and wires the picker's signal
 * before setting the champion index and class, and SetChampionIndex and SetClass then branch on
 * that flag. ApplyScreenInput shows or hides the preview in read-only mode, dispatches
 * EditButtonTriggeredSignal on submit in editable mode, and otherwise forwards input to the
 * picker.
 */
using System.Collections.Generic;
using LansaLix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ClassLevelInfoUI : MonoBehaviour
{
    [SerializeField] TMP_Text titleLabel;
    [SerializeField] Image classIcon;
    [SerializeField] Image editIcon;
    [SerializeField] TransformResizer iconPositioner;
    [SerializeField] ClassLevelMeterUI classLevelMeter;
    [SerializeField] ChampionSelectionUI championSelectionUI;
    [SerializeField] GameObject championIndicatorRoot;
    [SerializeField] SpriteSwapper championSpriteSwapper;
    [SerializeField] GameObject warningIndicator;
    [SerializeField] public bool isMainClass;
    [SerializeField] GameUISelectableButton editClassButton;
    [SerializeField] GameUISelectableWithNavigation viewClassSelectable;
    [SerializeField] CardsPreviewTooltip cardPreviewTooltip;
    [SerializeField] ClassCardPreviewTrigger cardPreviewTrigger;

    private bool editable;
    private SaveManager saveManager;

    public ClassData classData { get; private set; }
    public int level { get; private set; }
    /// <summary>
    /// Public and writable; updated both by SetChampionIndex and by the picker's signal through
    /// HandleChampionSelected.
    /// </summary>
    public int championIndex;
    /// <summary>
    /// Listeners receive this slot when its edit button is submitted.
    /// </summary>
    public Signal<ClassLevelInfoUI> EditButtonTriggeredSignal { get; } = new Signal<ClassLevelInfoUI>();

    public IGameUIComponent GetDefaultGameUISelectable() => editClassButton;
    
    public void Initialize(ClassData classData, int setChampionIndex, int setLevel, bool editable, bool showLevel, SaveManager saveManager)
    {
        this.saveManager = saveManager;
        this.editable = editable;
        editIcon.gameObject.SetActive(editable);
        editClassButton.interactable = editable;
        // Exactly one of the edit button and the view selectable is interactable, depending on the
        // mode.
        viewClassSelectable.interactable = !editable;

        championSelectionUI.gameObject.SetActive(editable);
        championIndicatorRoot.gameObject.SetActive(!editable);
        if (editable)
        {
            championSelectionUI.Initialize(saveManager, setChampionIndex);
            // Keeps championIndex in step with picker selections without calling SetChampionIndex
            // back.
            championSelectionUI.championSelectedSignal.AddListener(HandleChampionSelected);
        }

        // The index is set before the class, and SetClass then passes the class to the picker.
        SetChampionIndex(setChampionIndex);
        SetClass(classData, setLevel, showLevel);
    }

    public void SetChampionIndex(int index)
    {
        championIndex = index;
        if (editable)
        {
            championSelectionUI.SetIndex(index);
        }
        else
        {
            championSpriteSwapper.SetSprite(index);
        }
    }

    /// <summary>
    /// The defaults of -1 and false let a call with only a class hide the level meter.
    /// </summary>
    public void SetClass(ClassData classData, int setLevel = -1, bool showLevel = false)
    {
        this.classData = classData;
        this.level = setLevel;

        // A null class is an empty slot: the icon is disabled, the title gets null text and the
        // warning indicator shows.
        var emptySlot = classData == null;

        if (titleLabel != null)
        {
            TextMeshProHelper.SetTextSafe(titleLabel, classData?.GetTitle());
        }
        classIcon.enabled = !emptySlot;
        classIcon.sprite = classData?.GetIconMedium();

        
        if (editable)
        {
            championSelectionUI.SetClass(classData);
        }

        // The meter needs read-only mode, a class, a level of 0 or more and showLevel; for
        // example, the default level of -1 hides it.
        var showClassLevelMeter = !editable && !emptySlot && setLevel > -1 && showLevel;
        classLevelMeter.gameObject.SetActive(showClassLevelMeter);
        if (showClassLevelMeter)
        {
            classLevelMeter.ShowXP(setLevel, 0, saveManager.GetBalanceData());
        }

        // Editable slots use the resizer's alternative icon dimensions.
        iconPositioner.ApplyAlternativeDimensions(editable);

        warningIndicator.OrNull()?.SetActive(emptySlot);
    }

    public bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        switch (triggeredMappingID)
        {
            case InputManager.Controls.PointerEnter:
            {
                // The preview opens only when the hover targets this slot's own preview trigger.
                if (!editable && cardPreviewTooltip && triggeredUI?.GetUISubComponent<ClassCardPreviewTrigger>() == cardPreviewTrigger)
                {
                    ShowCardPreview();
                }
                // Breaks instead of returning, so hover input still reaches the final return,
                // which yields false in read-only mode.
                break;
            }

            case InputManager.Controls.PointerExit:
            {
                if (!editable && triggeredUI?.GetUISubComponent<ClassCardPreviewTrigger>() == cardPreviewTrigger)
                {
                    cardPreviewTooltip.OrNull()?.Hide();
                }
                break;
            }

            case InputManager.Controls.Submit:
            {
                if (editable && triggeredUI != null && triggeredUI.IsGameUIComponent(editClassButton))
                {
                    EditButtonTriggeredSignal.Dispatch(this);
                    return true;
                }
                break;
            }
        }


        // Input not consumed above goes to the champion picker only when editable; read-only slots
        // return false.
        return editable && championSelectionUI.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID);
    }

    public void HideCardPreview()
    {
        cardPreviewTooltip.Hide();
    }

    private void ShowCardPreview()
    {
        // Uses championIndex, which may have been set by the picker rather than by
        // SetChampionIndex.
        var championData = classData?.GetChampionData(championIndex);
        if (championData != null)
        {
            var cardsToShow = new List<CardData>();
            if (isMainClass)
            {
                cardsToShow.Add(championData.championCardData);
            }

            cardsToShow.Add(championData.starterCardData);
            cardPreviewTooltip.Show(cardsToShow, saveManager, GetComponent<RectTransform>());
        }
    }

    private void HandleChampionSelected(int index)
    {
        championIndex = index;
    }
}
