/*
 * Shows input hints for an up/down control pair. When both controls resolve to the same sprite and
 * label on the current input device, one shared hint with direction arrows is shown. Otherwise
 * separate up and down hints are shown. The mappings are compared again at Start and on each input
 * mode change. EnableDirections lets callers hide either direction, and the content root is hidden
 * when no hint is showing.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using LansaLix;

public class BidirectionalButtonHint : MonoBehaviour // non GameUIComponent, since its not really a standalone element
{
    [SerializeField] InputManager.Controls upMapping;
    [SerializeField] InputManager.Controls downMapping;
    
    [Space]
    [SerializeField] GameObject contentRoot;
    [SerializeField] Image upArrow;
    [SerializeField] Image downArrow;

    [Space]
    [SerializeField] GameUIControlMapping sharedHint;
    [SerializeField] GameUIControlMapping individualUpHint;
    [SerializeField] GameUIControlMapping individualDownHint;

    bool showingSharedHint;
    bool showingIndividualHints;
    bool mappingsMatch;
    bool upEnabled = true;
    bool downEnabled = true;

    private void Awake ()
    {
        // The shared hint takes the up mapping, since it is only shown when both mappings look
        // identical.
        sharedHint.OrNull()?.SetDefaultMapping(upMapping);
        individualUpHint.OrNull()?.SetDefaultMapping(upMapping);
        individualDownHint.OrNull()?.SetDefaultMapping(downMapping);
    }

    private void Start ()
    {
        CoreSignals.InputModeChanged.AddListener(OnInputModeChanged);
        // Initial comparison, because no input mode change has fired yet.
        RefreshMappings();
    }

    private void OnDestroy ()
    {
        CoreSignals.InputModeChanged.RemoveListener(OnInputModeChanged);
    }

    /// <summary>
    /// Returns whether any hint content ends up visible after the change.
    /// </summary>
    public bool EnableDirections(bool upEnabled, bool downEnabled)
    {
        this.upEnabled = upEnabled;
        this.downEnabled = downEnabled;
        return RefreshVisible();
    }

    protected void OnInputModeChanged (InputDeviceType deviceID, InputDeviceType previousdeviceID)
    {
        RefreshMappings();
    }

    private void RefreshMappings ()
    {
        InputManager.Inst.GetSpriteAndLabelForMapping(upMapping, out var spriteUp, out var labelUp);
        InputManager.Inst.GetSpriteAndLabelForMapping(downMapping, out var spriteDown, out var labelDown);
        // Both the sprite and the label must be equal. A match means a single hint can stand for
        // both directions.
        mappingsMatch = spriteUp == spriteDown && labelUp == labelDown;
        RefreshVisible();
    }

    private bool RefreshVisible ()
    {
        bool anyEnabled = upEnabled || downEnabled;

        // A missing shared hint counts as not showing. The non-short-circuit & gives the same
        // result as && for these bools.
        showingSharedHint = sharedHint.OrNull()?.SetActive(mappingsMatch & anyEnabled) ?? false;

        showingIndividualHints = false;
        if (individualUpHint)
        {
            // Each individual hint shows only when the mappings differ and its own direction is
            // enabled. The flag is true if either hint reported itself active.
            showingIndividualHints |= individualUpHint.SetActive(!mappingsMatch && upEnabled);
        }
        if (individualDownHint)
        {
            showingIndividualHints |= individualDownHint.SetActive(!mappingsMatch && downEnabled);
        }

        bool showContent = showingSharedHint || showingIndividualHints;
        // The whole root is hidden when neither the shared hint nor any individual hint is
        // showing.
        contentRoot.OrNull()?.SetActive(showContent);
        
        if (upArrow)
        {
            // The arrows only tell the directions apart on the shared hint, so they are off
            // whenever the individual hints are used.
            upArrow.enabled = showingSharedHint && upEnabled;
        }
        if (downArrow)
        {
            downArrow.enabled = showingSharedHint && downEnabled;
        }

        return showContent;
    }
}
