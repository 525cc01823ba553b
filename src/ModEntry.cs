using System.Collections.Generic;
using TMPro;
using UnityEngine;
using LansaLix;
using Logging = LansaLix.Logging;


#if !LANSALIX_LOGGING_ENABLED
using Debug = System.Diagnostics.Debug;
#endif

public class ModEntry : MonoBehaviour, IDataView<ModEntry.Data>
{
    [SerializeField]
    private ColorSwapper bgColorSwapper;
    [SerializeField]
    private TMP_Text titleLabel;
    [SerializeField]
    private GameObject noncosmeticFlag;
    [SerializeField]
    private GameObject toggleButtonRoot;
    [SerializeField]
    private GameUISelectableToggle toggleButton;
    [SerializeField]
    private GameObject lockedRoot;
    [SerializeField]
    private GameObject errorRoot;
    [SerializeField]
    private GameUISelectableButton infoButton;
    [Space]
    [SerializeField]
    [LocalizedTextKey(false)]
    private string prerequisiteInfoKey;
    [SerializeField]
    [LocalizedTextKey(false)]
    private string errorKey;
    [SerializeField]
    private List<ColorSwapper> disabledColorSwappers;

    private Data data;
    private State modState;
    private bool modEnabled;

    public Signal<ModDefinition, bool> ModToggledSignal { get; } = new Signal<ModDefinition, bool>();
    public Signal<ModDefinition> ModDetailsSignal { get; } = new Signal<ModDefinition>();

    private ModDefinition modDef => data?.modDef;

    public void Set(Data data, int index)
    {
        if (data == null)
        {
            Clear();
            return;
        }
        gameObject.SetActive(true);
        this.data = data;

        string titleStr = modDef?.ModName ?? LocalizationExtensions.Localize(errorKey);
        if (data.isModLoaderDef)
        {
            titleStr += $" {prerequisiteInfoKey.Localize()}";
            bgColorSwapper.SetColor(2);
        }
        else
        {
            bgColorSwapper.SetColor(index % 2);
        }
        titleLabel.SetTextSafe(titleStr);

        noncosmeticFlag.SetActive(modDef != null ? !modDef.CosmeticOnly : false);

        if (modDef == null || modDef.ModFileState == ModFileState.Missing)
        {
            modState = State.Error;
        }
        else if (data.isModLoaderDef)
        {
            modState = State.Interactable;
        }
        else
        {
            modState = data.modLoaderEnabled ? State.Interactable : State.Locked;
        }

        modEnabled = data.enabled;
        RefreshVisuals();
    }

    public void Clear()
    {
        gameObject.SetActive(false);
        data = null;
    }

    public bool ApplyScreenInput(IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        if (infoButton.TryTrigger(triggeredUI, triggeredMappingID))
        {
            ModDetailsSignal.Dispatch(modDef);
            return true;
        }

        if (toggleButton.TryTrigger(triggeredUI, triggeredMappingID))
        {
            modEnabled = toggleButton.Toggle();
            ModToggledSignal.Dispatch(modDef, modEnabled);
            RefreshVisuals();
            return true;
        }

        return false;
    }

    private void RefreshVisuals()
    {
        lockedRoot.SetActive(modState == State.Locked);
        errorRoot.SetActive(modState == State.Error);
        toggleButtonRoot.SetActive(modState == State.Interactable);
        toggleButton.isOn = modEnabled;
        foreach (ColorSwapper cs in disabledColorSwappers)
        {
            cs.SetAlternativeColor(modState != State.Interactable || !modEnabled);

        }
    }

    private enum State
    {
        Interactable,
        Locked,
        Error
    }

    public class Data
    {
        public ModDefinition modDef;
        public bool isModLoaderDef;
        public bool enabled;
        public bool modLoaderEnabled;
    }
}
