/*
 * Runs one modal dialog from a Data object. Show writes the text, buttons, position, width and
 * overlay from that data, and Close fires exactly one close callback and drops the data. A dialog
 * with no data and an inactive object counts as closed, so it can be reused. Input arrives through
 * ApplyScreenInput, which closes the dialog on close-type keys and routes button presses to
 * ActivateButton. Any other input is swallowed if the overlay blocks interaction. A delayed first
 * button shows a spinner until a timer re-enables it.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using System.Collections.Generic;
using System;
using LansaLix;

public class Dialog : MonoBehaviour, IDataView<Dialog.Data>, INavigationLayer {
    #region Types
    public enum Style {
        Normal,
        Logo
    }

    public enum Anchor {
        Center,
        Top,
        Bottom,
        Left,
        Right
    }

    /// <summary>
    /// Pairs a minimum content length with the width to use at or above it; Show scans the list
    /// from the end.
    /// </summary>
    [Serializable]
    struct WidthCutoff {
        public int minCharacterCount;
        public float width;
    }

    /// <summary>
    /// Options for one showing. By default the overlay is shown and blocks input, button 1 is the
    /// default, a button press closes the dialog, and close keys are allowed.
    /// </summary>
    public class Data {
        public Style style;

        public string content;

        public string button1Text;
        public string button2Text;

        public Action callback1;
        public Action callback2;

        public Action callbackClose;
        public Action callbackBaseScreenChanged;

        public Action<Dialog> dialogInstantiated;

        public Anchor anchor;

        public bool hideAllButtons;
        public bool clickAnywhereToClose;
        public bool isKeptActiveAcrossBaseScreenChange;
        public bool showOverlay = true;
        public bool overlayBlocksInteraction = true;
        public bool defaultIsButton1 = true;
        public bool closeAutomatically = true;
        public bool allowKeyToClose = true;
        public Color button1Color = Color.white;
        public float button1Delay;
    }
    #endregion

    #region Inspector
    [SerializeField] public Style style;

    [SerializeField] RectTransform contentRoot;

    [SerializeField] Image overlay;

    [SerializeField] TMP_Text contentLabel;

    [Space]
    [SerializeField] GameUISelectableButton button1;
    [SerializeField] TMP_Text button1Label;
    [SerializeField] Image button1Bg;
    [SerializeField] Spinner button1Spinner;

    [Space]
    [SerializeField] GameUISelectableButton button2;
    [SerializeField] TMP_Text button2Label;

    [SerializeField] Spinner waitingSpinner;

    [Space]
    [SerializeField] List<WidthCutoff> widthsByCharacterCount;
    #endregion

    Data data;

    /// <summary>
    /// Both conditions are needed: Show sets the object active and stores data, and Close undoes
    /// both.
    /// </summary>
    public bool IsClosed() => (this.gameObject == null || !this.gameObject.activeSelf) && this.data == null;

    public IGameUIComponent PreviouslySelectedUI { get; set;}

    public void Close(bool isBaseScreenChange = false) {
        GameObjectUtil.OrNull(gameObject)?.SetActive(false);
        SetWaiting(false);

        // A base screen change fires callbackBaseScreenChanged in place of callbackClose, never
        // both.
        if (isBaseScreenChange) {
            data?.callbackBaseScreenChanged?.Invoke();
        } else {
            data?.callbackClose?.Invoke();
        }

        // Data is cleared last so the callbacks above can still read it; a null here marks the
        // dialog closed.
        this.data = null;
    }

    public void Show(Data data) {
        gameObject.SetActive(true);
        this.data = data;

        TextMeshProHelper.SetTextSafe(contentLabel, data.content);

        TextMeshProHelper.SetTextSafe(button1Label, data.button1Text);
        TextMeshProHelper.SetTextSafe(button2Label, data.button2Text);

        button1.gameObject.SetActive(!data.hideAllButtons);
        // The second button appears only when it has text, and hideAllButtons hides both.
        button2.gameObject.SetActive(!String.IsNullOrEmpty(data.button2Text) && !data.hideAllButtons);

        if (!data.hideAllButtons) {
            if (button1Bg) {
                // A default Color is fully transparent black, so it falls back to white.
                button1Bg.color = data.button1Color == default(Color) ? Color.white : data.button1Color;
            }

            // With a delay, button 1 starts disabled with its label hidden and spinner shown. For
            // example, a button1Delay of 2 re-enables it after two seconds; the final true makes
            // the delay ignore time scale.
            bool button1Delayed = data.button1Delay > 0;
            this.button1.interactable = !button1Delayed;
            this.button1Label.gameObject.SetActive(!button1Delayed);
            GameObjectUtil.OrNull(button1Spinner)?.Toggle(button1Delayed);

            if (button1Delayed) {
                DOVirtual.DelayedCall(data.button1Delay, () => {
                    // These checks keep the delayed call from touching objects that were destroyed
                    // during the wait.
                    if (button1) {
                        this.button1.interactable = true;
                    }
                    
                    GameObjectUtil.OrNull(button1Label)?.gameObject.SetActive(true);
                    GameObjectUtil.OrNull(button1Spinner)?.Toggle(false);
                }, true);
            }
        }

        if (contentRoot) {
            // Anchors and pivot all share one point, which pins the box to that side. Top gives
            // (0.5, 1) and Left gives (0, 0.5).
            float yAnchor = GetAnchorY(data.anchor);
            float xAnchor = GetAnchorX(data.anchor);
            contentRoot.anchorMax = new Vector2(xAnchor, yAnchor);
            contentRoot.anchorMin = new Vector2(xAnchor, yAnchor);
            contentRoot.pivot = new Vector2(xAnchor, yAnchor);

            // Scanning from the last entry picks the last cutoff whose minimum the length reaches,
            // so entries belong in ascending order. With cutoffs 0→400 and 100→600, 150 characters
            // give 600 and 50 give 400. If none matches, the width is left unchanged.
            for (int i = widthsByCharacterCount.Count - 1; i >= 0; i--) {
                if (data.content.Length >= widthsByCharacterCount[i].minCharacterCount) {
                    contentRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, widthsByCharacterCount[i].width);
                    break;
                }
            }
        }

        if (overlay) {
            // NaN means the overlay's own alpha has not been captured yet. It is recorded once, so
            // a showing with the overlay hidden at alpha 0 does not lose it for later showings.
            if (float.IsNaN(originalOverlayAlpha)) {
                originalOverlayAlpha = overlay.color.a;
            }

            overlay.color = overlay.color.SetAlpha(data.showOverlay ? originalOverlayAlpha : 0);
            overlay.raycastTarget = data.overlayBlocksInteraction;
        }

        data.dialogInstantiated?.Invoke(this);
    }

    // just passes the hot potato on if this UI isn't relevant
    public bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID) {
        // Close-type keys only close the dialog when allowed; otherwise they fall through to the
        // button checks.
        if (triggeredMappingID == InputManager.Controls.Close
            || triggeredMappingID == InputManager.Controls.Cancel
            || triggeredMappingID == InputManager.Controls.Escape) {
            if (AllowKeyToClose()) {
                Close();
                return true;
            }
        }

        if (button1.TryTrigger(triggeredUI, triggeredMappingID)) {
            ActivateButton(button1);
            return true;
        }

        if (button2.TryTrigger(triggeredUI, triggeredMappingID)) {
            ActivateButton(button2);
            return true;
        }

        // Clicking anywhere closes only a single-button dialog, and it does so by activating
        // button 1 so that its callback runs.
        if (mapping.IsID(InputManager.Controls.Clicked)) {
            if (data?.clickAnywhereToClose == true) {
                if (button1.gameObject.activeSelf && !button2.gameObject.activeSelf) {
                    ActivateButton(button1);
                }
            }
        }

        // Unhandled input is still reported as handled while a blocking overlay is up, so screens
        // below do not receive it.
        return data != null && data.overlayBlocksInteraction;
    }

    bool ActivateButton(GameUISelectableButton button) {
        // A hidden or disabled button, for example during SetWaiting or a button1Delay, does
        // nothing and returns false.
        if (button != null && button.gameObject.activeInHierarchy && button.interactable) {
            (button == button1 ? data?.callback1 : data?.callback2)?.Invoke();

            // The callback runs before Close, so it still sees this dialog's data. If the callback
            // already closed the dialog, data is null and the second Close fires no callbacks.
            // With closeAutomatically false, the dialog stays open.
            if (data == null || data.closeAutomatically) {
                Close();
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns null while closed; button 2 is returned only when the data sets defaultIsButton1 to
    /// false.
    /// </summary>
    public IGameUIComponent GetDefaultGameUISelectable() {
        if (data == null) {
            return null;
        } else if (data.defaultIsButton1 == false) {
            return button2;
        } else {
            return button1;
        }
    }

    // api
    public void SetWaiting(bool waiting) {
        if (button1 != null) {
            button1.interactable = !waiting;
        }

        if (button2 != null) {
            button2.interactable = !waiting;
        }

        waitingSpinner?.Toggle(waiting);
    }

    public bool AllowKeyToClose() {
        return data == null || data.allowKeyToClose;
    }

    public bool IsKeptActiveAcrossBaseScreenChange() {
        return data != null && data.isKeptActiveAcrossBaseScreenChange;
    }

    /// <summary>
    /// Maps the data-view Set onto Show, ignoring index; Clear maps onto Close.
    /// </summary>
    void IDataView<Dialog.Data>.Set(Data data, int index) {
        Show(data);
    }

    void IDataViewBase.Clear() {
        Close();
    }

    /// <summary>
    /// Values with no case of their own fall to the default and are centered at 0.5.
    /// </summary>
    private float GetAnchorY(Anchor anchor) {
        switch (anchor) {
            case Anchor.Top: {
                return 1;
            }
            case Anchor.Bottom: {
                return 0;
            }
            default:
            case Anchor.Center: {
                return 0.5f;
            }
        }
    }

    private float GetAnchorX(Anchor anchor) {
        switch (anchor) {
            case Anchor.Left: {
                return 0;
            }
            case Anchor.Right: {
                return 1;
            }
            default:
            case Anchor.Center: {
                return 0.5f;
            }
        }
    }

    private float originalOverlayAlpha = float.NaN;

    public void SetLayerNavigatable(bool navigatable) {
        InputManager.ToggleSelectableNavigation(transform, navigatable);
    }
}
