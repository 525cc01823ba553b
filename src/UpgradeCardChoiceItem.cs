/*
 * Shows one champion upgrade choice as a card. Set renders the upgraded card state with mastery
 * read from the card state before the upgrade and labels it with the upgrade's title, while null
 * data clears the item. SetFocused runs the shared focus tween and shows a selected edge highlight
 * only under navigation input. GetUpgradeVFXSequence returns a DOTween sequence that plays the
 * upgrade particles and then waits for the effect's duration; the caller plays or chains it.
 */
using DG.Tweening;
using LansaLix;
using UnityEngine;

public sealed class UpgradeCardChoiceItem : CardChoiceItem, IDataView<ChampionUpgradeScreen.UpgradeData>
{
    [SerializeField] private TMPro.TMP_Text _upgradeNameLabel;
    [SerializeField] private GameUISelectable _selectableArea;
    [SerializeField] private VFXData _upgradeVFX;
    [SerializeField] private float _selectedTweenOffset;
    [SerializeField] private float _selectedTweenDuration;

    private RectTransform rectTransform;
    private Vector2 initialSizeDelta;
    public ChampionUpgradeScreen.UpgradeData upgradeData { get; private set; }
    private Tween tween;

    private void Awake()
    {
        this.rectTransform = base.GetComponent<RectTransform>();
        this.initialSizeDelta = this.rectTransform.sizeDelta;
    }

    private void OnDestroy()
    {
        // Only the latest focus tween is stored, and that tween is killed when the item is
        // destroyed.
        if (tween != null) tween.Kill();
    }

    public void Set(ChampionUpgradeScreen.UpgradeData data, int index)
    {
        if (data == null)
        {
            Clear();
            return;
        }
        this.upgradeData = data;
        
        this.cardUI.SetUIState(CardUI.CardUIState.Screen);
        this.cardUI.ApplyStateToUI(
            data.postCardState, null, null, null, null, data.saveManager, 
            data.saveManager.GetMastery(data.preCardState), true, null, null);
        this.cardUI.UpdateTextContent(data.postCardState, null);

        // Set shows the label again after HideLabel has hidden it.
        _upgradeNameLabel.gameObject.SetActive(true);
        TextMeshProHelper.SetLocKey(_upgradeNameLabel, data.upgradeState.GetUpgradeTitleKey());
    }

    public override void Clear()
    {
        base.Clear();
        this.upgradeData = null;
    }

    public void HideLabel()
    {
        _upgradeNameLabel.gameObject.SetActive(false);
    }

    public void SetFocused(bool focused)
    {
        tween = DraftScreenBase.DoFocusTween(cardUI.contentTransform, focused);

        if (focused && InputManager.Inst.currentInputModeUsesNavigation)
        {
            cardUI.SetEdgeFxActive(CardUI.EdgeHighlight.Selected);
        }
        else
        {
            cardUI.SetEdgeFxActive(CardUI.EdgeHighlight.Off);
        }
    }

    public Sequence GetUpgradeVFXSequence()
    {
        Sequence sequence = DOTween.Sequence();
        sequence.AppendCallback(delegate ()
        {
            _upgradeVFX.GetParticleSystem().Play();
        });
        sequence.AppendInterval(_upgradeVFX.GetDuration());
        return sequence;
    }
}
