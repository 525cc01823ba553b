/*
 * Shows one mastery card frame as a selectable option. Set uses the metagame save to decide
 * whether the frame is locked, then shows either the locked panel with unlock instructions and
 * progress or the live preview. SetSelected then marks whether this is the active frame. The
 * locked flag from Set is kept so that deselecting can restore Disabled instead of Enabled.
 */
using DG.Tweening;
using LansaLix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CardFrameOptionUI : MonoBehaviour, IDataView<MasteryFrameType, MetagameSaveData>, IGameUISubComponent
{
	[SerializeField] private GameUISelectableButton button;
    [SerializeField] private CardFramePreviewUI cardFrameUI;
    [SerializeField] private GameObject selectionIndicator;

    [SerializeField] private GameObject lockedRoot;
    [SerializeField] private TMP_Text unlockInstructionsLabel;
    [SerializeField] private TMP_Text unlockCountLabel;

    private const string COUNT_FORMAT_KEY = "TextFormat_Divide";

    /// <summary>
    /// None marks a cleared slot, and the section ignores Submit on an option that holds None.
    /// </summary>
    public MasteryFrameType FrameType { get; private set; } = MasteryFrameType.None;
    public GameUISelectableButton Button { get { return button; } }

    private bool locked;

    public void Set(MasteryFrameType frameType, MetagameSaveData metagameSave, int index)
    {
        gameObject.SetActive(true);

        FrameType = frameType;

        var criteria = metagameSave.GetCriteriaForMasteryFrameType(frameType);
        // A frame counts as locked only when it is not unlocked and also has criteria, so a frame
        // with no criteria is always shown as available.
        locked = !metagameSave.HasUnlockedMasteryFrameType(frameType) && criteria != null;
        lockedRoot.SetActive(locked);
        cardFrameUI.gameObject.SetActive(!locked);

        button.SetState(locked ? GameUISelectableButton.State.Disabled : GameUISelectableButton.State.Enabled, false);
        unlockInstructionsLabel.SetTextSafe(criteria != null ? criteria.GetUnlockInstructions() : null);
        if(locked)
        {
            // The sprites under the locked panel still get this frame type, drawn with the Monster
            // card type.
            var lockedFrames = lockedRoot.GetComponentsInChildren<MasterySpriteSelector>();
            foreach(var frame in lockedFrames)
            {
                frame.SetMastery(CardType.Monster, false, frameType);
            }

            unlockCountLabel.SetTextSafe(criteria.GetProgressString());
        }
        else
        {
            cardFrameUI.Set(frameType);
        }
    }

    public void Clear()
    {
        gameObject.SetActive(false);
        FrameType = MasteryFrameType.None;
    }

    public void SetSelected(bool selected)
    {
        selectionIndicator.SetActive(selected);
        if(selected)
        {
            button.SetState(GameUISelectableButton.State.Activated, false);
        }
        else
        {
            // Deselecting returns to Enabled, or to Disabled for a locked frame, and the
            // interactable flip that follows leaves the button interactable in both cases.
            button.SetState(locked ? GameUISelectableButton.State.Disabled : GameUISelectableButton.State.Enabled, false);
            button.interactable = false;
            button.interactable = true;
        }
    }
}
