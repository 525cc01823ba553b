/*
 * Owns the ordered list of instantiated rooms and answers index-based queries about them. Each
 * room's stored index equals its list position, and AddRoom and RemoveEmptyRoom keep it that way.
 * In Start it registers itself with DepInjector; it then receives the save, sound, preferences and
 * combat managers as providers appear, and refreshes room selection on each combat phase signal.
 * Selection reported by the room selector is always stored but only applied to rooms while
 * enabled. It also coordinates relentless VFX with a looping sound and gates enchantment updates
 * for characters in the tower.
 */
using System.Collections.Generic;
using UnityEngine;
using LansaLix;
using LansaLix.Logging;
using Debug = LansaLix.Logging.Log;
using static LansaLix.AppManager;

public sealed class RoomManager : MonoBehaviour, IRoomSelectionNotifications, IProvider, IClient
{
    public const int NumRooms = 4;
    public const int DefaultSelectedRoom = -1;

    [SerializeField] private RoomUI roomUI;
    [SerializeField] private SpawnPointUI spawnPointUIPrefab;
    [SerializeField] private GameObject placementPreviewUnselectedPrefab;
    [SerializeField] private GameObject placementPreviewSelectedPrefab;
    [SerializeField] private CardManager cardManager;
    [SerializeField] private HeroManager heroManager;
    [SerializeField] private MonsterManager monsterManager;
    [SerializeField] private Ediface ediface;
    [SerializeField] private RoomStateModifiersData roomStateModifiersData;
    [SerializeField] private List<RimLight> rimLights;

    // managers
    private SaveManager saveManager;
    private SoundManager soundManager;
    private CombatManager combatManager;
    private PreferencesManager preferencesManager;

    private List<RoomState> rooms = new List<RoomState>();
    /// <summary>
    /// Kept in step with rooms: entries are added in AddRoom and removed in RemoveEmptyRoom.
    /// </summary>
    private Dictionary<RoomState, RoomData> roomStateToRoomDataMap = new Dictionary<RoomState, RoomData>();

    /// <summary>
    /// Last index reported by the room selector; stored even while selection is disabled and
    /// applied once selection is enabled.
    /// </summary>
    private int currentSelectedRoom;
    private bool roomSelectionEnabled;

    /// <summary>
    /// Scratch list reused by UpdateEnchantments and cleared at the start of each call.
    /// </summary>
    private List<CharacterState> toProcessCharacters = new List<CharacterState>();

    /// <summary>
    /// -1 means no room is marked; MarkRoomWillSpawnMonster sets it and MarkRoomSpawnComplete
    /// clears it.
    /// </summary>
    private int willSpawnMonsterRoomIndex = -1;
    /// <summary>
    /// Records whether the RoomTargetLoop sound was started, so it is played and stopped only once
    /// per change.
    /// </summary>
    private bool roomTargetAudioPlaying;

    private void Start()
    {
        DepInjector.AddProvider(this);
    }

    private void OnDestroy()
    {
        DepInjector.Remove<RoomManager>(this);
        // Stops the looping room target sound in case ShowRoomRelentlessVfx left it playing.
        soundManager.StopAllSfxByTag("RoomTargetLoop");

        combatManager?.combatPhaseSignal.RemoveListener(HandleCombatPhaseSignal);
    }

    public void NewProviderAvailable(IProvider newProvider)
    {
        DepInjector.MapProvider(newProvider, ref saveManager);
        DepInjector.MapProvider(newProvider, ref soundManager);
        DepInjector.MapProvider(newProvider, ref preferencesManager);

        // The phase listener is attached only when this provider mapped the combat manager field,
        // and OnDestroy removes it again.
        if (DepInjector.MapProvider(newProvider, ref combatManager))
        {
            Debug.Verbose(LogGroups.Engine, "RoomManager.NewProviderAvailable: MapProvider combatManager");
            combatManager.combatPhaseSignal.AddListener(HandleCombatPhaseSignal);
        }
    }

    public void NewProviderFullyInstalled(IProvider newProvider)
    {
    }
    
    public void ProviderRemoved(IProvider removeProvider)
    {
        // Removing the combat manager only writes a log line here.
        if (DepInjector.MapProvider(removeProvider, ref combatManager))
        {
            Debug.Verbose(LogGroups.Engine, "RoomManager.ProviderRemoved: combatManager");
        }
    }

    public RoomState AddRoom(RoomData roomData)
    {
        // The prefab must carry a RoomState component on its root, since GetComponent is called on
        // the instance.
        RoomState room = Object.Instantiate(roomData.GetPrefab()).GetComponent<RoomState>();

        room.Setup(combatManager,
            saveManager,
            monsterManager,
            preferencesManager,
            roomData,
            roomUI,
            spawnPointUIPrefab,
            placementPreviewUnselectedPrefab,
            placementPreviewSelectedPrefab);

        // The index is the count before adding, so the first room gets 0; with two rooms present,
        // the new one gets 2 and the count becomes 3.
        room.SetRoomIndex(rooms.Count);

        if (ediface != null)
        {
            ediface.AttachRoomToAnchor(room);
        }

        rooms.Add(room);
        roomStateToRoomDataMap[room] = roomData;

        roomUI.SetRoomCount(rooms.Count);

        room.FilterHeroesCallback += heroManager.FilterIgnoredCharacters;
        room.FilterMonstersCallback += monsterManager.FilterIgnoredCharacters;

        // Rooms added while combat is already running also notify the room UI.
        if (combatManager != null && combatManager.GetIsRunningCombat())
        {
            roomUI.OnRoomAdded();
        }

        var mainClassData = saveManager.GetMainClass();
        var subClassData = saveManager.GetSubClass();
        // Corruption is on for the room if either the main class or the sub class enables it.
        room.SetCorruptionEnabled(mainClassData.GetCorruptionEnabled() || subClassData.GetCorruptionEnabled());

        return room;
    }

    public void ResetRooms()
    {
        // Enables every room again, in list order.
        for (int i = 0; i < rooms.Count; i++)
        {
            rooms[i].SetRoomEnabled(true);
        }
    }

    public void RemoveEmptyRoom(int roomIndex)
    {
        var room = rooms[roomIndex];
        // Unity defers Destroy, but the room leaves the list and the map immediately, so later
        // lookups no longer see it.
        Object.Destroy(room.gameObject);
        // Later rooms shift down one position, and their stored room index is updated to match.
        rooms.Remove(room);
        roomStateToRoomDataMap.Remove(room);
        for (int i = roomIndex; i < rooms.Count; i++)
        {
            rooms[i].SetRoomIndex(i);
        }
        roomUI.SetRoomCount(rooms.Count);
    }

    private void HandleCombatPhaseSignal(CombatManager.Phase phase)
    {
        RefreshSelectedRoom();
    }

    public int IndexOfRoom(RoomState room)
    {
        return rooms.IndexOf(room);
    }

    public SpawnPoint GetFirstEmptyHeroPoint(int selectedRoom)
    {
        return rooms[selectedRoom].GetFirstEmptyHeroPoint();
    }

    public List<RoomState> GetRoomsForSpecialCharacterSpawning()
    {
        List<RoomState> spawnableRooms = new List<RoomState>();
        
        for (int i = 0; i < rooms.Count; i++)
        {
            RoomState room = rooms[i];

            // Excludes the pyre room, the room at index 0 and any room without an empty hero spawn
            // point.
            if(!room.GetIsPyreRoom() 
               && room.GetRoomIndex() != 0 
               && room.GetFirstEmptyHeroPoint() != null)
            {
                spawnableRooms.Add(room);
            }
        }
        return spawnableRooms;
    }

    public SpawnPoint GetFirstEmptyMonsterPoint(int selectedRoom)
    {
        return rooms[selectedRoom].GetFirstEmptyMonsterPoint();
    }

    public SpawnPoint GetFirstEmptyMonsterPointFromBack(int selectedRoom)
    {
        return rooms[selectedRoom].GetFirstEmptyMonsterPointFromBack();
    }

    public SpawnPoint GetNextDropLocation(SpawnPoint dropLocation, int selectedRoom, bool allowShifts = false)
    {
        // Without shifts the given location is returned as is, even when it is null.
        if (!allowShifts)
        {
            return dropLocation;
        }

        if (selectedRoom > rooms.Count - 1 || dropLocation == null)
        {
            return null;
        }

        RoomState room = rooms[selectedRoom];

        // An empty monster side sends the drop to monster point 0, regardless of the given
        // location.
        if (room.GetNumCharacters(Team.Type.Monsters) == 0)
        {
            return room.GetMonsterPoint(0);
        }

        // Otherwise the location is kept only if a character already stands there. For example, a
        // room that has monsters and an empty drop point yields null.
        if (dropLocation?.GetCharacterState() != null)
        {
            return dropLocation;
        }

        return null;
    }

    public bool GetRoomHasFurnace(int roomIndex)
    {
        return rooms[roomIndex].GetIsPyreRoom();
    }

    public bool GetRoomEnabled(int roomIndex)
    {
        return rooms[roomIndex].IsRoomEnabled();
    }

    public int GetSelectedRoom()
    {
        return roomUI.GetSelectedRoom();
    }

    public RoomState GetRoom(int roomIndex)
    {
        if(roomIndex >= 0 && roomIndex < rooms.Count)
        {
            return rooms[roomIndex];
        }

        return null;
    }

    public PyreRoomState GetPyreRoom()
    {
        // Scans from the last room down, so the highest-index pyre room wins. A room must both
        // report being the pyre room and be a PyreRoomState.
        for (int i = GetNumRooms() - 1; i >= 0; i--)
        {
            RoomState room = GetRoom(i);
            if (room.GetIsPyreRoom() && room is PyreRoomState pyreRoom)
            {
                return pyreRoom;
            }
        }

        return null;
    }

    public bool IsSelectedRoom(RoomState room)
    {
        // Compares against the room UI's selection rather than currentSelectedRoom; a room that is
        // not in the list gives -1.
        return rooms.IndexOf(room) == roomUI.GetSelectedRoom();
    }

    public Vector3 GetFurnacePopupTextPosition()
    {
        return ediface.GetFurnacePopupTextPosition();
    }

    public bool GetRoomPosition(int roomIndex, ref Vector3 roomPos)
    {
        // Returns false and leaves roomPos unchanged when roomIndex is at or past the room count.
        if (roomIndex < rooms.Count)
        {
            roomPos = rooms[roomIndex].GetPosition();
            return true;
        }

        return false;
    }

    public bool GetRoomBounds(int roomIndex, ref Bounds roomBounds)
    {
        // Same index rule as GetRoomPosition; roomBounds is unchanged on false.
        if (roomIndex < rooms.Count)
        {
            roomBounds = rooms[roomIndex].GetBounds();
            return true;
        }

        return false;
    }

    public int GetNumRooms()
    {
        return rooms.Count;
    }

    /// <summary>
    /// With NumRooms (4) rooms this returns 3.
    /// </summary>
    public int GetNumUpgradableRooms()
    {
        // The Pyre room cannot be upgraded
        return rooms.Count - 1;
    }

    public List<RimLight> GetRimLights()
    {
        return rimLights;
    }

    /// <summary>
    /// This callback is triggered from the RoomSelector.  
    /// NOTE: This is not triggered during the tutorial battle because of the way the
    /// room selector is setup for that battle
    /// </summary>
    /// <param name="prevRoom"></param>
    /// <param name="newRoom"></param>
    public void RoomSelectionChanged(int prevRoom, int newRoom, RoomState.SelectionMode mode)
    {
        // Stored before the enabled check, so a later EnableRoomSelection(true) applies it.
        currentSelectedRoom = newRoom;

        if (roomSelectionEnabled)
        {
            RefreshSelectedRoom(mode);
            UpdateFloorCharactersUI(prevRoom, newRoom);
        }
    }

    public void EnableRoomSelection(bool enable, RoomState.SelectionMode mode = RoomState.SelectionMode.Normal)
    {
        // Repeated calls with the same value do nothing, including no refresh in the given mode.
        if (roomSelectionEnabled != enable)
        {
            roomSelectionEnabled = enable;
            RefreshSelectedRoom(mode);
        }
    }

    /// <summary>
    /// Called to refresh the selection state of the rooms
    /// The room can be selected in two ways, via input
    /// given to the room selector and via when the battle
    /// beings.  
    /// If the mode is set to playing the room will animate
    /// smoothly to its new selection state.  Instant mode
    /// is needed only when the room is first created.  In
    /// this case we want the room state and room height to
    /// instantly be at their selected states.  The side effect
    /// of this is the camera is much harder to tell which room
    /// is the selected room because they styles are split into
    /// three different categories.  THE CATEGORIES:
    /// 1.  The room is not the selected room and no battle is
    ///     running, room color state should match selected state
    /// 2.  The room is selected during battle state at the end
    ///     of combat.  The room color state should match selected state
    /// 3.  The room is selected while during player input of the battle.
    ///     In this category the unselected rooms have a new color state.
    ///     A small tween will move in the selected room state
    /// During mode instant each category is merged to match selected
    /// state instantly using this method to tell the rooms they are
    /// selected or not.
    /// </summary>
    /// <param name="mode"></param>
    private void RefreshSelectedRoom(RoomState.SelectionMode mode = RoomState.SelectionMode.Normal)
    {
        for (int i = 0; i < rooms.Count; i++)
        {
            // With selection disabled no room is selected, so every room gets the unselected
            // effect during the player action phase.
            bool selected = i == currentSelectedRoom && roomSelectionEnabled;
            rooms[i].SetSelected(selected, mode);
            rooms[i].ToggleUnselectedEffect(combatManager.IsPlayerActionPhase()&& !selected);
        }
    }

    public void InitializeRoomSelection()
    {
        // Enabling may refresh using currentSelectedRoom; the loop then forces room 0 selected
        // instantly, and the room UI is told the same index.
        EnableRoomSelection(true, RoomState.SelectionMode.Instant);
        for (int i = 0; i < rooms.Count; i++)
        {
            rooms[i].SetSelected(i == 0, RoomState.SelectionMode.Instant);
        }
        roomUI.InitializeSelectedRoom(0);
    }

    /// <summary>
    /// Refreshes the state UI of every hero and monster, and of the outer train boss when there is
    /// one.
    /// </summary>
    private void UpdateFloorCharactersUI(int prevRoom, int newRoom)
    {
        for (int i = 0; i < heroManager.GetNumCharacters(); i++)
        {
            CharacterState characterState = heroManager.GetCharacter(i);
            characterState.UpdateCharacterStateUI();
        }

        for (int i = 0; i < monsterManager.GetNumCharacters(); i++)
        {
            CharacterState characterState = monsterManager.GetCharacter(i);
            characterState.UpdateCharacterStateUI();
        }

        if (heroManager.GetOuterTrainBossCharacter() != null)
        {
            heroManager.GetOuterTrainBossCharacter().UpdateCharacterStateUI();
        }
    }

    public void OnSpawnPointChanged(CharacterState characterState, SpawnPoint prevPoint, SpawnPoint newPoint)
    {
        roomUI.OnSpawnPointChanged();

        var modifiers = characterState.GetRoomStateModifiers();
        foreach (var modifier in modifiers)
        {
            if (modifier is IRoomStateSpawnPointsChangedModifier roomStateSpawnPointsChangedModifier)
            {
                // A modifier runs in preview mode only if it declares it can; outside preview mode
                // every such modifier runs.
                if (roomStateSpawnPointsChangedModifier.CanApplyInPreviewMode || !saveManager.PreviewMode)
                {
                    roomStateSpawnPointsChangedModifier.SpawnPointChanged(characterState, prevPoint, newPoint, cardManager);
                }
            }
        }
    }

    public RoomState GetRoom(SpawnPoint spawnPoint)
    {
        var numRooms = GetNumRooms();
        for (int i = 0; i < numRooms; i++)
        {
            RoomState room = GetRoom(i);
            // Spawn points of both teams are searched, and the first matching room wins.
            if (room.ContainsSpawnPoint(spawnPoint, Team.Type.Heroes | Team.Type.Monsters))
            {
                return room;
            }
        }

        Debug.Error(LogGroups.Gameplay, $"Room not found for spawn point: {spawnPoint}");
        return null;
    }

    public RoomUI GetRoomUI()
    {
        return roomUI;
    }

    public List<RoomModifierData> GetRoomStateModifierData()
    {
        return roomStateModifiersData?.GetRoomStateModifierData();
    }

    public void MarkRoomWillSpawnMonster(int roomIndex)
    {
        willSpawnMonsterRoomIndex = roomIndex;
    }

    public void MarkRoomSpawnComplete()
    {
        willSpawnMonsterRoomIndex = -1;
    }

    public int GetRoomWithMonsterSpawn()
    {
        return willSpawnMonsterRoomIndex;
    }

    public void ShowRoomRelentlessVfx(RoomState roomRelentless)
    {
        foreach (RoomState room in rooms)
        {
            // Only the given room shows the effect; passing null turns it off in every room.
            room.ShowRelentlessVfx(room == roomRelentless);
        }
        // The loop sound starts on the first non-null room and stops when null is passed;
        // switching from one room to another leaves it playing.
        if (!roomTargetAudioPlaying && roomRelentless != null)
        {
            roomTargetAudioPlaying = true;
            soundManager.PlayAllSfxByTag("RoomTargetLoop");
        }
        else if (roomTargetAudioPlaying && roomRelentless == null)
        {
            roomTargetAudioPlaying = false;
            soundManager.StopAllSfxByTag("RoomTargetLoop");
        }
    }

    public void SetPreviewState(CharacterState.CombatPreviewState previewState)
    {
        rooms.ForEach(room => room.SetPreviewState(previewState));
    }

    public void ResetRoomCorruptionPreviews()
    {
        rooms.ForEach(room => room.ResetCorruptionPreview());
    }

    public void SetCorruptionUIPreviewsAllowed(bool setAllowed)
    {
        rooms.ForEach(room => room.SetCorruptionUIPreviewsAllowed(setAllowed));
    }

    /// <summary>
    /// Setting true runs UpdateEnchantments immediately; setting false only blocks later calls.
    /// </summary>
    private bool _allowEnchantmentUpdates = true;
    public bool AllowEnchantmentUpdates
    {
        get => _allowEnchantmentUpdates;
        set
        {
            _allowEnchantmentUpdates = value;
            if (_allowEnchantmentUpdates)
            {
                UpdateEnchantments();
            }
        }
    }

    public void ClearRelentlessVFX()
    {
        // Turns off the effect in every room but leaves the loop sound and its flag as they are.
        foreach (RoomState room in rooms)
        {
            room.ShowRelentlessVfx(false);
        }
    }

    public void UpdateEnchantments()
    {
        if (!AllowEnchantmentUpdates)
        {
            return;
        }

        toProcessCharacters.Clear();
        // Monsters are added before heroes, so their enchantments are tried first.
        monsterManager.AddCharactersInTowerToList(toProcessCharacters);
        heroManager.AddCharactersInTowerToList(toProcessCharacters);
        foreach (CharacterState character in toProcessCharacters)
        {
            character.TryTriggerEnchantment();
        }
    }
}
