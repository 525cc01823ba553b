using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using LansaLix;
using Logging = LansaLix.Logging;
#if !LANSALIX_LOGGING_ENABLED
using Debug = System.Diagnostics.Debug;
#endif
using System.Linq;

public class ModSettingsScreen : UIScreen
{
    private enum Filter
    {
        All,
        Enabled,
        Disabled
    }

    [SerializeField]
    private GameObject modLoaderSection;
    [SerializeField]
    private GameUISelectableButton browseModsButton;
    [SerializeField]
    private ProcessingSpinnerButton modLoaderButton;
    [Space]
    [SerializeField]
    [LocalizedTextKey(false)]
    private string installedModsFormatKey;
    [SerializeField]
    private TMP_Text installedModsLabel;
    [SerializeField]
    [LocalizedTextKey(false)]
    private List<string> filterDropdownKeys;
    [SerializeField]
    private GameUISelectableDropdown filterDropdown;
    [SerializeField]
    private LayoutGroup modEntryLayout;
    [SerializeField]
    private GameObject applyChangesSection;
    [SerializeField]
    private GameObject nonCosmeticWarningRoot;

    [SerializeField]
    [LocalizedTextKey(false)]
    private string cancelChangesDialogKey;
    [SerializeField]
    [LocalizedTextKey(false)]
    private string applyChangesDialogKey;
    [SerializeField]
    [LocalizedTextKey(false)]
    private string clearSavesWarningDialogKey;
    [SerializeField]
    [LocalizedTextKey(false)]
    private string confirmApplyChangesKey;
    [SerializeField]
    [LocalizedTextKey(false)]
    private string cancelApplyChangesKey;
    [SerializeField]
    private GameUISelectableButton applyChangesButton;
    [Space]
    [SerializeField]
    [LocalizedTextKey(false)]
    private string enableModsErrorDialogKey;
    [SerializeField]
    [LocalizedTextKey(false)]
    private string enableModsRestartDialogKey;
    [SerializeField]
    [LocalizedTextKey(false)]
    private string quit;

    private SaveManager saveManager;
    private IModServices modServices;
    private ModDefinition[] mods;
    private ModDefinition modLoaderDef;
    private List<ModEntry> modEntries = new List<ModEntry>();
    private Dictionary<ModDefinition, bool> newModEnabledStates = new Dictionary<ModDefinition, bool>();
    private Filter modFilter;
    private Dialog waitingDialog;

    public override ScreenName GetScreenName()
    {
        return ScreenName.ModSettings;
    }

    public override ScreenManager.ScreenPriority GetScreenPriority()
    {
        return ScreenManager.ScreenPriority.AboveHud;
    }

    public override Hud.State GetHudState()
    {
        return Hud.State.NONE;
    }

    public override IGameUIComponent GetDefaultGameUISelectable()
    {
        return browseModsButton;
    }

    protected override void Initialize()
    {
        base.Initialize();

        modServices = AppManager.PlatformServices as IModServices;
        if (modServices == null)
        {
            Logging.Log.Error(Logging.LogGroups.UI, "Can't use ModSettingsScreen because the platform does not support mod services.");
            Close();
            return;
        }
        mods = modServices.GetModInformation();
        modLoaderDef = modServices.GetCoreModInformation();
        newModEnabledStates.Clear();

        modLoaderSection.SetActive(modLoaderDef == null);
        applyChangesSection.SetActive(modLoaderDef != null);

        modLoaderButton.ToggleSpinner(false);

        installedModsLabel.SetTextSafe(LocalizationUtil.LocalizeWithNumber(installedModsFormatKey, mods.Length));

        List<string> opts = filterDropdownKeys.Select(k => k.Localize()).ToList();
        filterDropdown.SetOptions(opts);
        filterDropdown.SetValue(opts[0]);
        filterDropdown.optionChosenSignal.AddListener(HandleFilterOptionChosen);
        modFilter = Filter.All;
        RefreshModList();
        RefreshStatus();
    }

    public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        if (filterDropdown.TryClose(mapping, triggeredUI) || filterDropdown.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID))
        {
            return true;
        }
        switch (triggeredMappingID)
        {
            case InputManager.Controls.Cheat:
                screenManager.HandleCommonInputs(triggeredMappingID);
                break;
            case InputManager.Controls.Close:
            case InputManager.Controls.Cancel:
            case InputManager.Controls.Escape:
                if (HasChanges())
                {
                    WarnCancelChanges();
                }
                else
                {
                    Close();
                }
                return true;
        }

        if (browseModsButton.TryTrigger(triggeredUI, triggeredMappingID))
        {
            modServices.OpenModBrowser();
        }
        else if (modLoaderButton.button.TryTrigger(triggeredUI, triggeredMappingID))
        {
            PlatformModEnabledResultStatus status = modServices.SetModSupportEnabled(true, HandleModSupportResult);
            HandleModSupportResult(status);
        }
        else if (applyChangesButton.TryTrigger(triggeredUI, triggeredMappingID))
        {
            if (HasChanges())
            {
                ConfirmApplyChanges(HasChangesWhichRequireClearingSaves());
            }
            else
            {
                Close();
            }
        }

        foreach (ModEntry modEntry in modEntries)
        {
            if (!modEntry.gameObject.activeSelf)
            {
                continue;
            }

            if (modEntry.ApplyScreenInput(triggeredUI, triggeredMappingID))
            {
                return true;
            }
        }

        return base.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID);
    }

    public override void Close()
    {
        base.Close();

        SoundManager.PlaySfxSignal.Dispatch("UI_Cancel");
    }

    bool HasChanges()
    {
        foreach (ModDefinition mod in mods)
        {
            if (newModEnabledStates.TryGetValue(mod, out var enabled) && enabled != mod.Enabled)
            {
                return true;
            }
        }
        return false;
    }
    bool HasChangesWhichRequireClearingSaves()
    {
        foreach (ModDefinition mod in mods)
        {
            if (newModEnabledStates.TryGetValue(mod, out var enabled) && enabled != mod.Enabled && enabled == false)
            {
                if (!mod.CosmeticOnly || mod == modLoaderDef)
                {
                    return true;
                }
            }
        }
        return false;
    }

    void WarnCancelChanges()
    {
        screenManager.ShowConfirmationDialog(cancelChangesDialogKey.Localize(), Close);
    }
    void ConfirmApplyChanges(bool needToClearSaves)
    {
        var dialogStr = applyChangesDialogKey.Localize();
        if (needToClearSaves)
        {
            dialogStr += "\n\n";
            dialogStr += clearSavesWarningDialogKey.Localize();
        }
        screenManager.ShowDialog(new Dialog.Data()
        {
            content = dialogStr,
            button1Text = confirmApplyChangesKey.Localize(),
            button2Text = cancelApplyChangesKey.Localize(),
            callback1 = ClearSavesIfNecessaryBeforeApplyingChanges
        });
    }

    void ClearSavesIfNecessaryBeforeApplyingChanges()
    {
        if (HasChangesWhichRequireClearingSaves())
        {
            saveManager.StartResetAll(true, ApplyChanges);
        }
        else
        {
            ApplyChanges();
        }
    }
    void ApplyChanges()
    {
        foreach (ModDefinition mod in mods)
        {
            if (newModEnabledStates.TryGetValue(mod, out bool enabled) && enabled != mod.Enabled)
            {
                if (mod == modLoaderDef)
                {
                    modServices.SetModSupportEnabled(enabled, null);
                }
                else
                {
                    modServices.SetModEnabled(mod, enabled);
                }
            }
        }
        Quit();
    }

    void Quit()
    {
        Application.Quit();
    }

    void HandleModSupportResult(PlatformModEnabledResultStatus status)
    {
        modLoaderButton.ToggleSpinner(status == PlatformModEnabledResultStatus.PendingInstallOfModLoader);
        switch (status)
        {
            case PlatformModEnabledResultStatus.Enabled:
            case PlatformModEnabledResultStatus.Disabled:
                Initialize();
                break;
            case PlatformModEnabledResultStatus.Failed:
                screenManager.ShowNotificationDialog(enableModsErrorDialogKey.Localize());
                break;
            case PlatformModEnabledResultStatus.NeedsRestart:
                screenManager.ShowDialog(new Dialog.Data()
                {
                    content = enableModsRestartDialogKey.Localize(),
                    button1Text = quit.Localize(),
                    callback1 = Quit
                });
                break;
        }
    }

    void HandleFilterOptionChosen(int index, string value)
    {
        Filter newFilter = (Filter)index;
        if (newFilter != modFilter)
        {
            modFilter = newFilter;
            RefreshModList();
        }
    }

    void RefreshModList()
    {
        var entryDatas = mods.Where(m => (GetActive(m) && modFilter != Filter.Disabled) || (!GetActive(m) && modFilter != Filter.Enabled))
            .OrderBy(m => m != modLoaderDef) // loader first
            .ThenBy(m => m.ModFileState) // then by installed/missing
            .ThenBy(m => m.ModName) // then alphabetically by name
            .Select(m => new ModEntry.Data()
            {
                modDef = m,
                isModLoaderDef = m == modLoaderDef,
                enabled = newModEnabledStates.GetValueOrDefault(m, m.Enabled),
                modLoaderEnabled = GetActive(modLoaderDef)
            });

        modEntries = modEntryLayout.PopulateViewList<ModEntry.Data, ModEntry>(entryDatas.ToList());
        foreach (ModEntry modEntry in modEntries)
        {
            if (modEntry.gameObject.activeSelf)
            {
                modEntry.ModDetailsSignal.AddListener(HandleModDetailsRequested);
                modEntry.ModToggledSignal.AddListener(HandleModToggled);
            }
        }
    }
    void HandleModDetailsRequested(ModDefinition modDef)
    {
        modServices.OpenModDetails(modDef);
    }

    void HandleModToggled(ModDefinition modDef, bool enabled)
    {
        newModEnabledStates[modDef] = enabled;
        if (modDef == modLoaderDef)
        {
            RefreshModList();
        }
        RefreshStatus();
    }

    void RefreshStatus()
    {
        nonCosmeticWarningRoot.SetActive(mods.Any(m => GetActive(m) && !m.CosmeticOnly));
    }

    bool GetActive(ModDefinition modDef)
    {
        if (modDef == null)
        {
            return false;
        }
        bool installed = modDef.ModFileState == ModFileState.Installed;
        bool enabled = newModEnabledStates.GetValueOrDefault(modDef, modDef.Enabled);
        bool coreModEnabled = modDef == modLoaderDef ? true : GetActive(modLoaderDef);
        return installed && enabled && coreModEnabled;
    }

    public override void NewProviderAvailable(IProvider newProvider)
    {
        base.NewProviderAvailable(newProvider);
        DepInjector.MapProvider(newProvider, ref saveManager);
    }
}
