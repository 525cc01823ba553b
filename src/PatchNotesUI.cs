/*
 * Dialog that shows release notes fetched over the network once on Start. It first shows a
 * retrieving message, asks for notes for the current build, then replaces the text with the notes
 * or a localized fallback. Close plays a cancel sound and deactivates the dialog, and
 * ApplyScreenInput closes it on Close, Cancel or Escape.
 */
using UnityEngine;
using System;
using LansaLix;
using LansaLix.Logging;
using TMPro;
using UnityEngine.UI;
using LOG = LansaLix.Logging.Log;

public class PatchNotesUI : MonoBehaviour
{
    [SerializeField]
    private ScreenDialog dialog;
    [SerializeField]
    private ScrollRect scrollRect;
    [SerializeField]
    private TMP_Text label;
    
    [Space]
    [SerializeField]
    [LocalizedTextKey]
    private string retrievingNotesKey;
    [SerializeField]
    [LocalizedTextKey]
    private string noNotesKey;

    public bool IsOpen => dialog.Active;

    public void Start()
    {
        scrollRect.enabled = true;
        RequestPatchNotes();
    }

    public void Show()
    {
        gameObject.SetActive(true);
        dialog.Open();
    }

    public void Close()
    {
        SoundManager.PlaySfxSignal.Dispatch("UI_Cancel");
        dialog.SetActive(false, gameObject);
    }

    public virtual bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        switch (triggeredMappingID)
        {
            case InputManager.Controls.Close:
            case InputManager.Controls.Cancel:
            case InputManager.Controls.Escape:
                Close();
                break;
        }

        // Returns true for every control, so no input passes through while this dialog receives
        // it.
        return true;
    }

    private void RequestPatchNotes()
    {
        TextMeshProHelper.SetTextSafe(label, retrievingNotesKey.Localize());
        // In the editor no build number is sent. The call is told to ignore connection errors, and
        // any error it does report is logged before the fallback text is shown.
        HadesNetworkCaller.GetPatchNotes(Application.isEditor ? null : AppManager.BuildNumber,
            RefreshNotes,
            (error) => {
                LOG.Error(LogGroups.Network, $"Failed to retrieve patch notes: {error}");
                RefreshNotes(null);
            }, ignoreConnectionError: true);
    }

    private void RefreshNotes(PatchNotes notes)
    {
        var plainText = notes?.GetPlainText();
        // Null notes, as from the error path, and empty text both give the no-notes message.
        if (string.IsNullOrEmpty(plainText))
        {
            plainText = noNotesKey.Localize();
        }

        if (label != null)
        {
            TextMeshProHelper.SetTextSafe(label, plainText.Trim());
        }
    }
}
