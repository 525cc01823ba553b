/*
 * Holds the state of one room: a hero and a monster spawn-point group (the hero group also holds
 * boss-anchor points), corruption values with a separate preview copy, placement-preview markers,
 * and a tweened position and light scale that follow selection. Setup must run first, because it
 * builds the spawn points and stores the SaveManager whose PreviewMode many methods use to pick
 * real or preview behavior. SetSelected and AttachToAnchor set target values, and Update passes
 * them to two reusable paused tweens. Character queries go through AddCharactersToList or
 * TargetHelper. The room-state modifier methods add up contributions from the IRoomStateModifier
 * objects on the collected characters, and they reuse scratch lists between calls.
 */
#define LANSALIX_LOGGING_ENABLED

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

public class RoomState : MonoBehaviour, IGameUISubComponent
{
	/// <summary>
	/// Camera offset and angles per boss type. GetBossCameraInfo returns the first entry whose
	/// bossType matches, and the boss-anchor methods pass its values to
	/// BossAnchor.SetCameraOffsets.
	/// </summary>
	[Serializable]
	public class BossCameraInfo
	{
		public SpawnPatternData.BossType bossType;

		public UnityEngine.Vector3 fixedOffsetPosition = new UnityEngine.Vector3(0f, 2f, -10f);

		public UnityEngine.Vector3 eulerAngles;
	}

	/// <summary>
	/// One set of corruption values. The room keeps two: one that changes only outside preview
	/// mode, and a preview copy that AdjustCorruption and SetPermanentCorruption always update.
	/// </summary>
	private class CorruptionStats
	{
		public const int DefaultMaxCorruption = 4;

		public int currentCorruption;

		public int permanentCorruption;

		/// <summary>
		/// Starts at 4. SetCorruptionStats later keeps it at 1 or more.
		/// </summary>
		public int maxCorruption = DefaultMaxCorruption;
	}

	/// <summary>
	/// Passed through unchanged to RoomUI.OnSettlingOnRoom and RoomAnchor.ActivateAnchor when the
	/// room becomes selected.
	/// </summary>
	public enum SelectionMode
	{
		Instant,
		Normal,
		Player
	}

	/// <summary>
	/// Both event types receive the complete mixed hero-and-monster list at the end of
	/// AddCharactersToList. A handler narrows the result by editing that list in place.
	/// </summary>
	public delegate void FilterHeroSpawnPointCharacters(List<CharacterState> characters);

	public delegate void FilterMonsterSpawnPointCharacters(List<CharacterState> characters);

	public const int ALL_OCCUPYING_CHARACTERS = -1;

	/// <summary>
	/// Added to the transform position by GetPosition. The root position and the spawn layout do
	/// not use it.
	/// </summary>
	public static readonly Vector3 ROOM_POSITION_OFFSET = new Vector3(0f, 0.95f, 0f);

	/// <summary>
	/// Default Bounds, with zero center and zero size. GetBounds returns it when the room has no
	/// MeshRenderer child.
	/// </summary>
	private static readonly Bounds _invalidBounds = default(Bounds);

	/// <summary>
	/// Limit on compaction passes in ShiftSpawnPoints, so that its repeat-until-nothing-moves loop
	/// stops after at most 12 passes.
	/// </summary>
	public const int MAX_PREVIEW_SHIFT_LOOPS = 12;

	private const float _fxScaleMin = 0.3f;

	/// <summary>
	/// Set from RoomData.GetID in Setup and returned by GetRoomDataID.
	/// </summary>
	[SerializeField]
	[HideInInspector]
	private string roomDataID;

	/// <summary>
	/// X range passed to every hero SpawnPoint built in SetupSpawnPoints, together with the slot
	/// count and index.
	/// </summary>
	[Header("Placement Fields")]
	[SerializeField]
	private Vector2 heroSpawnXRange;

	[SerializeField]
	private Vector2 monsterSpawnXRange;

	[SerializeField]
	private Transform castCardVfxAnchor;

	/// <summary>
	/// Local Y and Z given to every regular SpawnPoint. roomSpawnPointZ is also used by
	/// GetCharClipSpawnPt.
	/// </summary>
	[SerializeField]
	private float roomSpawnPointY = 1.3f;

	[SerializeField]
	private float roomSpawnPointZ = -0.5f;

	/// <summary>
	/// Local coordinates that GetCharClipEdgePt and GetCharClipSpawnPt convert to world space.
	/// </summary>
	[SerializeField]
	private float roomCharClipEdgeY = 0.734f;

	[SerializeField]
	private float roomCharClipEdgeZ = -1.145f;

	[Header("Visual Fields")]
	[SerializeField]
	private Light[] roomLights;

	/// <summary>
	/// Emission on these systems is turned on and off together with roomEnabled in SetRoomEnabled.
	/// </summary>
	[SerializeField]
	private ParticleSystem[] roomVfx;

	/// <summary>
	/// Its GameObject is active only while the room is disabled.
	/// </summary>
	[SerializeField]
	private RoomIce roomDisabledUI;

	/// <summary>
	/// Faded by ToggleUnselectedEffect between 0 and the alpha it had in Awake.
	/// </summary>
	[SerializeField]
	private SpriteRenderer roomUnselectedUI;

	[SerializeField]
	private ParticleSystem roomRelentlessVfx;

	[SerializeField]
	private RoomCorruptionFX roomCorruptionFX;

	[Header("Boss Fields")]
	[SerializeField]
	private List<BossCameraInfo> _bossCameraInfo = new List<BossCameraInfo>();

	[SerializeField]
	private BossAnchor[] _bossAnchors;

	private int roomIndex;

	/// <summary>
	/// Changed only by SetSelected, which returns early when the value is the same, so anchor
	/// activation runs once per change.
	/// </summary>
	protected bool selected;

	private bool isPyreRoom;

	private bool roomEnabled;

	private bool combatAllowed;

	private RoomUI roomUI;

	/// <summary>
	/// Pool of unselected markers. It grows to the number of monster positions and is never shrunk.
	/// Markers are hidden and reused.
	/// </summary>
	private List<GameObject> placementPreviewsUnselected = new List<GameObject>();

	private GameObject placementPreviewUnselectedPrefab;

	private GameObject placementPreviewSelectedPrefab;

	private GameObject placementPreviewSelected;

	private bool placementPreviewsVisible;

	/// <summary>
	/// Size of the character whose placement is being previewed. -1 means no size is set.
	/// </summary>
	private int placementPreviewsCharacterSize;

	/// <summary>
	/// Monster slot index that shows the selected marker instead of an unselected one. -1 means
	/// none, and GetPlacementPreviewsCharacterSize then reports 0.
	/// </summary>
	private int placementPreviewsCharacterIndexVisible = -1;

	public bool corruptionEnabled;

	private bool corruptionUIPreviewsAllowed;

	private CorruptionStats corruptionStats = new CorruptionStats();

	private CorruptionStats previewCorruptionStats = new CorruptionStats();

	private float roomUnselectedOriginalAlpha;

	private bool roomTargeted;

	private BossActionState targetingAction;

	/// <summary>
	/// Starts true to match Awake, which enables roomUnselectedUI at full alpha.
	/// </summary>
	private bool showingUnselectedEffect = true;

	private MeshRenderer _meshRenderer;

	/// <summary>
	/// Duration of both tweens. A change from SetMovementTime takes effect on the next retarget,
	/// because Update passes the current value to ChangeEndValue each time.
	/// </summary>
	private float _moveTime = 1f;

	private RoomAnchor _anchor;

	private float[] _roomLightIntensity;

	/// <summary>
	/// Both tweens are created paused with auto-kill off, so they can be retargeted and restarted
	/// many times. OnDestroy kills them.
	/// </summary>
	private Tweener _tweenPosition;

	private Tweener _tweenFxScale;

	/// <summary>
	/// Target and previous target. Update starts a tween only when they differ, so writing the
	/// target is enough to start movement.
	/// </summary>
	private Vector3 _moveTarget;

	private Vector3 _moveTargetPrev;

	private float _fxScaleCurrent;

	private float _fxScaleTarget;

	private float _fxScaleTargetPrev;

	/// <summary>
	/// Scratch targeting request shared by every GetRoomStateModified* method.
	/// ResetToCollectTargetsLists restores it before each use.
	/// </summary>
	private TargetHelper.CollectTargetsData collectTargetsData;

	/// <summary>
	/// Shared scratch list, filled by TargetHelper, AddCharactersToList or PreviewCharacterSpawn. A
	/// caller must finish with its contents before another of these methods runs on this room.
	/// </summary>
	private List<CharacterState> toProcessCharacters;

	/// <summary>
	/// Scratch lists returned by GetAllSpawnInformation. Each call clears and refills them, so a
	/// returned reference changes on the next call.
	/// </summary>
	private List<SpawnPoint> toProcessSpawnPoints;

	private List<SpawnPointUI> toProcessSpawnPointUIs;

	private SpawnPointGroup monsterSpawnPointGroup;

	private SpawnPointGroup heroSpawnPointGroup;

	private List<CharacterState> movableCharacters;

	private List<CharacterState> updateRoomSelectedRoomStateModifiersChars = new List<CharacterState>();

	/// <summary>
	/// Slot where a monster is about to appear. While it is set, InnerUpdateSpawnPointPositions
	/// lays out monsters with room for it instead of compacting them.
	/// </summary>
	public SpawnPoint spawningCharacterPoint;

	public BalanceData.AnimationTimingData animationTimingData;

	protected SaveManager saveManager;

	public Vector2 HeroSpawnXRange => heroSpawnXRange;

	public Vector2 MonsterSpawnXRange => monsterSpawnXRange;

	public event FilterHeroSpawnPointCharacters FilterHeroesCallback;

	public event FilterMonsterSpawnPointCharacters FilterMonstersCallback;

	public override string ToString()
	{
		return string.Format("Room {0}", roomIndex);
	}

	/// <summary>
	/// Reads saveManager, which is null until Setup assigns it.
	/// </summary>
	public bool PreviewMode => saveManager.PreviewMode;

	public string Title { get; private set; }

	public string Description { get; private set; }

	private void Awake()
	{
		// Awake sets the tweens to the current position and to a scale of 0.3, so nothing moves
		// until a target changes.
		_meshRenderer = GetComponentInChildren<MeshRenderer>();
		_moveTarget = base.transform.position;
		_moveTargetPrev = base.transform.position;
		// DOMove to the current position only creates a paused, reusable tween. Update later calls
		// ChangeEndValue on it and restarts it.
		_tweenPosition = base.transform.DOMove(base.transform.position, _moveTime, isLocal: false).SetAutoKill(autoKillOnCompletion: false).Pause();
		_fxScaleCurrent = 0.3f;
		_fxScaleTarget = 0.3f;
		_fxScaleTargetPrev = 0.3f;
		// This tween animates _fxScaleCurrent. Its OnUpdate applies each step to the lights, so
		// the lights brighten or dim over _moveTime.
		_tweenFxScale = DOTween.To(() => _fxScaleCurrent, delegate(float x)
		{
			_fxScaleCurrent = x;
		}, _fxScaleTarget, _moveTime).SetAutoKill(autoKillOnCompletion: false).OnUpdate(delegate
		{
			UpdateRoomEffectsScale(_fxScaleCurrent);
		})
			.Pause();
		// With no lights the intensity array stays null, and both loops here and in
		// UpdateRoomEffectsScale run zero times.
		if (roomLights.Length != 0)
		{
			_roomLightIntensity = new float[roomLights.Length];
		}
		for (int i = 0; i < roomLights.Length; i++)
		{
			_roomLightIntensity[i] = roomLights[i].intensity;
			// Lights start at 30% of their authored intensity, the same 0.3 used for an unselected
			// room.
			roomLights[i].intensity = 0.3f * _roomLightIntensity[i];
		}
		if ((bool)roomUnselectedUI)
		{
			roomUnselectedOriginalAlpha = roomUnselectedUI.color.a;
			roomUnselectedUI.enabled = true;
		}
	}

	protected virtual void OnDestroy()
	{
		// Auto-kill is off for both tweens, so they are killed here. The pending fade on the
		// unselected sprite is killed too.
		_tweenPosition?.Kill();
		_tweenFxScale?.Kill();
		roomUnselectedUI.DOKill();
	}

	private void Update()
	{
		// A room with no anchor never starts its tweens, so it moves only when set directly.
		if (_anchor != null)
		{
			if (!_moveTarget.Equals(_moveTargetPrev))
			{
				_moveTargetPrev = _moveTarget;
				// snapStartValue makes the tween start from the current position. A target change
				// in mid-move continues from where the room is, with no jump.
				_tweenPosition.ChangeEndValue(_moveTarget, _moveTime, snapStartValue: true).Restart();
			}
			if (_fxScaleTarget != _fxScaleTargetPrev)
			{
				_fxScaleTargetPrev = _fxScaleTarget;
				_tweenFxScale.ChangeEndValue(_fxScaleTarget, _moveTime, snapStartValue: true).Restart();
			}
		}
	}

	/// <summary>
	/// Must run before most other members, because it creates the scratch lists and spawn groups
	/// and stores saveManager. The ??= pattern keeps existing scratch lists if Setup runs again.
	/// </summary>
	public virtual void Setup(CombatManager combatManager, SaveManager saveManager, MonsterManager monsterManager, PreferencesManager preferencesManager, RoomData roomData, RoomUI roomUI, SpawnPointUI spawnPointUIPrefab, GameObject setPlacementPreviewUnselectedPrefab, GameObject setPlacementPreviewSelectedPrefab)
	{
		Log.Verbose(LogGroups.Gameplay, "Running RoomState.Setup for " + roomData.GetAssetKey());
		this.saveManager = saveManager;
		toProcessCharacters = toProcessCharacters ?? new List<CharacterState>();
		toProcessSpawnPoints = toProcessSpawnPoints ?? new List<SpawnPoint>();
		toProcessSpawnPointUIs = toProcessSpawnPointUIs ?? new List<SpawnPointUI>();
		roomDataID = roomData.GetID();
		this.roomUI = roomUI;
		placementPreviewUnselectedPrefab = setPlacementPreviewUnselectedPrefab;
		placementPreviewSelectedPrefab = setPlacementPreviewSelectedPrefab;
		// Boss anchors get their spawn points first, because SetupSpawnPoints for the hero team
		// reads _bossAnchors[j].SpawnPoint and appends it to the hero group.
		if (_bossAnchors != null)
		{
			for (int i = 0; i < _bossAnchors.Length; i++)
			{
				OuterTrainSpawnPoint outerTrainSpawnPoint = new OuterTrainSpawnPoint();
				// Regular points pass their slot index i here. Boss points pass int.MaxValue
				// instead.
				outerTrainSpawnPoint.SetRoomOwner(this, int.MaxValue);
				outerTrainSpawnPoint.SetLocalPosition(_bossAnchors[i].GetAnchorPosition());
				// Boss slot UIs are parented to their anchor, not to the room, so they follow the
				// anchor.
				SpawnPointUI spawnPointUI = UnityEngine.Object.Instantiate(spawnPointUIPrefab, _bossAnchors[i].transform);
				spawnPointUI.SetParentRoom(this);
				spawnPointUI.SetParentSpawnPoint(outerTrainSpawnPoint);
				outerTrainSpawnPoint.SetSpawnPointUI(spawnPointUI);
				_bossAnchors[i].SetSpawnPoint(outerTrainSpawnPoint);
			}
		}
		int numSpawnPointsPerFloor = combatManager.NumSpawnPointsPerFloor;
		// Both groups get the same per-floor slot count and character capacity. Only the X range
		// differs.
		heroSpawnPointGroup = SetupSpawnPoints(Team.Type.Heroes, numSpawnPointsPerFloor, heroSpawnXRange, spawnPointUIPrefab, combatManager.CharacterCapacityPerFloor);
		monsterSpawnPointGroup = SetupSpawnPoints(Team.Type.Monsters, numSpawnPointsPerFloor, monsterSpawnXRange, spawnPointUIPrefab, combatManager.CharacterCapacityPerFloor);
		roomEnabled = true;
		combatAllowed = roomData.GetCombatAllowed();
		isPyreRoom = roomData.GetIsPyreRoom();
		Title = roomData.GetName();
		Description = roomData.GetDescription();
		GameObjectUtil.OrNull<RoomIce>(roomDisabledUI)?.Setup(preferencesManager);
	}

	/// <summary>
	/// Builds the regular slots, and for heroes adds the boss points. For example, with 4 slots per
	/// floor and two boss anchors, the hero group holds 6 points and the monster group 4. The
	/// capacity parameter is the slot count, not the character capacity.
	/// </summary>
	private SpawnPointGroup SetupSpawnPoints(Team.Type team, int capacity, Vector2 range, SpawnPointUI uiPrefab, int charactersPlayablePerFloor)
	{
		List<SpawnPoint> spawnPoints = new List<SpawnPoint>(capacity);
		List<SpawnPointUI> spawnPointUIs = new List<SpawnPointUI>(capacity);
		for (int i = 0; i < capacity; i++)
		{
			SpawnPoint spawnPoint = new SpawnPoint(range, capacity, i, roomSpawnPointY, roomSpawnPointZ);
			spawnPoint.SetRoomOwner(this, i);
			SpawnPointUI spawnPointUI = UnityEngine.Object.Instantiate(uiPrefab, base.transform);
			spawnPointUI.SetParentRoom(this);
			spawnPointUI.SetParentSpawnPoint(spawnPoint);
			spawnPoints.Add(spawnPoint);
			spawnPointUIs.Add(spawnPointUI);
		}
		if (team == Team.Type.Heroes)
		{
			for (int j = 0; j < _bossAnchors.Length; j++)
			{
				spawnPoints.Add(_bossAnchors[j].SpawnPoint as SpawnPoint);
				spawnPointUIs.Add(_bossAnchors[j].SpawnPoint.GetSpawnPointUI());
			}
		}
		return new SpawnPointGroup(this, spawnPoints, spawnPointUIs, charactersPlayablePerFloor);
	}

	/// <summary>
	/// Clears the shared target list and request. Callers then set targetTeamType and roomIndex
	/// before calling TargetHelper.CollectTargets. The status filter list is created once and then
	/// only cleared.
	/// </summary>
	private void ResetToCollectTargetsLists(TargetMode targetMode, HeroManager heroManager, MonsterManager monsterManager, RoomManager roomManager)
	{
		toProcessCharacters.Clear();
		collectTargetsData.Reset(targetMode);
		collectTargetsData.heroManager = heroManager;
		collectTargetsData.monsterManager = monsterManager;
		collectTargetsData.roomManager = roomManager;
		collectTargetsData.targetModeStatusEffectsFilter = collectTargetsData.targetModeStatusEffectsFilter ?? new List<string>();
		collectTargetsData.targetModeStatusEffectsFilter.Clear();
		collectTargetsData.targetModeHealthFilter = CardEffectData.HealthFilter.Both;
	}

	/// <summary>
	/// Snaps the room to the anchor and resets the light scale to 0.3 at once. Setting previous
	/// equal to current keeps Update from starting a tween back to an old target.
	/// </summary>
	public void AttachToAnchor(RoomAnchor anchor)
	{
		_anchor = anchor;
		if (_anchor != null)
		{
			base.transform.position = _anchor.GetAnchorPosition();
		}
		_moveTarget = base.transform.position;
		_moveTargetPrev = base.transform.position;
		_fxScaleCurrent = 0.3f;
		_fxScaleTarget = 0.3f;
		_fxScaleTargetPrev = 0.3f;
		UpdateRoomEffectsScale(_fxScaleCurrent);
	}

	/// <summary>
	/// Coroutine that finishes only when the boss anchor invokes its attach callback. The spawn
	/// point is set without animation first, and the anchor performs the visible move with linear
	/// easing and an OutCubic camera.
	/// </summary>
	public IEnumerator MoveBossToRoom(CharacterState bossCharacter, bool animate = true, bool moveCamera = false)
	{
		bossCharacter.PlayCharacterSound("Combat_BossMovement");
		BossAnchor currentBossAnchor = GetCurrentBossAnchor(bossCharacter);
		SpawnPoint spawnPoint = currentBossAnchor.SpawnPoint;
		bossCharacter.SetSpawnPoint(spawnPoint, animate: false);
		bool bossReachedPoint = false;
		// Outer train boss offsets are used here. UpdateHellforgedCameraInfo uses the
		// HellforgedBoss entry instead.
		BossCameraInfo bossCameraInfo = GetBossCameraInfo(SpawnPatternData.BossType.OuterTrainBoss);
		currentBossAnchor.SetInterpolationParams(Ease.Linear);
		currentBossAnchor.SetCameraInterpolationParams(Ease.OutCubic);
		currentBossAnchor.SetCameraOffsets(bossCameraInfo.fixedOffsetPosition, bossCameraInfo.eulerAngles);
		currentBossAnchor.AttachCharacter(bossCharacter, animate, delegate
		{
			bossReachedPoint = true;
		});
		if (moveCamera)
		{
			bossCharacter.ShowCharacter(true);
		}
		yield return new WaitUntil(() => bossReachedPoint);
	}

	/// <summary>
	/// Places a hellforged boss at the anchor for its current attack phase. setPosition is true, so
	/// the boss is positioned at once instead of tweened.
	/// </summary>
	public void SetHellforgedBoss(CharacterState bossCharacter, bool showCharacter)
	{
		BossAnchor currentBossAnchor = GetCurrentBossAnchor(bossCharacter);
		SpawnPoint spawnPoint = currentBossAnchor.SpawnPoint;
		bossCharacter.SetSpawnPoint(spawnPoint, animate: false, setPosition: true);
		currentBossAnchor.AttachCharacter(bossCharacter, showCharacter);
	}

	public void UpdateHellforgedCameraInfo(CharacterState bossCharacter)
	{
		BossAnchor currentBossAnchor = GetCurrentBossAnchor(bossCharacter);
		BossCameraInfo bossCameraInfo = GetBossCameraInfo(SpawnPatternData.BossType.HellforgedBoss);
		currentBossAnchor.SetInterpolationParams(Ease.Linear);
		currentBossAnchor.SetCameraInterpolationParams(Ease.OutCubic);
		currentBossAnchor.SetCameraOffsets(bossCameraInfo.fixedOffsetPosition, bossCameraInfo.eulerAngles);
	}

	/// <summary>
	/// Linear search that returns the first matching entry, or null when none matches.
	/// </summary>
	private BossCameraInfo GetBossCameraInfo(SpawnPatternData.BossType bossType)
	{
		foreach (BossCameraInfo bossCameraInfo in _bossCameraInfo)
		{
			if (bossCameraInfo.bossType == bossType)
			{
				return bossCameraInfo;
			}
		}
		return null;
	}

	public void SetMovementTime(float interpolant)
	{
		_moveTime = interpolant;
	}

	public string GetRoomDataID()
	{
		return roomDataID;
	}

	public void SetRoomIndex(int setRoomIndex)
	{
		roomIndex = setRoomIndex;
	}

	/// <summary>
	/// Does nothing when the sprite is missing or already in the requested state. DOKill stops a
	/// fade in progress, so quick toggles never run two fades together.
	/// </summary>
	public void ToggleUnselectedEffect(bool show)
	{
		if (roomUnselectedUI != null && show != showingUnselectedEffect)
		{
			float endValue = (show ? roomUnselectedOriginalAlpha : 0f);
			roomUnselectedUI.DOKill();
			roomUnselectedUI.DOFade(endValue, 0.2f).SetEase(Ease.InOutQuad);
			showingUnselectedEffect = show;
		}
	}

	/// <summary>
	/// Only sets targets. Selecting adds the anchor's activated offset and a light scale of 1.
	/// Deselecting returns to the anchor position and 0.3. Update then tweens to these targets.
	/// </summary>
	public virtual void SetSelected(bool setSelected, SelectionMode mode = SelectionMode.Normal)
	{
		if (selected == setSelected)
		{
			return;
		}
		selected = setSelected;
		if (_anchor != null)
		{
			if (selected)
			{
				roomUI.OnSettlingOnRoom(mode);
				_anchor.ActivateAnchor(mode);
				_moveTarget = _anchor.GetAnchorPosition() + _anchor.GetActivatedOffsetPosition();
				_fxScaleTarget = 1f;
			}
			else
			{
				_anchor.DeactivateAnchor();
				_moveTarget = _anchor.GetAnchorPosition();
				_fxScaleTarget = 0.3f;
			}
		}
	}

	public bool GetSelected()
	{
		return selected;
	}

	public Vector3 GetPosition()
	{
		return base.transform.position + ROOM_POSITION_OFFSET;
	}

	/// <summary>
	/// Position without the activation offset: the anchor position while anchored, otherwise the
	/// transform position.
	/// </summary>
	public Vector3 GetRootPosition()
	{
		if (_anchor != null)
		{
			return _anchor.GetAnchorPosition();
		}
		return base.transform.position;
	}

	public CameraAnchor GetCameraAnchor()
	{
		return _anchor?.GetCameraAnchor();
	}

	/// <summary>
	/// Logs an assertion when there is no boss anchor, then indexes element 0.
	/// </summary>
	public BossAnchor GetFirstBossAnchor()
	{
		Log.Assert(_bossAnchors != null && _bossAnchors.Length != 0, LogGroups.Gameplay, string.Format("Cannot find boss anchor in room {0}", GetRoomIndex()));
		return _bossAnchors[0];
	}

	public Bounds GetBounds()
	{
		if (_meshRenderer != null)
		{
			return _meshRenderer.bounds;
		}
		return _invalidBounds;
	}

	public int GetRoomIndex()
	{
		return roomIndex;
	}

	public virtual bool GetIsPyreRoom()
	{
		return isPyreRoom;
	}

	public bool IsRoomEnabled()
	{
		return roomEnabled;
	}

	/// <summary>
	/// Coroutine. It disables the room first, then sacrifices every character except an outer train
	/// boss, one after another. It works on its own copy of the list, so sacrifices that empty
	/// spawn points do not change the list being looped over.
	/// </summary>
	public IEnumerator DestroyRoom()
    {
        SoundManager.PlaySfxSignal.Dispatch("Combat_RoomDestroy");
        ShowRelentlessVfx(false);
        SetRoomEnabled(false);
        List<CharacterState> roomUnits = new List<CharacterState>();
        AddCharactersToList(roomUnits, Team.Type.Heroes | Team.Type.Monsters);
        for (int i = 0; i < roomUnits.Count; i++)
        {
            if (!roomUnits[i].IsOuterTrainBoss())
            {
                yield return roomUnits[i].Sacrifice(null);
            }
        }
    }

    /// <summary>
    /// No-op when the value is unchanged. The ice UI is shown while disabled, and room particle
    /// emission follows the enabled state.
    /// </summary>
    public void SetRoomEnabled(bool enable)
    {
        if (roomEnabled != enable)
        {
            roomEnabled = enable;
            GameObjectUtil.OrNull<RoomIce>(roomDisabledUI)?.gameObject.SetActive(!roomEnabled);
            foreach (ParticleSystem vfx in roomVfx)
            {
                ParticleSystem.EmissionModule emission = vfx.emission;
                emission.enabled = enable;
            }
        }
    }

    /// <summary>
    /// Does nothing in preview mode, and acts only when the playing state differs from the request,
    /// so repeated calls do not restart the effect.
    /// </summary>
    public void ShowRelentlessVfx(bool show)
    {
        if (roomRelentlessVfx != null && !saveManager.PreviewMode && roomRelentlessVfx.isPlaying != show)
        {
            if (show)
            {
                roomRelentlessVfx.Play();
            }
            else
            {
                roomRelentlessVfx.Stop();
            }
        }
    }

    public bool GetCombatAllowed()
	{
		return combatAllowed;
	}

	/// <summary>
	/// Only the exact values Heroes or Monsters match. Combined flags such as Heroes | Monsters, or
	/// None, return 0.
	/// </summary>
	public int GetRemainingSpawnPointCount(Team.Type team)
	{
		switch (team)
		{
		case Team.Type.Heroes:
			return heroSpawnPointGroup.GetRemainingSpawnPointCount();
		case Team.Type.Monsters:
			return monsterSpawnPointGroup.GetRemainingSpawnPointCount();
		default:
			return 0;
		}
	}

	public SpawnPoint GetFirstEmptyHeroPoint()
	{
		if (heroSpawnPointGroup.GetFirstEmpty(out var point, out var _))
		{
			return point;
		}
		return null;
	}

	/// <summary>
	/// Returns whatever the group gives for the index. The hero group's higher indices are the
	/// boss-anchor points.
	/// </summary>
	public SpawnPoint GetHeroPoint(int atIndex)
	{
		heroSpawnPointGroup.GetAtIndex(atIndex, out var point, out var _);
		return point;
	}

	/// <summary>
	/// Always the first boss anchor's point. An empty anchor array logs an error and returns null.
	/// </summary>
	public SpawnPoint GetOuterTrainSpawnPoint()
	{
		if (_bossAnchors.Length == 0)
		{
			Log.Error(LogGroups.Gameplay, string.Format("Cannot find an outer train boss anchor spawn point to use in Room {0}", GetRoomIndex()));
			return null;
		}
		return _bossAnchors[0].SpawnPoint;
	}

	/// <summary>
	/// Hero points, including the boss points, come first, then monster points. The UI list uses
	/// the same order, so equal indices pair a point with its UI.
	/// </summary>
	public void GetAllSpawnInformation(out List<SpawnPoint> spawnPoints, out List<SpawnPointUI> spawnPointUIs)
	{
		toProcessSpawnPoints.Clear();
		toProcessSpawnPointUIs.Clear();
		heroSpawnPointGroup.GetAll(out var heroSpawnPoints, out var heroSpawnPointUIs);
		monsterSpawnPointGroup.GetAll(out var monsterSpawnPoints, out var monsterSpawnPointUIs);
		toProcessSpawnPoints.AddRange(heroSpawnPoints);
		toProcessSpawnPoints.AddRange(monsterSpawnPoints);
		toProcessSpawnPointUIs.AddRange(heroSpawnPointUIs);
		toProcessSpawnPointUIs.AddRange(monsterSpawnPointUIs);
		spawnPoints = toProcessSpawnPoints;
		spawnPointUIs = toProcessSpawnPointUIs;
	}

	/// <summary>
	/// Relies on the index pairing from GetAllSpawnInformation. It also clears and refills the
	/// shared scratch lists as a side effect.
	/// </summary>
	public SpawnPointUI GetSpawnPointUIFromSpawnPoint(SpawnPoint spawnPoint)
	{
		GetAllSpawnInformation(out var spawnPoints, out var spawnPointUIs);
		for (int i = 0; i < spawnPoints.Count; i++)
		{
			if (spawnPoints[i] == spawnPoint)
			{
				return spawnPointUIs[i];
			}
		}
		return null;
	}

	public SpawnPoint GetFirstEmptyMonsterPointFromBack()
	{
		if (monsterSpawnPointGroup.GetFirstEmptyFromBack(out var point, out var _))
		{
			return point;
		}
		return null;
	}

	public SpawnPoint GetFirstEmptyMonsterPoint()
	{
		if (monsterSpawnPointGroup.GetFirstEmpty(out var point, out var _))
		{
			return point;
		}
		return null;
	}

	public SpawnPoint GetFirstFilledMonsterPoint()
	{
		if (monsterSpawnPointGroup.GetFirstFilled(out var point, out var _))
		{
			return point;
		}
		return null;
	}

	public SpawnPoint GetMonsterPoint(int atIndex)
	{
		monsterSpawnPointGroup.GetAtIndex(atIndex, out var point, out var _);
		return point;
	}

	/// <summary>
	/// Any team other than exactly Heroes uses the monster group.
	/// </summary>
	public SpawnPointUI GetSpawnPointUIAtIndex(int atIndex, Team.Type team)
	{
		(team == Team.Type.Heroes ? heroSpawnPointGroup : monsterSpawnPointGroup).GetAtIndex(atIndex, out var _, out var ui);
		return ui;
	}

	public bool IsHeroPoint(SpawnPoint spawnPoint)
	{
		return heroSpawnPointGroup.Contains(spawnPoint);
	}

	public bool IsMonsterPoint(SpawnPoint spawnPoint)
	{
		return monsterSpawnPointGroup.Contains(spawnPoint);
	}

	/// <summary>
	/// Coroutine. It changes the group's capacity without checking it, then waits for the UI
	/// animation. CanAdjustCapacity is the check.
	/// </summary>
	public IEnumerator AdjustCapacity(Team.Type team, int amount, bool showPipsEffect = true)
	{
		(team == Team.Type.Heroes ? heroSpawnPointGroup : monsterSpawnPointGroup).AdjustCapacity(amount);
		yield return roomUI.OnRoomCapacityChanged(amount, showPipsEffect);
	}

	/// <summary>
	/// A group at its maximum number of spawn points reports full whatever the size. Otherwise the
	/// group decides whether adding size more would fill it.
	/// </summary>
	public bool WillBeAtCapacity(Team.Type team, int size = 0)
    {
        SpawnPointGroup spawnPointGroup = ((team == Team.Type.Heroes) ? heroSpawnPointGroup : monsterSpawnPointGroup);
        if (!spawnPointGroup.IsAtMaxSpawnPoints())
        {
            return spawnPointGroup.WillBeAtCapacity(size);
        }
        return true;
    }

    public CapacityInfo GetCapacityInfo(Team.Type team)
    {
        SpawnPointGroup spawnPointGroup = ((team == Team.Type.Heroes) ? heroSpawnPointGroup : monsterSpawnPointGroup);
        return new CapacityInfo
        {
            count = spawnPointGroup.GetRoomCapacity(),
            max = spawnPointGroup.GetMaxCapacity(),
            nextSpawn = ((team == Team.Type.Monsters) ? GetPlacementPreviewsCharacterSize() : 0),
            isAtMaxSpawnPoints = spawnPointGroup.IsAtMaxSpawnPoints()
        };
    }

    /// <summary>
    /// Refuses changes that would push an already bounded maximum further. Otherwise it trims
    /// adjustAmount so that max plus adjustAmount stays within bounds. For example, with
    /// MaxCapacity 7, max 5 and adjustAmount 4: requested 9, clamped 7, trimmed 2, so adjustAmount
    /// becomes 2.
    /// </summary>
    public bool CanAdjustCapacity(Team.Type team, ref int adjustAmount, out SpawnPointGroup.CapacityAdjustmentError error)
    {
        error = SpawnPointGroup.CapacityAdjustmentError.None;
        CapacityInfo capacityInfo = GetCapacityInfo(team);
        int max = capacityInfo.max;
        if (adjustAmount < 0 && max <= SpawnPointGroup.MinCapacity)
        {
            error = SpawnPointGroup.CapacityAdjustmentError.MinBounds;
            return false;
        }
        if (adjustAmount > 0 && max >= SpawnPointGroup.MaxCapacity)
        {
            error = SpawnPointGroup.CapacityAdjustmentError.MaxBounds;
            return false;
        }
        int requestedMax = max + adjustAmount;
        int clampedMax = Mathf.Clamp(max + adjustAmount, SpawnPointGroup.MinCapacity, SpawnPointGroup.MaxCapacity);
        int trimmedAmount = requestedMax - clampedMax;
        adjustAmount -= trimmedAmount;
        return true;
    }

    public void SetCorruptionEnabled(bool setEnabled)
    {
        corruptionEnabled = setEnabled;
        roomUI.SetCorruptionEnabled(setEnabled);
    }

    /// <summary>
    /// Preview mode reads the preview copy. Outside preview the real values are returned.
    /// </summary>
    public int GetCurrentCorruption()
    {
        if (!saveManager.PreviewMode)
        {
            return corruptionStats.currentCorruption;
        }
        return previewCorruptionStats.currentCorruption;
    }

    public int GetCurrentNonPreviewCorruption()
    {
        return corruptionStats.currentCorruption;
    }

    public int GetCurrentPreviewCorruption()
    {
        return previewCorruptionStats.currentCorruption;
    }

    public void SetCorruptionUIPreviewsAllowed(bool setAllowed)
    {
        corruptionUIPreviewsAllowed = setAllowed;
    }

    public bool GetCorruptionUIPreviewsAllowed()
    {
        return corruptionUIPreviewsAllowed;
    }

    public int GetMaxCorruption()
    {
        if (!saveManager.PreviewMode)
        {
            return corruptionStats.maxCorruption;
        }
        return previewCorruptionStats.maxCorruption;
    }

    public int GetPermanentCorruption()
    {
        if (!saveManager.PreviewMode)
        {
            return corruptionStats.permanentCorruption;
        }
        return previewCorruptionStats.permanentCorruption;
    }

    /// <summary>
    /// The preview copy is always updated. The real value changes only outside preview mode. Both
    /// are capped at their own maximum, so with a maximum of 4 a request of 6 stores 4.
    /// </summary>
    public void SetPermanentCorruption(int setPermanentCorruption)
    {
        previewCorruptionStats.permanentCorruption = Mathf.Min(setPermanentCorruption, previewCorruptionStats.maxCorruption);
        if (!saveManager.PreviewMode)
        {
            corruptionStats.permanentCorruption = Mathf.Min(setPermanentCorruption, corruptionStats.maxCorruption);
        }
    }

    /// <summary>
    /// Coroutine. Pyre rooms never change. On an increase, each character in the room gets one
    /// CorruptionAdded trigger per added point, before relic effects run. For example, going from 1
    /// to 3 with two characters queues 4 triggers, two per character. A decrease fires no triggers.
    /// </summary>
    public IEnumerator AdjustCorruption(CombatManager combatManager, RelicManager relicManager, int setCorruption, int setMaxCorruption)
    {
        if (GetIsPyreRoom())
        {
            yield break;
        }

        if (setCorruption > GetCurrentCorruption())
        {
            // Measured against the mode-dependent current value, so in preview mode the difference
            // is taken from the preview copy.
            int numTriggers = setCorruption - GetCurrentCorruption();
            List<CharacterState> charactersInRoom = new List<CharacterState>();
            AddCharactersToList(charactersInRoom, Team.Type.Heroes | Team.Type.Monsters);

            foreach (CharacterState character in charactersInRoom)
            {
                for (int j = 0; j < numTriggers; j++)
                {
                    yield return combatManager.QueueAndRunTrigger(character, CharacterTriggerData.Trigger.CorruptionAdded);
                }
            }
            yield return relicManager.ApplyCorruptionAddedRelicEffects(GetRoomIndex());
        }
        // The preview copy always takes the new values. The real set and the corruption FX change
        // only outside preview mode. The UI is told in both cases.
        SetCorruptionStats(previewCorruptionStats, setCorruption, setMaxCorruption, previewCorruptionStats.permanentCorruption);
        if (!saveManager.PreviewMode)
        {
            SetCorruptionStats(corruptionStats, setCorruption, setMaxCorruption, corruptionStats.permanentCorruption);
            GameObjectUtil.OrNull<RoomCorruptionFX>(roomCorruptionFX)?.OnRoomCorruptionChanged(GetCurrentCorruption());
        }
        roomUI.OnRoomCorruptionChanged(this);
    }

    /// <summary>
    /// Copies the real values over the preview copy, discarding preview-only changes.
    /// </summary>
    public void ResetCorruptionPreview()
    {
        SetCorruptionStats(previewCorruptionStats, corruptionStats.currentCorruption, corruptionStats.maxCorruption, corruptionStats.permanentCorruption);
        roomUI.OnRoomCorruptionChanged(this);
    }

    /// <summary>
    /// Order matters: current is raised to the permanent value still stored before permanent is
    /// replaced. For example, with stored permanent 2, setting current 1 gives 2. A requested
    /// maximum of 0 becomes 1. Current is not capped by the maximum here.
    /// </summary>
    private void SetCorruptionStats(CorruptionStats useCorruptionStats, int setCorruption, int setMaxCorruption, int setPermanentCorruption)
    {
        useCorruptionStats.maxCorruption = setMaxCorruption;
        useCorruptionStats.maxCorruption = Mathf.Max(useCorruptionStats.maxCorruption, 1);
        useCorruptionStats.currentCorruption = setCorruption;
        useCorruptionStats.currentCorruption = Mathf.Max(useCorruptionStats.currentCorruption, useCorruptionStats.permanentCorruption);
        useCorruptionStats.permanentCorruption = setPermanentCorruption;
    }

    /// <summary>
    /// includeOuterTrainBoss affects only the hero count, since boss points are in the hero group.
    /// The monster count always uses the group's default.
    /// </summary>
    public int GetNumCharacters(Team.Type team = Team.Type.Heroes | Team.Type.Monsters, bool includeOuterTrainBoss = true)
	{
		int heroCount = 0;
		int monsterCount = 0;
		if (team.HasFlag(Team.Type.Heroes))
		{
			heroCount = heroSpawnPointGroup.GetCharacters(includeOuterTrainBoss).Count;
		}
		if (team.HasFlag(Team.Type.Monsters))
		{
			monsterCount = monsterSpawnPointGroup.GetCharacters().Count;
		}
		return heroCount + monsterCount;
	}

	/// <summary>
	/// The boss is left out, so a room with a boss counts only its regular characters against
	/// HideUIAtCapacity.
	/// </summary>
	public bool AtCharacterUICapacity(Team.Type team = Team.Type.Heroes | Team.Type.Monsters)
	{
		return GetNumCharacters(team, includeOuterTrainBoss: false) >= SpawnPointGroup.HideUIAtCapacity;
	}

	public bool HasCharacters(Team.Type team = Team.Type.Heroes | Team.Type.Monsters, bool includeOuterTrainBoss = true)
	{
		return GetNumCharacters(team, includeOuterTrainBoss) > 0;
	}

	/// <summary>
	/// Adds this room's characters to the list without clearing it. It then removes entries that
	/// are dead (unless allowDead) or destroyed, including entries already in the list, sorts them,
	/// and lets the filter events edit the result. A null list only logs an error.
	/// </summary>
	public void AddCharactersToList(List<CharacterState> outCharacters, Team.Type onTeam, bool allowDead = false)
	{
		if (outCharacters == null)
		{
			Log.Error(LogGroups.Gameplay, "AddCharactersToList expects a non-NULL list parameter!");
		}
		else
		{
			if (onTeam.HasFlag(Team.Type.Heroes))
			{
				AddCharactersToListFromGroup(outCharacters, heroSpawnPointGroup);
			}
			if (onTeam.HasFlag(Team.Type.Monsters))
			{
				AddCharactersToListFromGroup(outCharacters, monsterSpawnPointGroup);
			}
			for (int i = outCharacters.Count - 1; i >= 0; i--)
			{
				if ((!allowDead && outCharacters[i].IsDead) || outCharacters[i].IsDestroyed)
				{
					outCharacters.RemoveAt(i);
				}
			}
			// Sorts by numeric team value, then by spawn index inside a team. For example,
			// monsters at indices 2 and 0 come out as 0 then 2, and the whole team with the lower
			// Team.Type value comes first.
			outCharacters.Sort(delegate(CharacterState a, CharacterState b)
			{
				int teamA = (byte)a.GetTeamType();
				int teamB = (byte)b.GetTeamType();
				if (teamA == teamB)
				{
					int indexA = a.GetSpawnPoint(this).GetIndexInRoom();
					int indexB = b.GetSpawnPoint(this).GetIndexInRoom();
					return indexA.CompareTo(indexB);
				}
				return teamA.CompareTo(teamB);
			});
			// Both events run on every call, whatever onTeam was, with the mixed list.
			this.FilterHeroesCallback?.Invoke(outCharacters);
			this.FilterMonstersCallback?.Invoke(outCharacters);
		}
	}

	/// <summary>
	/// Gathers into its own scratch list, drops outer train bosses and characters with the
	/// "immobile" status, and then appends to outCharacters without clearing it.
	/// </summary>
	public void AddMovableCharactersToList(List<CharacterState> outCharacters, Team.Type onTeam)
	{
		movableCharacters = ((movableCharacters == null) ? new List<CharacterState>() : movableCharacters);
		movableCharacters.Clear();
		AddCharactersToList(movableCharacters, onTeam);
		for (int i = movableCharacters.Count - 1; i >= 0; i--)
		{
			CharacterState characterState = movableCharacters[i];
			if (characterState.IsOuterTrainBoss() || characterState.HasStatusEffect("immobile"))
			{
				movableCharacters.RemoveAt(i);
			}
		}
		outCharacters.AddRange(movableCharacters);
	}

	/// <summary>
	/// Always returns a new list. Dead characters are included, and the list is neither sorted nor
	/// checked for duplicates, unlike AddCharactersToList.
	/// </summary>
	public void GetCharactersWithStatus(Team.Type onTeam, string statusId, out List<CharacterState> charactersWithStatus)
	{
		charactersWithStatus = new List<CharacterState>();
		if (onTeam.HasFlag(Team.Type.Heroes))
		{
			AddCharactersWithStatusToListFromGroup(charactersWithStatus, heroSpawnPointGroup, statusId);
		}
		if (onTeam.HasFlag(Team.Type.Monsters))
		{
			AddCharactersWithStatusToListFromGroup(charactersWithStatus, monsterSpawnPointGroup, statusId);
		}
	}

	public bool HasCharacterWithStatus(Team.Type onTeam, string statusId)
    {
        CharacterState characterState = null;
        if (onTeam.HasFlag(Team.Type.Heroes))
        {
            characterState = heroSpawnPointGroup.GetCharacters().Find((CharacterState character) => character.HasStatusEffect(statusId));
        }
        // The monster group is searched only when no hero matched.
        if (onTeam.HasFlag(Team.Type.Monsters) && characterState == null)
        {
            characterState = monsterSpawnPointGroup.GetCharacters().Find((CharacterState character) => character.HasStatusEffect(statusId));
        }
        return characterState != null;
    }

    /// <summary>
    /// With both flags set, only the hero group is searched, because the monster branch is an else.
    /// The result is true only if the first match found is alive.
    /// </summary>
    public bool HasAttractDamageUnit(Team.Type onTeam, out CharacterState foundCharacter)
    {
        foundCharacter = null;
        string statusId = "attractdamage";
        if (onTeam.HasFlag(Team.Type.Heroes))
        {
            foundCharacter = heroSpawnPointGroup.GetCharacters().Find((CharacterState character) => character.HasStatusEffect(statusId));
        }
        else if (onTeam.HasFlag(Team.Type.Monsters))
        {
            foundCharacter = monsterSpawnPointGroup.GetCharacters().Find((CharacterState character) => character.HasStatusEffect(statusId));
        }
        return foundCharacter != null && foundCharacter.IsAlive;
    }

    public bool HasOuterTrainBoss()
    {
        for (int i = 0; i < _bossAnchors.Length; i++)
        {
            if (_bossAnchors[i].SpawnPoint != null && _bossAnchors[i].SpawnPoint.GetCharacterState() != null)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Counts as a boss: any occupied boss anchor, a miniboss or outer train boss in the hero
    /// group, or a pyre heart in the monster group.
    /// </summary>
    public bool HasBoss()
    {
        if (HasOuterTrainBoss())
        {
            return true;
        }
        foreach (CharacterState character in heroSpawnPointGroup.GetCharacters())
        {
            if (character.IsMiniboss() || character.IsOuterTrainBoss())
            {
                return true;
            }
        }
        foreach (CharacterState character in monsterSpawnPointGroup.GetCharacters())
        {
            if (character.IsPyreHeart())
            {
                return true;
            }
        }
        return false;
    }

    public CharacterState GetOuterTrainBoss()
    {
        for (int i = 0; i < _bossAnchors.Length; i++)
        {
            if (_bossAnchors[i].SpawnPoint != null && _bossAnchors[i].SpawnPoint.GetCharacterState() != null)
            {
                return _bossAnchors[i].SpawnPoint.GetCharacterState();
            }
        }
        return null;
    }

    /// <summary>
    /// Adds up the damage changes from IRoomStateDamageModifier objects on characters of the
    /// attacker's team in this room. Missing attacker or managers give 0.
    /// </summary>
    public int GetRoomStateModifiedDamage(CharacterState attacker, Damage.Type damageType, bool requestingForCharacterStats, HeroManager heroManager, MonsterManager monsterManager, RoomManager roomManager, RelicManager relicManager)
    {
        int damageModifier = 0;
        if (attacker != null && heroManager != null && monsterManager != null)
        {
            ResetToCollectTargetsLists(TargetMode.Room, heroManager, monsterManager, roomManager);
            collectTargetsData.targetTeamType = attacker.GetTeamType();
            collectTargetsData.roomIndex = GetRoomIndex();
            TargetHelper.CollectTargets(in collectTargetsData, ref toProcessCharacters);
            // A previewed attacker that will be moved into this room also counts. For example, an
            // attacker in room 1 with a preview bump of 1, asked about room 2, is added to the
            // list.
            if (!toProcessCharacters.Contains(attacker) && attacker.PreviewMode && attacker.GetPreviewBumpAmount() != 0 && attacker.GetCurrentRoomIndex() + attacker.GetPreviewBumpAmount() == collectTargetsData.roomIndex)
            {
                toProcessCharacters.Add(attacker);
            }
            foreach (CharacterState character in toProcessCharacters)
            {
                foreach (IRoomStateModifier roomStateModifier in character.GetRoomStateModifiers())
                {
                    if (roomStateModifier is IRoomStateDamageModifier roomStateDamageModifier)
                    {
                        damageModifier += roomStateDamageModifier.GetModifiedDamage(damageType, attacker, requestingForCharacterStats);
                    }
                }
            }
        }

        return damageModifier;
    }

    /// <summary>
    /// The per-stack change times the buff stack count. For example, a change of 2 with 3 stacks
    /// gives 6. A character without buff gives 0.
    /// </summary>
    public int GetRoomStateModifiedBuff(CharacterState characterState, HeroManager heroManager, MonsterManager monsterManager, RoomManager roomManager, RelicManager relicManager)
    {
        int result = 0;
        if (characterState != null && characterState.HasStatusEffect("buff"))
        {
            int statusEffectStacks = characterState.GetStatusEffectStacks("buff");
            result = GetRoomStateStatusEffectModification("buff", characterState, heroManager, monsterManager, roomManager, relicManager) * statusEffectStacks;
        }
        return result;
    }

    /// <summary>
    /// Always 0 in preview mode. Otherwise it adds up hand-size changes from monster-team
    /// characters in this room.
    /// </summary>
    public int GetRoomStateModifiedHandSize(HeroManager heroManager, MonsterManager monsterManager, RoomManager roomManager)
    {
        int handSizeModifier = 0;
        if (saveManager.PreviewMode)
        {
            return handSizeModifier;
        }
        ResetToCollectTargetsLists(TargetMode.Room, heroManager, monsterManager, roomManager);
        collectTargetsData.targetTeamType = Team.Type.Monsters;
        collectTargetsData.roomIndex = GetRoomIndex();
        TargetHelper.CollectTargets(in collectTargetsData, ref toProcessCharacters);
        foreach (CharacterState character in toProcessCharacters)
        {
            foreach (IRoomStateModifier roomStateModifier in character.GetRoomStateModifiers())
            {
                if (roomStateModifier is IRoomStateHandSizeModifier roomStateHandSizeModifier)
                {
                    handSizeModifier += roomStateHandSizeModifier.GetModifiedHandSize();
                }
            }
        }
        return handSizeModifier;
    }

    public int GetRoomStateModifiedEnergy(HeroManager heroManager, MonsterManager monsterManager, RoomManager roomManager)
    {
        int energyModifier = 0;
        if (saveManager.PreviewMode)
        {
            return energyModifier;
        }
        ResetToCollectTargetsLists(TargetMode.Room, heroManager, monsterManager, roomManager);
        collectTargetsData.targetTeamType = Team.Type.Monsters;
        collectTargetsData.roomIndex = GetRoomIndex();
        TargetHelper.CollectTargets(in collectTargetsData, ref toProcessCharacters);
        foreach (CharacterState character in toProcessCharacters)
        {
            foreach (IRoomStateModifier roomStateModifier in character.GetRoomStateModifiers())
            {
                if (roomStateModifier is IRoomStateEnergyModifier roomStateEnergyModifier)
                {
                    energyModifier += roomStateEnergyModifier.GetModifiedEnergy();
                }
            }
        }
        return energyModifier;
    }

    /// <summary>
    /// 0 in preview mode or when the card or managers are missing. Otherwise it adds up cost
    /// changes from monster-team characters in this room.
    /// </summary>
    public int GetRoomStateModifiedCost(CardState cardState, CardStatistics cardStatistics, HeroManager heroManager, MonsterManager monsterManager, RoomManager roomManager)
    {
        int costModifier = 0;
        if (saveManager.PreviewMode)
        {
            return costModifier;
        }
        if (cardState != null && heroManager != null && monsterManager != null)
        {
            ResetToCollectTargetsLists(TargetMode.Room, heroManager, monsterManager, roomManager);
            collectTargetsData.targetTeamType = Team.Type.Monsters;
            collectTargetsData.roomIndex = GetRoomIndex();
            TargetHelper.CollectTargets(in collectTargetsData, ref toProcessCharacters);
            foreach (CharacterState character in toProcessCharacters)
            {
                foreach (IRoomStateModifier roomStateModifier in character.GetRoomStateModifiers())
                {
                    if (roomStateModifier is IRoomStateCostModifier roomStateCostModifier)
                    {
                        costModifier += roomStateCostModifier.GetModifiedCost(cardState, cardStatistics, monsterManager);
                    }
                }
            }
        }
        return costModifier;
    }

    /// <summary>
    /// Same scheme as GetRoomStateModifiedBuff, using regen stacks.
    /// </summary>
    public int GetRoomStateModifiedRegen(CharacterState characterState, HeroManager heroManager, MonsterManager monsterManager, RoomManager roomManager, RelicManager relicManager)
    {
        int result = 0;
        if (characterState != null && characterState.HasStatusEffect("regen"))
        {
            int statusEffectStacks = characterState.GetStatusEffectStacks("regen");
            result = GetRoomStateStatusEffectModification("regen", characterState, heroManager, monsterManager, roomManager, relicManager) * statusEffectStacks;
        }
        return result;
    }

    /// <summary>
    /// Adds up each status modifier's value for statusId across characters of the given character's
    /// team in this room.
    /// </summary>
    public int GetRoomStateStatusEffectModification(string statusId, CharacterState characterState, HeroManager heroManager, MonsterManager monsterManager, RoomManager roomManager, RelicManager relicManager)
    {
        int statusEffectModification = 0;
        if (characterState != null && heroManager != null && monsterManager != null)
        {
            ResetToCollectTargetsLists(TargetMode.Room, heroManager, monsterManager, roomManager);
            collectTargetsData.targetTeamType = characterState.GetTeamType();
            collectTargetsData.roomIndex = GetRoomIndex();
            TargetHelper.CollectTargets(in collectTargetsData, ref toProcessCharacters);
            foreach (CharacterState character in toProcessCharacters)
            {
                foreach (IRoomStateModifier roomStateModifier in character.GetRoomStateModifiers())
                {
                    if (roomStateModifier is IRoomStateStatusEffectModifier roomStateStatusEffectModifier)
                    {
                        statusEffectModification += roomStateStatusEffectModifier.GetStatusEffectModifier(statusId);
                    }
                }
            }
        }
        return statusEffectModification;
    }

    /// <summary>
    /// Uses its own list instead of toProcessCharacters. The selected parameter hides the field of
    /// the same name. Nothing happens in preview mode.
    /// </summary>
    public void UpdateRoomSelectedRoomStateModifiers(bool selected, CardManager cardManager)
    {
        if (!saveManager.PreviewMode)
        {
            updateRoomSelectedRoomStateModifiersChars.Clear();
            AddCharactersToList(updateRoomSelectedRoomStateModifiersChars, Team.Type.Heroes | Team.Type.Monsters);
            foreach (CharacterState character in updateRoomSelectedRoomStateModifiersChars)
            {
                foreach (IRoomStateModifier roomStateModifier in character.GetRoomStateModifiers())
                {
                    if (roomStateModifier is IRoomStateRoomSelectedModifier roomStateRoomSelectedModifier)
                    {
                        roomStateRoomSelectedModifier.RoomSelectionChanged(selected, cardManager);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Outside preview mode, each card-manager modifier in the room hears of the card: CardDrawn
    /// when drawn is true, CardDiscarded otherwise.
    /// </summary>
    public void UpdateCardManagerRoomStateModifiers(CardState cardState, bool drawn)
    {
        if (!saveManager.PreviewMode)
        {
            toProcessCharacters.Clear();
            AddCharactersToList(toProcessCharacters, Team.Type.Heroes | Team.Type.Monsters);
            foreach (CharacterState character in toProcessCharacters)
            {
                foreach (IRoomStateModifier roomStateModifier in character.GetRoomStateModifiers())
                {
                    if (roomStateModifier is IRoomStateCardManagerModifier roomStateCardManagerModifier)
                    {
                        if (drawn)
                        {
                            roomStateCardManagerModifier.CardDrawn(cardState);
                        }
                        else
                        {
                            roomStateCardManagerModifier.CardDiscarded(cardState);
                        }
                    }
                }
            }
        }
    }

    private void AddCharactersToListFromGroup(List<CharacterState> characters, SpawnPointGroup group)
	{
		foreach (CharacterState character in group.GetCharacters())
		{
			// Skips destroyed characters, characters for which InSameRoom is false, and
			// duplicates.
			if (!character.IsDestroyed && character.InSameRoom() && !characters.Contains(character))
			{
				characters.Add(character);
			}
		}
	}

	private void AddCharactersWithStatusToListFromGroup(List<CharacterState> characters, SpawnPointGroup group, string statusId)
	{
		foreach (CharacterState character in group.GetCharacters())
		{
			// Checks neither dead nor destroyed state, only the status and InSameRoom.
			if (character.HasStatusEffect(statusId) && character.InSameRoom())
			{
				characters.Add(character);
			}
		}
	}

	/// <summary>
	/// A size of -1 means the stored size. Markers are visible only for a positive size. Every
	/// marker is hidden first, so the early return for pyre, disabled or full rooms leaves them all
	/// hidden even though placementPreviewsVisible stays true.
	/// </summary>
	public void SetSpawnPlacementPreviewsVisible(bool setVisible, int characterSize = -1)
    {
        characterSize = ((characterSize == -1) ? placementPreviewsCharacterSize : characterSize);
        placementPreviewsVisible = setVisible && characterSize > 0;
        foreach (GameObject preview in placementPreviewsUnselected)
        {
            preview.SetActive(value: false);
        }
        placementPreviewSelected?.SetActive(value: false);
        if (placementPreviewsVisible)
        {
            if (GetIsPyreRoom() || !IsRoomEnabled() || WillBeAtCapacity(Team.Type.Monsters, Mathf.Max(characterSize, 0)))
            {
                return;
            }
            List<Vector3> positions = monsterSpawnPointGroup.GetPositions();
            // Creates unselected markers until there is one per monster position.
            while (placementPreviewsUnselected.Count < positions.Count)
            {
                GameObject newPreview = UnityEngine.Object.Instantiate(placementPreviewUnselectedPrefab, base.transform);
                placementPreviewsUnselected.Add(newPreview);
            }
            for (int i = 0; i < positions.Count; i++)
            {
                Vector3 localPosition = positions[i];
                GameObject preview = placementPreviewsUnselected[i];
                // The slot being previewed uses the single selected marker, created on first use,
                // and its unselected marker stays hidden.
                if (placementPreviewsCharacterIndexVisible == i)
                {
                    preview.SetActive(value: false);
                    if (placementPreviewSelected == null)
                    {
                        placementPreviewSelected = UnityEngine.Object.Instantiate(placementPreviewSelectedPrefab, base.transform);
                    }
                    preview = placementPreviewSelected;
                }
                // One marker more than the current monster count is shown. For example, with 2
                // monsters, slots 0 to 2 show markers and later slots stay hidden.
                bool active = i <= monsterSpawnPointGroup.GetCharacters().Count;
                preview.SetActive(active);
                preview.transform.localPosition = localPosition;
            }
        }
    }

    public bool GetSpawnPlacementPreviewsVisible()
	{
		return placementPreviewsVisible;
	}

	/// <summary>
	/// 0 whenever no slot is chosen, even if a size is stored.
	/// </summary>
	public int GetPlacementPreviewsCharacterSize()
	{
		if (placementPreviewsCharacterIndexVisible == -1)
		{
			return 0;
		}
		return placementPreviewsCharacterSize;
	}

	/// <summary>
	/// characterSize is read before the fields are overwritten. Hiding sets index and size to -1,
	/// so the refresh receives size 0 and turns all markers off. Showing with no size given reuses
	/// the previous size, which is 0 if no slot was chosen before.
	/// </summary>
	public void SetSpawnPlacementPreviewsCharacterVisible(bool setCharacterVisible, int setCharacterIndex = -1, int characterSize = -1)
	{
		characterSize = ((characterSize == -1) ? GetPlacementPreviewsCharacterSize() : characterSize);
		placementPreviewsCharacterIndexVisible = (setCharacterVisible ? setCharacterIndex : (-1));
		placementPreviewsCharacterSize = (setCharacterVisible ? characterSize : (-1));
		SetSpawnPlacementPreviewsVisible(GetSpawnPlacementPreviewsVisible(), GetPlacementPreviewsCharacterSize());
		roomUI.OnSpawnPointChanged();
	}

	/// <summary>
	/// 1 gives the authored intensity and 0.3 gives 30% of it.
	/// </summary>
	private void UpdateRoomEffectsScale(float scale)
	{
		for (int i = 0; i < roomLights.Length; i++)
		{
			roomLights[i].intensity = scale * _roomLightIntensity[i];
		}
	}

	/// <summary>
	/// With the default None no flag matches, so the result is false.
	/// </summary>
	public bool ContainsSpawnPoint(SpawnPoint spawnPoint, Team.Type team = Team.Type.None)
	{
		if (team.HasFlag(Team.Type.Heroes) && IsHeroPoint(spawnPoint))
		{
			return true;
		}
		if (team.HasFlag(Team.Type.Monsters) && IsMonsterPoint(spawnPoint))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Only SelectedSlot spawns into a monster slot cause the group to shift occupants.
	/// </summary>
	public void ShiftSpawnPointsAfterMonsterSpawn(SpawnMode spawnMode, SpawnPoint spawningCharacterPoint)
	{
		if (!monsterSpawnPointGroup.Contains(spawningCharacterPoint) || spawnMode != SpawnMode.SelectedSlot)
		{
			return;
		}
		monsterSpawnPointGroup.ShiftPointOccupants(spawningCharacterPoint);
	}

	/// <summary>
	/// Nothing happens in preview mode. numCharsForRoom of -1 lets each group count its own
	/// characters without the boss.
	/// </summary>
	public void UpdateSpawnPointPositions(Team.Type team = Team.Type.Heroes | Team.Type.Monsters, int numCharsForRoom = -1, bool shouldUseSpawnColliders = false, bool resetPositions = true)
	{
		if (!PreviewMode)
		{
			if (team.HasFlag(Team.Type.Heroes))
			{
				InnerUpdateSpawnPointPositions(heroSpawnPointGroup, Team.Type.Heroes, numCharsForRoom, shouldUseSpawnColliders, resetPositions);
			}
			if (team.HasFlag(Team.Type.Monsters))
			{
				InnerUpdateSpawnPointPositions(monsterSpawnPointGroup, Team.Type.Monsters, numCharsForRoom, shouldUseSpawnColliders, resetPositions);
			}
		}
	}

	private void InnerUpdateSpawnPointPositions(SpawnPointGroup group, Team.Type team, int numCharsForRoom = -1, bool shouldUseSpawnColliders = false, bool resetPositions = true)
	{
		if (numCharsForRoom == -1)
		{
			numCharsForRoom = group.GetCharacters(includeOuterTrain: false).Count;
		}
		// While a monster spawn is pending, the monster layout is previewed with room for the
		// newcomer, and compaction is skipped.
		if (team == Team.Type.Monsters && spawningCharacterPoint != null && shouldUseSpawnColliders)
		{
			PreviewCharacterSpawn(spawningCharacterPoint, animationTimingData);
			return;
		}
		group.UpdateSpawnPointPositions(numCharsForRoom, team, shouldUseSpawnColliders);
		if (resetPositions)
		{
			// Compacts occupants toward the lower slots after the layout update.
			ShiftSpawnPoints(team);
		}
		if (team == Team.Type.Heroes)
		{
			UpdateBossSpawnPoints();
		}
	}

	/// <summary>
	/// A boss slot's UI is active only while a character occupies it.
	/// </summary>
	private void UpdateBossSpawnPoints()
	{
		for (int i = 0; i < _bossAnchors.Length; i++)
		{
			OuterTrainSpawnPoint spawnPoint = _bossAnchors[i].SpawnPoint;
			spawnPoint.GetSpawnPointUI().gameObject.SetActive(spawnPoint.GetCharacterState() != null);
		}
	}

	/// <summary>
	/// Stores the pending slot and timing, so that later InnerUpdateSpawnPointPositions calls keep
	/// the preview layout, and moves the current monsters aside now.
	/// UnsetPreviewCharacterSpawningPoint clears only the slot.
	/// </summary>
	public void SetPreviewCharacterSpawningPoint(SpawnPoint spawningCharacterPoint, BalanceData.AnimationTimingData animationTimingData)
	{
		this.spawningCharacterPoint = spawningCharacterPoint;
		this.animationTimingData = animationTimingData;
		PreviewCharacterSpawn(this.spawningCharacterPoint, this.animationTimingData, shift: true);
	}

	public void UnsetPreviewCharacterSpawningPoint()
	{
		spawningCharacterPoint = null;
	}

	public bool HasSpawningCharacterPoint()
	{
		return spawningCharacterPoint != null;
	}
    /// <summary>
    /// Missing timing, or a slot outside the monster group, does nothing. The monster layout is
    /// recomputed for one extra character. With shift set, each monster at or after the pending
    /// index moves to the next position. For example, pending at 1 with monsters at 0, 1 and 2: 0
    /// stays, 1 goes to 2 and 2 goes to 3.
    /// </summary>
    private void PreviewCharacterSpawn(SpawnPoint spawningCharacterPoint, BalanceData.AnimationTimingData animationTiming, bool shift = false)
    {
        if (animationTiming == null)
        {
            return;
        }
        if (monsterSpawnPointGroup.Contains(spawningCharacterPoint))
        {
            toProcessCharacters.Clear();
            AddCharactersToList(toProcessCharacters, Team.Type.Monsters);
            monsterSpawnPointGroup.UpdateSpawnPointPositions(toProcessCharacters.Count + 1, Team.Type.Monsters, shouldUseSpawnColliders: true);
            if (shift)
            {
                CharacterState.WorldMovementData data = default(CharacterState.WorldMovementData);
                data.Reset();
                data.animationTime = animationTiming.characterShiftTween;
                for (int i = toProcessCharacters.Count - 1; i >= 0; i--)
                {
                    CharacterState characterState = toProcessCharacters[i];
                    int indexInRoom = characterState.GetSpawnPoint().GetIndexInRoom();
                    Vector3 rootPosition = GetRootPosition();
                    if (indexInRoom >= spawningCharacterPoint.GetIndexInRoom())
                    {
                        // Group positions are offsets added to the room's root position.
                        rootPosition += monsterSpawnPointGroup.GetPositionAt(indexInRoom + 1);
                    }
                    else
                    {
                        rootPosition += monsterSpawnPointGroup.GetPositionAt(indexInRoom);
                    }
                    data.position = rootPosition;
                    characterState.SetWorldPosition(data);
                }
            }
        }
    }

    public Vector3 GetCharClipEdgePt()
    {
        return base.transform.TransformPoint(0f, roomCharClipEdgeY, roomCharClipEdgeZ);
    }

    public Vector3 GetCharClipSpawnPt()
    {
        return base.transform.TransformPoint(0f, roomCharClipEdgeY, roomSpawnPointZ);
    }

    /// <summary>
    /// Only RoomCenter with an anchor set gives a position. In other cases vfxPos is zero and the
    /// result is false.
    /// </summary>
    public bool GetCastCardVfxAnchor(VfxAtLoc.Location location, out Vector3 vfxPos)
    {
        if (location == VfxAtLoc.Location.RoomCenter && castCardVfxAnchor != null)
        {
            vfxPos = castCardVfxAnchor.position;
            return true;
        }
        vfxPos = Vector3.zero;
        return false;
    }

    /// <summary>
    /// Returns false when it is in preview mode, an argument or the prefab is missing, the location
    /// is not RoomCenter, or there is no anchor. The VFX pool is set up before the location check,
    /// so a wrongly placed prefab still gets a pool.
    /// </summary>
    public bool ShowEffectVFX(GameVFXManager vfxManager, VfxAtLoc vfxAtLoc)
    {
        if (PreviewMode)
        {
            return false;
        }

        if (vfxManager == null || vfxAtLoc == null)
        {
            return false;
        }

        GameObject vfxPrefabSingle = vfxAtLoc.GetVfxPrefabSingle();
        if (vfxPrefabSingle == null)
        {
            return false;
        }

        vfxManager.SetupVfxPool(vfxPrefabSingle);
        if (vfxAtLoc.GetSpawnLocation() != VfxAtLoc.Location.RoomCenter)
        {
            Log.Warning(LogGroups.Gameplay, $"RoomState.ShowEffectVFX: Spawn location [{vfxAtLoc.GetSpawnLocation()}] specified for spawning [{vfxPrefabSingle.name}].  Must specify the RoomCenter location.  VFX not spawned.");
            return false;
        }

        if (castCardVfxAnchor == null)
        {
            Log.Warning(LogGroups.Gameplay, "RoomState.ShowEffectVFX: Room has no castCardVfxAnchor.  [" + vfxPrefabSingle.name + "] was not spawned.");
            return false;
        }

        Vector3 position = castCardVfxAnchor.position;
        GameObject spawnedVfx = vfxManager.SpawnVfx(vfxPrefabSingle, position);
        return spawnedVfx != null;
    }

    /// <summary>
    /// Picks the first anchor whose AttackPhase equals the boss's current phase. Otherwise it logs
    /// a warning and returns null.
    /// </summary>
    private BossAnchor GetCurrentBossAnchor(CharacterState bossCharacter)
    {
        BossState.AttackPhase currentAttackPhase = bossCharacter.GetBossState().GetCurrentAttackPhase();
        for (int i = 0; i < _bossAnchors.Length; i++)
        {
            if (_bossAnchors[i].AttackPhase == currentAttackPhase)
            {
                return _bossAnchors[i];
            }
        }
        Log.Warning(LogGroups.Gameplay, "Could not find a boss anchor for the Boss Phase: {0}", currentAttackPhase);
        return null;
    }

    /// <summary>
    /// Covers every slot UI, including the boss slots, by reading the shared scratch list.
    /// </summary>
    public void DisplayHitbox(bool enabled)
    {
        GetAllSpawnInformation(out var _, out var spawnPointUIs);
        spawnPointUIs.ForEach(delegate (SpawnPointUI sp)
        {
            sp.DisplayHitbox(enabled);
        });
    }

    public void SetPreviewState(CharacterState.CombatPreviewState previewState)
    {
        heroSpawnPointGroup.SetPreviewState(previewState);
        monsterSpawnPointGroup.SetPreviewState(previewState);
    }

    /// <summary>
    /// Repeated passes pull each occupant down into an empty or dead slot below it. A dead occupant
    /// is taken out of its slot, and so is a character spawned in preview mode when not in preview.
    /// The method returns how many moves happened below pivotIndex. For example, slots [A, -, B, C]
    /// with pivot 2 become [A, B, C, -] and the method returns 1.
    /// </summary>
    public int ShiftSpawnPoints(Team.Type team, int pivotIndex = -1)
    {
        SpawnPointGroup spawnPointGroup = ((team == Team.Type.Monsters) ? monsterSpawnPointGroup : heroSpawnPointGroup);
        bool movedAny = false;
        int pivotShift = 0;
        int numSpawnPointsPerFloor = saveManager.GetNumSpawnPointsPerFloor();
        int passCount = 0;
        do
        {
            movedAny = false;
            // Only the first numSpawnPointsPerFloor slots are walked. Slot i + 1 is the last one
            // read, so the loop stops one short.
            for (int i = 0; i < numSpawnPointsPerFloor - 1; i++)
            {
                spawnPointGroup.GetAtIndex(i, out var point, out var _);
                CharacterState characterState = point.GetCharacterState();
                if (characterState == null || characterState.GetHP() <= 0 || characterState.IsDead || (!saveManager.PreviewMode && characterState.SpawnedInPreviewMode))
                {
                    if (characterState != null)
                    {
                        // The removed character's last slot is saved before its spawn point is
                        // cleared.
                        characterState.SetLastKnownSpawnPoint();
                        characterState.SetSpawnPoint(null);
                        movedAny = true;
                    }
                    spawnPointGroup.GetAtIndex(i + 1, out var nextPoint, out var _);
                    CharacterState nextCharacter = nextPoint.GetCharacterState();
                    if (nextCharacter != null)
                    {
                        nextCharacter.SetSpawnPoint(point);
                        nextPoint.SetCharacterState(null);
                        movedAny = true;
                        // Each move from above the pivot to below it lowers the pivot by one and
                        // counts one shift.
                        if (pivotIndex > i)
                        {
                            pivotShift++;
                            pivotIndex--;
                        }
                    }
                }
            }
            passCount++;
        }
        while (movedAny && passCount < MAX_PREVIEW_SHIFT_LOOPS);
        spawnPointGroup.GetAll(out var spawnPoints, out var _);
        foreach (SpawnPoint spawnPoint in spawnPoints)
        {
            // Boss-anchor points are skipped, since their anchors position their occupant.
            if (spawnPoint.IsOutsideTrain)
            {
                continue;
            }
            CharacterState occupant = spawnPoint.GetCharacterState();
            if (occupant != null)
            {
                // Every remaining occupant is set to its slot's position. The move is animated
                // only outside preview mode.
                occupant.SetSpawnPoint(spawnPoint, !PreviewMode, setPosition: true);
            }
        }
        return pivotShift;
    }
}
