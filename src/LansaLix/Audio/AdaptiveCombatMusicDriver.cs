/*
 * Chooses a combat music intensity from the state of the board and switches the sound manager
 * between two mixer snapshots. The constructor registers the driver with DepInjector and
 * subscribes to the board-updated signal, and ClearMemory undoes both. Each signal rebuilds the
 * board state from the room and save managers, scores it and passes the score to UpdateIntensity.
 * The sound and preferences managers arrive later through NewProviderAvailable, so the battle
 * hooks need a SoundManager provider mapped first.
 */
using System;
using UnityEngine;

namespace LansaLix.Audio
{
    //----------------------------------------------
    // Adaptive Music
    //----------------------------------------------
    public class AdaptiveCombatMusicDriver : IProvider, IClient
    {
        /// <summary>
        /// Board facts gathered on each update and scored by CalculateIntensity; Reset zeroes them
        /// at the end of a battle.
        /// </summary>
        private struct BoardState
        {
            public bool bossPresent;
            public int  highestOccupiedFloor;
            public int  towerHealthLeft;

            public void Reset()
            {
                this.bossPresent = false;
                this.highestOccupiedFloor = 0;
                this.towerHealthLeft = 0;
            }
        }

        /// <summary>
        /// Starts at 0, so a first UpdateIntensity(0, …) on a new driver changes nothing.
        /// </summary>
        private BoardState _boardState;
        private int _currentIntensity;
        private bool _combatActive;

        private SoundManager _soundManager;
        private RoomManager _roomManager;
        private StatusEffectManager _statusEffectManager;
        private SaveManager _saveManager;
        private PreferencesManager _preferencesManager;

        public AdaptiveCombatMusicDriver(RoomManager roomManager, StatusEffectManager statusEffectManager, SaveManager saveManager)
        {
            _roomManager = roomManager;
            _statusEffectManager = statusEffectManager;
            _saveManager = saveManager;
            _boardState = new BoardState();
            DepInjector.AddProvider(this);
            CoreSignals.AdaptiveMusicBoardUpdated.AddListener(UpdateState);
        }

        public void ClearMemory()
        {
            // Without this the signal keeps calling UpdateState on a discarded driver.
            DepInjector.Remove<AdaptiveCombatMusicDriver>(this);
            CoreSignals.AdaptiveMusicBoardUpdated.RemoveListener(UpdateState);
        }

        //----------------------------------------------
        // External Hooks
        //----------------------------------------------
        public void StartBattle(string trackNameOverride = null)
        {
            // Resetting to 0 moves the mix back to the Base snapshot if a previous battle left it
            // on High.
            UpdateIntensity(0, 0);
            SetCombatActive(true);
            _soundManager.PlayBattleMusic(0f, trackNameOverride);
        }

        public void FinalKill()
        {
            _soundManager.StopMusic(0.3f);
        }

        public void FinishBattle(bool battleWon, RunType runType)
        {
            UpdateIntensity(0, 2500);
            _boardState.Reset();
            _soundManager.StopMusic(1f);

            // A lost battle plays no stinger in any run type; only a win reaches PlaySfx.
            if (battleWon == false &&
                runType == RunType.Matchmaker)
            {
                return;
            }

            if (battleWon)
            {
                _soundManager.PlaySfx("BattleWinStinger", AudioSfxPriority.MustPlay, true);
            }
        }

        public void SetCombatActive(bool active)
        {
            UpdateActiveCombat(active);
        }

        public void NewProviderAvailable(IProvider provider)
        {
            // Runs for each provider that appears; the sound and preferences managers are filled
            // here rather than through the constructor.
            DepInjector.MapProvider(provider, ref _soundManager);
            DepInjector.MapProvider(provider, ref _preferencesManager);
        }

        public void NewProviderFullyInstalled(IProvider provider)
        {
        }

        public void ProviderRemoved(IProvider provider)
        {
        }

        //----------------------------------------------
        // Implementation
        //----------------------------------------------
        void UpdateState()
        {
            // All three refreshes must finish before CalculateIntensity reads _boardState.
            UpdateHighestFloor();
            UpdateBossPresent();
            UpdateTowerHealth();

            int intensity = CalculateIntensity(_boardState);
            UpdateIntensity(intensity, 2500);
        }

        int CalculateIntensity(BoardState boardState)
        {
            // Checks run in priority order: a boss gives 100, heroes near the last room index or
            // tower HP at or below 5 give MID (50), and anything else gives LOW (25). For example,
            // with 5 rooms and a floor window of 1, heroes reaching index 3 give 5 - 1 - 3 = 1,
            // which is inside the window, so MID.
            if (boardState.bossPresent)
            {
                return AdaptiveMusicData.IntensityLevel_BossPresent;
            }

            // Relative room # (2 is max) and then subtract the # floors walked up so far
            if (_roomManager.GetNumRooms() - 1 - boardState.highestOccupiedFloor <= AdaptiveMusicData.HighIntensityFloorWindow)
            {
                return AdaptiveMusicData.Intensity_MID;
            }

            // Towers a special case where the tower hp should constantly drive this so a boss encounter also kicks it up
            if (boardState.towerHealthLeft <= AdaptiveMusicData.HighIntensityTowerHpWindow)
            {
                return AdaptiveMusicData.Intensity_MID;
            }

            return AdaptiveMusicData.Intensity_LOW;
        }

        void UpdateHighestFloor()
        {
            // Ends as the highest room index holding heroes; no heroes at all gives 0, the same as
            // heroes only in room 0.
            int maxFloorPresent = 0; // first floor is last in the list
            int numRooms = _roomManager.GetNumRooms();

            for (int i = 0; i < numRooms; ++i)
            {
                RoomState curRoom = _roomManager.GetRoom(i);
                if (curRoom.HasCharacters(Team.Type.Heroes, true))
                {
                    maxFloorPresent = i;
                }
            }

            _boardState.highestOccupiedFloor = maxFloorPresent;
        }

        void UpdateBossPresent()
        {
            // Cleared first so a boss gone since the last update stops counting; the scan stops at
            // the first match.
            _boardState.bossPresent = false;
            int numRooms = _roomManager.GetNumRooms();

            // Start on the highest floor then descend
            for (int i = 0; i < numRooms; ++i)
            {
                RoomState curRoom = _roomManager.GetRoom(i);
                if (curRoom.HasOuterTrainBoss() ||
                    curRoom.HasCharacterWithStatus(Team.Type.Heroes, "relentless"))
                {
                    _boardState.bossPresent = true;
                    break;
                }
            }
        }

        void UpdateTowerHealth()
        {
            _boardState.towerHealthLeft = _saveManager.GetTowerHP();
        }

        void UpdateIntensity(int intensity, int changeDuration_ms = 2500)
        {
            if (intensity != _currentIntensity)
            {
                _currentIntensity = intensity;
                // Only two snapshots are used: 0, LOW and MID all map to Base and only 100 maps to
                // High, so a change from LOW to MID sends Base again.
                if(intensity < AdaptiveMusicData.IntensityLevel_BossPresent)
                    _soundManager.TransitionToSnapshot("Base");
                else
                    _soundManager.TransitionToSnapshot("High");
            }
        }

        void UpdateActiveCombat(bool active, int changeDuration_ms = 1000)
        {
            if (active != _combatActive)
            {
                _combatActive = active;
            }
        }
    }

    public class AdaptiveMusicData
    {
        /// <summary>
        /// Public static fields, so changing one alters the scoring of every driver.
        /// </summary>
        public static int IntensityLevel_BossPresent    = 100;
        public static int HighIntensityFloorWindow      = 1;
        public static int HighIntensityTowerHpWindow    = 5;

        public static int Intensity_HIGH                = 85;
        public static int Intensity_MID                 = 50;
        public static int Intensity_LOW                 = 25;
    }
}
