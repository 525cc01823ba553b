/*
 * Hosts a top-priority stack of Dialog instances, one overlay message and a cutout overlay. Each
 * show path reuses a closed dialog of the needed style or clones that style's exemplar collected
 * in Awake, and moves it last in sibling order. The last active dialog then becomes the top
 * dialog, which gets input and navigation. OnDialogClose is the close callback for every dialog
 * and the overlay message: it recomputes the top dialog and closes the screen when none remain. On
 * a base screen change, dialogs not marked to persist are closed.
 */
using System.Collections.Generic;
using UnityEngine;
using LansaLix;


public sealed class DialogScreen : UIScreen
{
    [SerializeField] OverlayMessage overlayMessage;
    [SerializeField] CutoutOverlay cutoutOverlay;

    [Space]
    [SerializeField, LocalizedTextKey] string notificationButtonKey;
    [SerializeField, LocalizedTextKey] string confirmationButton1Key;
    [SerializeField, LocalizedTextKey] string confirmationButton2Key;

    Dictionary<Dialog.Style, GameObject> dialogExemplars = new Dictionary<Dialog.Style, GameObject>();

    Dialog topDialog;

    
    protected void Awake()
    {
        // Each child Dialog becomes the exemplar for its style; if two share a style, the later
        // one found wins. All are hidden until requested.
        foreach (Dialog d in GetComponentsInChildren<Dialog>(true))
        {
            dialogExemplars[d.style] = d.gameObject;
            d.gameObject.SetActive(false);
        }

        overlayMessage.gameObject.SetActive(false);

        HideCutout();
    }


    public override ScreenName GetScreenName() => ScreenName.Dialog;
    public override ScreenManager.ScreenPriority GetScreenPriority() => ScreenManager.ScreenPriority.Top;
    public override Hud.State GetHudState() => Hud.State.NONE;


    #region API

    public void ShowDialog(Dialog.Data data)
    {
        // apply defaults
        if (string.IsNullOrEmpty(data.button1Text))
        {
            // Only the button 1 text gets a default; the other fields keep the caller's values.
            data.button1Text = notificationButtonKey.Localize();
        }

        // Callbacks are coupled to the DialogScreen itself. mixing the two may lead to unintuitive results.
        data.callbackClose += OnDialogClose;

        // show
        InstantiateDialog(data.style).Show(data);
        // Recomputed after Show so the dialog just moved to last sibling becomes the top one.
        UpdateTopDialog();
    }

    public void ShowNotificationDialog(string content, System.Action callback = null, Dialog.Anchor anchor = Dialog.Anchor.Center)
    {
        // The notification and confirmation helpers always use the Normal style and set
        // OnDialogClose as the only close callback.
        InstantiateDialog().Show(new Dialog.Data()
        {
            content = content,

            button1Text = notificationButtonKey.Localize(),
            callback1 = callback,

            callbackClose = OnDialogClose,

            anchor = anchor
        });

        UpdateTopDialog();
    }

    /// <summary>
    /// The default selection is button 2, the cancel choice, unless defaultIsButton1 is passed as
    /// true.
    /// </summary>
    public void ShowConfirmationDialog(string content, System.Action confirmCallback = null, System.Action cancelCallback = null, Dialog.Anchor anchor = Dialog.Anchor.Center, bool defaultIsButton1 = false)
    {
        InstantiateDialog().Show(new Dialog.Data()
        {
            content = content,

            button1Text = confirmationButton1Key.Localize(),
            button2Text = confirmationButton2Key.Localize(),

            callback1 = confirmCallback,
            callback2 = cancelCallback,

            callbackClose = OnDialogClose,

            anchor = anchor,
            defaultIsButton1 = defaultIsButton1,
        });

        UpdateTopDialog();
    }

    public void ShowOverlayMessage(string content, System.Action callback = null, bool showLogo = true, bool animateIn = true)
    {
        overlayMessage.gameObject.SetActive(true);
        // Being last sibling draws the message above every dialog.
        overlayMessage.transform.SetAsLastSibling();
        overlayMessage.Show(new OverlayMessage.Data()
        {
            content = content,
            showLogo = showLogo,
            animateIn = animateIn,

            callback = callback,
            callbackClose = OnDialogClose
        });

        UpdateTopDialog();
    }

    public void ShowCutout(CutoutOverlay.Data data)
    {
        cutoutOverlay.Show(data);
    }

    public void HideCutout()
    {
        cutoutOverlay.gameObject.SetActive(false);
    }

    public void ClearCutout()
    {
        cutoutOverlay.AnimateOut();
    }

    #endregion API


    public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        // An open overlay message takes all input, even input it does not handle, so the dialogs
        // beneath stay inert.
        if (overlayMessage.IsOpen)
        {
            overlayMessage.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID);
            return true;
        }

        // With no top dialog, the input is reported as unhandled.
        return topDialog != null && topDialog.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID);
    }


    #region Helpers

    Dialog InstantiateDialog(Dialog.Style style = Dialog.Style.Normal)
    {
        // A closed dialog of the requested style is reused before a new one is cloned, so clones
        // made earlier are found here later. Only the reuse path hides the cutout.
        Dialog instance = System.Array.Find(GetComponentsInChildren<Dialog>(true), (d) => d.IsClosed() && d.style == style);
        
        if (instance != null)
        {
            HideCutout();
        }
        else
        {
            // Indexing throws KeyNotFoundException if no exemplar of this style was found in
            // Awake.
            GameObject exemplar = dialogExemplars[style];
            instance = GameObject.Instantiate(exemplar, exemplar.transform.parent).GetComponent<Dialog>();
        }

        instance.gameObject.SetActive(true);
        instance.transform.SetAsLastSibling();

        return instance;
    }

    void UpdateTopDialog()
    {
        // Only active dialogs count, and hierarchy order follows sibling order, so the last entry
        // is the most recently shown.
        Dialog[] dialogs = GetComponentsInChildren<Dialog>(false);
        topDialog = dialogs.Length > 0 ? dialogs[dialogs.Length - 1] : null;

        SetNavigationLayer(topDialog);
    }

    #endregion Helpers


    #region Callbacks

    void OnDialogClose()
    {
        UpdateTopDialog();

        // The screen closes itself once no dialog is left.
        if (topDialog == null)
        {
            Close();
        }
    }

    #endregion Callbacks


    public override bool HandleBaseScreenChange()
    {
        if (overlayMessage.IsOpen)
        {
            // Close(true) fires the base-screen-change callbacks rather than OnDialogClose, so the
            // top dialog is recomputed once below instead.
            overlayMessage.Close(true);
        }

        Dialog[] dialogs = GetComponentsInChildren<Dialog>(false);
        foreach (Dialog dialog in dialogs)
        {
            if (!dialog.IsKeptActiveAcrossBaseScreenChange())
            {
                dialog.Close(true);
            }
        }

        UpdateTopDialog();

        // True tells the caller that some dialogs survived the change.
        return topDialog != null;
    }
}
