/*
 * Base for UI screens. Each screen registers with the screen manager once its dependencies are
 * injected, and initializes when it is registered, allowed to initialize and has all four
 * managers. It then opens and closes through an optional transition. It also keeps a stack of
 * navigation layers, with index 0 as the top, fed by signals from child layers. Only the top layer
 * is navigable, the screen itself acts as the bottom layer, and the current selection is cached on
 * the top layer before each change so it can be restored when a layer pops.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;
using UnityEngine.Serialization;

public abstract class UIScreen : MonoBehaviour, IScreen, IClient, INavigationLayer
{
    /// <summary>
    /// Holds the selection cached while this screen is the bottom layer; it is restored when layers
    /// pop.
    /// </summary>
    public IGameUIComponent PreviouslySelectedUI { get; set; }

    protected InputManager inputManager;
    protected ScreenManager screenManager;
    protected AssetLoadingManager assetLoadingManager;
    protected SoundManager soundManager;

    [SerializeField]
    [Tooltip("The transition for opening/closing the screen dialog. Optional for full-screen screens.")]
    [FormerlySerializedAs("mainDialog")]
    protected ScreenTransition screenTransition;

    /// <summary>
    /// Cleared by TryInitialize(true), so each activation runs Initialize again.
    /// </summary>
    protected bool initialized;
    /// <summary>
    /// Set once the screen manager has accepted this screen; initialization requires it.
    /// </summary>
    private bool registered;
    private bool interactable = true;
    /// <summary>
    /// Gates initialization, the open/close transition and navigation; PreloadAssets asserts that
    /// it is still false.
    /// </summary>
    private bool allowInitialization = false;
    private CanvasGroup canvasGroup;
    private Canvas canvas;

    /// <summary>
    /// Index 0 is the topmost layer. The screen itself is not stored but is treated as the layer
    /// below the last entry.
    /// </summary>
    protected List<INavigationLayer> navigationLayerStack = new List<INavigationLayer>();
    /// <summary>
    /// Child layers collected at Start; their enable, disable and selection signals drive the
    /// stack.
    /// </summary>
    private List<BaseNavigationLayer> baseNavigationLayers;

    public abstract ScreenName GetScreenName();

    protected virtual void Start()
    {
        // Registers for dependency injection first; the provider callbacks then map managers,
        // register the screen and initialize it.
        AppManager.LogBlackScreenTrace(GetScreenName(), "UIScreen.Start");
        
        DepInjector.AddClient(this);
        InitCanvasGroup();
        canvas = GetComponentInParent<Canvas>();
        // Passing true includes inactive children, so layers hidden at start still report when
        // they become enabled.
        baseNavigationLayers = new List<BaseNavigationLayer>(GetComponentsInChildren<BaseNavigationLayer>(true));
        foreach (BaseNavigationLayer baseNavigationLayer in baseNavigationLayers)
        {
            baseNavigationLayer.LayerEnabledSignal.AddListener(HandleNavigationLayerEnabled);
            baseNavigationLayer.LayerDisabledSignal.AddListener(HandleNavigationLayerDisabled);
            baseNavigationLayer.UpdateSelectableSignal.AddListener(HandleNavigationLayerUpdateSelectable);
        }
    }

    protected virtual void OnDestroy()
    {
        // Undoes every subscription and the registration. The layer list is null if Start never
        // ran, which is why it is checked.
        DepInjector.RemoveClient(this);
        CoreSignals.LanguageChanged.RemoveListener(OnLanguageChanged);
        screenManager?.UnregisterScreen(this);
        
        if (!IEnumerableUtility.IsNullOrEmpty(baseNavigationLayers))
        {
            foreach(BaseNavigationLayer baseNavigationLayer in baseNavigationLayers)
            {
                baseNavigationLayer.LayerEnabledSignal.RemoveListener(HandleNavigationLayerEnabled);
                baseNavigationLayer.LayerDisabledSignal.RemoveListener(HandleNavigationLayerDisabled);
                baseNavigationLayer.UpdateSelectableSignal.RemoveListener(HandleNavigationLayerUpdateSelectable);
            }
        }
    }

    // Some screens should receive precedence when multiple exist.
    public virtual ScreenManager.ScreenPriority GetScreenPriority()
    {
        return ScreenManager.ScreenPriority.Normal;
    }

    public virtual Hud.State GetHudState()
    {
        return Hud.State.Normal;
    }

	public virtual bool DoesBlockInteractions()
    {
        return true;
    }

    public virtual bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        return false;
    }

    public virtual void OnInputModeChanged(InputDeviceType newDeviceID, InputDeviceType previousDeviceID)
    {
        
    }
    
    public virtual void OnLanguageChanged()
    {
    }

    public virtual bool HandleBaseScreenChange()
    {
        return false;
    }
    
    // get the Default Selectable Button component to set focus to (partly for controller support)
    public virtual IGameUIComponent GetDefaultGameUISelectable()
    {
        return null;
    }

    /// <summary>
    /// resetToDefault skips cached selections and takes the layers' default selectables instead.
    /// </summary>
    public IGameUIComponent GetUIToSelectWhenInteractable(bool resetToDefault = false)
    {
        return GetUISelectableOnLayerChange(!resetToDefault);
    }
    
    protected virtual void OnScreenDialogActiveUpdate()
    {
    }

    public void SetAllowInitialization(bool allow)
    {
        allowInitialization = allow;
    }

    /// <summary>
    /// The transition is used only once initialization is allowed; otherwise the object is toggled
    /// directly. Activating the screen forces a fresh Initialize, and the language listener is kept
    /// only while the screen is active.
    /// </summary>
    public virtual void SetScreenActive(bool active)
    {
        if (screenTransition != null && allowInitialization)
        {
            screenTransition.SetActive(active, gameObject, OnScreenDialogActiveUpdate);
        }
        else
        {
            gameObject.SetActive(active);    
        }
        
        if (active)
        {
            TryInitialize(true);
        }
        
        // Set up Event Listeners
        if (active)
        {
            CoreSignals.LanguageChanged.AddListener(OnLanguageChanged);
        }
        else
        {
            CoreSignals.LanguageChanged.RemoveListener(OnLanguageChanged);
        }
    }

    public virtual void SetVisible(bool visible)
    {
        if (canvas != null)
            canvas.enabled = visible;
    }

    public virtual IEnumerator PreloadAssets()
    {
        // Must run during preloading, before SetAllowInitialization(true) is called.
        Log.Assert(!allowInitialization, LogGroups.UI, "Error: PreloadAssets() called when screen isn't preloading.");
        yield break;
    }

    private void InitCanvasGroup()
    {
        canvasGroup = gameObject.GetComponent<CanvasGroup>();

        if(canvasGroup == null)
        {
            canvasGroup = gameObject.AddComponent<CanvasGroup>();
        }
    }

    public virtual bool AllowUINavigation()
    {
        return IsInteractable() && allowInitialization;
    }

    public bool IsInteractable()
    {
        return interactable;
    }

    /// <summary>
    /// When the screen turns non-interactable, the current selection is stored on the top layer, or
    /// on the screen if the stack is empty, so it can be restored later. Navigation and the canvas
    /// group are updated on every call, even when the value does not change.
    /// </summary>
    public virtual void SetScreenInteractable(bool setInteractable)
    {
        if (interactable != setInteractable)
        {
            interactable = setInteractable;
            if (!setInteractable)
            {
                (navigationLayerStack.GetValueOrDefault(0) ?? this).PreviouslySelectedUI = InputManager.Inst.GetSelectedGameUIComponentInScene(gameObject.scene);
            }
        }
        
        RefreshNavigationLayers();
        
        if (canvasGroup != null)
        {
            canvasGroup.interactable = setInteractable;
        }
    }

    /// <summary>
    /// With navigation allowed and a non-empty stack, all of the screen's selectables are turned
    /// off and then only the top layer's are turned back on. Otherwise the whole screen is toggled
    /// to canNavigate. The order matters, because layers under this transform fall under the
    /// screen-wide toggle.
    /// </summary>
    protected void RefreshNavigationLayers()
    {
        if (GameObjectUtil.IsDestroyedOrInactive(this))
        {
            return;
        }
        
        bool canNavigate = AllowUINavigation();

        if (canNavigate && !navigationLayerStack.IsNullOrEmpty())
        {
            ToggleScreenNavigation(false);
            navigationLayerStack.GetValueOrDefault(0)?.SetLayerNavigatable(true);    
        }
        else
        {
            ToggleScreenNavigation(canNavigate);
        }
    }

    protected virtual void ToggleScreenNavigation(bool canNavigate)
    {
        InputManager.ToggleSelectableNavigation(transform, canNavigate);    
    }

    /// <summary>
    /// requireInitialization clears the flag so Initialize runs again when CanInitialize allows;
    /// without it, an already initialized screen is left alone.
    /// </summary>
    protected virtual void TryInitialize(bool requireInitialization = false)
    {
        initialized = initialized && !requireInitialization;

        if (!initialized && CanInitialize())
        {
            Initialize();
        }
    }

    public virtual void Close()
    {
        if(screenManager)
            screenManager.SetScreenActive(GetScreenName(), false);
    }

    public virtual void PreloadClose() 
    {
        Close();
    }

    /// <summary>
    /// The screen must be registered and allowed to initialize, and all four managers must be
    /// mapped.
    /// </summary>
    protected virtual bool CanInitialize()
    {
        return registered &&
               allowInitialization &&
               inputManager != null &&
               assetLoadingManager != null &&
               soundManager != null &&
               screenManager != null;
    }

    /// <summary>
    /// Reports each CanInitialize condition as text for logging.
    /// </summary>
    protected virtual string GetLogCanInitialize()
    {
        return "registered " + registered
               + ", allowInitialization " + allowInitialization
               + ", inputManager " + (inputManager != null)
               + ", assetLoadingManager " + (assetLoadingManager != null)
               + ", soundManager " + (soundManager != null)
               + ", screenManager " + (screenManager != null);
    }

    protected virtual void Initialize()
    {
        initialized = true;
    }

    /// <summary>
    /// Registers at most once; it is retried on each new provider until a screen manager is mapped.
    /// </summary>
    protected virtual void TryRegisterScreen()
    {
        if (!registered && CanRegister())
        {
            screenManager.RegisterScreen(this);
            registered = true;
        }
    }

    protected virtual bool CanRegister()
    {
        return screenManager != null;
    }

    /// <summary>
    /// Disables the layout group and moves the card's ancestor that is a direct child of the group
    /// to last sibling, so it draws above its siblings, then focuses the card. If the card is not
    /// under the group, the walk stops at the root, and the root is moved instead.
    /// </summary>
    public static void FocusCardInLayoutGroup(CardUI card, LayoutGroupReplacementElement layoutGroup, CardTooltipContainer.LoreTooltipSetting includeLoreTooltips = CardTooltipContainer.LoreTooltipSetting.Preferences, bool skipTooltipDelay = false)
    {
        if (card == null)
        {
            return;
        }
        
        if (layoutGroup)
        {
            layoutGroup.DisableLayoutGroup();

            Transform t = card.transform;
            while(t.parent != layoutGroup.transform && t.parent != null) t = t.parent;

            t.SetAsLastSibling();
        }

        card.SetFocus(null, true, includeLoreTooltips, skipTooltipDelay);
    }

    /// <summary>
    /// Uses the character's prefab variant, or logs the missing art and falls back to
    /// defaultCharacterPrefab. It returns null if neither exists or if instantiation yields
    /// nothing. The instance is placed at the parent's origin, set up on the monster team with its
    /// details hidden, and then passed to AdjustCharacterPosition.
    /// </summary>
    public CharacterState InstantiateCharacter(CharacterData characterData, Transform parent, GameObject defaultCharacterPrefab = null, List<RimLight> rimLights = null, GameVFXManager vfxManager = null)
    {
        GameObject characterArtPrefab = null;
        if (characterData.HasCharacterPrefabVariant())
        {
            characterArtPrefab = characterData.GetCharacterPrefabVariant();
        }
        else
        {
            characterData.LogCharacterArtMissingError();
            if (defaultCharacterPrefab == null)
            {
                return null;
            }

            characterArtPrefab = defaultCharacterPrefab;
        }
        
        GameObject characterGO = assetLoadingManager.Instantiate(characterArtPrefab, parent, false);

        if (characterGO != null)
        {
            characterGO.transform.localPosition = Vector3.zero;
            CharacterState characterState = characterGO.GetComponent<CharacterState>();
            
            characterState.InitialSetup(new CharacterState.CharacterStateSetup(){characterData = characterData, characterTeam = Team.Type.Monsters, statusEffectManager = StatusEffectManager.Instance, vfxManager = vfxManager, characterSprite = CharacterData.GetSpriteFromCharacterPrefab(characterGO), soundManager = soundManager});
            
            var characterUI = characterState.GetCharacterUI();
            characterUI.HideDetails();
            characterUI.SetRimLights(rimLights);

            AdjustCharacterPosition(characterGO, characterState, parent);
            return characterState;
        }

        return null;
    }

    protected virtual void AdjustCharacterPosition(GameObject characterGO, CharacterState characterState, Transform parent)
    {
    }

    public virtual void NewProviderAvailable(IProvider newProvider)
    {
        // Maps whichever managers this provider supplies, then tries to register, which needs only
        // the screen manager.
        DepInjector.MapProvider<InputManager>(newProvider, ref inputManager);
        DepInjector.MapProvider<AssetLoadingManager>(newProvider, ref assetLoadingManager);
        DepInjector.MapProvider<SoundManager>(newProvider, ref soundManager);
        DepInjector.MapProvider<ScreenManager>(newProvider, ref screenManager);
        TryRegisterScreen();
    }

    public virtual void NewProviderFullyInstalled(IProvider newProvider)
    {
        // Initialization waits until a provider is fully installed.
        TryInitialize();
    }

    public virtual void ProviderRemoved(IProvider removeProvider)
    {
        // Unmaps managers but leaves the registered and initialized flags unchanged.
        DepInjector.UnmapProvider<InputManager>(removeProvider, ref inputManager);
        DepInjector.UnmapProvider<AssetLoadingManager>(removeProvider, ref assetLoadingManager);
        DepInjector.UnmapProvider<SoundManager>(removeProvider, ref soundManager);
        DepInjector.UnmapProvider<ScreenManager>(removeProvider, ref screenManager);
    }

    public void SetNavigationLayer(INavigationLayer layer)
    {
        AddNavigationLayer(layer, true);
    }

    public void PushNavigationLayer(INavigationLayer layer)
    {
        AddNavigationLayer(layer, false);
    }

    /// <summary>
    /// Caches the current selection on the outgoing top layer before changing the stack. Set mode
    /// replaces the whole stack; push mode moves an already present layer to the top instead of
    /// adding it twice. The new top layer then receives its default selectable, not a cached one.
    /// </summary>
    private void AddNavigationLayer(INavigationLayer layer, bool clearOtherLayers)
    {
        if (layer == null)
        {
            return;
        }
        
        CoreSignals.HideAllTooltips.Dispatch();

        // The screen is considered a layer at the bottom of the stack for caching purposes
        (navigationLayerStack.GetValueOrDefault(0) ?? this).PreviouslySelectedUI = InputManager.Inst.GetSelectedGameUIComponentInScene(gameObject.scene);

        if (clearOtherLayers)
        {
            navigationLayerStack.Clear();
            navigationLayerStack.Add(layer);
        }
        else
        {
            navigationLayerStack.Remove(layer);
            navigationLayerStack.Insert(0, layer);
        }
        
        RefreshNavigationLayers();

        if (InputManager.Inst.currentInputModeUsesNavigation && AllowUINavigation())
        {
            // Passing false selects the layer's default and ignores any cached selection.
            var selectableToSelect = GetUISelectableOnLayerChange(false);

            InputManager.Inst.SelectGameUIComponent(selectableToSelect, true, true);
        }
    }

    public void PopNavigationLayer(INavigationLayer layer)
    {
        // Only a layer that is actually in the stack is popped, so a repeated disable signal is
        // ignored.
        if (layer == null || !navigationLayerStack.Remove(layer))
        {
            return;
        }
        
        CoreSignals.HideAllTooltips.Dispatch();
        
        RefreshNavigationLayers();
            
        if (InputManager.Inst.currentInputModeUsesNavigation && AllowUINavigation())
        {
            // Passing true restores the cached selection from the new top layer, falling back
            // through lower layers and then the screen.
            var selectableToSelect = GetUISelectableOnLayerChange(true);
            
            if (selectableToSelect != null)
            {
                InputManager.Inst.SelectGameUIComponent(selectableToSelect, true, false);
            }
            else
            {
                // select first valid of screen
                screenManager?.SelectDefaultGameObject(true, false, false);
            }
            
            ResolveSelectedUI();
        }
    }

    /// <summary>
    /// A cached selection wins when restoring; otherwise the layer's default is used, and a null
    /// layer gives null.
    /// </summary>
    private IGameUIComponent GetUISelectableFromLayer(INavigationLayer layer, bool restorePrevious)
    {
        if (restorePrevious && layer != null && layer.PreviouslySelectedUI != null)
        {
            return layer.PreviouslySelectedUI;
        }

        if (layer == null)
        {
            return null;
        }

        return layer.GetDefaultGameUISelectable();
    }

    /// <summary>
    /// Searches from the top layer down and takes the first non-null result, then falls back to the
    /// screen itself. For example, if the top layer has neither a cache nor a default and the next
    /// layer has a default, that default is chosen.
    /// </summary>
    protected virtual IGameUIComponent GetUISelectableOnLayerChange(bool restorePrevious)
    {
        IGameUIComponent selectableForLayer = null;

        foreach (INavigationLayer layer in navigationLayerStack)
        {
            selectableForLayer = GetUISelectableFromLayer(layer, restorePrevious);

            if (selectableForLayer != null)
            {
                break;
            }
        }

        return selectableForLayer ?? GetUISelectableFromLayer(this, restorePrevious);
    }

    public virtual void SetLayerNavigatable(bool navigatable)
    {
        InputManager.ToggleSelectableNavigation(transform, navigatable);
    }

    private void HandleNavigationLayerEnabled(INavigationLayer layer)
    {
        PushNavigationLayer(layer);
    }

    private void HandleNavigationLayerDisabled(INavigationLayer layer)
    {
        PopNavigationLayer(layer);
    }

    private void HandleNavigationLayerUpdateSelectable(INavigationLayer layer, IGameUIComponent newSelectable)
    {
        // The selection follows a layer's update only if that layer is on top and navigation is
        // allowed.
        if (AllowUINavigation() && navigationLayerStack.GetValueOrDefault(0) == layer)
        {
            InputManager.Inst.SelectGameUIComponentIfNeeded(newSelectable);
        }
    }

    /// <summary>
    /// Clears the cached selections of child layers only, not the screen's own cache or that of
    /// pushed layers that are not children.
    /// </summary>
    protected void ResetNavigationLayers()
    {
        foreach(BaseNavigationLayer baseNavigationLayer in baseNavigationLayers)
        {
            baseNavigationLayer.PreviouslySelectedUI = null;
        }
    }
    
    protected virtual void ResolveSelectedUI(){}
}
