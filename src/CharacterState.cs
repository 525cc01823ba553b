public sealed class CharacterState : UnityEngine.MonoBehaviour
{
  public const int NoHealthFloor = 0;
  public const int HealthFloor = 1;
  /// <summary>
  /// Matches the 99999 cap that StateInformation applies whenever MaxHp or Hp is assigned.
  /// </summary>
  public const int HealthCeiling = 99999;
  public const int AttackDamageFloor = 0;
  public const int StatusEffectStacksFloor = 0;
  /// <summary>
  /// Matches the 9999 cap that StatusEffectStack.Count applies to stackable effects; a
  /// non-stackable effect is capped at 1 instead.
  /// </summary>
  public const int StatusEffectStacksCeiling = 9999;
  public const int MovementSpeedFloor = 0;
  /// <summary>
  /// Same 0.1 second value that MoveUpDownTrain uses for its sprite fade out and fade in, before
  /// scaling by its speed multiplier.
  /// </summary>
  public const float AscensionFadeoutDuration = 0.1f;
  /// <summary>
  /// RemoveStatusEffect treats a numStacks of -1 as "set the count to 0" rather than subtracting,
  /// and AddImmunity relies on that to strip an effect completely.
  /// </summary>
  public const int RemoveAllStatusEffectsFlag = -1;
  public const char TeamEnemyMarker = 'E';
  public const char TeamPlayerMarker = 'P';
  public const float SlackMessageWindowDuration = 120f;
  public const int SlackMessageMaxNumSentInWindow = 1;
  /// <summary>
  /// Dispatched with false for both killer and victim when a boss, miniboss or pyre heart dies in
  /// CheckForDeath, and with true when RemoveCharacter takes the unit off the active list.
  /// </summary>
  public LansaLix.Signal<bool> ChatterClearedSignal = new LansaLix.Signal<bool>();
  [UnityEngine.SerializeField]
  private CharacterUI charUI;
  /// <summary>
  /// Status ids that AddStatusEffect refuses unless overrideImmunity is set. IsImmune compares with
  /// Equals, so an entry only matches an id with the same exact spelling and casing.
  /// </summary>
  private System.Collections.Generic.List<string> statusEffectImmunities = new System.Collections.Generic.List<string>();
  /// <summary>
  /// Built by reflection in AddNewCharacterRoomModifierState from character data and card upgrades;
  /// OnOtherCharacterSpawned runs the spawn-aware ones when another unit arrives in the same room.
  /// </summary>
  private System.Collections.Generic.List<IRoomStateModifier> roomStateModifiers = new System.Collections.Generic.List<IRoomStateModifier>();
  private bool _temporaryPreviewsEnabled;
  /// <summary>
  /// The committed state. _previewStateInformation is a deep copy taken by EnableCombatPreviews,
  /// and _temporaryStateInformation is one taken when TemporaryPreviewsEnabled turns on;
  /// PrimaryStateInformation decides which of the three the rest of the class reads and writes.
  /// </summary>
  private CharacterState.StateInformation _primaryStateInformation;
  private CharacterState.StateInformation _previewStateInformation;
  private CharacterState.StateInformation _temporaryStateInformation;
  private UnityEngine.Sprite sprite;
  private UnityEngine.RuntimeAnimatorController animationController;
  private CharacterDeathVFX.Type deathType;
  private bool isOuterTrainBoss;
  private bool isHellforgedBoss;
  private BossState.AttackPhase validBossAttackPhase;
  private bool isMiniboss;
  private bool isPyreHeart;
  private bool blockVisualSizeIncrease;
  private bool isClone;
  private LansaLix.BossAnchor anchor;
  private StatusEffectStackData[] startingStatusEffects;
  /// <summary>
  /// Set by SetAdditionalInformationHidden (RemoveCharacter sets it to true); ShouldShowInfo hides
  /// stats and status icons while it is true.
  /// </summary>
  private bool additionalInfoHidden;
  private System.Collections.Generic.List<CharacterTriggerState> triggers;
  private System.Collections.Generic.List<SubtypeData> subtypes;
  private BossState bossState;
  private CharacterChatterData characterChatterData;
  private CharacterState.Variant characterVariant;
  private string characterNameKey;
  private System.Collections.Generic.List<string> characterLoreTooltipKeys;
  private LansaLix.Audio.CoreSoundEffectData soundEffectData;
  private Team.Type teamType;
  /// <summary>
  /// Advances only forward through None, BeginDestroy, InRemoveList and Destroyed;
  /// SetDestroyedState asserts each new value is larger than the current one.
  /// </summary>
  private CharacterState.DestroyedState destroyedState;
  /// <summary>
  /// While true, AssertNotDestroyed accepts calls made in the InRemoveList stage. Attacking turns
  /// it on around the OnAttacking trigger so a dying attacker can still be queried.
  /// </summary>
  private bool allowDestroyedAccess;
  private ICharacterManager characterManager;
  private CombatManager combatManager;
  private PreferencesManager preferencesManager;
  private StatusEffectManager statusEffectManager;
  private RelicManager relicManager;
  private SoundManager soundManager;
  private LansaLix.CameraControls gameCamera;
  private PopupNotificationManager popupNotificationManager;
  private RoomManager roomManager;
  private LansaLix.GameVFXManager vfxManager;
  private LansaLix.SceneVFXManager sceneVfxManager;
  /// <summary>
  /// The card that created this unit, or null. Its permanent and temporary modifiers feed attack,
  /// HP, size, triggers, room modifiers and starting status effects during setup.
  /// </summary>
  private CardState spawnerCard;
  private CharacterData characterData;
  /// <summary>
  /// Only set by MarkAsHellforgedVariant; it supplies the name key, chatter and lore keys for the
  /// variant.
  /// </summary>
  private CharacterData originalCharacterData;
  public static int slackMessageNumSent;
  public static float slackMessageSentTime = float.NegativeInfinity;
  /// <summary>
  /// Shared static buffer for ApplyDamage; it is cleared per hit and then replaced by the list
  /// GetStatusEffects hands back through its out parameter.
  /// </summary>
  private static System.Collections.Generic.List<CharacterState.StatusEffectStack> attackerStatusEffectStacks = new System.Collections.Generic.List<CharacterState.StatusEffectStack>();
  /// <summary>
  /// Captured once in InitialSetup from ToString so AssertNotDestroyed can name the unit in its
  /// error message.
  /// </summary>
  private string debugName = string.Empty;
  /// <summary>
  /// Scratch map reused by ClearStatusEffects: status id to number of stacks to remove. It is
  /// filled in a first pass and emptied at the end of each call.
  /// </summary>
  private System.Collections.Generic.Dictionary<string, int> toRemoveStatusEffects = new System.Collections.Generic.Dictionary<string, int>();
  private System.Collections.Generic.List<CardEffectState> effectsToFireCache = new System.Collections.Generic.List<CardEffectState>();
  /// <summary>
  /// When set through SetOverrideTimingAndBalanceData, ActiveTiming and GetBalanceData use these
  /// instead of the combat manager's values.
  /// </summary>
  private BalanceData.TimingData overrideTimingData;
  private BalanceData overrideBalanceData;
  /// <summary>
  /// Refilled by GetFirstVFXPosition on each call; the starting capacity of 6 only avoids early
  /// growth.
  /// </summary>
  private System.Collections.Generic.List<UnityEngine.Vector3> vfxPositionsCache = new System.Collections.Generic.List<UnityEngine.Vector3>(6);
  /// <summary>
  /// Makes PlayDeathAnimation run its animation, sound and music update once per unit; later calls
  /// get an empty token.
  /// </summary>
  private bool hasPlayedDeathAnimation;
  /// <summary>
  /// Current movement state, done count and pending done callbacks; every DoMovement method and
  /// every MovementDoneToken read it.
  /// </summary>
  private CharacterState.MovementStateCur movementStateCur = new CharacterState.MovementStateCur();
  /// <summary>
  /// Runs the active InnerSetWorldPosition coroutine; null or not running means IsMovementDone is
  /// true.
  /// </summary>
  private LansaLix.CoroutineController movementCoroutineController;
  /// <summary>
  /// At most one pending move. SetWorldPosition overwrites it while a move is animating, and
  /// InnerSetWorldPosition starts it after the current move finishes.
  /// </summary>
  private CharacterState.QueuedWorldMovementData queuedWorldMovementData;
  /// <summary>
  /// Triggers whose firing is counted in the TriggerFired run stat by FireTriggers, and only for
  /// monster-team units outside preview mode.
  /// </summary>
  private readonly CharacterTriggerData.Trigger[] runStatsTriggersTracked = new CharacterTriggerData.Trigger[9]{
    CharacterTriggerData.Trigger.OnSpawn,
    CharacterTriggerData.Trigger.PostCombat,
    CharacterTriggerData.Trigger.OnHeal,
    CharacterTriggerData.Trigger.CardSpellPlayed,
    CharacterTriggerData.Trigger.OnDeath,
    CharacterTriggerData.Trigger.OnKill,
    CharacterTriggerData.Trigger.OnAnyUnitDeathOnFloor,
    CharacterTriggerData.Trigger.OnFeed,
    CharacterTriggerData.Trigger.OnEaten
  };

  /// <summary>
  /// Derived from the hero ascension pause; for example a pause of 0.7 seconds gives 0.7 / 3.5 =
  /// 0.2 seconds per leg of MoveUpDownTrain. With no timing data the duration is 0.
  /// </summary>
  public float AscensionMoveDuration => (this.ActiveTiming?.HeroAscensionPause ?? 0.0f) / 3.5f;

  /// <summary>
  /// When true, PrimaryStateInformation returns the preview copy, and sounds, notifications,
  /// signals and world movement are mostly skipped so a simulated action leaves no visible trace.
  /// </summary>
  public bool PreviewMode { get; set; }

  /// <summary>
  /// Turns on a throwaway copy of state for hypothetical calculations such as
  /// GetDamageToTargetAssumingHpArmor; while on, PrimaryStateInformation returns the temporary copy
  /// before checking PreviewMode.
  /// </summary>
  public bool TemporaryPreviewsEnabled
  {
    get => this._temporaryPreviewsEnabled;
    set
    {
      // Copies whatever PrimaryStateInformation returns at this moment, which is the preview copy
      // if PreviewMode is already on, because the enabled flag is still false here.
      if (value)
        this._temporaryStateInformation = this.PrimaryStateInformation.DeepCopy();
      this._temporaryPreviewsEnabled = value;
      // Both enabling and disabling overwrite PreviewMode, so turning temporary previews off also
      // ends any regular preview.
      this.PreviewMode = value;
      SpawnPoint primarySpawnPoint = this._primaryStateInformation.spawnPoint;
      SpawnPoint temporarySpawnPoint = this._temporaryStateInformation.spawnPoint;
      // When disabling, the flag is already false so PrimaryStateInformation is the committed
      // state again; a spawn point changed only in the temporary copy is undone by re-registering
      // the committed one.
      if (value || (object) primarySpawnPoint == (object) temporarySpawnPoint)
        return;
      // Re-sets the committed spawn point without animation; the position is only moved when the
      // owning room has no character spawning point.
      this.SetSpawnPoint(primarySpawnPoint, false, !primarySpawnPoint.GetRoomOwner().HasSpawningCharacterPoint());
    }
  }

  public bool SpawnedInPreviewMode { get; private set; }

  /// <summary>
  /// Selection order is temporary copy, then preview copy, then committed state. Most setters below
  /// write through this property, so during a preview they change only the copy.
  /// </summary>
  private CharacterState.StateInformation PrimaryStateInformation
  {
    get
    {
      if (this.TemporaryPreviewsEnabled)
        return this._temporaryStateInformation;
      return this.PreviewMode ? this._previewStateInformation : this._primaryStateInformation;
    }
  }

  /// <summary>
  /// Stops any tweens still running on this transform so they do not touch a destroyed object.
  /// </summary>
  private void OnDestroy() => this.KillTweens();

  /// <summary>
  /// Wires the managers, builds the committed state from the character data and fills triggers,
  /// subtypes, room modifiers and the boss state. It positions nothing; Setup calls this first and
  /// then places the unit.
  /// </summary>
  public void InitialSetup(CharacterState.CharacterStateSetup setup)
  {
    LansaLix.Logging.Log.Verbose(LansaLix.Logging.LogGroups.Gameplay, "Running CharacterState.Setup for " + setup.characterData.GetAssetKey());
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    this.characterManager = setup.characterManager;
    this.combatManager = setup.combatManager;
    this.preferencesManager = setup.preferencesManager;
    this.statusEffectManager = setup.statusEffectManager;
    this.relicManager = setup.relicManager;
    this.soundManager = setup.soundManager;
    this.gameCamera = setup.gameCamera;
    this.popupNotificationManager = setup.popupNotificationManager;
    this.roomManager = setup.roomManager;
    this.vfxManager = setup.vfxManager;
    this.sceneVfxManager = setup.sceneVfxManager;
    this.CheatId = setup.cheatId;
    this.debugName = this.ToString();
    this.characterData = setup.characterData;
    // HP itself is not set here; the new StateInformation starts with HP 0 and UpdateHp below
    // raises it to MaxHp.
    this._primaryStateInformation = new CharacterState.StateInformation()
    {
      MaxHp = this.characterData.GetHealth(),
      Size = this.characterData.GetSize(),
      canBeHealed = this.characterData.GetCanBeHealed(),
      canAttack = this.characterData.GetCanAttack(),
      ascendsTrainAutomatically = this.characterData.GetAscendsTrainAutomatically(),
      AttackDamage = this.characterData.GetAttackDamage(),
      statusEffects = new System.Collections.Generic.Dictionary<string, CharacterState.StatusEffectStack>()
    };
    this.IsRecruitedUnit = setup.isRecruitedUnit;
    this.deathType = setup.characterData.GetDeathType();
    this.isOuterTrainBoss = setup.characterData.IsOuterTrainBoss();
    this.validBossAttackPhase = setup.characterData.GetValidBossAttackPhase();
    this.isMiniboss = setup.characterData.IsMiniboss();
    this.blockVisualSizeIncrease = setup.characterData.BlockVisualSizeIncrease();
    // Raises HP from 0 to MaxHp; outside preview mode this also dispatches the HP-changed signal,
    // which has no listeners yet at this point.
    this.UpdateHp(this.PrimaryStateInformation.MaxHp);
    this.teamType = setup.characterTeam;
    this.SetSpawnerCard(setup.spawnerCard);
    this.sprite = setup.characterSprite;
    this.animationController = setup.characterData.GetAnimatorController();
    // Base triggers come first, then triggers from the spawner card's upgrades, so upgrade
    // triggers fire after the character's own triggers of the same type.
    this.SetupTriggers(setup.characterData);
    this.SetupUpgradeTriggers(setup.spawnerCard);
    this.SetupSubtypes(setup.characterData);
    this.SetupRoomModifiers(setup.characterData, setup.roomManager);
    this.SetupUpgradeRoomModifiers(setup.characterData, setup.roomManager);
    // Every unit gets a BossState here, built from whatever boss action data the character has.
    this.bossState = new BossState(this, this.characterData.GetBossActionData());
    this.characterNameKey = setup.characterData.GetNameKey();
    this.characterChatterData = setup.characterData.GetCharacterChatterData();
    this.characterLoreTooltipKeys = setup.characterData.GetCharacterLoreTooltipKeys();
    // The camera passed to the view is null when no game camera was supplied.
    this.charUI.Setup(this, setup.statusEffectManager, setup.popupNotificationManager, setup.vfxManager, setup.sceneVfxManager, setup.roomManager, setup.soundManager, setup.saveManager, (UnityEngine.Camera) this.gameCamera?.mainCamera);
    // Optional per-character sound bank; PlayCharacterSound falls back to the shared cues when it
    // is null or lacks a cue.
    this.soundEffectData = GameObjectUtil.OrNull<LansaLix.Audio.CoreSoundEffectHolder>(this.GetComponent<LansaLix.Audio.CoreSoundEffectHolder>())?.SoundEffectData;
    // Moves the movement state from its initial None to Idle and starts the idle animation.
    this.DoMovementIdle();
  }

  /// <summary>
  /// A Hellforged variant shows the star text and the localized name joined by the spaced-items
  /// format; other units show just the localized name.
  /// </summary>
  public string GetName()
  {
    return this.characterVariant != CharacterState.Variant.Hellforged ? LocalizationExtensions.Localize(this.characterNameKey) : string.Format(LocalizationExtensions.Localize("TextFormat_SpacedItems"), LocalizationExtensions.Localize("TextCharacter_Star"), LocalizationExtensions.Localize(this.characterNameKey));
  }

  /// <summary>
  /// Only plays the idle animation on the view and disables this component, so Update stops
  /// running.
  /// </summary>
  public void PlayIdleWithoutSetup()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    this.charUI.PlayIdleWithoutSetup(this);
    this.enabled = false;
  }

  /// <summary>
  /// Full spawn sequence. The spawn point is set before the stat modifiers and starting status
  /// effects are applied, and the UI is refreshed last so it shows the final values.
  /// </summary>
  public System.Collections.IEnumerator Setup(
    CharacterState.CharacterStateSetup setup,
    SpawnPoint startingSpawnPoint = null,
    CharacterState.SetupVfxData setupVfxData = null,
    bool createInPreviewState = false)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    this.InitialSetup(setup);
    // In preview creation the spawn point is registered but the unit is not moved.
    this.SetSpawnPoint(startingSpawnPoint, setPosition: !createInPreviewState);
    if (this.GetTeamType() == Team.Type.Monsters)
    {
      if (!createInPreviewState)
      {
        // The room recomputes its monster spawn point positions after this unit joins, so the
        // spawn point is set again below to pick up the new position.
        startingSpawnPoint?.GetRoomOwner().UpdateSpawnPointPositions(Team.Type.Monsters);
        this.roomManager.MarkRoomSpawnComplete();
      }
      this.SetSpawnPoint(startingSpawnPoint, setPosition: !createInPreviewState);
    }
    // The spawn VFX and sprite fade run only for a real, non-preview spawn that supplied VFX data.
    if (setupVfxData != null && !setupVfxData.previewMode && !createInPreviewState)
    {
      this.GetCharacterUI().DoSpriteFadeout(0.2f, false);
      UnityEngine.Vector3 vfxPos;
      // Skips the VFX when the view reports no character-bottom position.
      if (this.GetFirstVFXPosition(VfxAtLoc.Location.CharacterBottom, out vfxPos))
        this.vfxManager.SpawnVfx(setupVfxData.prefab, vfxPos, setupVfxData.previewMode, false, true);
    }
    if (createInPreviewState)
    {
      this.SpawnedInPreviewMode = true;
      // Takes the preview copy right after placement, so every later setup step writes to the
      // preview copy.
      this.EnableCombatPreviews();
    }
    this.PlayCharacterSound("Combat_Spawn");
    // Can yield while BuffMaxHP or DebuffMaxHP run heal triggers or a sacrifice, so the destroyed
    // check is repeated afterwards.
    yield return this.ApplyBasicAbilityModifiers();
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    this.SetupStartingStatusEffects(setup);
    this.UpdateCharacterStateUI();
  }

  public int CheatId { get; private set; }

  /// <summary>
  /// Reads and writes go to whichever state copy is active, so a sacrifice during a preview is
  /// recorded only in the preview copy.
  /// </summary>
  public bool IsSacrifice
  {
    get => this.PrimaryStateInformation.isSacrifice;
    private set => this.PrimaryStateInformation.isSacrifice = value;
  }

  public bool IsRecruitedUnit
  {
    get => this.PrimaryStateInformation.isRecruitedUnit;
    private set => this.PrimaryStateInformation.isRecruitedUnit = value;
  }

  public bool IsEnchanter { get; private set; }

  public CardState SacrificeCard { get; private set; }

  /// <summary>
  /// Per-unit timing override first, else the combat manager's active timing.
  /// </summary>
  public BalanceData.TimingData ActiveTiming
  {
    get => this.overrideTimingData ?? this.combatManager.ActiveTiming;
  }

  public BalanceData GetBalanceData() => this.overrideBalanceData ?? this.combatManager.GetBalanceData();

  private void Update()
  {
    // Runs every frame for clipping, gradient and dissolve effects; it stops once the component is
    // disabled by HideUnit or PlayIdleWithoutSetup.
    this.GetCharacterUI()?.UpdateClipBottom(this, this.gameCamera, this.roomManager);
    this.GetCharacterUI()?.UpdateGradientEffect();
    this.GetCharacterUI()?.UpdateDissolveEffect();
  }

  /// <summary>
  /// Applies one upgrade on top of the current stats; unlike ApplyBasicAbilityModifiers, it adds
  /// deltas rather than recomputing from the source data.
  /// </summary>
  public System.Collections.IEnumerator ApplyCardUpgrade(
    CardUpgradeState cardUpgradeState,
    bool fromSpawn = false)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    this.PrimaryStateInformation.AttackDamage += cardUpgradeState.GetAttackDamage();
    // Attack cannot go below 0 after the upgrade; for example attack 2 with a -5 upgrade becomes
    // 0.
    this.PrimaryStateInformation.AttackDamage = System.Math.Max(this.PrimaryStateInformation.AttackDamage, 0);
    this.PrimaryStateInformation.DamageBuff += cardUpgradeState.GetAttackDamageBuff();
    this.PrimaryStateInformation.Size += cardUpgradeState.GetAdditionalSize();
    // Size is kept in the range 1 to 6; a size 5 unit given +3 ends at 6.
    this.PrimaryStateInformation.Size = System.Math.Max(this.PrimaryStateInformation.Size, 1);
    this.PrimaryStateInformation.Size = System.Math.Min(this.PrimaryStateInformation.Size, 6);
    // A healer's heal amount grows with the upgrade's attack bonus; for example heal 4 plus an
    // attack bonus of 2 becomes 6, and 1 with -3 becomes 0. Preview mode skips this because the
    // effect object is shared rather than part of the state copy.
    if (this.GetHealerEffect() != null && !this.PreviewMode)
    {
      int healAmount = this.GetHealerEffect().GetParamInt() + cardUpgradeState.GetAttackDamage();
      int paramInt = System.Math.Max(healAmount, 0);
      this.GetHealerEffect().SetParamInt(paramInt);
    }
    int additionalHp = cardUpgradeState.GetAdditionalHP();
    if (additionalHp < 0)
    {
      // Floor 0 lets a negative HP upgrade reduce MaxHp to 0; DebuffMaxHP sacrifices the unit if
      // that kills it, so the rest of the upgrade is skipped.
      yield return this.DebuffMaxHP(System.Math.Abs(additionalHp), 0);
      if (!this.IsAlive)
        yield break;
    }
    else if (additionalHp > 0)
      yield return this.BuffMaxHP(additionalHp, false);
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    foreach (CharacterTriggerData triggerUpgrade in cardUpgradeState.GetTriggerUpgrades())
      this.AddNewCharacterTriggerState(triggerUpgrade);
    foreach (RoomModifierData roomModifierUpgrade in cardUpgradeState.GetRoomModifierUpgrades())
      this.AddNewCharacterRoomModifierState(roomModifierUpgrade);
    System.Collections.Generic.List<StatusEffectStackData> statusEffectUpgrades = cardUpgradeState.GetStatusEffectUpgrades();
    this.AddStatusEffectStacks(statusEffectUpgrades, fromSpawn);
    this.UpdateCharacterStateUI();
  }

  /// <summary>
  /// Recomputes attack, max HP and size from the source character data plus the spawner card's
  /// permanent and temporary modifiers. Attack and size are overwritten; HP changes by the
  /// difference so the heal or sacrifice paths run.
  /// </summary>
  private System.Collections.IEnumerator ApplyBasicAbilityModifiers()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    if (this.spawnerCard == null)
      yield break;
    CardStateModifiers modifiers = this.spawnerCard.GetCardStateModifiers();
    CardStateModifiers temporaryModifiers = this.spawnerCard.GetTemporaryCardStateModifiers();
    this.PrimaryStateInformation.AttackDamage = CardStateModifiers.GetUpgradedStatValue(this.GetSourceCharacterData().GetAttackDamage(), CardStateModifiers.StatType.Damage, modifiers, temporaryModifiers);
    int health = CardStateModifiers.GetUpgradedStatValue(this.GetSourceCharacterData().GetHealth(), CardStateModifiers.StatType.HP, modifiers, temporaryModifiers);
    // Example: base health 5 upgraded to 8 gives +3 and calls BuffMaxHP(3); upgraded to 2 gives -3
    // and calls DebuffMaxHP(3) with floor 1.
    int healthDelta = health - this.GetSourceCharacterData().GetHealth();
    if (healthDelta < 0)
      yield return this.DebuffMaxHP(System.Math.Abs(healthDelta), 1);
    else if (healthDelta > 0)
      yield return this.BuffMaxHP(healthDelta, false);
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    this.PrimaryStateInformation.Size = CardStateModifiers.GetUpgradedStatValue(this.GetSourceCharacterData().GetSize(), CardStateModifiers.StatType.Size, modifiers, temporaryModifiers);
    // Keeps size in the range 1 to 6 after the modifiers; an upgraded size of 9 becomes 6.
    this.PrimaryStateInformation.Size = UnityEngine.Mathf.Clamp(this.PrimaryStateInformation.Size, 1, 6);
  }

  private void SetupRoomModifiers(CharacterData characterData, RoomManager roomManager)
  {
    LansaLix.Logging.Log.Verbose(LansaLix.Logging.LogGroups.Gameplay, "Setting up room modifiers");
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    foreach (RoomModifierData roomModifiersDatum in characterData.GetRoomModifiersData())
      this.AddNewCharacterRoomModifierState(roomModifiersDatum);
  }

  /// <summary>
  /// Adds room modifiers from permanent card upgrades only; temporary modifiers are not consulted
  /// here, unlike SetupUpgradeTriggers.
  /// </summary>
  private void SetupUpgradeRoomModifiers(CharacterData characterData, RoomManager roomManager)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    if (this.spawnerCard == null)
      return;
    foreach (CardUpgradeState cardUpgrade in this.spawnerCard.GetCardStateModifiers().GetCardUpgrades())
    {
      foreach (RoomModifierData roomModifierUpgrade in cardUpgrade.GetRoomModifierUpgrades())
        this.AddNewCharacterRoomModifierState(roomModifierUpgrade);
    }
  }

  public System.Collections.Generic.List<IRoomStateModifier> GetRoomStateModifiers()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    return this.roomStateModifiers;
  }

  /// <summary>
  /// The data's class name must resolve through Type.GetType to a type with a public parameterless
  /// constructor that implements IRoomStateModifier; the instance is initialized with the room
  /// manager before it is stored.
  /// </summary>
  private void AddNewCharacterRoomModifierState(RoomModifierData roomModifierData)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    IRoomStateModifier instance = System.Activator.CreateInstance(System.Type.GetType(roomModifierData.GetRoomStateModifierClassName())) as IRoomStateModifier;
    instance.Initialize(roomModifierData, this.roomManager);
    this.roomStateModifiers.Add(instance);
  }

  /// <summary>
  /// Adds a trigger at runtime. prepend puts it first in the list, which FireTriggers walks in
  /// order, and the icons are refreshed so the new trigger can show.
  /// </summary>
  public void AddTrigger(
    CharacterTriggerData triggerData,
    bool displayIcon = true,
    bool prepend = false,
    int tooltipPriority = 0)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    CharacterTriggerState characterTriggerState = new CharacterTriggerState();
    characterTriggerState.Setup(triggerData, this.teamType, this.combatManager.GetSaveManager());
    characterTriggerState.canDisplayOnCharacter = displayIcon;
    characterTriggerState.tooltipPriority = tooltipPriority;
    this.triggers.Insert(prepend ? 0 : this.triggers.Count, characterTriggerState);
    this.charUI.RefreshIcons(this);
  }

  /// <summary>
  /// Removes every trigger of the same trigger type, not only the one built from this data. Walking
  /// backwards keeps the remaining indices valid while removing.
  /// </summary>
  public void RemoveTrigger(CharacterTriggerData triggerData)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    CharacterTriggerData.Trigger trigger = triggerData.GetTrigger();
    for (int index = this.triggers.Count - 1; index >= 0; --index)
    {
      if (this.triggers[index].GetTrigger() == trigger)
        this.triggers.RemoveAt(index);
    }
    this.charUI.RefreshIcons(this);
  }

  public void RemoveAllTriggers()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    this.triggers.Clear();
    this.charUI.RefreshIcons(this);
  }

  /// <summary>
  /// Replaces the trigger list entirely, so it must run before SetupUpgradeTriggers, which appends
  /// to it.
  /// </summary>
  private void SetupTriggers(CharacterData characterData)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    this.triggers = new System.Collections.Generic.List<CharacterTriggerState>();
    System.Collections.Generic.List<CharacterTriggerData> triggers = characterData.GetTriggers();
    for (int index = 0; index < triggers.Count; ++index)
      this.AddNewCharacterTriggerState(triggers[index]);
  }

  /// <summary>
  /// Permanent upgrades are added before temporary ones, which fixes their firing order within a
  /// trigger type.
  /// </summary>
  private void SetupUpgradeTriggers(CardState spawnerCard)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    if (spawnerCard == null)
      return;
    foreach (CardUpgradeState cardUpgrade in spawnerCard.GetCardStateModifiers().GetCardUpgrades())
    {
      foreach (CharacterTriggerData triggerUpgrade in cardUpgrade.GetTriggerUpgrades())
        this.AddNewCharacterTriggerState(triggerUpgrade);
    }
    foreach (CardUpgradeState cardUpgrade in spawnerCard.GetTemporaryCardStateModifiers().GetCardUpgrades())
    {
      foreach (CharacterTriggerData triggerUpgrade in cardUpgrade.GetTriggerUpgrades())
        this.AddNewCharacterTriggerState(triggerUpgrade);
    }
  }

  private void AddNewCharacterTriggerState(CharacterTriggerData triggerData)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    CharacterTriggerState characterTriggerState = new CharacterTriggerState();
    // Unlike AddTrigger, this tolerates a missing combat manager and does not refresh icons; it is
    // used during setup and upgrades where the UI is refreshed later.
    characterTriggerState.Setup(triggerData, this.teamType, this.combatManager?.GetSaveManager());
    this.triggers.Add(characterTriggerState);
  }

  /// <summary>
  /// Turns signed stack data into calls: a positive count adds that many stacks, a negative count
  /// removes its absolute value, and 0 is ignored. Null input does nothing.
  /// </summary>
  private void AddStatusEffectStacks(
    System.Collections.Generic.IEnumerable<StatusEffectStackData> statusEffectStacks,
    bool fromSpawn = true)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    if (statusEffectStacks == null)
      return;
    CharacterState.AddStatusEffectParams addStatusEffectParams = new CharacterState.AddStatusEffectParams()
    {
      spawnEffect = fromSpawn,
      sourceIsHero = this.GetTeamType() == Team.Type.Heroes
    };
    foreach (StatusEffectStackData statusEffectStack in statusEffectStacks)
    {
      if (statusEffectStack.count > 0)
        this.AddStatusEffect(statusEffectStack.statusId, statusEffectStack.count, addStatusEffectParams);
      else if (statusEffectStack.count < 0)
        this.RemoveStatusEffect(statusEffectStack.statusId, false, System.Math.Abs(statusEffectStack.count));
    }
  }

  private void SetupStartingStatusEffects(CharacterState.CharacterStateSetup setup)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    // Copies the character's starting effects into a new list so merging card upgrades does not
    // change the character data's own list.
    System.Collections.Generic.List<StatusEffectStackData> source = new System.Collections.Generic.List<StatusEffectStackData>();
    foreach (StatusEffectStackData startingStatusEffect in setup.characterData.GetStartingStatusEffects())
      source.Add(startingStatusEffect);
    if (this.spawnerCard != null)
    {
      // Permanent upgrades are merged first, then temporary ones, into one list of stacks.
      source = StatusEffectHelper.MergeStatusEffectDatas(source, this.spawnerCard.GetCardStateModifiers().GetCardUpgrades());
      source = StatusEffectHelper.MergeStatusEffectDatas(source, this.spawnerCard.GetTemporaryCardStateModifiers().GetCardUpgrades());
    }
    this.AddStatusEffectStacks((System.Collections.Generic.IEnumerable<StatusEffectStackData>) source);
    // Immunities are applied after the starting stacks; AddImmunity removes every stack of that
    // id, so a starting effect the unit is immune to is stripped again.
    foreach (string statusEffectImmunity in setup.characterData.GetStatusEffectImmunities())
      this.AddImmunity(statusEffectImmunity);
  }

  private void SetupSubtypes(CharacterData characterData)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    this.subtypes = characterData.GetSubtypes();
  }

  public UnityEngine.Vector3 GetWorldPosition()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    return this.transform.position;
  }

  /// <summary>
  /// Asks the view to fill the shared cache with every VFX position for the location and returns
  /// the first. With no positions it returns false and Vector3.zero.
  /// </summary>
  public bool GetFirstVFXPosition(VfxAtLoc.Location location, out UnityEngine.Vector3 vfxPos)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    this.GetCharacterUI().GetVfxPositions(this.vfxPositionsCache, location);
    if (this.vfxPositionsCache.Count > 0)
    {
      vfxPos = this.vfxPositionsCache[0];
      return true;
    }
    vfxPos = UnityEngine.Vector3.zero;
    return false;
  }

  public void ShowCharacter(bool show)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    // Units without a boss anchor ignore this call.
    if (!((UnityEngine.Object) this.anchor != (UnityEngine.Object) null))
      return;
    if (show)
      this.anchor.ActivateAnchor(RoomState.SelectionMode.Normal);
    else
      this.anchor.DeactivateAnchor();
  }

  /// <summary>
  /// Saves the current spawn point so later code can find the room after the unit has left its
  /// spawn point, for example in GetSpawnPoint, ApplyEffects and InnerCharacterDeath.
  /// </summary>
  public void SetLastKnownSpawnPoint()
  {
    this.PrimaryStateInformation.lastKnownSpawnPoint = this.PrimaryStateInformation.spawnPoint;
  }

  /// <summary>
  /// Moves the unit to a spawn point, or detaches it when given null, keeps the back-reference from
  /// spawn point to unit consistent and tells the character manager when the spawn point changed.
  /// </summary>
  public void SetSpawnPoint(
    SpawnPoint setSpawnPoint,
    bool animate = false,
    bool setPosition = true,
    System.Action onCharacterReachedPoint = null,
    float delay = 0.0f)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    // Attaching to a spawn point is stricter than detaching: it requires the unit not to have
    // begun destruction.
    if (setSpawnPoint != null)
      this.AssertNotDestroyed(CharacterState.DestroyedState.BeginDestroy);
    // Previews only record the new spawn point; nothing moves on screen.
    bool isPreview = this.PreviewMode || this.TemporaryPreviewsEnabled;
    animate = !isPreview && animate;
    setPosition = !isPreview && setPosition;
    // A destroyed unit that has already left its spawn point cannot be placed again, though
    // clearing is still allowed.
    if (this.IsDestroyed && this.PrimaryStateInformation.spawnPoint == null && setSpawnPoint != null)
      return;
    CharacterState.WorldMovementData worldMovementData = new CharacterState.WorldMovementData();
    worldMovementData.Reset();
    worldMovementData.delay = delay;
    SpawnPoint spawnPoint = this.PrimaryStateInformation.spawnPoint;
    // The old spawn point is cleared only if it still points at this unit, so a unit that already
    // took that spot keeps it.
    if (this.PrimaryStateInformation.spawnPoint != null && (UnityEngine.Object) this.PrimaryStateInformation.spawnPoint.GetCharacterState() == (UnityEngine.Object) this)
      this.PrimaryStateInformation.spawnPoint.SetCharacterState((CharacterState) null);
    this.PrimaryStateInformation.spawnPoint = setSpawnPoint;
    if (this.PrimaryStateInformation.spawnPoint != null)
    {
      this.PrimaryStateInformation.spawnPoint.SetCharacterState(this);
      // Reparenting keeps the unit in the hierarchy of its new spawn point.
      this.transform.SetParent(this.PrimaryStateInformation.spawnPoint.GetParent());
      if (animate)
      {
        if (setPosition)
        {
          worldMovementData.position = this.PrimaryStateInformation.spawnPoint.GetPosition();
          worldMovementData.animationTime = this.ActiveTiming.MovementTime;
          // When animated, the caller's callback and the enchantment refresh wait until the move
          // completes.
          this.SetWorldPosition(worldMovementData, () =>
          {
            System.Action action = onCharacterReachedPoint;
            if (action != null)
              action();
            this.roomManager.UpdateEnchantments();
          }, true);
        }
      }
      else
      {
        if (setPosition)
        {
          worldMovementData.position = this.PrimaryStateInformation.spawnPoint.GetPosition();
          worldMovementData.animate = false;
          this.SetWorldPosition(worldMovementData, restartCoroutine: true);
        }
        // Without animation the callback and enchantment refresh run right away, after any
        // immediate repositioning.
        System.Action action = onCharacterReachedPoint;
        if (action != null)
          action();
        this.roomManager.UpdateEnchantments();
      }
      this.UpdateCharacterStateUI();
    }
    // Setting the same spawn point again does not notify the character manager.
    if (spawnPoint == this.PrimaryStateInformation.spawnPoint)
      return;
    this.characterManager.OnSpawnPointChanged(this, spawnPoint, this.PrimaryStateInformation.spawnPoint);
  }

  public CharacterData GetSourceCharacterData()
  {
    // Allowed up to but not including the Destroyed stage, so death and removal code can still
    // read the data.
    this.AssertNotDestroyed(CharacterState.DestroyedState.Destroyed);
    return this.characterData;
  }

  public CharacterData GetOriginalCharacterData() => this.originalCharacterData;

  public SpawnPoint GetSpawnPoint(bool allowLastKnownSpawnPoint = false)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    SpawnPoint spawnPoint = this.PrimaryStateInformation.spawnPoint;
    // The last known spawn point is used only when the caller allows it and HP is 0 or less, and
    // only if one was recorded.
    if (allowLastKnownSpawnPoint && this.GetHP() <= 0)
      spawnPoint = this.PrimaryStateInformation.lastKnownSpawnPoint ?? spawnPoint;
    return spawnPoint;
  }

  public BossState GetBossState()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    return this.bossState;
  }

  private void SetSpawnerCard(CardState setCard)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    this.spawnerCard = setCard;
  }

  public CardState GetSpawnerCard() => this.spawnerCard;

  public CharacterDeathVFX.Type GetDeathType() => this.deathType;

  public bool IsOuterTrainBoss() => this.isOuterTrainBoss;

  public void MarkHellforgedBoss()
  {
    this.isHellforgedBoss = true;
    this.GetCharacterUI().RemoveAllPersistentVFX();
  }

  public bool IsHellforgedBoss() => this.isHellforgedBoss;

  public bool IsMiniboss() => this.isMiniboss;

  public bool IsPyreHeart() => this.isPyreHeart;

  public bool BlockVisualSizeIncrease() => this.blockVisualSizeIncrease;

  public int GetMaxHP() => this.PrimaryStateInformation.MaxHp;

  public int GetHP() => this.PrimaryStateInformation.Hp;

  public int GetSize() => this.PrimaryStateInformation.Size;

  private bool FiredDespawnEvent => this.PrimaryStateInformation.despawned;

  /// <summary>
  /// Despawned counts as dead for IsAlive even while HP stays above 0.
  /// </summary>
  public void SetDespawned() => this.PrimaryStateInformation.despawned = true;

  public void SetWillBeEaten() => this.PrimaryStateInformation.eaten = true;

  public void SetWillDieFromEaten() => this.PrimaryStateInformation.diedFromEaten = true;

  public bool GetWasKilledFromEaten()
  {
    // True only when the unit was both marked as eaten and marked to die from it.
    return this.PrimaryStateInformation.eaten && this.PrimaryStateInformation.diedFromEaten;
  }

  /// <summary>
  /// True when the unit has at most one "eatmany" stack; 0 stacks also counts.
  /// </summary>
  public bool WillDieIfEaten => this.GetStatusEffectStacks("eatmany") <= 1;

  public void SetIsClone() => this.isClone = true;

  public bool GetIsClone() => this.isClone;

  public void SetWillBurnout() => this.PrimaryStateInformation.burnedOut = true;

  public bool HasFinishedDying => this.PrimaryStateInformation.hasFinishedDying;

  public bool IsBeingRemoved() => this.PrimaryStateInformation.isBeingRemoved;

  public void SetIsBeingRemoved(bool setIsBeingRemoved)
  {
    this.PrimaryStateInformation.isBeingRemoved = setIsBeingRemoved;
  }

  public int GetPreviewBumpAmount() => this.PrimaryStateInformation.previewBumpAmount;

  public void SetPreviewBumpAmount(int bumpDirection)
  {
    this.PrimaryStateInformation.previewBumpAmount = bumpDirection;
  }

  public bool GetWasDamagedByLastAction() => this.PrimaryStateInformation.wasDamagedByLastAction;

  private void SetWasDamagedByLastAction(bool value)
  {
    this.PrimaryStateInformation.wasDamagedByLastAction = value;
  }

  /// <summary>
  /// In preview mode, checks that the preview copy's spawn point is in the same room as the
  /// committed one. Outside preview mode, or when either state or spawn point is missing, it
  /// returns true.
  /// </summary>
  public bool InSameRoom()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    if (!this.PreviewMode)
      return true;
    if (this._primaryStateInformation == null || this._previewStateInformation == null)
      return true;
    return this._primaryStateInformation.spawnPoint == null || this._previewStateInformation.spawnPoint == null || (UnityEngine.Object) this._primaryStateInformation.spawnPoint.GetRoomOwner() == (UnityEngine.Object) this._previewStateInformation.spawnPoint.GetRoomOwner();
  }

  public bool Initialized => this.PrimaryStateInformation != null;

  /// <summary>
  /// Alive requires HP above 0 and no despawn; a unit with 5 HP that was despawned is dead.
  /// </summary>
  public bool IsAlive => this.GetHP() > 0 && !this.FiredDespawnEvent;

  public bool IsDead => !this.IsAlive;

  /// <summary>
  /// Any stage past None, including BeginDestroy, counts as destroyed.
  /// </summary>
  public bool IsDestroyed => this.destroyedState > (CharacterState.DestroyedState) 0;

  public bool GetCanBeHealed()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    return this.PrimaryStateInformation.canBeHealed;
  }

  public bool GetCanAttack()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    // An outer train boss can only attack when the boss's current attack phase is one of the flags
    // in its valid phases; other units only need canAttack.
    return (!this.IsOuterTrainBoss() || this.validBossAttackPhase.HasFlag((System.Enum) this.bossState.GetCurrentAttackPhase())) && this.PrimaryStateInformation.canAttack;
  }

  public bool GetAscendsTrainAutomatically()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    return this.PrimaryStateInformation.ascendsTrainAutomatically;
  }

  /// <summary>
  /// Room bonus to this unit's own attack. In preview mode with a bump amount, the room shifted by
  /// that amount is used; for example room 1 with a bump of +1 reads room 2.
  /// </summary>
  private int GetRoomStateModifiedDamage(bool countStatusEffects = true)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    int roomStateModifiedDamage = 0;
    if (this.PrimaryStateInformation.spawnPoint != null)
    {
      RoomState roomState = this.PrimaryStateInformation.spawnPoint.GetRoomOwner();
      if (this.PreviewMode && this.GetPreviewBumpAmount() != 0)
        roomState = this.roomManager.GetRoom(roomState.GetRoomIndex() + this.GetPreviewBumpAmount());
      // The room's buff bonus counts only when the unit has a "buff" status and status effects are
      // counted; the room's damage modifier is then added on top.
      if (countStatusEffects && this.HasStatusEffect("buff"))
        roomStateModifiedDamage = roomState.GetRoomStateModifiedBuff(this, this.combatManager?.GetHeroManager(), this.combatManager?.GetMonsterManager(), this.roomManager, this.relicManager);
      roomStateModifiedDamage += roomState.GetRoomStateModifiedDamage(this, Damage.Type.Default, true, this.combatManager?.GetHeroManager(), this.combatManager?.GetMonsterManager(), this.roomManager, this.relicManager);
    }
    return roomStateModifiedDamage;
  }

  /// <summary>
  /// Sums relic bonus, base attack with both buffs left unclamped, and the room bonus, then clamps
  /// the total. Example: attack 3, buff -5, room +4 and no relic gives 3 - 5 + 4 = 2.
  /// </summary>
  public int GetAttackDamage()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    int attackDamage = (this.relicManager?.GetAdditionalAttackFromRelics(this) ?? 0) + this.GetUnmodifiedAttackDamage(false) + this.GetRoomStateModifiedDamage();
    return System.Math.Max(0, attackDamage);
  }

  /// <summary>
  /// Leaves out damage from status effects and the room's status-driven buff, but keeps the room's
  /// other damage modifier.
  /// </summary>
  public int GetAttackDamageWithoutStatusEffectBuffs()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    return System.Math.Max(0, this.PrimaryStateInformation.AttackDamage + this.PrimaryStateInformation.DamageBuff + this.GetRoomStateModifiedDamage(false));
  }

  public int GetUnmodifiedAttackDamage(bool clampToZero = true)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    // Both buff pools add to base attack; clampToZero only affects the sum, so attack 2 with a
    // total buff of -4 gives 0 clamped or -2 unclamped.
    int totalDamageBuff = this.PrimaryStateInformation.DamageBuff + this.PrimaryStateInformation.DamageBuffFromStatusEffects;
    return !clampToZero ? this.PrimaryStateInformation.AttackDamage + totalDamageBuff : System.Math.Max(0, this.PrimaryStateInformation.AttackDamage + totalDamageBuff);
  }

  public int GetUnbuffedAttackDamage()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    return this.PrimaryStateInformation.AttackDamage;
  }

  public int GetDamageBuff()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    return this.PrimaryStateInformation.DamageBuff;
  }

  /// <summary>
  /// Status effects on the OnMultistrike stage may raise the count, which starts at 1; this is a
  /// test run that applies nothing.
  /// </summary>
  public int GetNumAttacks()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    StatusEffectState.InputTriggerParams inputParams = new StatusEffectState.InputTriggerParams(this.combatManager)
    {
      associatedCharacter = this
    };
    StatusEffectState.OutputTriggerParams outputParams = new StatusEffectState.OutputTriggerParams()
    {
      count = 1
    };
    this.statusEffectManager.TestTriggerStatusEffects(StatusEffectData.TriggerStage.OnMultistrike, this, inputParams, outputParams);
    return outputParams.count;
  }

  /// <summary>
  /// Runs the OnMultistrike stage for real when at least one attack happened; its fresh output
  /// count starts at 1 and is not read back.
  /// </summary>
  public System.Collections.IEnumerator TriggerMultistrike(int attackCount)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    if (attackCount > 0)
    {
      StatusEffectState.InputTriggerParams inputParams = new StatusEffectState.InputTriggerParams(this.combatManager)
      {
        associatedCharacter = this
      };
      StatusEffectState.OutputTriggerParams outputParams = new StatusEffectState.OutputTriggerParams()
      {
        count = 1
      };
      yield return this.statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnMultistrike, this, inputParams, outputParams);
    }
  }

  public bool CheckAttackConditions()
  {
    // Destroyed units, and outer train bosses outside their valid phase, fail without computing
    // damage.
    if (this.IsDestroyed || this.isOuterTrainBoss && !this.validBossAttackPhase.HasFlag((System.Enum) this.bossState.GetCurrentAttackPhase()))
      return false;
    // The unit must be alive, able to attack, and have positive attack damage and at least one
    // attack; attack 0 fails even with multistrike.
    bool hasAttackDamage = this.GetAttackDamage() > 0;
    bool hasAttacks = this.GetNumAttacks() > 0;
    return (this.IsAlive & this.GetCanAttack()) & hasAttackDamage & hasAttacks;
  }

  public void SetPyreHeart()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    this.isPyreHeart = true;
    this.charUI.SetPyreHeart();
  }

  public void SetAttackDamage(int damage)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    this.PrimaryStateInformation.AttackDamage = damage;
  }

  public void SetHealth(int hp, int maxHP)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    this.PrimaryStateInformation.MaxHp = maxHP;
    this.PrimaryStateInformation.Hp = hp;
  }

  public CharacterState GetLinkedCharacterState()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    return this._primaryStateInformation.linkedCharacterState;
  }

  public void SetLinkedCharacterState(CharacterState characterState)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    this._primaryStateInformation.linkedCharacterState = characterState;
  }

  public TargetMode GetAttackTargetMode()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    return this.HasStatusEffect("hunter") ? TargetMode.Room : TargetMode.FrontInRoom;
  }

  public CharacterState GetLastAttackerCharacter()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    return this.PrimaryStateInformation.lastAttackerCharacter;
  }

  public void SetLastFeederCharacter(CharacterState setLastFeederCharacter)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    this.PrimaryStateInformation.lastFeederCharacter = setLastFeederCharacter;
  }

  public CharacterState GetLastFeederCharacter()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    return this.PrimaryStateInformation.lastFeederCharacter;
  }

  public void UpdateCharacterStateUI()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.Destroyed);
    if (this.IsDestroyed)
      return;
    this.charUI.ApplyStateToUI(this, this.popupNotificationManager);
  }

  public float GetDeathSlideTiming(BalanceData.TimingData timingData)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    return this.IsOuterTrainBoss() ? timingData.BossDeathSlideDuration : timingData.CharacterDeathSlideDuration;
  }

  /// <summary>
  /// Runs on the attacker after it has damaged a target: the OnAttacking trigger, the OnKill
  /// trigger if the target died, then the OnPostAttacking status effects.
  /// </summary>
  private System.Collections.IEnumerator Attacking(
    CharacterState attackedCharacter,
    int damage,
    int damageSustained,
    int damageBlocked,
    int unmodifiedDamage,
    Damage.Type damageType)
  {
    LansaLix.Logging.Log.Verbose(LansaLix.Logging.LogGroups.Gameplay, $"Character {this} attacking {((UnityEngine.Object) attackedCharacter != (UnityEngine.Object) null ? attackedCharacter.ToString() : "NONE")}");
    this.AssertNotDestroyed(CharacterState.DestroyedState.Destroyed);
    this.PlayCharacterSound("Combat_Attack");
    // Allows access in the InRemoveList stage during the trigger, because the trigger chain can
    // remove this attacker before it returns.
    this.SetAllowDestroyedAccess(true);
    // Self-damage and damage types that do not fire OnAttacking skip the trigger.
    if (Damage.CheckTypeCompatibleWithOnAttackingTrigger(damageType) && (UnityEngine.Object) attackedCharacter != (UnityEngine.Object) this)
    {
      yield return this.combatManager.QueueAndRunTrigger(this, CharacterTriggerData.Trigger.OnAttacking, true, true, new CharacterState.FireTriggersData()
      {
        overrideTargetCharacter = attackedCharacter
      });
    }
    this.SetAllowDestroyedAccess(false);
    this.AssertNotDestroyed(CharacterState.DestroyedState.Destroyed);
    // The kill only counts if this attacker still exists and the target is dead after the blow.
    if (!this.IsDestroyed && (UnityEngine.Object) attackedCharacter != (UnityEngine.Object) null && attackedCharacter.IsDead)
    {
      this.combatManager.Chatter.CharacterSlayed(this);
      yield return this.combatManager.QueueAndRunTrigger(this, CharacterTriggerData.Trigger.OnKill);
    }
    if (!this.IsDestroyed)
      yield return this.DoPostAttackingStatusEffects(damage, damageSustained, damageBlocked, unmodifiedDamage, attackedCharacter, damageType);
  }

  /// <summary>
  /// Entry point for damage to this unit. Damage can be redirected to a unit with attract-damage,
  /// is then reduced by shields and armor, applied to HP, reported to UI and run stats, and finally
  /// drives the attacker's follow-ups, this unit's OnAttacked statuses, OnHit, kill triggers and
  /// the death check.
  /// </summary>
  public System.Collections.IEnumerator ApplyDamage(
    int damage,
    CharacterState.ApplyDamageParams damageParams)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    // A pyre heart attacker is not recorded as last attacker; with no attacker the field is
    // cleared.
    this.PrimaryStateInformation.lastAttackerCharacter = !((UnityEngine.Object) damageParams.attacker != (UnityEngine.Object) null) || damageParams.attacker.IsPyreHeart() ? (CharacterState) null : damageParams.attacker;
    RoomState roomState = this.GetSpawnPoint().GetRoomOwner();
    CharacterState attractDamageCharacter;
    // Redirected damage sets fromAttractDamageTrigger, so the receiving unit skips this check and
    // the redirect cannot chain or loop.
    if (!damageParams.fromAttractDamageTrigger && roomState.HasAttractDamageUnit(this.GetTeamType(), out attractDamageCharacter))
    {
      CharacterState.ApplyDamageParams redirectedParams = damageParams;
      redirectedParams.fromAttractDamageTrigger = true;
      yield return attractDamageCharacter.ApplyDamage(damage, redirectedParams);
    }
    else
    {
      // The unit that pulled the damage runs its OnAttractDamage statuses before taking it.
      if (damageParams.fromAttractDamageTrigger)
      {
        StatusEffectState.InputTriggerParams inputParams = new StatusEffectState.InputTriggerParams(this.combatManager);
        StatusEffectState.OutputTriggerParams outputParams = new StatusEffectState.OutputTriggerParams();
        yield return this.statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnAttractDamage, this, inputParams, outputParams);
      }
      this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
      if ((UnityEngine.Object) damageParams.attacker != (UnityEngine.Object) null)
      {
        // The room's damage modifier for the attacker is added before shields and armor, so it is
        // reduced by them like the base damage.
        int roomDamageModifier = roomState.GetRoomStateModifiedDamage(damageParams.attacker, damageParams.damageType, false, this.combatManager?.GetHeroManager(), this.combatManager?.GetMonsterManager(), this.roomManager, this.relicManager);
        damage += roomDamageModifier;
      }
      // -1 means no status effect set a visual amount; outside preview it then falls back to the
      // applied damage.
      int visualDamage = -1;
      int damageToApply = damage;
      int damageBlocked = 0;
      // The callback copies out the visual, applied and blocked damage; DoGetDamageToTarget yields
      // while the status effects run.
      yield return this.DoGetDamageToTarget(damage, damageParams.attacker, damageParams.damageSourceCard, damageParams.damageSourceCardFinishingResolution, damageParams.damageType, (vDmg, dmg, dmgBlocked) =>
      {
        this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
        visualDamage = vDmg;
        damageToApply = dmg;
        damageBlocked = dmgBlocked;
      });
      LansaLix.Logging.Log.Verbose(LansaLix.Logging.LogGroups.Gameplay, $"{(this.PreviewMode ? (object) "[PREVIEW] " : (object) string.Empty)}Attacker {((UnityEngine.Object) damageParams.attacker != (UnityEngine.Object) null ? damageParams.attacker.ToString() : (damageParams.damageSourceCard != null ? damageParams.damageSourceCard.GetAssetName() : "NONE"))} dealing {damageToApply} damage to {this} with damage type {damageParams.damageType}");
      this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
      int hpAfterDamage = this.PrimaryStateInformation.Hp - damageToApply;
      // Sustained damage counts only what HP could absorb. Example: HP 3 and damage 5 give hpAfterDamage -2
      // and 3 sustained.
      int damageSustained = hpAfterDamage < 0 ? damageToApply + hpAfterDamage : damageToApply;
      // HP never goes below 0 here; a 3 HP unit taking 5 is left at 0.
      this.UpdateHp(System.Math.Max(0, hpAfterDamage));
      this.combatManager.characterDamageSignal?.Dispatch(damageToApply, damageParams);
      // Marked only for default-type damage from a spell card that shows a positive amount;
      // previews read this and DisableCombatPreviews clears it.
      if (damageParams.damageSourceCard != null && damageParams.damageSourceCard.GetCardType() == CardType.Spell && damageParams.damageType == Damage.Type.Default && visualDamage > 0)
        this.SetWasDamagedByLastAction(true);
      if (!this.PreviewMode)
      {
        this.PlayCharacterSound("Combat_OnHit");
        // The camera shake size comes from the applied damage via GetDamageShake.
        this.gameCamera.DoDamageShake(this.preferencesManager.CameraShakeEnabled, this.GetDamageShake(damageToApply));
        if (visualDamage == -1)
          visualDamage = damageToApply;
        CharacterState.attackerStatusEffectStacks.Clear();
        if ((UnityEngine.Object) damageParams.attacker != (UnityEngine.Object) null)
        {
          // Each of the attacker's active effects may change only the displayed number, not the
          // damage already applied.
          damageParams.attacker.GetStatusEffects(out CharacterState.attackerStatusEffectStacks);
          foreach (CharacterState.StatusEffectStack attackerStatusEffectStack in CharacterState.attackerStatusEffectStacks)
            attackerStatusEffectStack.State.ModifyVisualDamage(ref visualDamage, damageToApply, damage, damageSustained, damageBlocked, damageParams.attacker, this);
        }
        this.charUI.ApplyStateToUI(this, this.popupNotificationManager, visualDamage, true, true, damageParams.damageSourceRelic);
        if (damageParams.affectedVfx != null)
          this.charUI.ShowStatusEffectAffectedVFX(this, damageParams.affectedVfx);
        // Monster-team units count damage taken and hero-team units count damage done. The
        // max-damage stat is split by source: an attacking unit versus a spell card.
        if (this.GetTeamType() == Team.Type.Monsters)
          this.combatManager.GetSaveManager().IncrementRunStat(RunStat.StatType.DamageTaken, damageToApply);
        else if (this.GetTeamType() == Team.Type.Heroes)
        {
          this.combatManager.GetSaveManager().IncrementRunStat(RunStat.StatType.DamageDone, damageToApply);
          if ((UnityEngine.Object) damageParams.attacker != (UnityEngine.Object) null)
            this.combatManager.GetSaveManager().SetRunStat(RunStat.StatType.MaxUnitDamageDone, damageToApply);
          else if (damageParams.damageSourceCard != null && damageParams.damageSourceCard.GetCardType() == CardType.Spell)
            this.combatManager.GetSaveManager().SetRunStat(RunStat.StatType.MaxSpellDamageDone, damageToApply);
        }
      }
      // The attacker's follow-ups run before this unit's own OnAttacked effects, so they can kill
      // or change this unit first.
      if ((UnityEngine.Object) damageParams.attacker != (UnityEngine.Object) null)
        yield return damageParams.attacker.Attacking(this, damageToApply, damageSustained, damageBlocked, damage, damageParams.damageType);
      // Each stage re-checks HasFinishedDying, since earlier triggers may already have run this
      // unit's death.
      if (!this.HasFinishedDying)
      {
        this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
        if (Damage.CheckTypeTriggersOnAttackedStatuses(damageParams.damageType))
          yield return this.DoAttackedStatusEffects(damageToApply, damageSustained, damage, damageParams.attacker, damageParams.damageSourceCard, damageParams.damageType);
        if (!this.HasFinishedDying)
        {
          this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
          // OnHit fires when damage landed or was blocked; a 0-damage hit that nothing blocked
          // does not fire it.
          if (damageToApply > 0 || damageBlocked > 0)
            yield return this.combatManager.QueueAndRunTrigger(this, CharacterTriggerData.Trigger.OnHit);
          yield return this.CheckDeathCardTriggers(damageParams.damageSourceCard, damageParams.attacker);
          // The kill triggers run before CheckForDeath, which plays the death and fires the death
          // signals.
          yield return this.CheckForDeath(damageParams.damageSourceCard, damageParams.attacker);
        }
      }
    }
  }

  /// <summary>
  /// Largest bucket first: damage at or above the large minimum shakes large, then medium, then
  /// small. Below all three, an outer train boss still gets the boss shake for any positive damage;
  /// otherwise there is none.
  /// </summary>
  private CharacterState.DamageShake GetDamageShake(int damage)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    CharacterState.DamageShake damageShake = CharacterState.DamageShake.NONE;
    if (damage >= this.GetBalanceData().GetAnimationTimingData().damageShakeLargeBucketMin)
      damageShake = CharacterState.DamageShake.Large;
    else if (damage >= this.GetBalanceData().GetAnimationTimingData().damageShakeMediumBucketMin)
      damageShake = CharacterState.DamageShake.Medium;
    else if (damage >= this.GetBalanceData().GetAnimationTimingData().damageShakeSmallBucketMin)
      damageShake = CharacterState.DamageShake.Small;
    else if (this.IsOuterTrainBoss() && damage > 0)
      damageShake = CharacterState.DamageShake.Boss;
    return damageShake;
  }

  public void ShowNotification(
    string message,
    PopupNotificationUI.Source source = PopupNotificationUI.Source.General,
    RelicState sourceRelicState = null)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    // Previews never show popups.
    if (this.PreviewMode)
      return;
    UnityEngine.Sprite sprite = sourceRelicState?.GetIcon();
    PopupNotificationUI.NotificationData notificationData = new PopupNotificationUI.NotificationData()
    {
      text = message,
      source = source,
      colorType = ColorDisplayData.ColorType.Default,
      sprite = sprite,
      outerTrainBoss = this.IsOuterTrainBoss()
    };
    this.popupNotificationManager.ShowNotification(notificationData, this.GetCharacterUI());
  }

  public void DecideInitialAction(RoomManager roomManager)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    if (this.bossState == null)
      return;
    this.bossState.DecideInitialAction(roomManager);
  }

  public void DecideNextAction(RoomManager roomManager)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    if (this.bossState == null)
      return;
    this.bossState.DecideNextAction(roomManager);
  }

  public BossActionState GetNextBossAction()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    return this.bossState == null ? (BossActionState) null : this.bossState.GetNextBossAction();
  }

  public System.Collections.IEnumerator PerformBossAction()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    if (this.bossState != null)
      yield return this.bossState.PerformBossAction(this, this.combatManager, this.GetSpawnerCard());
  }

  /// <summary>
  /// Kills the unit outright: HP goes to 0, the card is recorded, kill and floor triggers run
  /// unless ignoreTriggers is set, the death runs, and the combat manager removes the dead
  /// characters.
  /// </summary>
  public System.Collections.IEnumerator Sacrifice(
    CardState damageSourceCard,
    bool ignoreTriggers = false,
    bool doNotFullyRemove = false)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    this.IsSacrifice = true;
    this.UpdateHp(0);
    this.SacrificeCard = damageSourceCard;
    yield return this.CheckDeathCardTriggers(damageSourceCard, (CharacterState) null, ignoreTriggers);
    yield return this.CheckForDeath(damageSourceCard, (CharacterState) null);
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    yield return this.combatManager.RemoveDeadCharacters(ignoreTriggers: ignoreTriggers, doNotFullyRemove: doNotFullyRemove);
  }

  /// <summary>
  /// Synchronous estimate of damage after attacker bonuses, card traits and the defender's shield
  /// and armor stages, using test triggers that apply nothing. Negative bonus results are raised to
  /// 0 before the defensive stages.
  /// </summary>
  public int GetDamageToTarget(
    int damage,
    CharacterState attacker,
    CardState damageSourceCard,
    out int visualDamage,
    Damage.Type damageType = Damage.Type.Default)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    int a = this.CalcBonusDamage(attacker, damageSourceCard, damage, damageType);
    int b = System.Math.Max(0, a);
    int attackedDamage = this.CalcAttackedDamage(b, attacker, damageSourceCard, damageType, out visualDamage);
    return attackedDamage;
  }

  /// <summary>
  /// Estimates damage as if the unit had the given HP and armor, working on a temporary copy so the
  /// real state is untouched; the copy is dropped when temporary previews are turned off.
  /// </summary>
  public int GetDamageToTargetAssumingHpArmor(
    int hp,
    int armor,
    int damage,
    CardState damageSourceCard,
    out int visualDamage)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    this._temporaryStateInformation = this.PrimaryStateInformation.DeepCopy();
    this.TemporaryPreviewsEnabled = true;
    this._temporaryStateInformation.Hp = hp;
    CharacterState.StatusEffectStack statusEffectStack;
    // Armor is only overridden when the unit already has an armor entry; otherwise the requested
    // armor is ignored.
    if (this._temporaryStateInformation.statusEffects.TryGetValue("armor", out statusEffectStack))
      statusEffectStack.Count = armor;
    int a = this.CalcBonusDamage((CharacterState) null, damageSourceCard, damage, Damage.Type.Default);
    int b = System.Math.Max(0, a);
    int attackedDamage = this.CalcAttackedDamage(b, (CharacterState) null, damageSourceCard, Damage.Type.Default, out visualDamage);
    this.TemporaryPreviewsEnabled = false;
    return attackedDamage;
  }

  /// <summary>
  /// Coroutine form of GetDamageToTarget that really runs the defensive status effects, so shields
  /// and armor are consumed. A pyre heart then passes the result through relic tower-damage effects
  /// and shows that final number.
  /// </summary>
  public System.Collections.IEnumerator DoGetDamageToTarget(
    int damage,
    CharacterState attacker,
    CardState damageSourceCard,
    bool damageSourceCardFinishingResolution,
    Damage.Type damageType = Damage.Type.Default,
    System.Action<int, int, int> getVisualAndResultingDamage = null)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    int resultingDamage = this.CalcBonusDamage(attacker, damageSourceCard, damage, damageType);
    resultingDamage = System.Math.Max(0, resultingDamage);
    int visualDamage = 0;
    int blockedDamage = 0;
    yield return this.DoCalcAttackedDamage(resultingDamage, attacker, damageSourceCard, damageSourceCardFinishingResolution, damageType, (vDmg, dmg, dmgBlocked) =>
    {
      this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
      visualDamage = vDmg;
      resultingDamage = dmg;
      blockedDamage = dmgBlocked;
    });
    if (this.IsPyreHeart())
    {
      RelicEffectParams relicEffectParams = new RelicEffectParams()
      {
        relicManager = this.relicManager,
        monsterManager = this.combatManager.GetMonsterManager(),
        heroManager = this.combatManager.GetHeroManager(),
        roomManager = this.roomManager,
        combatManager = this.combatManager,
        saveManager = this.combatManager.GetSaveManager()
      };
      resultingDamage = this.relicManager.ApplyTowerDamageTakenModifiedRelicEffects(resultingDamage, relicEffectParams);
      visualDamage = resultingDamage;
    }
    getVisualAndResultingDamage?.Invoke(visualDamage, resultingDamage, blockedDamage);
  }

  /// <summary>
  /// Applies the attacker's OnPreAttacking effects, then each trait of the responsible card in
  /// turn; each trait receives the previous trait's output.
  /// </summary>
  private int CalcBonusDamage(
    CharacterState attacker,
    CardState damageSourceCard,
    int damage,
    Damage.Type damageType)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    if ((UnityEngine.Object) attacker != (UnityEngine.Object) null)
      damage = this.CalcAttackerDamage(damage, attacker, damageType);
    // The responsible card comes from the combat manager given the attacker and source card; with
    // none, only the attacker's effects apply.
    CardState responsibleCard = CombatManager.GetResponsibleCard(attacker, damageSourceCard);
    if (responsibleCard != null)
    {
      System.Collections.Generic.IEnumerable<CardTraitState> traitStates = responsibleCard.GetTraitStates();
      if (traitStates != null)
      {
        CardTraitState.ApplyingDamageParameters damageParameters = new CardTraitState.ApplyingDamageParameters()
        {
          damage = damage,
          damageType = damageType,
          attacker = attacker,
          damageSourceCard = damageSourceCard,
          combatManager = this.combatManager
        };
        foreach (CardTraitState cardTraitState in traitStates)
        {
          damageParameters.damage = damage;
          damage = cardTraitState.OnApplyingDamage(damageParameters);
        }
      }
    }
    return damage;
  }

  /// <summary>
  /// Runs the card triggers tied to this unit's death: OnKill on the killing card, OnMonsterDeath
  /// on this unit's own card, then the per-floor death triggers. Nothing happens while the unit is
  /// alive or when ignoreTriggers is set.
  /// </summary>
  private System.Collections.IEnumerator CheckDeathCardTriggers(
    CardState damageSourceCard,
    CharacterState attacker,
    bool ignoreTriggers = false)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    if (this.IsDead && !ignoreTriggers)
    {
      CardState sourceCard = (CardState) null;
      // The damage source card is preferred; failing that, the attacking unit's spawner card
      // counts as the killer.
      if (damageSourceCard != null)
        sourceCard = damageSourceCard;
      else if ((UnityEngine.Object) attacker != (UnityEngine.Object) null)
        sourceCard = attacker.spawnerCard;
      if (sourceCard != null)
        yield return this.combatManager.ApplyCardTriggers(CardTriggerType.OnKill, sourceCard, false, -1, false, attacker, (System.Action) null);
      this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
      CardState selfPlayedCard = this.spawnerCard;
      if (selfPlayedCard != null)
      {
        bool triggersFired = false;
        // OnMonsterDeath runs once per fire count, so relic bonuses to that trigger repeat it; the
        // popup shows after each run that fired.
        int triggerCount = this.GetTriggerFireCount(CardTriggerTypeMethods.GetAssociatedCharacterTrigger(CardTriggerType.OnMonsterDeath).Value);
        for (int i = 0; i < triggerCount; ++i)
        {
          yield return this.combatManager.ApplyCardTriggers(CardTriggerType.OnMonsterDeath, selfPlayedCard, false, -1, true, (CharacterState) null, () => triggersFired = true);
          if (triggersFired && !this.PreviewMode)
          {
            string notification = this.GetBalanceData().GetStatusEffectsDisplayData().GetNotificationTriggeredKey(CardTriggerTypeMethods.GetAssociatedCharacterTrigger(CardTriggerType.OnMonsterDeath).Value).Localize();
            this.ShowNotification(notification, PopupNotificationUI.Source.Trigger);
          }
        }
      }
      this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
      if (this.GetSpawnPoint() != null && (UnityEngine.Object) this.GetSpawnPoint().GetRoomOwner() != (UnityEngine.Object) null)
      {
        int currentRoomIndex = this.GetSpawnPoint().GetRoomOwner().GetRoomIndex();
        // Team-specific floor triggers run before the any-unit floor trigger, all for the room the
        // unit died in.
        if (this.GetTeamType() == Team.Type.Heroes)
          yield return this.combatManager.ApplyCardTriggers(CardTriggerType.OnAnyHeroDeathOnFloor, (CardState) null, true, currentRoomIndex, true, (CharacterState) null, (System.Action) null);
        else if (this.GetTeamType() == Team.Type.Monsters)
          yield return this.combatManager.ApplyCardTriggers(CardTriggerType.OnAnyMonsterDeathOnFloor, (CardState) null, true, currentRoomIndex, true, (CharacterState) null, (System.Action) null);
        this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
        yield return this.combatManager.ApplyCardTriggers(CardTriggerType.OnAnyUnitDeathOnFloor, (CardState) null, true, currentRoomIndex, true, (CharacterState) null, (System.Action) null);
      }
    }
  }

  /// <summary>
  /// Fires this unit's OnAttacked statuses with the applied, sustained and original damage; effects
  /// such as retaliation can read all three.
  /// </summary>
  private System.Collections.IEnumerator DoAttackedStatusEffects(
    int damage,
    int damageSustained,
    int unmodifiedDamage,
    CharacterState attacker,
    CardState damageSourceCard,
    Damage.Type damageType)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    StatusEffectState.InputTriggerParams inputParams = new StatusEffectState.InputTriggerParams(this.combatManager)
    {
      damage = damage,
      damageSustained = damageSustained,
      unmodifiedDamage = unmodifiedDamage,
      attacker = attacker,
      damageSourceCard = damageSourceCard,
      damageType = damageType,
      attacked = this
    };
    StatusEffectState.OutputTriggerParams outputParams = new StatusEffectState.OutputTriggerParams();
    yield return this.statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnAttacked, this, inputParams, outputParams);
  }

  private System.Collections.IEnumerator DoPostAttackingStatusEffects(
    int damage,
    int damageSustained,
    int damageBlocked,
    int unmodifiedDamage,
    CharacterState attacked,
    Damage.Type damageType)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    StatusEffectState.InputTriggerParams inputParams = new StatusEffectState.InputTriggerParams(this.combatManager)
    {
      damage = damage,
      damageSustained = damageSustained,
      damageBlocked = damageBlocked,
      unmodifiedDamage = unmodifiedDamage,
      attacker = this,
      damageType = damageType,
      attacked = attacked
    };
    StatusEffectState.OutputTriggerParams outputParams = new StatusEffectState.OutputTriggerParams();
    yield return this.statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnPostAttacking, this, inputParams, outputParams);
  }

  /// <summary>
  /// Test-only pass over the attacker's OnPreAttacking effects; output damage starts at the input
  /// and the effects may change it.
  /// </summary>
  private int CalcAttackerDamage(int damage, CharacterState attacker, Damage.Type damageType)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    StatusEffectState.InputTriggerParams inputParams = new StatusEffectState.InputTriggerParams(this.combatManager)
    {
      damage = damage,
      attacker = attacker,
      damageType = damageType,
      attacked = this
    };
    StatusEffectState.OutputTriggerParams outputParams = new StatusEffectState.OutputTriggerParams()
    {
      damage = damage
    };
    this.statusEffectManager.TestTriggerStatusEffects(StatusEffectData.TriggerStage.OnPreAttacking, attacker, inputParams, outputParams);
    return outputParams.damage;
  }

  /// <summary>
  /// The defensive stages run in a fixed order over one shared output: spell shield, damage shield,
  /// generic pre-attacked, armor, then fragile. Each stage sees the damage left by the previous
  /// one.
  /// </summary>
  private int CalcAttackedDamage(
    int damage,
    CharacterState attacker,
    CardState damageSourceCard,
    Damage.Type damageType,
    out int visualDamage)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    StatusEffectState.InputTriggerParams inputParams = new StatusEffectState.InputTriggerParams(this.combatManager)
    {
      damage = damage,
      attacker = attacker,
      damageSourceCard = damageSourceCard,
      damageType = damageType,
      attacked = this
    };
    StatusEffectState.OutputTriggerParams outputParams = new StatusEffectState.OutputTriggerParams()
    {
      damage = damage
    };
    this.statusEffectManager.TestTriggerStatusEffects(StatusEffectData.TriggerStage.OnPreAttackedSpellShield, this, inputParams, outputParams);
    this.statusEffectManager.TestTriggerStatusEffects(StatusEffectData.TriggerStage.OnPreAttackedDamageShield, this, inputParams, outputParams);
    this.statusEffectManager.TestTriggerStatusEffects(StatusEffectData.TriggerStage.OnPreAttacked, this, inputParams, outputParams);
    this.statusEffectManager.TestTriggerStatusEffects(StatusEffectData.TriggerStage.OnPreAttackedArmor, this, inputParams, outputParams);
    this.statusEffectManager.TestTriggerStatusEffects(StatusEffectData.TriggerStage.OnPreAttackedFragile, this, inputParams, outputParams);
    visualDamage = outputParams.GetVisualDamage();
    return outputParams.damage;
  }

  /// <summary>
  /// Same stage order as CalcAttackedDamage, but the effects really fire and can spend shields and
  /// armor; the callback also reports how much damage was blocked.
  /// </summary>
  private System.Collections.IEnumerator DoCalcAttackedDamage(
    int damage,
    CharacterState attacker,
    CardState damageSourceCard,
    bool damageSourceCardFinishingResolution,
    Damage.Type damageType,
    System.Action<int, int, int> getVisualAndResultingDamage = null)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    StatusEffectState.InputTriggerParams inputParams = new StatusEffectState.InputTriggerParams(this.combatManager)
    {
      damage = damage,
      attacker = attacker,
      damageSourceCard = damageSourceCard,
      damageSourceCardFinishingResolution = damageSourceCardFinishingResolution,
      damageType = damageType,
      attacked = this
    };
    StatusEffectState.OutputTriggerParams outputParams = new StatusEffectState.OutputTriggerParams()
    {
      damage = damage
    };
    yield return this.statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnPreAttackedSpellShield, this, inputParams, outputParams);
    yield return this.statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnPreAttackedDamageShield, this, inputParams, outputParams);
    yield return this.statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnPreAttacked, this, inputParams, outputParams);
    yield return this.statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnPreAttackedArmor, this, inputParams, outputParams);
    yield return this.statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnPreAttackedFragile, this, inputParams, outputParams);
    getVisualAndResultingDamage?.Invoke(outputParams.GetVisualDamage(), outputParams.damage, outputParams.damageBlocked);
  }

  /// <summary>
  /// Tests regen and poison first so the room is only focused when one of them will act; regen then
  /// runs before poison, each with fresh output parameters.
  /// </summary>
  private System.Collections.IEnumerator RunPostCombatStatusEffects(
    BalanceData.TimingData timingData,
    RoomUI roomUI)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    StatusEffectState.InputTriggerParams inputParams = new StatusEffectState.InputTriggerParams(this.combatManager)
    {
      associatedCharacter = this
    };
    StatusEffectState.OutputTriggerParams outputParams = new StatusEffectState.OutputTriggerParams();
    bool willTriggerRegen = this.statusEffectManager.TestTriggerStatusEffects(StatusEffectData.TriggerStage.OnPostCombatRegen, this, inputParams, outputParams);
    outputParams = new StatusEffectState.OutputTriggerParams();
    bool willTriggerPoison = this.statusEffectManager.TestTriggerStatusEffects(StatusEffectData.TriggerStage.OnPostCombatPoison, this, inputParams, outputParams);
    if (willTriggerRegen || willTriggerPoison)
    {
      if (!this.IsRoomInFocus())
        yield return this.FocusRoom();
      this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
      if (willTriggerRegen)
      {
        outputParams = new StatusEffectState.OutputTriggerParams();
        yield return this.statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnPostCombatRegen, this, inputParams, outputParams);
        // Waits only when a status effect actually fired, so the pause matches visible activity.
        if (outputParams.statusTriggered)
          yield return (object) CoreUtil.WaitForSecondsOrBreak(timingData.StatusEffectTriggered);
      }
      this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
      if (willTriggerPoison)
      {
        outputParams = new StatusEffectState.OutputTriggerParams();
        yield return this.statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnPostCombatPoison, this, inputParams, outputParams);
        if (outputParams.statusTriggered)
          yield return (object) CoreUtil.WaitForSecondsOrBreak(timingData.StatusEffectTriggered);
      }
    }
  }

  private System.Collections.IEnumerator RunAlmostPostRoomCombatStatusEffects(
    BalanceData.TimingData timingData)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    StatusEffectState.InputTriggerParams inputParams = new StatusEffectState.InputTriggerParams(this.combatManager)
    {
      associatedCharacter = this
    };
    StatusEffectState.OutputTriggerParams outputParams = new StatusEffectState.OutputTriggerParams();
    yield return this.statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnAlmostPostRoomCombat, this, inputParams, outputParams);
    if (outputParams.statusTriggered)
      yield return (object) CoreUtil.WaitForSecondsOrBreak(timingData.StatusEffectTriggered);
  }

  private System.Collections.IEnumerator RunPostRoomCombatStatusEffects(
    BalanceData.TimingData timingData)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    StatusEffectState.InputTriggerParams inputParams = new StatusEffectState.InputTriggerParams(this.combatManager)
    {
      associatedCharacter = this
    };
    StatusEffectState.OutputTriggerParams outputParams = new StatusEffectState.OutputTriggerParams();
    yield return this.statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnPostRoomCombat, this, inputParams, outputParams);
    if (outputParams.statusTriggered)
      yield return (object) CoreUtil.WaitForSecondsOrBreak(timingData.StatusEffectTriggered);
  }

  public void SetOverrideTimingAndBalanceData(
    BalanceData overrideBalanceData,
    BalanceData.TimingData overrideTimingData)
  {
    this.overrideBalanceData = overrideBalanceData;
    this.overrideTimingData = overrideTimingData;
  }

  /// <summary>
  /// A linked unit forwards the death animation to its linked character. Previews and repeated
  /// calls return a token with no state, which reports done straight away.
  /// </summary>
  public CharacterState.MovementDoneToken PlayDeathAnimation(bool wasEaten = false)
  {
    if ((UnityEngine.Object) this._primaryStateInformation.linkedCharacterState != (UnityEngine.Object) null)
      return this._primaryStateInformation.linkedCharacterState.PlayDeathAnimation(wasEaten);
    if (this.PreviewMode)
      return new CharacterState.MovementDoneToken();
    if (this.hasPlayedDeathAnimation)
      return new CharacterState.MovementDoneToken();
    this.hasPlayedDeathAnimation = true;
    this.UpdateRoomRelentlessVfx();
    CharacterState.MovementDoneToken doneToken = this.DoMovementDying();
    this.UpdateCharacterStateUI();
    // Eaten units die without the death sound.
    if (!wasEaten)
      this.PlayCharacterSound("Combat_Death");
    LansaLix.CoreSignals.AdaptiveMusicBoardUpdated.Dispatch();
    return doneToken;
  }

  /// <summary>
  /// Counts kills of hero-team units only: a kill by a pyre heart goes to its own stat, room 0
  /// counts as the first floor and room 2 as the top floor; other rooms add nothing.
  /// </summary>
  private void UpdateEnemiesKilledRunStats(CharacterState attacker)
  {
    if (this.GetTeamType() == Team.Type.Heroes)
    {
      if ((UnityEngine.Object) attacker != (UnityEngine.Object) null && attacker.IsPyreHeart())
      {
        this.combatManager.GetSaveManager().IncrementRunStat(RunStat.StatType.EnemiesKilledByPyre, 1);
      }
      else
      {
        if (this.GetCurrentRoomIndex() == 0)
        {
          this.combatManager.GetSaveManager().IncrementRunStat(RunStat.StatType.EnemiesKilledFirstFloor, 1);
          return;
        }
        if (this.GetCurrentRoomIndex() != 2)
          return;
        this.combatManager.GetSaveManager().IncrementRunStat(RunStat.StatType.EnemiesKilledTopFloor, 1);
      }
    }
  }

  /// <summary>
  /// Plays the death and notifies listeners once HP or despawn has made the unit dead. The death
  /// signal runs before the removed signal, and then all listeners are dropped so a later state
  /// cannot call them again.
  /// </summary>
  private System.Collections.IEnumerator CheckForDeath(
    CardState damageSourceCard,
    CharacterState attacker)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    LansaLix.Logging.Log.Assert(!this.HasFinishedDying, LansaLix.Logging.LogGroups.Engine, $"Error: Character {(object) this} is playing death anim/vfx/sfx twice");
    if (this.IsDead)
    {
      if (!this.PreviewMode)
      {
        // Boss-type deaths clear the chatter of both killer and victim and show the kill cam
        // before the death animation.
        if (this.IsOuterTrainBoss() || this.IsMiniboss() || this.IsPyreHeart())
        {
          if ((UnityEngine.Object) attacker != (UnityEngine.Object) null)
          {
            this.combatManager.Chatter.ClearCharacterChatter(attacker);
            attacker.ChatterClearedSignal.Dispatch(false);
          }
          this.combatManager.Chatter.ClearCharacterChatter(this);
          this.ChatterClearedSignal.Dispatch(false);
          yield return this.combatManager.ShowKillCam(this);
        }
        this.PlayDeathAnimation();
        this.UpdateEnemiesKilledRunStats(attacker);
      }
      // Set even in preview mode, so ApplyDamage stops its later stages for a simulated death too.
      this.PrimaryStateInformation.hasFinishedDying = true;
      CharacterDeathParams deathParams = new CharacterDeathParams()
      {
        deadCharacter = this,
        attackingCharacter = attacker,
        attackingCard = damageSourceCard,
        relicManager = this.relicManager,
        saveManager = this.combatManager.GetSaveManager(),
        popupNotificationManager = this.popupNotificationManager
      };
      yield return (object) this.PrimaryStateInformation.deathSignal.Invoke(deathParams);
      yield return (object) this.PrimaryStateInformation.characterRemovedSignal.Invoke();
      this.RemoveSignals();
      DG.Tweening.ShortcutExtensions.DOKill(this.transform);
    }
  }

  /// <summary>
  /// Listeners attach to the state copy active at call time; a listener added during a preview
  /// lands on the preview copy only.
  /// </summary>
  public void AddDeathSignal(
    LansaLix.CoroutineSignal<CharacterDeathParams>.SignalCallback callback,
    bool addOnce = false)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    if (addOnce)
      this.PrimaryStateInformation.deathSignal.AddOnce(callback);
    else
      this.PrimaryStateInformation.deathSignal.AddListener(callback);
  }

  public void AddCharacterRemovedSignal(
    LansaLix.CoroutineSignal.SignalCallback callback,
    bool addOnce = false)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    if (addOnce)
      this.PrimaryStateInformation.characterRemovedSignal.AddOnce(callback);
    else
      this.PrimaryStateInformation.characterRemovedSignal.AddListener(callback);
  }

  public void AddHpChangedListener(System.Action<CharacterState, int> callback)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    this.PrimaryStateInformation.hpChangedSignal.AddListener(callback);
  }

  public void AddStatusEffectChangedListener(System.Action<string, int> callback)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    this.PrimaryStateInformation.statusEffectChangedSignal.AddListener(callback);
  }

  /// <summary>
  /// Computes the heal after card traits, heal multiplier, heal immunity and room regen bonus, by
  /// default limited to missing HP. Example: MaxHp 10, HP 7 and a heal of 5 yields 3.
  /// </summary>
  public int GetHealToTarget(
    int amount,
    CardState responsibleCard,
    bool fromMaxHPChange,
    bool limitByHp = true)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    CardTraitState.ApplyingHealParameters healParameters = new CardTraitState.ApplyingHealParameters()
    {
      combatManager = this.combatManager
    };
    if (responsibleCard != null)
    {
      foreach (CardTraitState traitState in responsibleCard.GetTraitStates())
      {
        healParameters.healAmount = amount;
        // Each trait receives the amount produced by the previous one.
        amount = traitState.OnApplyingHeal(healParameters);
      }
    }
    if (this.HasStatusEffect("heal multiplier") || this.HasStatusEffect("heal immunity"))
    {
      StatusEffectHealMultiplierState multiplierState;
      if ((multiplierState = this.GetStatusEffect("heal multiplier") as StatusEffectHealMultiplierState) != null)
        amount = (int) ((double) amount * (double) multiplierState.GetHealMultiplier());
      StatusEffectHealImmunityState immunityState;
      // Heal immunity is ignored when the heal comes from a max HP increase, so BuffMaxHP still
      // raises current HP.
      if (!fromMaxHPChange && (immunityState = this.GetStatusEffect("heal immunity") as StatusEffectHealImmunityState) != null)
        amount = (int) ((double) amount * (double) immunityState.GetHealMultiplier());
    }
    if (this.HasStatusEffect("regen") && this.GetSpawnPoint() != null)
    {
      int modifiedRegen = this.GetSpawnPoint().GetRoomOwner().GetRoomStateModifiedRegen(this, this.combatManager?.GetHeroManager(), this.combatManager?.GetMonsterManager(), this.roomManager, this.relicManager);
      amount += modifiedRegen;
    }
    // limitByHp can give a negative result when HP is above MaxHp.
    return limitByHp ? System.Math.Min(amount, this.GetMaxHP() - this.PrimaryStateInformation.Hp) : amount;
  }

  public void PreviewHpOnPyreHeart(int previewHp)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    // Only a unit in preview mode or a pyre heart has its HP overwritten.
    if (!this.PreviewMode && !this.IsPyreHeart())
      return;
    this.PrimaryStateInformation.Hp = previewHp;
  }

  /// <summary>
  /// Heals a living, healable unit. The unlimited amount is computed first so a negative result
  /// skips everything, then it is limited to missing HP before HP is raised and the heal triggers
  /// run.
  /// </summary>
  public System.Collections.IEnumerator ApplyHeal(
    int amount,
    bool triggerOnHeal = true,
    CardState responsibleCard = null,
    RelicState relicState = null,
    bool fromMaxHPChange = false)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    amount = this.GetHealToTarget(amount, responsibleCard, fromMaxHPChange, false);
    if (this.IsAlive && this.PrimaryStateInformation.canBeHealed && amount >= 0)
    {
      amount = System.Math.Min(amount, this.GetMaxHP() - this.PrimaryStateInformation.Hp);
      LansaLix.Logging.Log.Verbose(LansaLix.Logging.LogGroups.Gameplay, string.Format("Healing {0} for {1}", (object) this, (object) amount));
      this.UpdateHp(this.PrimaryStateInformation.Hp + amount);
      if (!this.PreviewMode)
      {
        if (!(relicState?.FromCovenant ?? false))
        {
          this.soundManager.PlaySfx("Combat_Heal");
        }
        // Heal-immune units show a notification instead of the heal number, except for max HP
        // increases.
        if (!this.HasStatusEffect("heal immunity") | fromMaxHPChange)
          this.charUI.ApplyStateToUI(this, this.popupNotificationManager, amount, false, triggerOnHeal && !fromMaxHPChange, relicState);
        else
          this.ShowNotification(LocalizationExtensions.Localize("StatusEffect_HealImmunity_NotificationText"), PopupNotificationUI.Source.General);
        // Only monster-team heals count toward the healing run stat, and max HP increases do not.
        if (this.GetTeamType() == Team.Type.Monsters && !fromMaxHPChange)
          this.combatManager.GetSaveManager().IncrementRunStat(RunStat.StatType.HealingDone, amount);
      }
      // The card OnHealed trigger and the character OnHeal trigger run even when the limited
      // amount is 0.
      if (triggerOnHeal)
      {
        yield return this.combatManager.ApplyCardTriggers(CardTriggerType.OnHealed, this.spawnerCard, false, -1, true, (CharacterState) null, (System.Action) null);
        yield return this.combatManager.QueueAndRunTrigger(this, CharacterTriggerData.Trigger.OnHeal, true, true, new CharacterState.FireTriggersData()
        {
          paramInt = amount
        });
      }
    }
  }

  /// <summary>
  /// Adds to one of two separate buff pools; status-effect buffs are kept apart so
  /// GetAttackDamageWithoutStatusEffectBuffs can leave them out. Amounts of 0 or less are ignored.
  /// </summary>
  public void BuffDamage(
    int amount,
    RelicState relicState = null,
    bool fromStatusEffect = false)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    if (amount <= 0)
      return;
    if (!(relicState?.FromCovenant ?? false))
    {
      this.soundManager.PlaySfx("Combat_Buff");
    }
    if (fromStatusEffect)
      this.PrimaryStateInformation.DamageBuffFromStatusEffects += amount;
    else
      this.PrimaryStateInformation.DamageBuff += amount;
    this.UpdateCharacterStateUI();
  }

  /// <summary>
  /// Subtracts from one of the two buff pools, which may go negative; GetAttackDamage clamps only
  /// the final total.
  /// </summary>
  public void DebuffDamage(
    int amount,
    RelicState relicState = null,
    bool fromStatusEffect = false)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    if (amount <= 0)
      return;
    if (!(relicState?.FromCovenant ?? false))
    {
      this.soundManager.PlaySfx("Combat_Debuff");
    }
    if (fromStatusEffect)
      this.PrimaryStateInformation.DamageBuffFromStatusEffects -= amount;
    else
      this.PrimaryStateInformation.DamageBuff -= amount;
    this.UpdateCharacterStateUI();
  }

  /// <summary>
  /// Raises MaxHp and then heals by the same amount as a max HP change, so heal immunity does not
  /// cancel it; HP growth is still limited by the new maximum.
  /// </summary>
  public System.Collections.IEnumerator BuffMaxHP(
    int amount,
    bool triggerOnHeal = true,
    RelicState relicState = null)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    if (amount > 0)
    {
      if (!(relicState?.FromCovenant ?? false))
      {
        this.soundManager.PlaySfx("Combat_Buff");
      }
      this.PrimaryStateInformation.MaxHp += amount;
      yield return this.ApplyHeal(amount, triggerOnHeal, relicState: relicState, fromMaxHPChange: true);
      this.UpdateCharacterStateUI();
    }
  }

  /// <summary>
  /// Lowers MaxHp no lower than the floor and takes the same amount from HP no lower than 0.
  /// Example: MaxHp 5, HP 5, amount 7 and floor 1 gives MaxHp 1 and HP 0, and the unit that was
  /// alive is sacrificed.
  /// </summary>
  public System.Collections.IEnumerator DebuffMaxHP(int amount, int floor = 1)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    if (amount > 0)
    {
      bool wasAlive = this.IsAlive;
      this.soundManager.PlaySfx("Combat_Debuff");
      CharacterState.StateInformation stateInformation = this.PrimaryStateInformation;
      stateInformation.MaxHp = System.Math.Max(stateInformation.MaxHp - amount, floor);
      this.UpdateHp(System.Math.Max(0, this.PrimaryStateInformation.Hp - amount));
      this.UpdateCharacterStateUI();
      // Only a unit that this debuff killed is sacrificed; an already dead unit is left alone.
      if (wasAlive && !this.IsAlive)
        yield return this.Sacrifice((CardState) null);
    }
  }

  public UnityEngine.Sprite GetSprite()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    return this.sprite;
  }

  public UnityEngine.RuntimeAnimatorController GetAnimatorController()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    return this.animationController;
  }

  /// <summary>
  /// Returns the first heal effect found on a PostCombatHealing trigger, or null; IsHealer and
  /// ApplyCardUpgrade rely on this.
  /// </summary>
  public CardEffectState GetHealerEffect()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    foreach (CharacterTriggerState trigger in this.triggers)
    {
      if (trigger.GetTrigger() == CharacterTriggerData.Trigger.PostCombatHealing)
      {
        foreach (CardEffectState effect in trigger.GetEffects(true))
        {
          if (effect.GetCardEffect() is CardEffectHeal)
            return effect;
        }
      }
    }
    return (CardEffectState) null;
  }

  public bool HasEffectTrigger(CharacterTriggerData.Trigger triggerType)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    foreach (CharacterTriggerState trigger in this.triggers)
    {
      if (trigger.GetTrigger() == triggerType)
        return true;
    }
    return false;
  }

  /// <summary>
  /// True when at least one trigger reports that it should be displayed on the character.
  /// </summary>
  public bool HasAnyVisibleTriggers()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    foreach (CharacterTriggerState trigger in this.triggers)
    {
      if (trigger.ShouldDisplayOnCharacter())
        return true;
    }
    return false;
  }

  public bool IsHealer()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    return this.GetHealerEffect() != null;
  }

  public bool IsChampion()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    foreach (SubtypeData subtype in this.subtypes)
    {
      if (subtype.IsChampion)
        return true;
    }
    return false;
  }

  public bool IsTreasureCollector()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    foreach (SubtypeData subtype in this.subtypes)
    {
      if (subtype.IsTreasureCollector)
        return true;
    }
    return false;
  }

  public System.Collections.Generic.List<CharacterTriggerState> GetTriggers()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    return this.triggers;
  }

  /// <summary>
  /// Compares subtypes by key, so distinct SubtypeData objects with the same key match; a unit with
  /// no subtype list matches nothing.
  /// </summary>
  public bool GetHasSubtype(SubtypeData subtypeData)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.Destroyed);
    if (this.subtypes == null)
      return false;
    string key = subtypeData.Key;
    foreach (SubtypeData subtype in this.subtypes)
    {
      if (subtype.Key == key)
        return true;
    }
    return false;
  }

  public System.Collections.Generic.List<SubtypeData> GetSubtypes()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    return this.subtypes;
  }

  public CharacterChatterData GetCharacterChatterData()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    return this.characterChatterData;
  }

  public System.Collections.Generic.List<string> GetCharacterLoreTooltipKeys()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    return this.characterLoreTooltipKeys;
  }

  /// <summary>
  /// Notifies every enchant effect on any trigger that spawn points changed, whatever the trigger
  /// type.
  /// </summary>
  public void TryTriggerEnchantment()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    for (int index = 0; index < this.triggers.Count; ++index)
    {
      foreach (CardEffectState effect in this.triggers[index].GetEffects(true))
      {
        if (effect.GetCardEffect() is ICardEnchantEffect cardEffect)
          cardEffect.OnSpawnPointsChanged();
      }
    }
  }

  /// <summary>
  /// Returns a new list each call; stacks at 0 are left out unless includeZeroStacks is set.
  /// </summary>
  public void GetStatusEffects(
    out System.Collections.Generic.List<CharacterState.StatusEffectStack> statusEffectStacks,
    bool includeZeroStacks = false)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.Destroyed);
    statusEffectStacks = new System.Collections.Generic.List<CharacterState.StatusEffectStack>();
    foreach (System.Collections.Generic.KeyValuePair<string, CharacterState.StatusEffectStack> statusEffect in this.PrimaryStateInformation.statusEffects)
    {
      if (includeZeroStacks || statusEffect.Value.Count > 0)
        statusEffectStacks.Add(statusEffect.Value);
    }
  }

  /// <summary>
  /// Case-insensitive scan of all entries, unlike the dictionary lookups elsewhere, which lowercase
  /// the id first.
  /// </summary>
  public int GetStatusEffectStacks(string statusId)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    foreach (System.Collections.Generic.KeyValuePair<string, CharacterState.StatusEffectStack> statusEffect in this.PrimaryStateInformation.statusEffects)
    {
      if (statusId.ToLowerInvariant() == statusEffect.Key.ToLowerInvariant())
        return statusEffect.Value.Count;
    }
    return 0;
  }

  public ICharacterManager GetCharacterManager()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    return this.characterManager;
  }

  public Team.Type GetTeamType()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.Destroyed);
    return this.teamType;
  }

  public float GetFacing()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    // Monsters face +1 and every other team faces -1; attack, slide and hit-react motions are
    // multiplied by this sign.
    return this.GetTeamType() != Team.Type.Monsters ? -1f : 1f;
  }

  /// <summary>
  /// Fires every trigger of the given type, possibly several times each. If the combat manager is
  /// already running its trigger queue and this call did not come from it, the trigger is queued
  /// instead so triggers run one at a time.
  /// </summary>
  public System.Collections.IEnumerator FireTriggers(
    CharacterTriggerData.Trigger trigger,
    bool canAttackOrHeal = true,
    bool canFireTriggers = true,
    CharacterState.FireTriggersData fireTriggersData = null,
    int triggerCount = 1,
    bool fromRunningTriggerQueue = false)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    if (this.combatManager.IsRunningTriggerQueue && !fromRunningTriggerQueue)
    {
      this.combatManager.QueueTrigger(this, trigger, canAttackOrHeal, canFireTriggers, fireTriggersData, triggerCount);
    }
    else
    {
      // Dead bosses and minibosses fire no triggers at all, not even OnDeath.
      if (this.IsDead && (this.IsMiniboss() || this.IsOuterTrainBoss()))
        yield break;
      int paramInt = fireTriggersData?.paramInt ?? 0;
      bool isReplayable = fireTriggersData?.isReplayable ?? true;
      CharacterState overrideTargetCharacter = fireTriggersData?.overrideTargetCharacter;
      StatusEffectState.InputTriggerParams inputParams = new StatusEffectState.InputTriggerParams(this.combatManager)
      {
        canAttackOrHeal = canAttackOrHeal,
        canFireTriggers = canFireTriggers
      };
      StatusEffectState.OutputTriggerParams outputParams = new StatusEffectState.OutputTriggerParams()
      {
        canAttackOrHeal = canAttackOrHeal,
        canFireTriggers = canFireTriggers
      };
      // OnPreCharacterTrigger statuses can switch off canFireTriggers or canAttackOrHeal in the
      // output before anything fires.
      if (this.HasEffectTrigger(trigger))
        yield return this.statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnPreCharacterTrigger, this, inputParams, outputParams);
      this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
      bool hasFiredPostCombatTriggerAnimation = false;
      // PostCombatHealing can still run when other triggers are blocked, as long as attacking or
      // healing is allowed.
      if (outputParams.canFireTriggers || outputParams.canAttackOrHeal && trigger == CharacterTriggerData.Trigger.PostCombatHealing)
      {
        for (int index = 0; index < this.triggers.Count; ++index)
        {
          CharacterTriggerState triggerState = this.triggers[index];
          // Triggers fire without the effect test when the unit has no spawn point; otherwise
          // their effects must pass TestEffects for the unit's room.
          if (triggerState.GetTrigger() == trigger && (this.GetSpawnPoint() == null || this.combatManager.TestEffects(triggerState.GetEffects(true), this.GetSpawnPoint().GetRoomOwner().GetRoomIndex(), (CardState) null, this, null)))
          {
            // The attack pose and resolve sound play once per call for post-combat triggers,
            // however many triggers match.
            if (!hasFiredPostCombatTriggerAnimation && (trigger == CharacterTriggerData.Trigger.PostCombat || trigger == CharacterTriggerData.Trigger.PostCombatHealing))
            {
              if (!this.PreviewMode)
              {
                this.DoMovementAttacking(0.0f, this.ActiveTiming.UnitAttackDuration);
                this.PlayCharacterSound("Combat_Resolve");
              }
              hasFiredPostCombatTriggerAnimation = true;
            }
            if (!this.PreviewMode && trigger == CharacterTriggerData.Trigger.OnTurnBegin)
              this.DoMovementAttacking(0.0f, this.ActiveTiming.UnitAttackDuration);
            int currentRoomIndex = this.GetCurrentRoomIndex();
            // The room is selected only when the index is valid; -1 from a unit without a room
            // skips this.
            if (CoreUtil.INRANGE(currentRoomIndex, 0, this.roomManager.GetNumRooms() - 1))
              yield return this.roomManager.GetRoomUI().SetSelectedRoom(currentRoomIndex);
            string triggerNotificationKey = triggerState.GetNotificationKey();
            string bonusTriggerNotificationKey = triggerState.GetBonusNotificationKey();
            // Fire count is the relic-adjusted count times the requested count; a monster with a
            // +1 relic modifier asked for 2 fires 2 x 2 = 4 times.
            int fireCount = this.GetTriggerFireCount(trigger) * triggerCount;
            if (!this.PreviewMode && this.GetTeamType() == Team.Type.Monsters && System.Array.Exists<CharacterTriggerData.Trigger>(this.runStatsTriggersTracked, t => t == trigger))
              this.combatManager.GetSaveManager().IncrementRunStat(RunStat.StatType.TriggerFired, fireCount, trigger.ToString());
            for (int fireIndex = 0; fireIndex < fireCount; ++fireIndex)
            {
              // Once dead, only OnDeath, OnHit and OnEaten keep firing; any other trigger stops
              // the whole call.
              if (this.IsDead && trigger != CharacterTriggerData.Trigger.OnDeath && trigger != CharacterTriggerData.Trigger.OnHit && trigger != CharacterTriggerData.Trigger.OnEaten)
                yield break;
              if (trigger == CharacterTriggerData.Trigger.OnDeath && this.PrimaryStateInformation.despawned)
                yield break;
              // Recorded so HideUnit can keep the unit visible until its death trigger has fired.
              if (trigger == CharacterTriggerData.Trigger.OnDeath)
                this.PrimaryStateInformation.firedDeathTrigger = true;
              if (triggerState.ShouldShowTriggerNotification() && !this.PreviewMode)
              {
                if (!CharacterTriggerData.TriggersWithoutDelay.Contains(trigger))
                  yield return (object) CoreUtil.WaitForSecondsOrBreak(this.ActiveTiming.CharacterTriggerPreFire);
                if (!string.IsNullOrEmpty(triggerNotificationKey))
                {
                  string str = triggerNotificationKey.Localize();
                  if (!string.IsNullOrEmpty(str))
                    this.ShowNotification(str, PopupNotificationUI.Source.Trigger);
                }
                if (!string.IsNullOrEmpty(bonusTriggerNotificationKey))
                {
                  string notification = bonusTriggerNotificationKey.Localize();
                  if (!string.IsNullOrEmpty(notification))
                    this.ShowNotification(notification, PopupNotificationUI.Source.General);
                }
              }
              // The first run asks for the first-execution effects and later runs for the repeat
              // ones.
              bool isFirstExecution = fireIndex == 0;
              System.Collections.Generic.List<CardEffectState> effects = triggerState.GetEffects(isFirstExecution);
              yield return this.ApplyEffects(effects, overrideTargetCharacter, (CombatManager.ApplyEffectsAction) ((_, __) => this.PostEffectFired(isReplayable, triggerState, effects)), fireCount);
              this.AssertNotDestroyed(CharacterState.DestroyedState.Destroyed);
              if (!CharacterTriggerData.TriggersWithoutDelay.Contains(trigger) && !this.PreviewMode)
                yield return (object) CoreUtil.WaitForSecondsOrBreak(this.ActiveTiming.CharacterTriggerPostFire);
            }
          }
        }
      }
      // Chatter and relic effects run once per call after all triggers, and relic effects only for
      // replayable triggers.
      if (!this.IsDead)
        this.combatManager.Chatter.CharacterTrigger(this, trigger);
      if (isReplayable)
      {
        yield return this.relicManager.ApplyCharacterTriggerRelicEffect(trigger, this, paramInt);
      }
    }
  }

  /// <summary>
  /// Runs after each batch of trigger effects: a replayable trigger is recorded as a successful
  /// battle trigger, and outside previews the trigger VFX plays.
  /// </summary>
  private System.Collections.IEnumerator PostEffectFired(
    bool isReplayable,
    CharacterTriggerState triggerState,
    System.Collections.Generic.List<CardEffectState> effects)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.Destroyed);
    CharacterTriggerData.Trigger trigger = triggerState.GetTrigger();
    if (isReplayable)
      this.combatManager.AddSuccessfulBattleTrigger(this.teamType, trigger, effects, this.GetSpawnerCard());
    if (!this.PreviewMode && !this.IsDestroyed)
      this.charUI.PlayTriggerVFX(triggerState);
    yield break;
  }

  public System.Collections.IEnumerator OnOtherCharacterSpawned(
    CharacterState character,
    MonsterManager monsterManager,
    HeroManager heroManager)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    // Only reacts to a live unit arriving in the same room as this one; both units need spawn
    // points.
    if (!((UnityEngine.Object) character == (UnityEngine.Object) null) && !character.IsDestroyed && character.GetSpawnPoint() != null && this.GetSpawnPoint() != null && (UnityEngine.Object) character.GetSpawnPoint().GetRoomOwner() == (UnityEngine.Object) this.GetSpawnPoint().GetRoomOwner())
    {
      foreach (IRoomStateModifier roomStateModifier in this.GetRoomStateModifiers())
      {
        if (roomStateModifier is IRoomStateSpawnModifier stateSpawnModifier)
        {
          yield return stateSpawnModifier.CharacterSpawned(character, monsterManager, heroManager);
        }
      }
    }
  }

  public System.Collections.IEnumerator OnCharacterAscend(
    BalanceData.AnimationTimingData timingData,
    SpawnPoint oldSpawnPoint,
    SpawnPoint newSpawnPoint,
    RoomUI roomUI)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    // A unit that can destroy rooms plays its attack in the room it leaves before the relentless
    // VFX moves to the new room.
    if (this.CanDestroyRoom() && oldSpawnPoint != null && (UnityEngine.Object) oldSpawnPoint.GetRoomOwner() != (UnityEngine.Object) null)
    {
      yield return roomUI.SetSelectedRoom(oldSpawnPoint.GetRoomOwner().GetRoomIndex());
      yield return this.DoAttackAnimation(timingData);
    }
    this.UpdateRoomRelentlessVfx(newSpawnPoint);
  }

  /// <summary>
  /// Fixed rhythm: start the attack animation, wait the windup, play the hit sound and a small
  /// shake, then wait out the attack duration.
  /// </summary>
  public System.Collections.IEnumerator DoAttackAnimation(
    BalanceData.AnimationTimingData timingData)
  {
    this.GetCharacterUI().DoAttackAnimation(this.GetFacing(), timingData.relentlessEnemyRoomDestroyWindup, timingData.relentlessEnemyRoomDestroyAttackDuration, null);
    this.PlayCharacterSound("Combat_AttackPrep");
    yield return (object) CoreUtil.WaitForSecondsOrBreak(timingData.relentlessEnemyRoomDestroyWindup);
    this.soundManager.PlaySfx("Combat_Attack");
    this.gameCamera.DoDamageShake(this.preferencesManager.CameraShakeEnabled, CharacterState.DamageShake.Small);
    yield return (object) CoreUtil.WaitForSecondsOrBreak(timingData.relentlessEnemyRoomDestroyAttackDuration);
  }

  public bool CanDestroyRoom()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    return this.HasStatusEffect("relentless");
  }

  /// <summary>
  /// Only hero-team units with relentless show the room VFX. A dead unit passes null, which clears
  /// the effect.
  /// </summary>
  public void UpdateRoomRelentlessVfx(SpawnPoint spawnPointNext = null)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    if (this.GetTeamType() != Team.Type.Heroes || !this.HasStatusEffect("relentless"))
      return;
    spawnPointNext = spawnPointNext ?? this.GetSpawnPoint();
    if (this.IsDead)
      spawnPointNext = (SpawnPoint) null;
    this.roomManager.ShowRoomRelentlessVfx(spawnPointNext != null ? spawnPointNext.GetRoomOwner() : (RoomState) null);
  }

  /// <summary>
  /// Deactivates any previous anchor before switching, so only one anchor is active for this unit.
  /// The animated move takes 0.5 seconds after a 0.2 second delay; the instant move calls the
  /// callback straight away.
  /// </summary>
  public void AttachToAnchor(
    LansaLix.BossAnchor anchor,
    bool animate = true,
    System.Action characterReachedAnchor = null)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    if ((UnityEngine.Object) this.anchor != (UnityEngine.Object) null)
      this.anchor.DeactivateAnchor();
    this.anchor = anchor;
    if ((UnityEngine.Object) anchor != (UnityEngine.Object) null)
    {
      if (animate)
      {
        CharacterState.WorldMovementData worldMovementData = new CharacterState.WorldMovementData();
        worldMovementData.Reset();
        worldMovementData.position = anchor.GetAnchorPosition();
        worldMovementData.animationTime = 0.5f;
        worldMovementData.delay = 0.2f;
        this.SetWorldPosition(worldMovementData, characterReachedAnchor, true);
      }
      else
      {
        this.transform.position = anchor.GetAnchorPosition();
        if (characterReachedAnchor != null)
          characterReachedAnchor();
      }
    }
    this.UpdateCharacterStateUI();
  }

  /// <summary>
  /// Hero-team units fire each trigger once; monster-team units fire 1 plus the relic modifier for
  /// that trigger.
  /// </summary>
  public int GetTriggerFireCount(CharacterTriggerData.Trigger trigger)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    return this.GetTeamType() != Team.Type.Monsters ? 1 : 1 + this.relicManager.GetTriggerFireCountModifier(trigger);
  }

  /// <summary>
  /// Picks the room for the effects: the current spawn point's room, else the last known spawn
  /// point's room, else room 0 for an enchanter and -1 otherwise.
  /// </summary>
  private System.Collections.IEnumerator ApplyEffects(
    System.Collections.Generic.List<CardEffectState> effects,
    CharacterState overrideTargetCharacter,
    CombatManager.ApplyEffectsAction onEffectsFired = null,
    int fireCount = 1)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    int roomIndex = this.IsEnchanter ? 0 : -1;
    SpawnPoint spawnPoint = this.GetSpawnPoint();
    RoomState roomOwner = spawnPoint != null ? spawnPoint.GetRoomOwner() : (RoomState) null;
    if (spawnPoint != null && (UnityEngine.Object) roomOwner != (UnityEngine.Object) null)
      roomIndex = roomOwner.GetRoomIndex();
    else if (this.PrimaryStateInformation.lastKnownSpawnPoint != null)
      roomIndex = this.PrimaryStateInformation.lastKnownSpawnPoint.GetRoomOwner().GetRoomIndex();
    // Before each effect, a unit that still exists plays the effect's action animation and VFX in
    // its room.
    CombatManager.ApplyPreEffectsVfxAction preEffectsVfxAction = (CombatManager.ApplyPreEffectsVfxAction) ((effectState, cardEffectParams) =>
    {
      if (!this.IsDestroyed)
      {
        this.charUI.DoExecuteActionAnimation(effectState.GetSourceCardEffectData().GetAnimToPlay());
        effectState.PlayEffectVfx(cardEffectParams, roomOwner, this.vfxManager, this.PreviewMode);
      }
    });
    yield return this.combatManager.ApplyEffects(effects, roomIndex, this.GetSpawnerCard(), false, (RelicState) null, this, (SpawnPoint) null, true, preEffectsVfxAction, onEffectsFired, false, (CharacterState) null, fireCount, overrideTargetCharacter, false, CardTriggerType.OnDiscard);
  }

  public void AddStatusEffect(string statusId, int numStacks)
  {
    this.AddStatusEffect(statusId, numStacks, new CharacterState.AddStatusEffectParams());
  }

  /// <summary>
  /// Adds stacks after card traits, relic modifiers, multipliers and adders have changed the count,
  /// then updates UI, sound, run stats and the dirty list only if the clamped count actually rose.
  /// </summary>
  public void AddStatusEffect(
    string statusId,
    int numStacks,
    CharacterState.AddStatusEffectParams addStatusEffectParams)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    // Immunity is checked with the id as passed, before it is lowercased below; the "immune"
    // status blocks every id.
    if (!addStatusEffectParams.overrideImmunity && this.IsImmune(statusId))
    {
      this.ShowNotification("StatusEffectImmuneState_Notification".Localize(), PopupNotificationUI.Source.General, addStatusEffectParams.sourceRelicState);
    }
    else
    {
      statusId = statusId.ToLowerInvariant();
      if (addStatusEffectParams.sourceCardState != null && (UnityEngine.Object) addStatusEffectParams.cardManager != (UnityEngine.Object) null)
      {
        foreach (CardTraitState traitState in addStatusEffectParams.sourceCardState.GetTraitStates())
          numStacks += traitState.OnStatusEffectApplied(this, addStatusEffectParams.sourceCardState, addStatusEffectParams.cardManager, this.relicManager, statusId, numStacks);
      }
      StatusEffectStackData triggerArg = new StatusEffectStackData();
      triggerArg.statusId = statusId;
      triggerArg.count = numStacks;
      // Relic modifiers see the count after traits; the multiplier runs before the adder, so 2
      // stacks doubled and then +1 gives 5.
      numStacks = this.relicManager.GetStatusEffectStacksModifiedByRelics(triggerArg, this, addStatusEffectParams.fromEffectType, true);
      this.relicManager.OnStatusEffectAddedApplyMultiplier(this, statusId, ref numStacks, addStatusEffectParams.relicEffects, addStatusEffectParams.fromEffectType);
      this.relicManager.OnStatusEffectAddedApplyAdder(this, statusId, ref numStacks, addStatusEffectParams.relicEffects, addStatusEffectParams.fromEffectType);
      CharacterState.StatusEffectStack statusEffectStack;
      // The first time an id is added, its state object is created with 0 stacks.
      if (!this.PrimaryStateInformation.statusEffects.TryGetValue(statusId, out statusEffectStack))
      {
        statusEffectStack = new CharacterState.StatusEffectStack(this.statusEffectManager.Create(statusId, (CharacterState) this), 0);
        this.PrimaryStateInformation.statusEffects.Add(statusId, statusEffectStack);
      }
      int count = statusEffectStack.Count;
      statusEffectStack.Count = count + numStacks;
      // The change after clamping; for example 9998 stacks plus 5 is clamped to 9999, so the
      // change is 1 and a negative request gives 0.
      int dir = statusEffectStack.Count - count;
      if (dir > 0)
      {
        if (!this.PrimaryStateInformation.synergizeStatusEffects.ContainsKey(statusId))
          this.PrimaryStateInformation.synergizeStatusEffects[statusId] = 0;
        // The synergize tally adds the requested stacks, not the clamped change.
        this.PrimaryStateInformation.synergizeStatusEffects[statusId] += numStacks;
        statusEffectStack.State.OnStacksAdded(this, dir);
        this.charUI.AddStatusEffect(this, statusEffectStack, dir, this.popupNotificationManager, addStatusEffectParams.spawnEffect, addStatusEffectParams.sourceRelicState);
        if (!this.PreviewMode)
        {
          this.soundManager.PlaySfx(statusEffectStack.State.GetAppliedSfxName());
          bool fromSin = addStatusEffectParams.sourceRelicState?.FromSin ?? false;
          bool fromCovenant = addStatusEffectParams.sourceRelicState?.FromCovenant ?? false;
          // Counted in run stats only when not from a hero unit, a spawn, a sin or a covenant
          // relic, not on a pyre heart, and either on a monster-team unit or from a card.
          if (!addStatusEffectParams.sourceIsHero && !addStatusEffectParams.spawnEffect && !fromSin && !fromCovenant && (this.GetTeamType() == Team.Type.Monsters || addStatusEffectParams.sourceCardState != null) && !this.IsPyreHeart())
          {
            this.combatManager.GetSaveManager().IncrementRunStat(RunStat.StatType.StatusEffectApplied, dir, statusId);
            this.combatManager.GetSaveManager().IncrementRunStat(RunStat.StatType.StatusEffectsAppliedTotal, dir);
          }
          this.PrimaryStateInformation.statusEffectChangedSignal.Dispatch(statusId, statusEffectStack.Count);
        }
        // Written to the committed state even during a preview; ShowCombatPreviewResults reads
        // this list to see whether armor changed.
        if (!this._primaryStateInformation.statusEffectsDirtied.Contains(statusId))
          this._primaryStateInformation.statusEffectsDirtied.Add(statusId);
      }
      // Applied notifications go out even when no stacks were added.
      this.GetCharacterManager().SendStatusEffectAppliedNotifications(this, statusEffectStack.State, addStatusEffectParams.spawnEffect);
      if (!(statusId == "armor"))
        return;
      this.combatManager.QueueTrigger(this, CharacterTriggerData.Trigger.OnArmorAdded);
    }
  }

  /// <summary>
  /// Removes stacks, or with removeAtEndOfTurn only marks the effect for end-of-turn removal. Relic
  /// effects may change the amount first, and nothing happens if the unit never had the effect.
  /// </summary>
  public void RemoveStatusEffect(
    string statusId,
    bool removeAtEndOfTurn,
    int numStacks = 1,
    bool showNotification = false,
    RelicState sourceRelicState = null,
    System.Type fromEffectType = null)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    statusId = statusId.ToLowerInvariant();
    this.relicManager.ApplyStatusEffectRemoved(this, statusId, ref numStacks, fromEffectType);
    if (!this.PrimaryStateInformation.statusEffects.ContainsKey(statusId))
      return;
    CharacterState.StatusEffectStack statusEffect = this.PrimaryStateInformation.statusEffects[statusId];
    int count = 0;
    if (removeAtEndOfTurn)
      statusEffect.State.SetRemoveAtEndOfTurn(true);
    else
    {
      count = statusEffect.Count;
      // -1 clears the effect; otherwise the count drops by numStacks, clamped at 0 by the stack's
      // setter.
      statusEffect.Count = numStacks == -1 ? 0 : this.PrimaryStateInformation.statusEffects[statusId].Count - numStacks;
    }
    // In the end-of-turn branch count stays 0, so the change is 0 or less and the call returns
    // here after only setting the flag. Example of the normal branch: 5 stacks minus 2 leaves 3,
    // so the change is 2.
    int dir = count - statusEffect.Count;
    if (dir <= 0)
      return;
    statusEffect.State.OnStacksRemoved(this, dir);
    if (!this._primaryStateInformation.statusEffectsDirtied.Contains(statusId))
      this._primaryStateInformation.statusEffectsDirtied.Add(statusId);
    if (!this.IsDead)
      this.charUI.RemoveStatusEffect(this, statusEffect, dir, this.popupNotificationManager, sourceRelicState);
    if (showNotification && !this.IsDead)
      this.ShowStatusEffectIcon(statusId, statusEffect.Count <= 0);
    if (this.PreviewMode)
      return;
    this.PrimaryStateInformation.statusEffectChangedSignal.Dispatch(statusId, statusEffect.Count);
  }

  public bool HasStatusEffect(string statusId)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    statusId = statusId.ToLowerInvariant();
    return this.PrimaryStateInformation.statusEffects.ContainsKey(statusId) && this.PrimaryStateInformation.statusEffects[statusId].Count > 0;
  }

  public int GetStatusStacksForSynergize(string statusId)
  {
    // Counts stacks added since the last ClearStatusStacksForSynergize; the id is used as given,
    // so callers pass the lowercase form AddStatusEffect stores.
    return this.PrimaryStateInformation.synergizeStatusEffects.ContainsKey(statusId) ? this.PrimaryStateInformation.synergizeStatusEffects[statusId] : 0;
  }

  public void ClearStatusStacksForSynergize()
  {
    // Keys are copied first because assigning through the indexer while enumerating the key
    // collection would fail.
    foreach (string key in new System.Collections.Generic.List<string>((System.Collections.Generic.IEnumerable<string>) this.PrimaryStateInformation.synergizeStatusEffects.Keys))
      this.PrimaryStateInformation.synergizeStatusEffects[key] = 0;
  }

  public bool HasShieldingStatusEffect()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    return this.HasStatusEffect("damage shield") || this.HasStatusEffect("spell shield");
  }

  public bool HasStealthyStatusEffect()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    return this.HasStatusEffect("stealth") || this.HasStatusEffect("untouchable");
  }

  /// <summary>
  /// Strips existing stacks of the id before recording the immunity; adding the same immunity twice
  /// does nothing.
  /// </summary>
  public void AddImmunity(string statusEffectId)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    if (this.statusEffectImmunities.Contains(statusEffectId))
      return;
    this.RemoveStatusEffect(statusEffectId, false, -1);
    this.statusEffectImmunities.Add(statusEffectId);
  }

  public bool IsImmune(string statusEffectId)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    if (this.HasStatusEffect("immune"))
      return true;
    if (this.statusEffectImmunities != null)
    {
      for (int index = 0; index < this.statusEffectImmunities.Count; ++index)
      {
        if (statusEffectId.Equals(this.statusEffectImmunities[index]))
          return true;
      }
    }
    return false;
  }

  public StatusEffectState GetStatusEffect(string statusId)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    statusId = statusId.ToLowerInvariant();
    CharacterState.StatusEffectStack statusEffectStack;
    return this.PrimaryStateInformation.statusEffects.TryGetValue(statusId, out statusEffectStack) && statusEffectStack.Count > 0 ? statusEffectStack.State : (StatusEffectState) null;
  }

  public int GetNumberUniqueStatusEffectInCategory(StatusEffectData.DisplayCategory inCategory)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    int statusEffectsInCategory = 0;
    foreach (System.Collections.Generic.KeyValuePair<string, CharacterState.StatusEffectStack> statusEffect in this.PrimaryStateInformation.statusEffects)
    {
      if (statusEffect.Value.State.GetDisplayCategory() == inCategory)
        ++statusEffectsInCategory;
    }
    return statusEffectsInCategory;
  }

  /// <summary>
  /// Test-only OnPreMovement pass; the speed is whatever the effects write into the output.
  /// </summary>
  public int GetMovementSpeed()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    StatusEffectState.InputTriggerParams inputParams = new StatusEffectState.InputTriggerParams(this.combatManager)
    {
      associatedCharacter = this,
      roomManager = this.roomManager
    };
    StatusEffectState.OutputTriggerParams outputParams = new StatusEffectState.OutputTriggerParams();
    this.statusEffectManager.TestTriggerStatusEffects(StatusEffectData.TriggerStage.OnPreMovement, this, inputParams, outputParams);
    return outputParams.movementSpeed;
  }

  /// <summary>
  /// Same stage as GetMovementSpeed but fired for real so its visuals play.
  /// </summary>
  public System.Collections.IEnumerator VisuallyTriggerMovementSpeed()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    StatusEffectState.InputTriggerParams inputParams = new StatusEffectState.InputTriggerParams(this.combatManager)
    {
      associatedCharacter = this,
      roomManager = this.roomManager
    };
    StatusEffectState.OutputTriggerParams outputParams = new StatusEffectState.OutputTriggerParams();
    yield return this.statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnPreMovement, this, inputParams, outputParams);
  }

  public System.Collections.IEnumerator PostCombat(BalanceData.TimingData timingData, RoomUI roomUI)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    yield return this.RunPostCombatStatusEffects(timingData, roomUI);
  }

  public System.Collections.IEnumerator AlmostPostRoomCombat(
    BalanceData.TimingData timingData)
  {
    yield return this.RunAlmostPostRoomCombatStatusEffects(timingData);
  }

  public System.Collections.IEnumerator PostRoomCombat(
    BalanceData.TimingData timingData)
  {
    yield return this.RunPostRoomCombatStatusEffects(timingData);
  }

  public System.Collections.IEnumerator EndTurn()
  {
    yield break;
  }

  /// <summary>
  /// Works in two passes because RemoveStatusEffect cannot change the dictionary while it is being
  /// enumerated. Stack-at-end-of-turn effects lose 1 stack if relics allow it, and
  /// remove-at-end-of-turn effects lose all their stacks.
  /// </summary>
  public System.Collections.IEnumerator ClearStatusEffects()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    foreach (System.Collections.Generic.KeyValuePair<string, CharacterState.StatusEffectStack> statusEffect in this.PrimaryStateInformation.statusEffects)
    {
      if (statusEffect.Value.State.GetRemoveStackAtEndOfTurn())
      {
        RelicState triggeringRelicState;
        if (this.relicManager.GetShouldRemove(true, statusEffect.Value.State.GetStatusId(), this, out triggeringRelicState))
          this.toRemoveStatusEffects.Add(statusEffect.Key, 1);
      }
      else if (statusEffect.Value.State.GetRemoveAtEndOfTurn())
        this.toRemoveStatusEffects.Add(statusEffect.Key, statusEffect.Value.Count);
    }
    foreach (System.Collections.Generic.KeyValuePair<string, int> statusEffectToRemove in this.toRemoveStatusEffects)
    {
      // Selects the unit's room before each removal so its popup is seen; with no spawn point the
      // current room index is used.
      yield return this.roomManager.GetRoomUI().SetSelectedRoom(this.GetSpawnPoint()?.GetRoomOwner().GetRoomIndex() ?? this.GetCurrentRoomIndex());
      this.RemoveStatusEffect(statusEffectToRemove.Key, false, statusEffectToRemove.Value);
      // Entries that reach 0 are deleted, so later adds create a fresh state object.
      if (this.PrimaryStateInformation.statusEffects[statusEffectToRemove.Key].Count == 0)
        this.PrimaryStateInformation.statusEffects.Remove(statusEffectToRemove.Key);
    }
    this.toRemoveStatusEffects.Clear();
  }

  public void ShowStatusEffectIcon(string statusID, bool removed = false)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    if (this.PreviewMode || !this.HasStatusEffect(statusID) || !((UnityEngine.Object) this.charUI != (UnityEngine.Object) null))
      return;
    this.charUI.ShowStatusEffectTriggeredVFX(this, this.GetStatusEffect(statusID));
  }

  public CharacterUI GetCharacterUI()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    return this.charUI;
  }

  public void SetAdditionalInformationHidden(bool setHidden)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    this.additionalInfoHidden = setHidden;
    this.UpdateCharacterStateUI();
  }

  public bool GetStatsDisplayEnabled()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    return this.ShouldShowInfo();
  }

  public bool GetStatusIconsInfoEnabled()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    return this.ShouldShowInfo();
  }

  /// <summary>
  /// Stats and status icons show only when the unit's room is selected and extra info is not
  /// hidden.
  /// </summary>
  private bool ShouldShowInfo()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    bool selected = false;
    SpawnPoint spawnPoint = this.GetSpawnPoint();
    if (spawnPoint != null && (UnityEngine.Object) spawnPoint.GetRoomOwner() != (UnityEngine.Object) null)
      selected = spawnPoint.GetRoomOwner().GetSelected();
    return !this.additionalInfoHidden & selected;
  }

  /// <summary>
  /// Marks the unit as an enchanter if any trigger carries an enchant effect, and hands each such
  /// effect this unit and the managers it needs.
  /// </summary>
  private void CheckIfEnchanterSpawned()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    foreach (CharacterTriggerState trigger in this.triggers)
    {
      foreach (CardEffectState effect in trigger.GetEffects(true))
      {
        if (effect.GetCardEffect() is CardEffectEnchant cardEffect)
        {
          this.IsEnchanter = true;
          cardEffect.SetEnchanterCharacter(this, this.combatManager.GetSaveManager(), this.combatManager.GetMonsterManager(), this.combatManager.GetHeroManager());
        }
      }
    }
  }

  /// <summary>
  /// Spawn order: added notifications, enchanter detection, OnSpawn, OnUnscaledSpawn, then
  /// OnSpawnNotFromCard when no card spawned the unit, and finally the capacity tutorial check.
  /// </summary>
  public System.Collections.IEnumerator OnSpawn(CardState fromCard = null)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    yield return this.GetCharacterManager().SendAddedNotifications(this, fromCard);
    this.CheckIfEnchanterSpawned();
    yield return this.combatManager.QueueAndRunTrigger(this, CharacterTriggerData.Trigger.OnSpawn);
    yield return this.combatManager.QueueAndRunTrigger(this, CharacterTriggerData.Trigger.OnUnscaledSpawn);
    if (fromCard == null)
      yield return this.combatManager.QueueAndRunTrigger(this, CharacterTriggerData.Trigger.OnSpawnNotFromCard);
    yield return this.combatManager.TryCapacityFtue();
  }

  public System.Collections.IEnumerator OnSpawnCovenantEffects(CardState fromCard = null)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    yield return this.relicManager.CharacterAdded(this, fromCard, true);
  }

  public void SetVisible(bool setVisible)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    if (this.PreviewMode)
      return;
    this.charUI.SetVisible(setVisible);
  }

  public int GetCurrentRoomIndex()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    // -1 when the unit has no spawn point or the spawn point has no room.
    return this.PrimaryStateInformation.spawnPoint == null || (UnityEngine.Object) this.PrimaryStateInformation.spawnPoint.GetRoomOwner() == (UnityEngine.Object) null ? -1 : this.PrimaryStateInformation.spawnPoint.GetRoomOwner().GetRoomIndex();
  }

  public CombatManager GetCombatManager()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    return this.combatManager;
  }

  public bool IsRoomAtCharacterUICapacity()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    bool? nullable = this.GetSpawnPoint()?.GetRoomOwner()?.AtCharacterUICapacity(this.teamType);
    return nullable.HasValue && nullable.GetValueOrDefault();
  }

  /// <summary>
  /// Clears listeners on the active state copy only.
  /// </summary>
  private void RemoveSignals()
  {
    this.PrimaryStateInformation.deathSignal.RemoveAllListeners();
    this.PrimaryStateInformation.characterRemovedSignal.RemoveAllListeners();
    this.PrimaryStateInformation.hpChangedSignal.RemoveAllListeners();
    this.PrimaryStateInformation.statusEffectChangedSignal.RemoveAllListeners();
  }

  /// <summary>
  /// Takes the unit off the active list; only with vanishUnit does it also run the death and visual
  /// removal. A unit not in the list is left untouched.
  /// </summary>
  public System.Collections.IEnumerator RemoveCharacter(
    bool death,
    bool vanishUnit,
    System.Collections.Generic.List<CharacterState> activeList,
    System.Collections.Generic.List<CharacterState> removeList,
    RoomUI roomUI,
    bool isLastDeathInSet,
    bool ignoreTriggers = false,
    bool doNotFullyRemove = false,
    bool fireRemovedSignal = false)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    if (activeList.Contains(this))
    {
      activeList.Remove(this);
      this.SetAdditionalInformationHidden(true);
      this.ChatterClearedSignal.Dispatch(true);
      if (vanishUnit)
      {
        yield return this.RemoveCharacterInnerCallback(removeList, roomUI, death, isLastDeathInSet, ignoreTriggers, doNotFullyRemove, fireRemovedSignal);
      }
    }
  }

  /// <summary>
  /// Runs death triggers, marks destruction begun, plays the death VFX at a slid-back position,
  /// dissolves the unit and finally detaches it from its spawn point unless doNotFullyRemove is
  /// set.
  /// </summary>
  private System.Collections.IEnumerator RemoveCharacterInnerCallback(
    System.Collections.Generic.List<CharacterState> removeList,
    RoomUI roomUI,
    bool death,
    bool isLastDeathInSet,
    bool ignoreTriggers = false,
    bool doNotFullyRemove = false,
    bool fireRemovedSignal = false)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    yield return this.InnerCharacterDeath(death, ignoreTriggers: ignoreTriggers);
    this.SetDestroyedState(CharacterState.DestroyedState.BeginDestroy);
    if (fireRemovedSignal)
      yield return (object) this.PrimaryStateInformation?.characterRemovedSignal.Invoke();
    CharacterState characterState = this;
    CharacterUI charUI = this.GetCharacterUI();
    CharacterData characterData = this.characterData;
    // A linked unit plays its death visuals on the linked character's view and data.
    if ((bool) (UnityEngine.Object) this.PrimaryStateInformation.linkedCharacterState)
    {
      characterState = this.PrimaryStateInformation.linkedCharacterState;
      charUI = this.PrimaryStateInformation.linkedCharacterState.GetCharacterUI();
      characterData = this.PrimaryStateInformation.linkedCharacterState.GetSourceCharacterData();
    }
    float facing = this.GetFacing();
    // The VFX spawns behind the unit along its facing; for example a monster (facing 1) with a
    // slide distance of 0.5 spawns it 0.5 units to the left.
    float deathSlideDist = characterData.IsDeathSlidesBackwards() ? this.GetBalanceData().GetCharacterAnimationData().deathSlideDist : 0.0f;
    UnityEngine.Vector3 position = charUI.transform.position + new UnityEngine.Vector3(-facing * deathSlideDist, 0.0f, 0.0f);
    this.GetCharacterManager().SpawnVfxAtPosition(characterState, position);
    charUI.ShowEffectVFX(characterState, characterData.GetDeathVfx());
    // HideUnit runs only when the dissolve finishes, moving the unit into the remove list then.
    charUI.DoDissolve(0.0f, this.GetBalanceData().GetAnimationTimingData().characterDeathDissolveDuration, () => this.HideUnit(removeList));
    if (isLastDeathInSet)
      yield return (object) CoreUtil.WaitForSecondsOrBreak(this.ActiveTiming.UnitCombatDeathPause);
    // The room is read before detaching so its characters can be re-centered afterwards.
    if (this.GetSpawnPoint() != null && !doNotFullyRemove)
    {
      RoomState roomOwner = this.GetSpawnPoint().GetRoomOwner();
      this.RemoveFromSpawnPoint();
      if (isLastDeathInSet)
        yield return roomUI.CenterCharacters(roomOwner);
    }
  }

  public void RemoveFromSpawnPoint()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    this.GetSpawnPoint();
    this.SetSpawnPoint((SpawnPoint) null, setPosition: false);
  }

  /// <summary>
  /// Final step of removal: the unit stays visible only if it was not despawned and its death
  /// trigger has fired or it has none, then it is disabled, its tweens stopped and it is added to
  /// the remove list.
  /// </summary>
  public void HideUnit(System.Collections.Generic.List<CharacterState> removeList)
  {
    bool despawned = this.PrimaryStateInformation.despawned;
    bool deathTriggerDone = this.HasEffectTrigger(CharacterTriggerData.Trigger.OnDeath) ? this.PrimaryStateInformation.firedDeathTrigger : true;
    int hide = despawned ? 1 : (!deathTriggerDone ? 1 : 0);
    this.SetVisible(hide == 0);
    this.enabled = false;
    this.KillTweens();
    removeList.Add(this);
    this.SetDestroyedState(CharacterState.DestroyedState.InRemoveList);
  }

  /// <summary>
  /// Runs OnDeath triggers, OnDeath statuses and the floor death effects, then focuses the room.
  /// Nothing runs when death is false or triggers are ignored.
  /// </summary>
  public System.Collections.IEnumerator InnerCharacterDeath(
    bool death,
    System.Collections.Generic.List<CharacterState> previewIgnoreCharacters = null,
    bool ignoreTriggers = false)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    if (death & !ignoreTriggers)
    {
      // In previews, the ignore list makes each unit's death run once even if the death chain
      // loops back to it.
      if (this.PreviewMode && previewIgnoreCharacters != null)
      {
        if (previewIgnoreCharacters.Contains(this))
          yield break;
        previewIgnoreCharacters.Add(this);
      }
      yield return this.combatManager.QueueAndRunTrigger(this, CharacterTriggerData.Trigger.OnDeath);
      StatusEffectState.InputTriggerParams inputParams = new StatusEffectState.InputTriggerParams(this.combatManager)
      {
        attacked = this,
        associatedCharacter = this
      };
      StatusEffectState.OutputTriggerParams outputParams = new StatusEffectState.OutputTriggerParams();
      yield return this.statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnDeath, this, inputParams, outputParams);
      // Falls back to the last known spawn point because the unit may already have left its spawn
      // point.
      SpawnPoint spawnPoint = this.GetSpawnPoint() ?? this.PrimaryStateInformation.lastKnownSpawnPoint;
      if (spawnPoint != null && (UnityEngine.Object) spawnPoint.GetRoomOwner() != (UnityEngine.Object) null)
      {
        int roomIndex = spawnPoint.GetRoomOwner().GetRoomIndex();
        CharacterTriggerData.Trigger trigger = this.GetTeamType() == Team.Type.Heroes ? CharacterTriggerData.Trigger.OnAnyHeroDeathOnFloor : CharacterTriggerData.Trigger.OnAnyMonsterDeathOnFloor;
        yield return this.combatManager.ApplyCharacterEffectsForRoom(trigger, roomIndex);
        yield return this.combatManager.ApplyCharacterEffectsForRoom(CharacterTriggerData.Trigger.OnAnyUnitDeathOnFloor, roomIndex);
      }
      if (!this.IsRoomInFocus())
        yield return this.FocusRoom();
    }
  }

  private bool IsRoomInFocus()
  {
    int currentRoomIndex = this.GetCurrentRoomIndex();
    // A unit not in any room counts as in focus, so FocusRoom is not needed.
    return currentRoomIndex < 0 || this.roomManager.GetRoomUI().GetSelectedRoom() == currentRoomIndex;
  }

  private System.Collections.IEnumerator FocusRoom()
  {
    int currentRoomIndex = this.GetCurrentRoomIndex();
    if (currentRoomIndex >= 0)
    {
      yield return this.roomManager.GetRoomUI().SetSelectedRoom(currentRoomIndex);
    }
  }

  private void KillTweens() => DG.Tweening.ShortcutExtensions.DOKill(this.transform);

  /// <summary>
  /// Skips identical values. Previews store HP without signals, and a real drop to 0 for an outer
  /// train boss or miniboss marks the boss dead on the combat manager.
  /// </summary>
  private void UpdateHp(int newAmount)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    if (this.PrimaryStateInformation.Hp == newAmount)
      return;
    this.PrimaryStateInformation.Hp = newAmount;
    if (this.PreviewMode)
      return;
    if (this.IsDead && (this.IsOuterTrainBoss() || this.IsMiniboss()))
      this.combatManager.IsBossDead = true;
    this.PrimaryStateInformation.hpChangedSignal.Dispatch(this, this.PrimaryStateInformation.Hp);
  }

  /// <summary>
  /// Each DoMovement method follows one pattern: a call already in that state just returns a token;
  /// otherwise it sets the state, starts the view animation and, in the animation's done callback,
  /// marks the state done and moves to the follow-up state.
  /// </summary>
  public CharacterState.MovementDoneToken DoMovementIdle()
  {
    this.CheckTransitionValidity(CharacterState.MovementState.None | CharacterState.MovementState.Idle | CharacterState.MovementState.BackgroundOut | CharacterState.MovementState.TeleportingOut | CharacterState.MovementState.Attacking | CharacterState.MovementState.HitReact, CharacterState.MovementState.Idle);
    if (this.movementStateCur.State == CharacterState.MovementState.Idle)
      return this.CreateMovementDoneToken();
    this.SetMovementState(CharacterState.MovementState.Idle);
    // Idle puts the unit back on the default sorting layer, undoing the foreground layer used
    // while teleporting in.
    this.charUI.SetSortingLayer(LansaLix.SortingLayers.Default);
    this.charUI.DoIdleAnimation();
    this.movementStateCur.SetDone();
    return this.CreateMovementDoneToken();
  }

  private CharacterState.MovementDoneToken DoMovementBackground()
  {
    this.CheckTransitionValidity(CharacterState.MovementState.BackgroundIn | CharacterState.MovementState.HitReact, CharacterState.MovementState.Background);
    if (this.movementStateCur.State == CharacterState.MovementState.Background)
      return this.CreateMovementDoneToken();
    this.SetMovementState(CharacterState.MovementState.Background);
    this.movementStateCur.SetDone();
    return this.CreateMovementDoneToken();
  }

  public CharacterState.MovementDoneToken DoMovementBackgroundIn(
    float timeFade,
    float fadeAlpha,
    float fadeDetailsAlpha,
    float fadeGrayscale,
    float distFadeZ,
    CharacterState.MovementDoneCallback callback = null)
  {
    this.CheckTransitionValidity(CharacterState.MovementState.Idle | CharacterState.MovementState.Background | CharacterState.MovementState.BackgroundIn, CharacterState.MovementState.BackgroundIn);
    if (this.movementStateCur.State == CharacterState.MovementState.BackgroundIn)
      return this.CreateMovementDoneToken(callback);
    this.SetMovementState(CharacterState.MovementState.BackgroundIn);
    // When the fade completes, the state is marked done and the unit settles into Background.
    this.charUI.MoveToBackground(timeFade, fadeAlpha, fadeDetailsAlpha, fadeGrayscale, distFadeZ, () =>
    {
      this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
      this.movementStateCur.SetDone();
      this.DoMovementBackground();
    });
    return this.CreateMovementDoneToken(callback);
  }

  public CharacterState.MovementDoneToken DoMovementBackgroundOut(
    float timeFade,
    int sortingOrder,
    CharacterState.MovementDoneCallback callback = null)
  {
    this.CheckTransitionValidity(CharacterState.MovementState.Idle | CharacterState.MovementState.Background | CharacterState.MovementState.BackgroundOut, CharacterState.MovementState.BackgroundOut);
    if (this.movementStateCur.State == CharacterState.MovementState.BackgroundOut)
      return this.CreateMovementDoneToken(callback);
    this.SetMovementState(CharacterState.MovementState.BackgroundOut);
    // When the move to the front completes, the unit returns to Idle.
    this.charUI.MoveToForeground(timeFade, sortingOrder, () =>
    {
      this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
      this.movementStateCur.SetDone();
      this.DoMovementIdle();
    });
    return this.CreateMovementDoneToken(callback);
  }

  private CharacterState.MovementDoneToken DoMovementTeleported()
  {
    this.CheckTransitionValidity(CharacterState.MovementState.TeleportingIn | CharacterState.MovementState.Attacking | CharacterState.MovementState.HitReact, CharacterState.MovementState.Teleported);
    if (this.movementStateCur.State == CharacterState.MovementState.Teleported)
      return this.CreateMovementDoneToken();
    this.SetMovementState(CharacterState.MovementState.Teleported);
    this.movementStateCur.SetDone();
    return this.CreateMovementDoneToken();
  }

  public CharacterState.MovementDoneToken DoMovementTeleportingIn(
    float teleportTime,
    float destWorldX,
    bool attacker,
    CharacterState.MovementDoneCallback callback = null)
  {
    this.CheckTransitionValidity(CharacterState.MovementState.Idle | CharacterState.MovementState.Teleported | CharacterState.MovementState.TeleportingIn, CharacterState.MovementState.TeleportingIn);
    if (this.movementStateCur.State == CharacterState.MovementState.TeleportingIn)
      return this.CreateMovementDoneToken(callback);
    this.SetMovementState(CharacterState.MovementState.TeleportingIn);
    // Only the attacking side shows the speed lines and moves to the foreground layer; the lines
    // stop when the move arrives.
    if (attacker)
    {
      this.charUI.OnAnimEvent(CharacterUI.AnimNote.VfxLinesStart);
      this.charUI.SetSortingLayer(LansaLix.SortingLayers.CharacterForeground);
    }
    CharacterState.WorldMovementData worldMovementData = new CharacterState.WorldMovementData();
    worldMovementData.Reset();
    worldMovementData.position = new UnityEngine.Vector3(destWorldX, this.transform.position.y, this.transform.position.z);
    worldMovementData.animationTime = teleportTime;
    // A time of 0 or less teleports instantly without animating.
    worldMovementData.animate = (double) teleportTime > 0.0;
    this.SetWorldPosition(worldMovementData, () =>
    {
      this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
      this.charUI.OnAnimEvent(CharacterUI.AnimNote.VfxLinesStop);
      this.movementStateCur.SetDone();
      this.DoMovementTeleported();
    }, true);
    return this.CreateMovementDoneToken(callback);
  }

  public CharacterState.MovementDoneToken DoMovementTeleportingOut(
    float teleportBackTime,
    float destWorldX,
    CharacterState.MovementDoneCallback callback = null)
  {
    this.CheckTransitionValidity(CharacterState.MovementState.Idle | CharacterState.MovementState.Teleported | CharacterState.MovementState.TeleportingOut, CharacterState.MovementState.TeleportingOut);
    if (this.movementStateCur.State == CharacterState.MovementState.TeleportingOut)
      return this.CreateMovementDoneToken(callback);
    this.SetMovementState(CharacterState.MovementState.TeleportingOut);
    CharacterState.WorldMovementData worldMovementData = new CharacterState.WorldMovementData();
    worldMovementData.Reset();
    worldMovementData.position = new UnityEngine.Vector3(destWorldX, this.transform.position.y, this.transform.position.z);
    worldMovementData.animationTime = teleportBackTime;
    worldMovementData.animate = (double) teleportBackTime > 0.0;
    this.SetWorldPosition(worldMovementData, () =>
    {
      this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
      this.movementStateCur.SetDone();
      this.DoMovementIdle();
    }, true);
    return this.CreateMovementDoneToken(callback);
  }

  /// <summary>
  /// A linked unit forwards attack, hit react and dying to its linked character. After the strike
  /// the unit goes back to Idle or Teleported, whichever state it was in before.
  /// </summary>
  public CharacterState.MovementDoneToken DoMovementAttacking(
    float beforeStrikeTime,
    float afterStrikeTime,
    CharacterState.MovementDoneCallback callback = null,
    CharacterUI.Anim anim = CharacterUI.Anim.Attack)
  {
    if ((UnityEngine.Object) this._primaryStateInformation.linkedCharacterState != (UnityEngine.Object) null)
      return this._primaryStateInformation.linkedCharacterState.DoMovementAttacking(beforeStrikeTime, afterStrikeTime, callback, anim);
    this.CheckTransitionValidity(CharacterState.MovementState.Idle | CharacterState.MovementState.Teleported, CharacterState.MovementState.Attacking);
    this.SetMovementState(CharacterState.MovementState.Attacking);
    this.charUI.DoAttackAnimation(this.GetFacing(), beforeStrikeTime, afterStrikeTime, () =>
    {
      this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
      this.movementStateCur.SetDone();
      // StatePrev is the state before Attacking; any other previous state leaves the unit in
      // Attacking once done.
      switch (this.movementStateCur.StatePrev)
      {
        case CharacterState.MovementState.Idle:
          this.DoMovementIdle();
          break;
        case CharacterState.MovementState.Teleported:
          this.DoMovementTeleported();
          break;
      }
    }, anim);
    return this.CreateMovementDoneToken(callback);
  }

  public CharacterState.MovementDoneToken DoMovementHitReact(
    float timeHitReact,
    float pctTimeMoveBack,
    float distHitReactBack,
    CharacterState.MovementDoneCallback callback = null)
  {
    if ((UnityEngine.Object) this._primaryStateInformation.linkedCharacterState != (UnityEngine.Object) null)
      return this._primaryStateInformation.linkedCharacterState.DoMovementHitReact(timeHitReact, pctTimeMoveBack, distHitReactBack, callback);
    this.CheckTransitionValidity(CharacterState.MovementState.Idle | CharacterState.MovementState.Background | CharacterState.MovementState.Teleported | CharacterState.MovementState.Attacking | CharacterState.MovementState.HitReact, CharacterState.MovementState.HitReact, CharacterState.MovementState.Attacking);
    // An attack in progress is not interrupted by a hit react; the caller gets a token for the
    // attack instead.
    if (this.movementStateCur.State == CharacterState.MovementState.Attacking)
      return this.CreateMovementDoneToken();
    this.SetMovementState(CharacterState.MovementState.HitReact);
    this.charUI.DoDamageAnimation(this, this.GetFacing(), timeHitReact, pctTimeMoveBack, distHitReactBack, () =>
    {
      this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
      this.movementStateCur.SetDone();
      // The return state is the last non-HitReact state entered, so two quick hit reacts still
      // return to where the first started.
      switch (this.movementStateCur.StateHitReactReturn)
      {
        case CharacterState.MovementState.Idle:
          this.DoMovementIdle();
          break;
        case CharacterState.MovementState.Teleported:
          this.DoMovementTeleported();
          break;
        case CharacterState.MovementState.Background:
          this.DoMovementBackground();
          break;
        default:
          LansaLix.Logging.Log.Error(LansaLix.Logging.LogGroups.Animation, string.Format("DoMovementHitReact: Unexpected return state: [{0}]", (object) this.movementStateCur.StateHitReactReturn));
          break;
      }
    });
    return this.CreateMovementDoneToken(callback);
  }

  public CharacterState.MovementDoneToken DoMovementDying(
    CharacterState.MovementDoneCallback callback = null)
  {
    if ((UnityEngine.Object) this._primaryStateInformation.linkedCharacterState != (UnityEngine.Object) null)
      return this._primaryStateInformation.linkedCharacterState.DoMovementDying(callback);
    this.CheckTransitionValidity(CharacterState.MovementState.Idle | CharacterState.MovementState.Background | CharacterState.MovementState.Teleported | CharacterState.MovementState.Attacking | CharacterState.MovementState.HitReact | CharacterState.MovementState.Dying, CharacterState.MovementState.Dying, CharacterState.MovementState.Attacking | CharacterState.MovementState.HitReact);
    if (this.movementStateCur.State == CharacterState.MovementState.Dying)
      return this.CreateMovementDoneToken(callback);
    this.SetMovementState(CharacterState.MovementState.Dying);
    // Bosses use the boss slide duration, and only characters marked to slide backwards move
    // during the death.
    float deathSlideTiming = this.GetDeathSlideTiming(this.ActiveTiming);
    float deathSlideDist = this.characterData.IsDeathSlidesBackwards() ? this.GetBalanceData().GetCharacterAnimationData().deathSlideDist : 0.0f;
    this.charUI.DoDeathAnimation(this.GetFacing(), deathSlideTiming, deathSlideDist, () =>
    {
      this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
      this.movementStateCur.SetDone();
    });
    return this.CreateMovementDoneToken(callback);
  }

  private bool CheckTransitionValidity(
    CharacterState.MovementState statesCanTransitionFrom,
    CharacterState.MovementState stateDest,
    CharacterState.MovementState statesOkToInterrupt = (CharacterState.MovementState) 0)
  {
    return true;
  }

  public CharacterState.MovementState GetMovementState()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    return this.movementStateCur.State;
  }

  /// <summary>
  /// Entering a new state first completes the old one with wasInterrupted true, so callbacks
  /// waiting on it still run.
  /// </summary>
  private void SetMovementState(CharacterState.MovementState stateNew)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    LansaLix.Logging.Log.Verbose(LansaLix.Logging.LogGroups.Animation, string.Format("SetMovementState [{0} ({1})] from [{2}] to [{3}]", (object) this.characterData.GetAssetKey(), (object) this.characterData.GetName(), (object) this.movementStateCur.State, (object) stateNew));
    if (stateNew == this.movementStateCur.State)
      return;
    this.movementStateCur.IncrState(stateNew, (CharacterState.MovementDoneCallback) null);
  }

  /// <summary>
  /// If the current state is already done, the callback runs at once with false; otherwise it waits
  /// for SetDone. The token captures the done count it needs.
  /// </summary>
  private CharacterState.MovementDoneToken CreateMovementDoneToken(
    CharacterState.MovementDoneCallback callback = null)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    if (this.movementStateCur.IsDone())
    {
      if (callback != null)
        callback(false);
    }
    else
      this.movementStateCur.AddCallback(callback);
    return new CharacterState.MovementDoneToken(this.movementStateCur);
  }

  public void PlayCharacterSound(string cueName)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.Destroyed);
    if (this.PreviewMode)
      return;
    // Cues in the character's own sound bank override the shared ones.
    if ((UnityEngine.Object) this.soundEffectData != (UnityEngine.Object) null && this.soundEffectData.HasCue(cueName))
      this.soundManager.PlaySfx(cueName, this.soundEffectData);
    else
      this.soundManager.PlaySfx(cueName);
  }

  /// <summary>
  /// Switches name, chatter and lore to the original character's and optionally grows the unit by
  /// one size, capped at 6 (size 6 stays 6).
  /// </summary>
  public void MarkAsHellforgedVariant(CharacterData original, bool increaseSize = true)
  {
    this.characterVariant = CharacterState.Variant.Hellforged;
    this.originalCharacterData = original;
    this.characterNameKey = original.GetNameKey();
    this.characterChatterData = original.GetCharacterChatterData();
    this.characterLoreTooltipKeys = original.GetCharacterLoreTooltipKeys();
    if (increaseSize)
      this.PrimaryStateInformation.Size = UnityEngine.Mathf.Clamp(this.PrimaryStateInformation.Size + 1, 1, 6);
    this.MarkUIAsHellforgedVariant(true);
  }

  public void MarkUIAsHellforgedVariant(bool activateHellforgedEyes)
  {
    this.charUI.SetVariant(CharacterState.Variant.Hellforged, activateHellforgedEyes);
  }

  public CharacterState.Variant GetVariant() => this.characterVariant;

  public CharacterState GetCharacterStateThatHasMesh()
  {
    // A Hellforged boss draws from room 0's outer train boss; if there is none, or for any other
    // unit, this unit is used.
    return !this.IsHellforgedBoss() ? this : this.roomManager?.GetRoom(0)?.GetOuterTrainBoss() ?? this;
  }

  /// <summary>
  /// A Hellforged boss counts as previewing if any room's outer train boss is in preview mode.
  /// </summary>
  public bool IsAnyPartInPreviewMode()
  {
    if (this.IsHellforgedBoss())
    {
      for (int roomIndex = 0; roomIndex < this.roomManager.GetNumRooms(); ++roomIndex)
      {
        CharacterState outerTrainBoss = this.roomManager.GetRoom(roomIndex).GetOuterTrainBoss();
        if ((UnityEngine.Object) outerTrainBoss != (UnityEngine.Object) null && outerTrainBoss.PreviewMode)
          return true;
      }
    }
    return this.PreviewMode;
  }

  public bool IsMovementDone
  {
    get => this.movementCoroutineController == null || !this.movementCoroutineController.IsRunning();
  }

  /// <summary>
  /// Moves a unit between floors. Monsters and card-driven moves go straight to the destination
  /// spawn point; other units walk to the exit door, fade out, move to the door depth, cross to the
  /// destination's enter door, fade in and then walk to the spot.
  /// </summary>
  public void MoveUpDownTrain(
    SpawnPoint destinationSpawnPoint,
    int delayIndex,
    int prevRoomIndex,
    System.Action endAction = null,
    bool fromCard = false)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    LansaLix.Ediface edifice = this.GetCharacterManager().GetEdiface();
    UnityEngine.Vector3 position = destinationSpawnPoint.GetPosition();
    UnityEngine.Vector3 exitDoorPosition = edifice.GetExitDoorPosition(prevRoomIndex);
    UnityEngine.Vector3 doorPosition = edifice.GetEnterDoorPosition(destinationSpawnPoint.GetRoomOwner().GetRoomIndex());
    // Staggers units; delay index 3 starts 3 x 0.133 = 0.399 seconds late.
    float delay = (float) delayIndex * 0.133f;
    // Card-driven moves halve both the leg duration and the fade times, so they play twice as
    // fast.
    float speedMultiplier = fromCard ? 0.5f : 1f;
    CharacterState.WorldMovementData worldMovementData = new CharacterState.WorldMovementData()
    {
      position = new UnityEngine.Vector3(exitDoorPosition.x, this.transform.position.y, this.transform.position.z),
      animate = true,
      animationTime = this.AscensionMoveDuration * speedMultiplier,
      delay = delay
    };
    if (this.GetTeamType() == Team.Type.Monsters || fromCard)
    {
      worldMovementData.position = position;
      destinationSpawnPoint.GetRoomOwner()?.UpdateSpawnPointPositions(this.GetTeamType());
      this.SetWorldPosition(worldMovementData, restartCoroutine: true);
    }
    else
      this.SetWorldPosition(worldMovementData, () =>
      {
        this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
        this.GetCharacterUI().DoSpriteFadeout(0.1f * speedMultiplier, true);
        this.soundManager.PlaySfx("Combat_Ascend");
        worldMovementData.position.z = exitDoorPosition.z;
        worldMovementData.delay = 0.0f;
        this.SetWorldPosition(worldMovementData, () =>
        {
          this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
          worldMovementData.position = new UnityEngine.Vector3(doorPosition.x, position.y, doorPosition.z);
          this.SetWorldPosition(worldMovementData, () =>
          {
            this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
            this.GetCharacterUI().DoSpriteFadeout(0.1f * speedMultiplier, false);
            worldMovementData.position = position;
            this.SetWorldPosition(worldMovementData, endAction, true);
          }, true);
        }, true);
      }, true);
  }

  /// <summary>
  /// Preview units and monsters in the room marked for monster spawns are never moved here. A
  /// restart, an idle mover or an instant move replaces the current coroutine and drops any queued
  /// move; otherwise the move is queued behind the one in progress.
  /// </summary>
  public void SetWorldPosition(
    CharacterState.WorldMovementData worldMovementData,
    System.Action onReachedPoint = null,
    bool restartCoroutine = false)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    if (this.PreviewMode)
      return;
    if (this.GetTeamType() == Team.Type.Monsters && this.GetCurrentRoomIndex() == this.roomManager.GetRoomWithMonsterSpawn())
      return;
    if (restartCoroutine || this.IsMovementDone || !worldMovementData.animate)
    {
      this.queuedWorldMovementData = (CharacterState.QueuedWorldMovementData) null;
      this.movementCoroutineController?.Stop();
      this.movementCoroutineController = LansaLix.CoroutineControllerExtensions.StartCoroutineController(this, this.InnerSetWorldPosition(worldMovementData, onReachedPoint));
    }
    else
    {
      this.queuedWorldMovementData = new CharacterState.QueuedWorldMovementData()
      {
        worldMovementData = worldMovementData,
        onReachedPoint = onReachedPoint
      };
    }
  }

  private System.Collections.IEnumerator InnerSetWorldPosition(
    CharacterState.WorldMovementData data,
    System.Action onReachedPoint)
  {
    // The values are copied up front so later changes to the caller's struct do not affect this
    // move.
    UnityEngine.Vector3 setPos = data.position;
    bool animate = data.animate;
    float animTime = data.animationTime;
    float delay = data.delay;
    if (animate)
    {
      yield return (object) CoreUtil.WaitForSecondsOrBreak(delay);
      // The tiny epsilon keeps the division nonzero when the animation time is 0; the loop then
      // runs a single frame.
      float animationTime = animTime + float.Epsilon;
      UnityEngine.Vector3 startPosition = this.transform.position;
      float timeElapsed = 0.0f;
      for (this.transform.position = UnityEngine.Vector3.Lerp(startPosition, setPos, 0.0f); (double) timeElapsed < (double) animationTime; timeElapsed += UnityEngine.Time.deltaTime)
      {
        float progress = UnityEngine.Mathf.Clamp(timeElapsed / animationTime, 0.0f, 1f);
        // SmoothStep eases in and out: at halfway through the time the unit is halfway along, but
        // it moves slowly near both ends.
        this.transform.position = UnityEngine.Vector3.Lerp(startPosition, setPos, UnityEngine.Mathf.SmoothStep(0.0f, 1f, progress));
        yield return (object) null;
      }
      // Snaps to the exact end, since the last frame's progress can fall short of 1.
      this.transform.position = UnityEngine.Vector3.Lerp(startPosition, setPos, 1f);
      onReachedPoint?.Invoke();
    }
    else
    {
      this.transform.position = setPos;
      onReachedPoint?.Invoke();
    }
    this.UpdateCharacterStateUI();
    if (this.queuedWorldMovementData != null)
    {
      // The queued move is copied and cleared before running so a move queued during it can be
      // picked up next.
      CharacterState.QueuedWorldMovementData queuedWorldMovementData = this.queuedWorldMovementData.Copy();
      this.queuedWorldMovementData = (CharacterState.QueuedWorldMovementData) null;
      yield return this.InnerSetWorldPosition(queuedWorldMovementData.worldMovementData, queuedWorldMovementData.onReachedPoint);
    }
  }

  public void DisableCombatPreviews()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    this.PreviewMode = false;
    this.charUI.GetHealthBarUI().DisableHealthPreview();
    this.SetWasDamagedByLastAction(false);
  }

  /// <summary>
  /// Clears the dirty flags on the committed state and then deep-copies it into the preview copy,
  /// which all following state writes change. Calling it while already previewing does nothing, so
  /// an ongoing preview is not reset.
  /// </summary>
  public void EnableCombatPreviews()
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    if (this.PreviewMode)
      return;
    this.PreviewMode = true;
    this._primaryStateInformation.hpDirtied = false;
    this._primaryStateInformation.statusEffectsDirtied.Clear();
    this._previewStateInformation = this._primaryStateInformation.DeepCopy();
    this.charUI.GetHealthBarUI().ShowDefaultHealthPreview();
    this.charUI.ApplyStateToUI(this, this.popupNotificationManager);
  }

  /// <summary>
  /// Missing entries count as 0 stacks in either state.
  /// </summary>
  private void GetCombatPreviewEffectStacks(string statusId, out int primary, out int temporary)
  {
    CharacterState.StatusEffectStack primaryStack;
    this._primaryStateInformation.statusEffects.TryGetValue(statusId, out primaryStack);
    CharacterState.StatusEffectStack previewStack;
    this._previewStateInformation.statusEffects.TryGetValue(statusId, out previewStack);
    primary = primaryStack?.Count ?? 0;
    temporary = previewStack?.Count ?? 0;
  }

  public int PreviewDamageDelta { get; private set; }

  /// <summary>
  /// Compares the preview copy with the committed state, shows the HP and armor change plus any
  /// death or removal on the health bar, then leaves preview mode. Example: committed HP 10 with 3
  /// armor and preview HP 8 with 0 armor gives -2 + -3 = -5.
  /// </summary>
  public void ShowCombatPreviewResults(bool linkedStateDeath = false)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    if (!this.PreviewMode)
      return;
    int primaryArmor;
    int previewArmor;
    this.GetCombatPreviewEffectStacks("armor", out primaryArmor, out previewArmor);
    int hpDelta = -(this._primaryStateInformation.Hp - this._previewStateInformation.Hp);
    int armorDelta = -(primaryArmor - previewArmor);
    this.PreviewDamageDelta = hpDelta + armorDelta;
    // hpDirtied on the preview copy is set by any HP write after the copy was taken, because the
    // flags were cleared just before copying.
    bool hasChanged = this._previewStateInformation.hpDirtied || this._primaryStateInformation.statusEffectsDirtied.Contains("armor");
    this.charUI.GetHealthBarUI().EnableHealthPreview(new HealthBarUI.HealthPreviewParameters()
    {
      damageDealt = this.PreviewDamageDelta,
      willDie = linkedStateDeath || this._previewStateInformation.Hp <= 0,
      willDespawn = this._previewStateInformation.despawned,
      willBeEaten = this._previewStateInformation.diedFromEaten,
      willBurnout = this._previewStateInformation.burnedOut,
      willBeSacrifice = this._previewStateInformation.isSacrifice,
      stateHasChanged = hasChanged
    });
    this.PreviewMode = false;
    // With preview mode off, SetSpawnPoint acts on the committed state and puts the unit back
    // where it really stands if the preview moved it.
    if (this._primaryStateInformation.spawnPoint != this._previewStateInformation.spawnPoint)
      this.SetSpawnPoint(this._primaryStateInformation.spawnPoint);
    this.charUI.ApplyStateToUI(this, this.popupNotificationManager);
    this.SetWasDamagedByLastAction(false);
  }

  /// <summary>
  /// Shows before/after stats for a card being played: the HP color follows current HP first and
  /// max HP only when HP is equal, armor has its own color, and attack is compared by total output.
  /// </summary>
  public void UpdateCardPlayPreviewVisuals(
    bool setEnabled,
    bool showMaxHp,
    CharacterState.ComparableStats before,
    CharacterState.ComparableStats after)
  {
    this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
    CharacterUI characterUi = this.GetCharacterUI();
    if ((UnityEngine.Object) characterUi == (UnityEngine.Object) null)
      return;
    PrimaryAbilityDisplay primaryAbilityDisplay = characterUi.GetPrimaryAbilityDisplay();
    HealthBarUI healthBarUi = characterUi.GetHealthBarUI();
    if ((UnityEngine.Object) healthBarUi == (UnityEngine.Object) null || (UnityEngine.Object) primaryAbilityDisplay == (UnityEngine.Object) null)
      return;
    HealthBarUI.HealthColor valueColor = HealthBarUI.HealthColor.Normal;
    if (after.hp > before.hp)
      valueColor = HealthBarUI.HealthColor.Heal;
    else if (after.hp < before.hp)
      valueColor = HealthBarUI.HealthColor.Damage;
    else if (after.maxHp > before.maxHp)
      valueColor = HealthBarUI.HealthColor.Heal;
    else if (after.maxHp < before.maxHp)
      valueColor = HealthBarUI.HealthColor.Damage;
    HealthBarUI.HealthColor overrideArmorColor = HealthBarUI.HealthColor.Normal;
    if (after.armor > before.armor)
      overrideArmorColor = HealthBarUI.HealthColor.Heal;
    else if (after.armor < before.armor)
      overrideArmorColor = HealthBarUI.HealthColor.Damage;
    PrimaryAbilityDisplay.AttackColor attackColor = PrimaryAbilityDisplay.AttackColor.Normal;
    // Total output is attack times number of attacks; 3 x 2 = 6 before and 4 x 1 = 4 after shows a
    // decrease.
    int totalAttackBefore = before.attack * before.numAttacks;
    int totalAttackAfter = after.attack * after.numAttacks;
    if (totalAttackAfter > totalAttackBefore)
      attackColor = PrimaryAbilityDisplay.AttackColor.Increase;
    else if (totalAttackAfter < totalAttackBefore)
      attackColor = PrimaryAbilityDisplay.AttackColor.Decrease;
    // The displays are made modifiable to write the values, then locked while the preview is
    // enabled so other updates do not overwrite it.
    healthBarUi.SetModifiable(true);
    healthBarUi.SetShowMaxHp(showMaxHp);
    healthBarUi.SetHealth(after.hp, after.armor, after.maxHp, before.armor != 0 || after.armor != 0);
    healthBarUi.SetCurrentHealthColor(valueColor, overrideArmorColor);
    healthBarUi.SetModifiable(!setEnabled);
    primaryAbilityDisplay.SetModifiable(true);
    primaryAbilityDisplay.SetShowMaxAttack(false);
    primaryAbilityDisplay.Set(before.canAttack, after.attack, after.numAttacks, after.unmodifiedAttack, attackColor);
    primaryAbilityDisplay.SetModifiable(!setEnabled);
    characterUi.ToggleAscendDescendPreview(setEnabled ? after.bumpAmount : 0);
  }

  /// <summary>
  /// Destruction stages must strictly increase, and only a unit spawned in preview mode may advance
  /// while previewing; violations are logged, not prevented.
  /// </summary>
  public void SetDestroyedState(CharacterState.DestroyedState destroyedState)
  {
    LansaLix.Logging.Log.Assert((int) destroyedState > (int) this.destroyedState, LansaLix.Logging.LogGroups.Engine, string.Format("Error: CharacterState.SetDestroyedState: {0}: Current destroyed state {1}, New destroyed state {2}", (object) this, (object) this.destroyedState, (object) destroyedState));
    LansaLix.Logging.Log.Assert(this.SpawnedInPreviewMode || !this.PreviewMode, LansaLix.Logging.LogGroups.Engine, string.Format("Error: CharacterState.SetDestroyedState: {0}: called in preview mode", (object) this));
    LansaLix.Logging.Log.Verbose(LansaLix.Logging.LogGroups.Engine, $"CharacterState.SetDestroyedState: {(object) this}: Current destroyed state {(object) this.destroyedState}, New destroyed state {(object) destroyedState}, Coroutine stack: [{(object) LansaLix.CoroutineController.CurrentExecuting?.PrintStack("|")}]");
    this.charUI.SetDestroyedState(destroyedState);
    this.destroyedState = destroyedState;
  }

  /// <summary>
  /// Returns the previous value so callers can restore it.
  /// </summary>
  public bool SetAllowDestroyedAccess(bool allow)
  {
    bool destroyedAccess = this.allowDestroyedAccess;
    this.charUI.SetAllowDestroyedAccess(allow);
    this.allowDestroyedAccess = allow;
    return destroyedAccess;
  }

  /// <summary>
  /// Logs rather than throws. The call passes when the current stage is below the given one, or
  /// when the stage is exactly InRemoveList and destroyed access is allowed; with the default
  /// threshold, None and BeginDestroy pass and Destroyed always logs.
  /// </summary>
  public void AssertNotDestroyed(
    CharacterState.DestroyedState destroyedStateNotAllowed = CharacterState.DestroyedState.InRemoveList)
  {
    if (this.destroyedState < destroyedStateNotAllowed || this.destroyedState == CharacterState.DestroyedState.InRemoveList && this.allowDestroyedAccess)
      return;
    CharacterState.SendNotDestoyedError($"Error: CharacterState.AssertNotDestroyed: {(object) this.debugName}: destroyed state {(object) this.destroyedState}");
  }

  public static void SendNotDestoyedError(string msg)
  {
    LansaLix.Logging.Log.Error(LansaLix.Logging.LogGroups.Engine, msg + ", Coroutine stack: [" + LansaLix.CoroutineController.CurrentExecuting?.PrintStack("|") + "]");
  }

  public override string ToString()
  {
    // Strips Unity's clone suffix from the object name and adds the id, for example "Knight [12]".
    return $"{this.name.Replace("(Clone)", "")} [{(object) this.CheatId}]";
  }

  public enum CombatPreviewState
  {
    Off,
    Calculating,
    On,
  }

  /// <summary>
  /// Each state is its own bit, with None = 1 rather than 0, so sets of states can be combined into
  /// a mask.
  /// </summary>
  [System.Flags]
  public enum MovementState
  {
    None = 1,
    Idle = 2,
    Background = 4,
    BackgroundIn = 8,
    BackgroundOut = 16,
    Teleported = 32,
    TeleportingIn = 64,
    TeleportingOut = 128,
    Attacking = 256,
    HitReact = 512,
    Dying = 1024,
  }

  public enum Variant
  {
    None,
    Hellforged,
  }

  /// <summary>
  /// Values are ordered; AssertNotDestroyed and SetDestroyedState compare them numerically.
  /// </summary>
  public enum DestroyedState
  {
    None,
    BeginDestroy,
    InRemoveList,
    Destroyed,
  }

  public struct WorldMovementData
  {
    private const float DEFAULT_ANIM_TIME = 1f;
    public UnityEngine.Vector3 position;
    public float animationTime;
    public float delay;
    public bool animate;

    /// <summary>
    /// Defaults to an animated one-second move with no delay; callers overwrite position and the
    /// fields they need.
    /// </summary>
    public void Reset(bool willAnim = true)
    {
      this.position = UnityEngine.Vector3.zero;
      this.animate = willAnim;
      this.animationTime = 1f;
      this.delay = 0.0f;
    }
  }

  public struct SpawnPointAscensionData
  {
    public SpawnPoint oldSpawnPoint;
    public SpawnPoint newSpawnPoint;

    public SpawnPointAscensionData(SpawnPoint oldSpawnPoint, SpawnPoint newSpawnPoint)
    {
      this.oldSpawnPoint = oldSpawnPoint;
      this.newSpawnPoint = newSpawnPoint;
    }
  }

  /// <summary>
  /// Wraps a status effect state and its stack count; the count setter caps stackable effects at
  /// 9999 and others at 1, and never goes below 0.
  /// </summary>
  public sealed class StatusEffectStack
  {
    private LansaLix.ObfuscatedNumber _count = new LansaLix.ObfuscatedNumber(0.0);

    public StatusEffectState State { get; }

    public int Count
    {
      get => System.Convert.ToInt32(this._count.Value);
      set
      {
        int maxStacks = this.State.IsStackable() ? 9999 : 1;
        this._count.Value = (double) UnityEngine.Mathf.Clamp(value, 0, maxStacks);
      }
    }

    public StatusEffectStack(StatusEffectState setState, int setCount = 0)
    {
      this.State = setState;
      // The constructor stores the count without the clamp the setter applies.
      this._count.Value = (double) setCount;
    }

    public override string ToString() => UnityEngine.JsonUtility.ToJson((object) this);

    /// <summary>
    /// Default effects show VFX whenever stacks were added; LastStack effects only when exactly one
    /// stack remains; other display types never.
    /// </summary>
    public bool ShouldShowVFX(bool stacksAdded)
    {
      switch (this.State.GetSourceStatusEffectData().GetVFXDisplayType())
      {
        case StatusEffectData.VFXDisplayType.Default:
          return stacksAdded;
        case StatusEffectData.VFXDisplayType.LastStack:
          return this.Count == 1;
        default:
          return false;
      }
    }

    /// <summary>
    /// Default effects drop their VFX at 0 stacks; LastStack effects at any count other than 1.
    /// </summary>
    public bool ShouldRemoveVFX()
    {
      switch (this.State.GetSourceStatusEffectData().GetVFXDisplayType())
      {
        case StatusEffectData.VFXDisplayType.Default:
          return this.Count <= 0;
        case StatusEffectData.VFXDisplayType.LastStack:
          return this.Count != 1;
        default:
          return false;
      }
    }
  }

  /// <summary>
  /// One full copy of a unit's mutable combat state. Numbers are kept as double wrappers and
  /// converted on access, and MaxHp and Hp forward to the linked character's state when one is set.
  /// </summary>
  private sealed class StateInformation
  {
    private LansaLix.ObfuscatedNumber maxHp = new LansaLix.ObfuscatedNumber(0.0);
    private LansaLix.ObfuscatedNumber hp = new LansaLix.ObfuscatedNumber(0.0);
    private LansaLix.ObfuscatedNumber size = new LansaLix.ObfuscatedNumber(0.0);
    public LansaLix.ObfuscatedNumber attackDamage = new LansaLix.ObfuscatedNumber(0.0);
    public LansaLix.ObfuscatedNumber damageBuff = new LansaLix.ObfuscatedNumber(0.0);
    public LansaLix.ObfuscatedNumber damageBuffFromStatusEffects = new LansaLix.ObfuscatedNumber(0.0);
    /// <summary>
    /// Status ids whose counts changed since the last EnableCombatPreviews;
    /// ShowCombatPreviewResults checks it for armor.
    /// </summary>
    public System.Collections.Generic.List<string> statusEffectsDirtied = new System.Collections.Generic.List<string>();
    public System.Collections.Generic.Dictionary<string, CharacterState.StatusEffectStack> statusEffects = new System.Collections.Generic.Dictionary<string, CharacterState.StatusEffectStack>();
    /// <summary>
    /// Stacks added per status id for synergize effects; reset to 0 by
    /// ClearStatusStacksForSynergize.
    /// </summary>
    public System.Collections.Generic.Dictionary<string, int> synergizeStatusEffects = new System.Collections.Generic.Dictionary<string, int>();
    public LansaLix.CoroutineSignal<CharacterDeathParams> deathSignal = new LansaLix.CoroutineSignal<CharacterDeathParams>();
    public LansaLix.CoroutineSignal characterRemovedSignal = new LansaLix.CoroutineSignal();
    public LansaLix.Signal<CharacterState, int> hpChangedSignal = new LansaLix.Signal<CharacterState, int>();
    public LansaLix.Signal<string, int> statusEffectChangedSignal = new LansaLix.Signal<string, int>();

    public CharacterState linkedCharacterState { get; set; }

    /// <summary>
    /// With a linked character, reads and writes go to that character's state. Every write sets
    /// hpDirtied and is capped at 99999 but not floored.
    /// </summary>
    public int MaxHp
    {
      get
      {
        return !(bool) (UnityEngine.Object) this.linkedCharacterState ? System.Convert.ToInt32(this.maxHp.Value) : this.linkedCharacterState.PrimaryStateInformation.MaxHp;
      }
      set
      {
        if ((bool) (UnityEngine.Object) this.linkedCharacterState)
          this.linkedCharacterState.PrimaryStateInformation.MaxHp = System.Math.Min(value, 99999);
        else
          this.maxHp.Value = (double) UnityEngine.Mathf.Min(value, 99999);
        this.hpDirtied = true;
      }
    }

    public int Hp
    {
      get
      {
        return !(bool) (UnityEngine.Object) this.linkedCharacterState ? System.Convert.ToInt32(this.hp.Value) : this.linkedCharacterState.PrimaryStateInformation.Hp;
      }
      set
      {
        if ((bool) (UnityEngine.Object) this.linkedCharacterState)
          this.linkedCharacterState.PrimaryStateInformation.Hp = System.Math.Min(value, 99999);
        else
          this.hp.Value = (double) UnityEngine.Mathf.Min(value, 99999);
        this.hpDirtied = true;
      }
    }

    /// <summary>
    /// Size has no range of its own; callers clamp it to 1..6.
    /// </summary>
    public int Size
    {
      get => System.Convert.ToInt32(this.size.Value);
      set => this.size.Value = (double) value;
    }

    public int AttackDamage
    {
      get => System.Convert.ToInt32(this.attackDamage.Value);
      set => this.attackDamage.Value = (double) value;
    }

    public int DamageBuff
    {
      get => System.Convert.ToInt32(this.damageBuff.Value);
      set => this.damageBuff.Value = (double) value;
    }

    public int DamageBuffFromStatusEffects
    {
      get => System.Convert.ToInt32(this.damageBuffFromStatusEffects.Value);
      set => this.damageBuffFromStatusEffects.Value = (double) value;
    }

    public bool canBeHealed { get; set; }

    public bool canAttack { get; set; }

    public bool ascendsTrainAutomatically { get; set; }

    public bool firedDeathTrigger { get; set; }

    public bool despawned { get; set; }

    public bool eaten { get; set; }

    public bool diedFromEaten { get; set; }

    public bool burnedOut { get; set; }

    public bool hpDirtied { get; set; }

    public bool hasFinishedDying { get; set; }

    public bool isBeingRemoved { get; set; }

    public bool isSacrifice { get; set; }

    public bool isRecruitedUnit { get; set; }

    public bool wasDamagedByLastAction { get; set; }

    public int previewBumpAmount { get; set; }

    public SpawnPoint lastKnownSpawnPoint { get; set; }

    public SpawnPoint spawnPoint { get; set; }

    public CharacterState lastAttackerCharacter { get; set; }

    public CharacterState lastFeederCharacter { get; set; }

    /// <summary>
    /// Copies values and status stacks (with shallow-copied states), shares spawn points and
    /// character references, and clones the signals so listeners carry over. The link is not
    /// copied; the copy stores the linked character's MaxHp and HP as its own values.
    /// </summary>
    public CharacterState.StateInformation DeepCopy()
    {
      CharacterState.StateInformation primaryStateInformation = new CharacterState.StateInformation()
      {
        maxHp = new LansaLix.ObfuscatedNumber(this.linkedCharacterState?.GetMaxHP() ?? this.maxHp.Value),
        hp = new LansaLix.ObfuscatedNumber(this.linkedCharacterState?.GetHP() ?? this.hp.Value),
        size = new LansaLix.ObfuscatedNumber(this.size.Value),
        canBeHealed = this.canBeHealed,
        canAttack = this.canAttack,
        ascendsTrainAutomatically = this.ascendsTrainAutomatically,
        attackDamage = new LansaLix.ObfuscatedNumber(this.attackDamage.Value),
        damageBuff = new LansaLix.ObfuscatedNumber(this.damageBuff.Value),
        damageBuffFromStatusEffects = new LansaLix.ObfuscatedNumber(this.damageBuffFromStatusEffects.Value),
        despawned = this.despawned,
        eaten = this.eaten,
        diedFromEaten = this.diedFromEaten,
        burnedOut = this.burnedOut,
        hpDirtied = this.hpDirtied,
        firedDeathTrigger = this.firedDeathTrigger,
        hasFinishedDying = this.hasFinishedDying,
        isBeingRemoved = this.isBeingRemoved,
        isSacrifice = this.isSacrifice,
        previewBumpAmount = this.previewBumpAmount,
        wasDamagedByLastAction = this.wasDamagedByLastAction,
        statusEffectsDirtied = new System.Collections.Generic.List<string>((System.Collections.Generic.IEnumerable<string>) this.statusEffectsDirtied),
        statusEffects = new System.Collections.Generic.Dictionary<string, CharacterState.StatusEffectStack>()
      };
      foreach (System.Collections.Generic.KeyValuePair<string, CharacterState.StatusEffectStack> statusEffect in this.statusEffects)
      {
        string key = statusEffect.Key;
        CharacterState.StatusEffectStack statusEffectStack = statusEffect.Value;
        CharacterState.StatusEffectStack stackCopy = new CharacterState.StatusEffectStack(statusEffectStack.State.ShallowCopy(statusEffectStack.State), statusEffectStack.Count);
        primaryStateInformation.statusEffects.Add(key, stackCopy);
      }
      primaryStateInformation.spawnPoint = this.spawnPoint;
      primaryStateInformation.lastKnownSpawnPoint = this.lastKnownSpawnPoint;
      primaryStateInformation.lastAttackerCharacter = this.lastAttackerCharacter;
      primaryStateInformation.lastFeederCharacter = this.lastFeederCharacter;
      primaryStateInformation.deathSignal = this.deathSignal.Clone();
      primaryStateInformation.characterRemovedSignal = this.characterRemovedSignal.Clone();
      primaryStateInformation.hpChangedSignal = this.hpChangedSignal.Clone();
      primaryStateInformation.statusEffectChangedSignal = this.statusEffectChangedSignal.Clone();
      return primaryStateInformation;
    }
  }

  public class CharacterStateSetup
  {
    public int cheatId;
    public CharacterData characterData;
    public CharacterData originalCharacterData;
    public CardState spawnerCard;
    public Team.Type characterTeam;
    public ICharacterManager characterManager;
    public CombatManager combatManager;
    public PreferencesManager preferencesManager;
    public StatusEffectManager statusEffectManager;
    public LansaLix.GameVFXManager vfxManager;
    public LansaLix.SceneVFXManager sceneVfxManager;
    public RelicManager relicManager;
    public SoundManager soundManager;
    public RoomManager roomManager;
    public SaveManager saveManager;
    public LansaLix.CameraControls gameCamera;
    public PopupNotificationManager popupNotificationManager;
    public UnityEngine.GameObject displayIconPrefab;
    public UnityEngine.Sprite characterSprite;
    public bool isRecruitedUnit;
  }

  public class SetupVfxData
  {
    public UnityEngine.GameObject prefab;
    public bool previewMode;

    public SetupVfxData(UnityEngine.GameObject prefab, bool previewMode)
    {
      this.prefab = prefab;
      this.previewMode = previewMode;
    }
  }

  public class FireTriggersData
  {
    public const int ParamIntDefault = 0;
    public const bool IsReplayable = true;
    public int paramInt;
    public CharacterState overrideTargetCharacter;
    public bool isReplayable = true;
  }

  public enum DamageShake
  {
    Small,
    Medium,
    Large,
    Boss,
    NONE,
  }

  public delegate void MovementDoneCallback(bool wasInterrupted);

  /// <summary>
  /// Tracks the current and previous movement state, the state to return to after a hit react, and
  /// callbacks waiting for the current state to finish; DoneCount counts completions for
  /// MovementDoneToken.
  /// </summary>
  public class MovementStateCur
  {
    private int _doneCount;
    private CharacterState.MovementState _statePrev = CharacterState.MovementState.None;
    private CharacterState.MovementState _state = CharacterState.MovementState.None;
    private CharacterState.MovementState _stateHitReactReturn = CharacterState.MovementState.None;
    private bool _movementDone = true;
    private CharacterState.MovementDoneCallback _movementDoneCallback;

    public CharacterState.MovementState StatePrev => this._statePrev;

    public CharacterState.MovementState State => this._state;

    public CharacterState.MovementState StateHitReactReturn => this._stateHitReactReturn;

    public int DoneCount => this._doneCount;

    /// <summary>
    /// Completes the old state as interrupted, then enters the new one as not done. HitReact keeps
    /// the earlier return state so it can be restored.
    /// </summary>
    public void IncrState(
      CharacterState.MovementState stateNew,
      CharacterState.MovementDoneCallback callback)
    {
      this.SetDone(true);
      this._statePrev = this._state;
      this._state = stateNew;
      this._stateHitReactReturn = stateNew == CharacterState.MovementState.HitReact ? this._stateHitReactReturn : stateNew;
      this._movementDone = false;
      this.AddCallback(callback);
    }

    /// <summary>
    /// Callbacks can only be added while the state is running; adding one to a finished state logs
    /// an error and drops it.
    /// </summary>
    public void AddCallback(CharacterState.MovementDoneCallback callback)
    {
      if (callback == null)
        return;
      if (this.IsDone())
        LansaLix.Logging.Log.Error(LansaLix.Logging.LogGroups.Animation, $"MovementStateCur.AddCallback: Callback not added because state [{this._state}] is already done, so callback would never have been called.");
      else
        this._movementDoneCallback = this._movementDoneCallback == null ? callback : this._movementDoneCallback + callback;
    }

    /// <summary>
    /// Calls and clears the pending callbacks once per state; extra calls only clear.
    /// </summary>
    public void SetDone(bool wasInterrupted = false)
    {
      if (!this._movementDone)
      {
        ++this._doneCount;
        CharacterState.MovementDoneCallback movementDoneCallback = this._movementDoneCallback;
        if (movementDoneCallback != null)
          movementDoneCallback(wasInterrupted);
      }
      this._movementDone = true;
      this._movementDoneCallback = (CharacterState.MovementDoneCallback) null;
    }

    public bool IsDone() => this._movementDone;
  }

  /// <summary>
  /// Lets callers poll for completion of the movement state current when the token was made.
  /// </summary>
  public struct MovementDoneToken
  {
    private int _doneCountRequired;
    private CharacterState.MovementStateCur _movementStateCur;

    public MovementDoneToken(CharacterState.MovementStateCur movementStateCur)
    {
      // Needs one more completion when the state is still running. Example: DoneCount 4 with a
      // running state requires 5, which the next SetDone reaches; a finished state requires 4, so
      // the token is done at once.
      this._doneCountRequired = movementStateCur.IsDone() ? movementStateCur.DoneCount : movementStateCur.DoneCount + 1;
      this._movementStateCur = movementStateCur;
    }

    public bool IsDone() => this.IsNull() || this._movementStateCur.DoneCount >= this._doneCountRequired;

    public bool IsNull() => this._movementStateCur == null;
  }

  private sealed class QueuedWorldMovementData
  {
    public CharacterState.WorldMovementData worldMovementData;
    public System.Action onReachedPoint;

    public CharacterState.QueuedWorldMovementData Copy()
    {
      return new CharacterState.QueuedWorldMovementData()
      {
        worldMovementData = this.worldMovementData,
        onReachedPoint = this.onReachedPoint
      };
    }
  }

  public struct ComparableStats
  {
    public int hp;
    public int maxHp;
    public int armor;
    public bool canAttack;
    public int attack;
    public int numAttacks;
    public int bumpAmount;
    public int unmodifiedAttack;

    public override string ToString()
    {
      // Formats as attack x count, or 0 when the unit cannot attack, followed by HP/max and armor,
      // for example "[3x2] [8/10 +1]".
      return $"[{(this.canAttack ? $"{(object) this.attack}x{(object) this.numAttacks}" : "0")}] [{this.hp}/{this.maxHp} +{this.armor}]";
    }
  }

  public struct AddStatusEffectParams
  {
    public bool spawnEffect;
    public bool overrideImmunity;
    public System.Collections.Generic.List<IOnStatusEffectAddedRelicEffect> relicEffects;
    public RelicState sourceRelicState;
    public CardState sourceCardState;
    public CardManager cardManager;
    public System.Type fromEffectType;
    public bool sourceIsHero;
  }

  public struct ApplyDamageParams
  {
    public CharacterState attacker;
    public CardState damageSourceCard;
    public bool damageSourceCardFinishingResolution;
    public RelicState damageSourceRelic;
    public Damage.Type damageType;
    public bool fromAttractDamageTrigger;
    public VfxAtLoc affectedVfx;
  }
}
