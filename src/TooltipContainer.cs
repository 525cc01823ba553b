/*
 * Shows a vertical stack of tooltip UI elements under one container transform, taking instances
 * from a static pool that all containers share and returning them when cleared. Callers add
 * tooltips through InstantiateTooltip and its wrappers, which skip duplicate ids and return null
 * in that case, or replace the whole set through ShowNewTooltip(s). UpdateLayoutAndPosition then
 * resets the scale, sizes the container to the widest tooltip and calls FitOnScreen, which shrinks
 * the container if it is too tall and shifts it back inside the screen. The pool is built in
 * Start, so tooltips can only be created once some container has started. Hide-all and
 * language-change signals clear every shown tooltip.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using LansaLix;
using LansaLix.Logging;

public class TooltipContainer : MonoBehaviour, IClient
{
    public static bool TraitSupportedInTooltips(string traitName)
    {
        // A case-sensitive membership test against the list below.
        return TraitsSupportedInTooltips.Contains(traitName);
    }

    /// <summary>
    /// Most entries use nameof, so they follow a rename of the trait class; "CardTraitRetain" is a
    /// plain string and does not.
    /// </summary>
    private static readonly List<string> TraitsSupportedInTooltips = new List<string>()
    {
        nameof(CardTraitExhaustState),
        nameof(CardTraitSelfPurge),
        nameof(CardTraitIgnoreArmor),
        nameof(CardTraitIntrinsicState),
        nameof(CardTraitMagneticState),
        nameof(CardTraitFreeze),
        nameof(CardTraitPermafrost),
        nameof(CardTraitSpellAffinity),
        nameof(CardTraitLimitedRange),
        nameof(CardTraitCorruptRestricted),
        "CardTraitRetain",
        nameof(CardTraitTreasure),
        nameof(CardTraitUnpurgable),
        nameof(CardTraitJuice),
        nameof(CardTraitStrongerMagicPower),
        nameof(CardTraitCorruptState),
        nameof(CardTraitCopyOnPlay),
    };
    
    [SerializeField] private GameObject tooltipsPrefab;
    [SerializeField] protected TooltipDesigner tooltipDesigner;
    /// <summary>
    /// Parent of the active tooltips; the canvas and the RectTransform used for layout are also
    /// looked up from it.
    /// </summary>
    [SerializeField] [UsedImplicitly] protected Transform tooltipsContainer;
    [SerializeField] private GameObject shadow;
    [SerializeField] private float horizontalPadding = 5f;
    
    protected SaveManager _saveManager;
    protected ScreenManager _screenManager;
    /// <summary>
    /// tooltipUIs and addedTooltipKeys are cleared together, but keys hold the id exactly as passed
    /// in, without the "_CardText" stripping.
    /// </summary>
    private List<TooltipUI> tooltipUIs = new List<TooltipUI>();
    private HashSet<string> addedTooltipKeys = new HashSet<string>();

    /// <summary>
    /// Multiplies horizontalPadding in UpdateLayout; it stays 1 unless a subclass calls
    /// UpdateLayoutDirection.
    /// </summary>
    private int layoutDirection = 1;
    /// <summary>
    /// These statics are shared by every container and outlive scenes, so the pool uses the
    /// tooltipsPrefab of whichever container starts first.
    /// </summary>
    private static bool poolInitialized = false;
    private static ObjectPoolPrefabs<TooltipUI> tooltipPool = null;
    private static Transform tooltipPoolContainer = null;
    
    protected virtual float defaultScale => 1f;

    private RectTransform _tooltipsContainerRectTransform;

    protected RectTransform tooltipsContainerRectTransform =>
        _tooltipsContainerRectTransform ??
        (_tooltipsContainerRectTransform = tooltipsContainer.GetComponent<RectTransform>());

    private Canvas _canvas;

    public Canvas canvas => _canvas ?? (_canvas = tooltipsContainer?.GetComponentInParent<Canvas>());

    protected virtual void Awake()
    {
        // Hides the shadow before any tooltip exists.
        ToggleShadow(show: false);
    }

    protected virtual void Start()
    {
        DepInjector.AddClient(this);

        if (!poolInitialized)
        {
            InitStaticPool();
        }
        
        CoreSignals.HideAllTooltips.AddListener(HandleHideAllTooltipsSignal);
        CoreSignals.LanguageChanged.AddListener(OnLanguageChanged);
    }

    protected virtual void OnDestroy()
    {
        DepInjector.RemoveClient(this);
        CoreSignals.HideAllTooltips.RemoveListener(HandleHideAllTooltipsSignal);
        CoreSignals.LanguageChanged.RemoveListener(OnLanguageChanged);
        // Returns held tooltips to the pool so they are not destroyed along with this object.
        ClearTooltipUIs();
    }
    
    private void InitStaticPool()
    {
        if (tooltipPoolContainer == null) {
            tooltipPoolContainer = new GameObject().transform;
            tooltipPoolContainer.gameObject.name = "TooltipPool";
            // The inactive parent keeps pooled tooltips hidden.
            tooltipPoolContainer.gameObject.SetActive(false); // Just to be safe
            // Survives scene loads to match the static pool's lifetime.
            DontDestroyOnLoad(tooltipPoolContainer);
        }
        
        if (tooltipPool == null)
        {
            tooltipPool = new ObjectPoolPrefabs<TooltipUI>(tooltipsPrefab.GetComponent<TooltipUI>(), tooltipPoolContainer);
        }

        poolInitialized = true;
    }

    public virtual void EnableTooltips()
    {
        if (transform.gameObject.activeSelf)
        {
            return;
        }
        
        transform.gameObject.SetActive(true);
    }

    public virtual void DisableTooltips()
    {
        ClearTooltipUIs();
        if (gameObject.activeSelf)
        {
            gameObject.SetActive(value: false);
        }
    }

    public void EnableLockedTooltip(int level)
    {
        // Clearing first also empties the keys, so the "Locked_{level}" id (for example
        // "Locked_3") cannot be rejected as a duplicate.
        ClearTooltipUIs();
        TooltipUI tooltipUi = InstantiateTooltip($"Locked_{level}", TooltipDesigner.TooltipDesignType.Default);
        string body = string.Format("CardLocked_TooltipText".Localize(), level);
        tooltipUi?.InitCardExplicitTooltip("CardLocked_TooltipTitle", body);
        EnableTooltips();
    }

    public int GetNumTooltipsDisplayed()
    {
        return tooltipUIs.Count;
    }

    public TooltipUI InstantiateTooltip(string tooltipId, TooltipDesigner.TooltipDesignType designType = TooltipDesigner.TooltipDesignType.Default, bool allowDuplicates = false)
    {
        // The "_CardText" suffix is stripped for the duplicate check: after "Foo" is added,
        // "Foo_CardText" is rejected, but after "Foo_CardText" is added, "Foo" is still accepted
        // because only the raw id is stored.
        string id = tooltipId?.Replace("_CardText", "");
        if ((addedTooltipKeys.Contains(tooltipId) || addedTooltipKeys.Contains(id)) && !allowDuplicates)
        {
            // Already has this tooltip and we don't allow duplicates
            return null;
        }
        
        // Null ids and ids containing "EmptyString" give null, so callers use ?. on the result.
        if (tooltipId == null || tooltipId.Contains("EmptyString"))
        {
            return null;
        }

        // Relies on the static pool that Start builds.
        TooltipUI tooltipUi = tooltipPool.Retrieve();

        tooltipUi.transform.SetParent(tooltipsContainer);

        tooltipUIs.Add(tooltipUi);
        addedTooltipKeys.Add(tooltipId);

        // The local transform is reset because a pooled instance keeps whatever it had when it was
        // released.
        Transform t = tooltipUi.GetComponent<RectTransform>();
        t.localScale = Vector3.one;
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        tooltipUi.ResetFont();
        
        TooltipDesigner.TooltipDesignData designData = tooltipDesigner.GetTooltipDesignData(designType);
        // Accessibility colours come out null until a SaveManager has been injected.
        tooltipUi.SetDesignData(designData, _saveManager?.GetPreferencesManager()?.GetAccessibilityColors());
        PreferencesManager.UIScaleMode scale = GetTooltipScale();
        tooltipUi.SetWidth(tooltipDesigner.GetWidth(designData, scale));
        tooltipUi.SetUIScale(scale);
        // The shadow is shown as soon as one tooltip exists and hidden again in ClearTooltipUIs.
        ToggleShadow(show: true);

        return tooltipUi;
    }

    protected virtual PreferencesManager.UIScaleMode GetTooltipScale()
    {
        return PreferencesManager.Instance.GetUIScaleMode();
    }

    public TooltipUI InstantiateTooltipTrigger(CharacterTriggerData characterTriggerData, StatusEffectManager statusEffectManager, bool allowDuplicates = false)
    {
        CharacterTriggerData.Trigger triggerType = characterTriggerData.GetTrigger();
        // Only AfterSpawnEnchant takes its design type from the status effect's display category,
        // and it ignores allowDuplicates; every other trigger uses the Trigger design.
        if (triggerType == CharacterTriggerData.Trigger.AfterSpawnEnchant)
        {
            return InstantiateTooltip(triggerType.ToString(), TooltipDesigner.GetTooltipDesignType(statusEffectManager.GetDisplayCategory(characterTriggerData)));
        }

        return InstantiateTooltipTrigger(triggerType.ToString(), allowDuplicates);
    }

    public TooltipUI InstantiateTooltipTrigger(string triggerName, bool allowDuplicates = false)
    {
        return InstantiateTooltip(triggerName, TooltipDesigner.TooltipDesignType.Trigger, allowDuplicates);
    }

    public TooltipUI InstantiateTooltipStatusEffect(string statusId, StatusEffectManager statusEffectManager)
    {
        var designType = TooltipDesigner.TooltipDesignType.Default;
        var data = statusEffectManager.GetStatusEffectDataById(statusId);
        // An unknown status id logs a warning and falls back to the Default design.
        if (data == null)
        {
            Log.Warning(LogGroups.Gameplay, $"Failed to find data for status with ID '{statusId}', using default tooltip design type");
        }
        else
        {
            designType = TooltipDesigner.GetTooltipDesignType(data.GetDisplayCategory());    
        }
        
        return InstantiateTooltip(statusId, designType);
    }

    public void SetPosition(Vector3 position)
    {
        tooltipsContainerRectTransform.position = position;
        // After the move, any part that falls outside the screen is pushed back in.
        FitOnScreen();
    }

    public void ShowNewTooltip(TooltipContent content)
    {
        ClearTooltipUIs();
        ShowTooltip(content);
        // Layout runs after all tooltips exist so that the widest one sets the container width.
        UpdateLayoutAndPosition();
    }

    public void ShowNewTooltips(List<TooltipContent> tooltips)
    {
        ClearTooltipUIs();

        // loops via index to prevent an "Collection was modified ..." exception if a new instance
        // of a TooltipProvider is created due to ShowTooltip
        for (int i = 0, imax = tooltips.Count; i < imax; i++)
        {
            var content = tooltips[i];
            ShowTooltip(content);
        }
        // Layout runs once, after the whole list has been added.
        UpdateLayoutAndPosition();
    }

    public void ShowTooltip(TooltipContent tooltipContent)
    {
        string id = tooltipContent.tooltipId;
        if (string.IsNullOrEmpty(id))
        {
            // With no id, the title is used as the key, or the body if the title is empty; for
            // example, title "" and body "X" give the key "X".
            id = string.IsNullOrEmpty(tooltipContent.title) ? tooltipContent.body : tooltipContent.title;
        }
        // A duplicate makes InstantiateTooltip return null, so this content is dropped without
        // notice.
        InstantiateTooltip(id, tooltipContent.designType)?.Set(tooltipContent.title, tooltipContent.body, tooltipContent.icon, tooltipContent.iconPosition);
    }

    public bool HasTooltip(string tooltipID)
    {
        // Matches the raw stored id only, with no "_CardText" stripping.
        return addedTooltipKeys?.Contains(tooltipID) ?? false;
    }

    public virtual void ClearTooltipUIs()
    {
        foreach (TooltipUI ui in tooltipUIs)
        {
            // Moved under the inactive pool parent so released tooltips disappear from view.
            ui.transform.SetParent(tooltipPoolContainer);
            tooltipPool.Release(ui);
        }

        tooltipUIs.Clear();
        addedTooltipKeys.Clear();
        ToggleShadow(show: false);
    }

    private void HandleHideAllTooltipsSignal()
    {
        ClearTooltipUIs();
    }

    protected void UpdateLayoutDirection(int direction = 1)
    {
        layoutDirection = direction;
    }

    protected virtual void UpdateLayoutAndPosition()
    {
        // Resetting to defaultScale matters because FitOnScreen only shrinks the container when
        // its scale still equals defaultScale.
        GameObjectUtil.SetScale(tooltipsContainer, defaultScale, defaultScale);
        UpdateLayout();
        FitOnScreen();
    }

    private void UpdateLayout()
    {
        float maxWidth = 0f;
        foreach (TooltipUI ui in tooltipUIs)
        {
            // Each tooltip gets horizontalPadding * layoutDirection, for example 5 * -1 = -5.
            GameObjectUtil.SetLocalPosition(ui.transform, horizontalPadding * layoutDirection);
            maxWidth = Mathf.Max(maxWidth, ui.width);
        }

        tooltipsContainerRectTransform.SetSizeWithCurrentAnchors(
            RectTransform.Axis.Horizontal,
            maxWidth);
        // Forces an immediate rebuild so the container's corners are current when FitOnScreen
        // reads them in the same frame.
        LayoutRebuilder.ForceRebuildLayoutImmediate(tooltipsContainerRectTransform);
    }

    private float GetMaxContainerHeight()
    {
        Camera camera = Camera.main;
        Vector3 topLeftPointInScreenSpace = new Vector3(0, Screen.height, camera.nearClipPlane);
        Vector3 bottomLeftPointInScreenSpace = new Vector3(0, 0, camera.nearClipPlane);
        if (canvas.rootCanvas.worldCamera != null)
        {
            topLeftPointInScreenSpace = canvas.rootCanvas.worldCamera.WorldToScreenPoint(camera.ScreenToWorldPoint(topLeftPointInScreenSpace));
            bottomLeftPointInScreenSpace = canvas.rootCanvas.worldCamera.WorldToScreenPoint(camera.ScreenToWorldPoint(bottomLeftPointInScreenSpace));
        }
        return topLeftPointInScreenSpace.y - bottomLeftPointInScreenSpace.y;
    }

    protected void FitOnScreen()
    {
        Vector3[] corners = new Vector3[4];
        tooltipsContainerRectTransform.GetWorldCorners(corners);
        // GetWorldCorners fills the corners clockwise from the bottom-left, so index 0 is the
        // bottom-left corner and index 2 the top-right.
        var minCorner = corners[0];
        var maxCorner = corners[2];
        var camera = canvas?.worldCamera;
        // With a canvas camera the corners are converted to screen pixels so they can be compared
        // with Screen.width and Screen.height.
        if (camera)
        {
            minCorner = camera.WorldToScreenPoint(minCorner);
            maxCorner = camera.WorldToScreenPoint(maxCorner);
        }
        
        float verticalLimit = Screen.height;
        // Space taken by the HUD is removed from the usable height.
        verticalLimit -= GetTopOffset();
        float size = maxCorner.y - minCorner.y;
        // Shrinks once and re-runs on the new corners, for example a limit of 900 and a height of
        // 1200 give a scale of 0.75, unless MinimumScale is larger; the new scale no longer equals
        // defaultScale, so the second pass only shifts.
        if (tooltipsContainer.localScale.x == defaultScale && size > verticalLimit)
        {
            float fitScale = Mathf.Max(verticalLimit / size,
                tooltipDesigner.MinimumScale);
            GameObjectUtil.SetScale(tooltipsContainer, fitScale, fitScale);
            FitOnScreen();
            return;
        }

        Vector3 amount = new Vector3(
            GetCorrection(minCorner.x, maxCorner.x, Screen.width),
            GetCorrection(minCorner.y, maxCorner.y, verticalLimit));
        if (camera)
        {
            // The shift is applied in screen space and converted back to world space.
            var newTooltipScreenPoint = camera.WorldToScreenPoint(tooltipsContainerRectTransform.position);
            newTooltipScreenPoint += amount;
            tooltipsContainerRectTransform.position = camera.ScreenToWorldPoint(newTooltipScreenPoint);
        }
        else
        {
            // Without a camera the correction values are applied to the position directly.
            GameObjectUtil.AdjustPosition(tooltipsContainerRectTransform, amount.x, amount.y);
        }
    }

    protected virtual float GetTopOffset()
    {
        // Gives 0 until a ScreenManager is injected, and also when no Hud screen is found.
        if (_screenManager != null && _screenManager.IsObjectUnderHud(gameObject))
        {
            return (_screenManager.GetScreen(ScreenName.Hud) as Hud)?.GetHudScreenHeight() ?? 0f;
        }

        return 0f;
    }

    private static float GetCorrection(float min, float max, float limit)
    {
        // Overflow past the limit takes priority: min 100, max 1100, limit 1000 gives -100.
        if (max > limit)
        {
            return limit - max;
        }

        if (min < 0f)
        {
            // A negative min moves the container right, but not past the limit: min -50, max 400,
            // limit 1000 gives min(50, 600) = 50.
            return Mathf.Min(-min, limit - max);
        }

        return 0f;
    }

    protected virtual void OnLanguageChanged()
    {
        // Drops tooltips whose text was localized in the previous language.
        ClearTooltipUIs();
    }

    protected void ToggleShadow(bool show)
    {
        // OrNull means a missing shadow reference is simply skipped.
        shadow.OrNull()?.SetActive(show);
    }

    public virtual void NewProviderAvailable(IProvider newProvider)
    {
        // The managers stay null until matching providers arrive, and the code that reads them
        // allows for that.
        DepInjector.MapProvider(newProvider, ref _saveManager);
        DepInjector.MapProvider(newProvider, ref _screenManager);
    }

    public void ProviderRemoved(IProvider removeProvider)
    {
    }

    public void NewProviderFullyInstalled(IProvider newProvider)
    {
    }
}
