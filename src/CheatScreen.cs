/*
 * Runs a cheat menu screen with one cloned button per registered action; other code adds actions
 * through AddCheat and can later drop a whole group with RemoveCheats. The screen registers itself
 * with DepInjector at Start and unregisters in OnDestroy. It receives SaveManager and platform
 * services through NewProviderAvailable, and the platform services are used to set up the DLC
 * panel. ApplyScreenInput hands input to the main dialog and to whichever sub-dialogs are active.
 * The DLC panel may then consume the input; otherwise a close control hides the screen and Submit
 * runs the action bound to the selected button.
 */
#define LANSALIX_LOGGING_ENABLED

using System.Collections.Generic;
using System.Linq;
using LansaLix;
using LansaLix.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class CheatScreen : UIScreen, IProvider
{
    [SerializeField]
    private GameUISelectableButton cheatButton;
    [SerializeField]
    private ScreenDialog _cheatScreenDialog;
    [SerializeField]
    private DlcCheatUI _dlcCheatUI;
    [SerializeField]
    private SaveDataManipulationScreenDialog _saveDataManipulationDialog;
    [SerializeField]
    private EventCheatScreenDialog _eventCheatDialog;
    /// <summary>
    /// Kept in insertion order, so index 0 is the button that GetDefaultGameUISelectable selects.
    /// </summary>
    private List<Cheat> cheats = new List<Cheat>();
    /// <summary>
    /// Stays null until a SaveManager provider is mapped, and the "Manipulate Save" action does
    /// nothing until then.
    /// </summary>
    private SaveManager _saveManager;
    private IPlatformServices _platformServices;

    protected override void Start()
    {
        base.Start();
        // Paired with RemoveProvider in OnDestroy, so the screen is only offered as a provider
        // while it exists.
        DepInjector.AddProvider(this);

        // Sits at index 0, and so becomes the default selection, only if nothing called AddCheat
        // before Start.
        AddCheat("Manipulate Save", "SaveDataManipulation", delegate
        {
            if (_saveManager != null)
            {
                _saveDataManipulationDialog.Open();
            }
        });
    }

    public override IGameUIComponent GetDefaultGameUISelectable()
    {
        // The ?. below turns a missing first entry into a null selection.
        Cheat cheat = cheats.GetValueOrDefault(0);
        return cheat?.button;
    }

    public void OpenEventDialog()
    {
        _eventCheatDialog.Open();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        DepInjector.RemoveProvider(this);
    }

    public override ScreenName GetScreenName()
    {
        return ScreenName.Cheat;
    }

    public override ScreenManager.ScreenPriority GetScreenPriority()
    {
        return ScreenManager.ScreenPriority.AboveHud;
    }

    public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        // The main dialog sees every input, while the two sub-dialogs only get input while their
        // objects are active.
        _cheatScreenDialog.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID);

        if (_saveDataManipulationDialog.gameObject.activeSelf)
        {
            _saveDataManipulationDialog.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID);
        }
        if (_eventCheatDialog.gameObject.activeSelf)
        {
            _eventCheatDialog.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID);
        }
        // When the DLC panel handles the input, the close and Submit handling below is skipped.
        if (_dlcCheatUI.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID))
        {
            return true;
        }

        // Close, Cancel, Cheat and Escape all close the screen, so the Cheat control both opens
        // and dismisses it.
        switch (triggeredMappingID)
        {
            case InputManager.Controls.Close:
            case InputManager.Controls.Cancel:
            case InputManager.Controls.Cheat:
            case InputManager.Controls.Escape:
                Close();
                break;
            case InputManager.Controls.Submit:
            {
                if (triggeredUI != null)
                {
                    // Only a Button can map to an action; a button with no matching entry gives
                    // null from FirstOrDefault, which TriggerCheat ignores.
                    Button button = triggeredUI as Button;
                    if (button != null)
                    {
                        TriggerCheat(cheats.FirstOrDefault( c=> c.button == button));
                    }
                }

                break;
            }
        }

        // Every path reports the input as handled, whether or not anything happened.
        return true;
    }

    /// <summary>
    /// Runs the action before hiding the screen, so the action still runs while the screen is
    /// active.
    /// </summary>
    private void TriggerCheat(Cheat cheat)
    {
        if (cheat != null)
        {
            Log.Verbose(LogGroups.Gameplay, "trigger cheat [" + cheat.label + "]");
            cheat.trigger();
            if (cheat.closeCheatScreenOnTrigger)
            {
                screenManager.SetScreenActive(GetScreenName(), false);
            }
        }
    }

    public void Relabel(string labelOld, string labelNew)
    {
        // Matches by label, and Find returns the first match, so with duplicate labels only the
        // earliest entry is renamed; an unknown label changes nothing.
        Cheat cheat = cheats.Find((Cheat c) => c.label == labelOld);
        if (cheat != null)
        {
            cheat.label = labelNew;
            // Updates the visible text as well as the stored label, so later Relabel calls must
            // use the new label.
            cheat.button.GetComponentInChildren<TMP_Text>().SetTextSafe(labelNew, true);
        }
    }

    public void AddCheat(string label, string category, CheatTriggerDelegate cheatTriggerDelegate,
        bool closeCheatScreenOnTrigger = false)
    {
        // Each action gets its own copy of the template button, beside it and labelled with the
        // action; Submit on that button triggers it.
        GameUISelectableButton button = Instantiate(cheatButton, cheatButton.transform.parent);
        // The copy is activated explicitly, so it shows even when the template object is inactive.
        button.gameObject.SetActive(true);
        button.GetComponentInChildren<TMP_Text>().SetTextSafe(label, true);
        // Labels are not checked for uniqueness, and the category is what RemoveCheats matches on.
        cheats.Add(new Cheat(button, label, category, cheatTriggerDelegate, closeCheatScreenOnTrigger));
    }

    public void RemoveCheats(string category)
    {
        // Walks backward so that RemoveAt does not shift entries that have not been checked yet.
        for (int i = cheats.Count - 1; i >= 0; i--)
        {
            if (cheats[i].category == category)
            {
                // Unity's bool conversion is false for a destroyed object, so such a button skips
                // Destroy but its entry is still removed.
                if ((bool)cheats[i].button)
                {
                    Destroy(cheats[i].button.gameObject);
                }

                cheats.RemoveAt(i);
            }
        }
    }

    public override void NewProviderAvailable(IProvider newProvider)
    {
        base.NewProviderAvailable(newProvider);
        DepInjector.MapProvider<SaveManager>(newProvider, ref _saveManager);
        // The DLC panel is only initialized when this call reports a mapping of the platform
        // services.
        if (DepInjector.MapProvider(newProvider, ref _platformServices))
        {
            _dlcCheatUI.Initialize(_platformServices);
        }
    }

    public delegate void CheatTriggerDelegate();
    /// <summary>
    /// One menu entry: its button, label, group, action, and whether running it hides the screen.
    /// </summary>
    private class Cheat
    {
        public GameUISelectableButton button;
        public string label;
        public string category;
        public CheatTriggerDelegate trigger;
        public bool closeCheatScreenOnTrigger;

        public Cheat(GameUISelectableButton setButton, string setLabel, string setCategory,
            CheatTriggerDelegate setTrigger, bool setCloseCheatScreenOnTrigger)
        {
            button = setButton;
            label = setLabel;
            category = setCategory;
            trigger = setTrigger;
            closeCheatScreenOnTrigger = setCloseCheatScreenOnTrigger;
        }
    }
}
