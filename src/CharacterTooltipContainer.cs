/*
 * Builds and positions the hover tooltip stack for a character in combat. The stack is a title of
 * the name plus capacity pips, a subtype line, special abilities, visible status effects, triggers
 * with their effects, room modifiers, spawner card triggers and optional lore. Tooltips come from
 * pointer input on a spawn point or from the static CharacterTooltipSignal, where a null payload
 * hides them. NewProviderAvailable receives the dependencies and subscribes to combat phase, kill
 * cam and camera motion signals, which update the flags read by ShouldEnableTooltips.
 * EnableTooltips positions the panel from _cachedCharacterState, so SetCharacter must set that
 * state first.
 */
using System;
using LansaLix;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine.EventSystems;

public sealed class CharacterTooltipContainer : TooltipContainer
{
    [Header("Character Tooltips")]
    [SerializeField] private CameraControls gameCamera;
    /// <summary>
    /// Depth written into the anchor's world position before it is projected to the screen.
    /// </summary>
    [SerializeField] private float tooltipZPos;
    /// <summary>
    /// Offsets are in canvas units; UpdateTooltipsPosition multiplies them by the canvas
    /// scaleFactor before adding them in screen pixels, and outer train bosses use
    /// outerBossTooltipOffset instead.
    /// </summary>
    [SerializeField] private Vector3 tooltipOffset;
    [SerializeField] private Vector3 outerBossTooltipOffset;
    
    private StatusEffectManager _statusEffectManager;
    private CombatManager _combatManager;
    private RelicManager _relicManager;
    private RoomUI _roomUI;
    private Canvas _parentCanvas;
    private CardSelectionBehaviour _cardSelectionBehaviour;
    /// <summary>
    /// The character whose tooltips are shown; EnableTooltips reads it for positioning and
    /// DisableTooltips clears it to null.
    /// </summary>
    private CharacterState _cachedCharacterState;
    
    private bool _cameraInMotion;
    private bool _killCamEnabled;

    /// <summary>
    /// A single static builder shared by every instance; SetCharacter clears it before building the
    /// title and again before building the subtitle.
    /// </summary>
    private static StringBuilder _stringBuilder = new StringBuilder(30);
    public static Signal<CharacterState> CharacterTooltipSignal = new Signal<CharacterState>();

    private InputManager inputManager;
    
    /// <summary>
    /// The last phase received from combatPhaseSignal; ShouldEnableTooltips only allows Placement
    /// and MonsterTurn.
    /// </summary>
    private CombatManager.Phase _currentPhase;
    private const string PYRE_EXPLAINER_KEY = "Character_Pyre_Tooltip";
    
    private void Start()
    {
        base.Start();
        // The parent canvas supplies the scaleFactor and worldCamera that UpdateTooltipsPosition
        // uses.
        _parentCanvas = GetComponentInParent<Canvas>();
        CharacterTooltipSignal.AddListener(HandleCharacterTooltipSignal);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // The null-conditional calls are needed because _combatManager is only set once a provider
        // supplies it.
        _combatManager?.combatPhaseSignal.RemoveListener(HandleCombatPhaseSignal);
        _combatManager?.killCamEnabledSignal.RemoveListener(HandleKillCamStarted);
        _combatManager?.killCamFinishedSignal.RemoveListener(HandleKillCamEnded);
        CharacterTooltipSignal.RemoveListener(HandleCharacterTooltipSignal);
    }

    public void Setup(InputManager setInputManager)
    {
        inputManager = setInputManager;
    }

    public void ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI,
        InputManager.Controls triggeredMappingID)
    {
        InputManager.Controls mappingID = (InputManager.Controls) mapping.GetID();
        switch (mappingID)
        {
            case InputManager.Controls.PointerEnter:
                SpawnPointUI clickedUI = triggeredUI.GetUISubComponent<SpawnPointUI>();
                // A hover shows tooltips only when every gate in ShouldEnableTooltips passes and
                // the spawn point holds a character; both checks rely on the types' implicit bool
                // conversion.
                if (clickedUI && ShouldEnableTooltips(clickedUI.GetParentRoom().GetRoomIndex()) &&
                    clickedUI.GetParentSpawnPoint().GetCharacterState())
                {
                    SetCharacter(clickedUI.GetParentSpawnPoint().GetCharacterState());
                }

                break;
            case InputManager.Controls.PointerExit:
                SpawnPointUI unhoveredSpawnPoint = triggeredUI.GetUISubComponent<SpawnPointUI>();
                // Leaving an occupied spawn point hides tooltips without consulting the gates.
                if (unhoveredSpawnPoint != null && unhoveredSpawnPoint.GetParentSpawnPoint().GetCharacterState() != null)
                {
                    DisableTooltips();
                }

                break;
        }
    }

    private void HandleCharacterTooltipSignal(CharacterState characterState)
    {
        if (characterState == null)
        {
            DisableTooltips();
            return;
        }
        
        SetCharacter(characterState);
    }

    /// <summary>
    /// Appends one Capacity sprite tag per unit of capacity, so 3 gives three tags and 0 or a
    /// negative value gives none.
    /// </summary>
    public static void AppendCapacityPips(StringBuilder stringBuilder, int capacity)
    {
        for (int i = 0; i < capacity; i++)
        {
            stringBuilder.Append("<sprite name=\"Capacity\">");
        }
    }
    
    /// <summary>
    /// Clears the previous tooltip UIs and rebuilds the whole list. With enableTooltips false the
    /// content is still built, but EnableTooltips is skipped, so the panel is neither positioned
    /// nor given the examine cursor.
    /// </summary>
    private void SetCharacter(CharacterState characterState, bool enableTooltips = true)
    {
        ClearTooltipUIs();
        _cachedCharacterState = characterState;
        _stringBuilder.Clear();
        // Title example: a size 2 monster gives its name, the localized separator and two pip
        // sprites; heroes and the pyre heart get only the name and separator.
        _stringBuilder.Append(characterState.GetName());
        _stringBuilder.Append("TextFormat_SpaceBetweenItems".Localize());
        if (characterState.GetTeamType() == Team.Type.Monsters && !characterState.IsPyreHeart())
        {
            AppendCapacityPips(_stringBuilder, characterState.GetSize());
        }
        string title = _stringBuilder.ToString();
        // The builder is reused for the subtitle, so non-monsters end up with an empty body
        // string.
        _stringBuilder.Clear();
        if (characterState.GetTeamType() == Team.Type.Monsters)
        {
            CharacterData.GetLocalizedSubtypes(characterState.GetSubtypes(), _stringBuilder, true);
        }
        TooltipContent tooltip = new TooltipContent(title, _stringBuilder.ToString());
        ShowTooltip(tooltip);
        AddSpecialAbilityTooltips(characterState);
        
        characterState.GetStatusEffects(out List<CharacterState.StatusEffectStack> statuses, false);

        foreach (var state in statuses)
        {
            // Only statuses accepted by ShouldShowTooltipOnCharacter get a tooltip; a null result
            // from the instantiate call is tolerated by the null-conditional.
            if (StatusEffectManager.ShouldShowTooltipOnCharacter(state.State.GetStatusId(), characterState))
            {
                var statusEffectUI = InstantiateTooltipStatusEffect(state.State.GetStatusId(), _statusEffectManager);
                statusEffectUI?.InitStatusEffectCharacter(state.State, state.Count, _statusEffectManager, characterState);
            }
        }

        // Triggers are listed from highest to lowest tooltipPriority, and each shown trigger is
        // followed by one effect tooltip and one room target tip attempt per effect.
        foreach (CharacterTriggerState trigger in characterState.GetTriggers().OrderByDescending((t) => t.tooltipPriority))
        {
            if (!trigger.ShouldDisplayOnCharacterTooltips())
                continue;
            
            var tooltipUI = InstantiateTooltipTrigger(trigger.GetTriggerData(), _statusEffectManager);
            tooltipUI?.InitCharacterTriggerOnCharacter(characterState, trigger, _statusEffectManager, _relicManager, _saveManager);
            
            var effectStates = trigger.GetEffects();
            for (int i = 0; i < effectStates.Count; i++)
            {
                CardTooltipContainer.AddTooltipsCardEffect(this, effectStates[i], TooltipUI.TitleStyle.Inline, null);
                CardTooltipContainer.TryAddRoomTargetTip(this, effectStates[i], onUnit: true);
            }
        }

        var modifiers = characterState.GetRoomStateModifiers();
        for (int i = 0; i < modifiers.Count; i++)
        {
            // A modifier tooltip is keyed by the modifier's runtime class name, and the same name
            // looks up any linked status effect and room target tip.
            var roomStateModifierUI = InstantiateTooltip(modifiers[i].GetType().Name, designType: TooltipDesigner.TooltipDesignType.Persistent);
            roomStateModifierUI?.InitRoomModifierOnCharacter(modifiers[i], characterState, _statusEffectManager);
            // The extra keyword tooltip appears only when the modifier supplies a non-empty title
            // key.
            if (modifiers[i].GetExtraTooltipTitleKey() != string.Empty)
            {
                var explicitTooltip = InstantiateTooltip(modifiers[i].GetExtraTooltipTitleKey(), designType: TooltipDesigner.TooltipDesignType.Keyword);
                explicitTooltip?.InitCardExplicitTooltip(modifiers[i].GetExtraTooltipTitleKey(), modifiers[i].GetExtraTooltipBodyKey());
            }

            if (CardTooltipContainer.RoomModsWithStatusEffectTooltip.TryGetValue(modifiers[i].GetType().Name, out string statusEffect))
            {
                var statusUI = InstantiateTooltipStatusEffect(statusEffect, _statusEffectManager);
                statusUI?.InitStatusEffect(statusEffect, _statusEffectManager, TooltipUI.TitleStyle.Inline);
            }

            CardTooltipContainer.TryAddRoomTargetTip(this, modifiers[i].GetType().Name);
        }

        CardState spawnerCard = characterState.GetSpawnerCard();
        if (spawnerCard != null)
        {
            var triggers = spawnerCard.GetTriggers();
            foreach (CardTriggerEffectState cardTrigger in triggers)
            {
                // Spawner card triggers are keyed by the trigger value's name and requested with
                // allowDuplicates set to false.
                var triggerUI = InstantiateTooltipTrigger(cardTrigger.GetTrigger().ToString(), allowDuplicates: false);
                triggerUI?.InitCardTrigger(cardTrigger, true);
            }
        }

        // Lore entries appear only when the preference is on; they have no title and use the
        // LoreHerzal design.
        if (PreferencesManager.Instance.LoreTooltipsEnabled)
        {
            var loreTooltipKeys = characterState.GetCharacterLoreTooltipKeys();
            foreach (var loreTooltipKey in loreTooltipKeys)
            {
                ShowTooltip(new TooltipContent(null, loreTooltipKey.Localize(),
                    TooltipDesigner.TooltipDesignType.LoreHerzal));
            }
        }

        if (enableTooltips)
        {
            EnableTooltips();
        }
    }

    /// <summary>
    /// Pivot x is 1 for an outer train boss, so the panel extends left of the anchor, and 0
    /// otherwise, so it extends right. The anchor goes from world to screen through the game
    /// camera, then the offset is added, then it goes back to world through the canvas camera. For
    /// example, an offset of (20,0,0) at scaleFactor 1.5 moves the panel 30 pixels. characterState
    /// must be non-null and have a character UI.
    /// </summary>
    private void UpdateTooltipsPosition(CharacterState characterState)
    {
        tooltipsContainerRectTransform.pivot =
            new Vector2(characterState.IsOuterTrainBoss() ? 1 : 0, 1f);
        Vector3 tooltipWorldPosition = characterState.GetCharacterUI().GetTooltipsAnchor().position;
        tooltipWorldPosition.z = tooltipZPos;
        Vector3 tooltipScreenPosition = gameCamera.mainCamera.WorldToScreenPoint(tooltipWorldPosition);
        
        if (characterState.IsOuterTrainBoss())
            tooltipScreenPosition += outerBossTooltipOffset * _parentCanvas.scaleFactor;
        
        else
            tooltipScreenPosition += tooltipOffset * _parentCanvas.scaleFactor;

        Vector3 tooltipUIWorldPosition = _parentCanvas.worldCamera.ScreenToWorldPoint(tooltipScreenPosition);
        tooltipsContainerRectTransform.position = tooltipUIWorldPosition;
    }

    private void AddSpecialAbilityTooltips(CharacterState characterState)
    {
        var healerCardEffect = characterState.GetHealerEffect();
        if (healerCardEffect != null)
        {
            var healerAbilityTooltip =
                InstantiateTooltip(healerCardEffect.GetCardEffect().GetType().Name, designType: TooltipDesigner.TooltipDesignType.Default);
            healerAbilityTooltip?.InitCharacterAbility(healerCardEffect, _statusEffectManager);
        }

        if (characterState.IsPyreHeart())
        {
            var pyreTooltip =
                InstantiateTooltip(PYRE_EXPLAINER_KEY, designType: TooltipDesigner.TooltipDesignType.Default);
            pyreTooltip?.InitCardExplicitTooltip(null, PYRE_EXPLAINER_KEY);
        }
    }

    /// <summary>
    /// All five gates must pass: no card selected, a placement or monster turn phase, the unit in
    /// the selected room, a still camera and no kill cam.
    /// </summary>
    private bool ShouldEnableTooltips(int unitRoom)
    {
        if (_cardSelectionBehaviour != null && _cardSelectionBehaviour.IsCardSelected())            //Dont show tooltips when selecting a card
        {
            return false;
        }

        if (_currentPhase != CombatManager.Phase.Placement && _currentPhase != CombatManager.Phase.MonsterTurn)        //Only show tooltips during placement or the monster turn
        {
            return false;
        }

        if (unitRoom != _roomUI.GetSelectedRoom())                                                                  //Only show tooltips for the currently selected room
        {
            return false;
        }

        if (_cameraInMotion)                                                                                        //Dont show tooltips when camera is moving
        {
            return false;
        }

        if (_killCamEnabled)                                                                                        //Dont show tooltips when kill cam is happening
        {
            return false;
        }

        return true;
    }
    
    /// <summary>
    /// A phase change can only hide tooltips, never show them; it rechecks the gates against the
    /// currently selected room.
    /// </summary>
    private void HandleCombatPhaseSignal(CombatManager.Phase phase)
    {
        _currentPhase = phase;
        if (!ShouldEnableTooltips(_roomUI.GetSelectedRoom()))
        {
            DisableTooltips();
        }
    }
    

    private void HandleKillCamStarted()
    {
        DisableTooltips();
        _killCamEnabled = true;
    }

    private void HandleKillCamEnded()
    {
        _killCamEnabled = false;
    }

    private void HandleOnCameraMotionBegin()
    {
        DisableTooltips();
        _cameraInMotion = true;
    }

    /// <summary>
    /// The motion flag is cleared first so that the gate check passes; the spawn point under the
    /// mouse is then rechecked so tooltips return without a new pointer-enter event.
    /// </summary>
    private void HandleOnCameraMotionComplete()
    {
        _cameraInMotion = false;
        SpawnPointUI hoveredUI = CoreInput.GetUIComponentAtScreenPos<SpawnPointUI>(Input.mousePosition);                 //Check if player has a spawnpointUI hovered after camera movement
        if (hoveredUI != null && ShouldEnableTooltips(hoveredUI.GetParentRoom().GetRoomIndex()) && 
            hoveredUI.GetParentSpawnPoint().GetCharacterState() != null)
        {
            SetCharacter(hoveredUI.GetParentSpawnPoint().GetCharacterState());
        }
    }

    /// <summary>
    /// Base enabling runs first, then the position is taken from the cached character and the
    /// layout is updated; the examine cursor is applied only if at least one tooltip is displayed.
    /// </summary>
    public override void EnableTooltips()
    {
        base.EnableTooltips();
        UpdateTooltipsPosition(_cachedCharacterState);
        UpdateLayoutAndPosition();
        if (GetNumTooltipsDisplayed() > 0) inputManager.ApplyCursorStyle(InputManager.CursorStyle.Examine);
    }

    /// <summary>
    /// The cursor style is removed before the base disable runs, while the count still reflects the
    /// displayed tooltips, so each examine cursor applied in EnableTooltips is matched by one
    /// removal.
    /// </summary>
    public override void DisableTooltips()
    {
        _cachedCharacterState = null;
        if (GetNumTooltipsDisplayed() > 0) inputManager.RemoveCursorStyle();
        base.DisableTooltips();
    }

    /// <summary>
    /// Each new provider is tried against every dependency field; signal subscriptions are added
    /// only when MapProvider returns true for that field.
    /// </summary>
    public override void NewProviderAvailable(IProvider newProvider)
    {
        base.NewProviderAvailable(newProvider);
        if (DepInjector.MapProvider(newProvider, ref _combatManager))
        {
            _combatManager.combatPhaseSignal.AddListener(HandleCombatPhaseSignal);
            _combatManager.killCamEnabledSignal.AddListener(HandleKillCamStarted);
            _combatManager.killCamFinishedSignal.AddListener(HandleKillCamEnded);
        }
        
        DepInjector.MapProvider(newProvider, ref _relicManager);
        
        if (DepInjector.MapProvider(newProvider, ref _roomUI))
        {
            _roomUI._onCameraMotionBeginSignal.AddListener(HandleOnCameraMotionBegin);
            _roomUI._onCameraMotionCompleteSignal.AddListener(HandleOnCameraMotionComplete);
        }
        
        DepInjector.MapProvider(newProvider, ref _statusEffectManager);
        DepInjector.MapProvider(newProvider, ref _cardSelectionBehaviour);
    }
}
