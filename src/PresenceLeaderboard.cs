/*
 * Keeps the multiplayer leaderboard and map markers for every player in a run, built from network
 * presence updates and from the local player's own data. AddPresence is the single entry point: it
 * merges an update into an existing entry or creates one, and then moves that player's map marker.
 * Each entry has a lane offset on the map path, a battle-mode rank, an avatar texture and a
 * Visible flag. Only the local player and up to seven others are visible, with friends taking
 * priority over non-friends. Paging, ranking and avatar requests act on that shared dictionary,
 * and ResetPresences clears it between runs.
 */
using System.Collections.Generic;
using System.Linq;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

public class PresenceLeaderboard
{
    private IPlatformServices _platformServices;

    /// <summary>
    /// Filled by SetPlatformServices. While it is null, IsFriendUuid returns false, so no one gets
    /// friend priority for visibility.
    /// </summary>
    private HashSet<string> _friendIds;

    /// <summary>
    /// Holds one entry per PlayerId, local player included. Hidden entries stay in here and still
    /// count toward GetTotalPlayerCount and GetPageCount.
    /// </summary>
    private Dictionary<string, PlayerPresence> playerPresencesByID = new Dictionary<string, PlayerPresence>();

    /// <summary>
    /// Covers the local player's card as well, so at most seven other players are visible at once.
    /// </summary>
    private int _visibleMaxCount = 8;

    /// <summary>
    /// Stays PLAYER_RANK_UNSET until UpdatePresenceEntriesRank first sees a positive rank for the
    /// current player id.
    /// </summary>
    public int PlayerRank { get; private set; } = -1;
    public Signal BattleModeRankSignal { get; } = new Signal();
    public Signal<string> PlayerJoinedSignal = new Signal<string>();
    /// <summary>
    /// Once this is true, UpdatePresenceEntriesRank ignores every later message until
    /// ResetPresences clears it.
    /// </summary>
    public bool AllPlayersRanked { get; private set; } = false;

    public const int PLAYER_RANK_UNSET = -1;
    public const int PLAYER_RANK_UNKNOWN = -2;

    public void SetPlatformServices(IPlatformServices platformServices)
    {
        _platformServices = platformServices;
        // The friend list is read once here. Friends added later only count after another call to
        // this method.
        _friendIds = new HashSet<string>(_platformServices.GetFriendPlatformIDs(true));
        
        // Unsubscribing before subscribing keeps HandleAvatarFound from being attached twice if
        // this method is called more than once.
        _platformServices.AvatarImageFound -= HandleAvatarFound;
        _platformServices.AvatarImageFound += HandleAvatarFound;
    }

    public class PlayerPresence
    {
        public PubSubPresence Presence { get; set; }

        public MapPath.SectionPos MapSectionPosition { get; set; }

        /// <summary>
        /// The lane index, from 0 to 8, picked by GetRandomCenterOffset. The local player keeps the
        /// default 0.
        /// </summary>
        public int MapPathSectionSlot { get; set; }

        /// <summary>
        /// Stays 0 until a positive rank arrives. It is set only once per entry.
        /// </summary>
        public int BattleModeRank { get; set; }

        public Texture2D AvatarTexture { get; set; }

        /// <summary>
        /// Marks whether the entry is shown in GetPagePresenceEntries and whether its avatar has
        /// been requested.
        /// </summary>
        public bool Visible { get; set; }
    }

    public sealed class PlayerDataPresenceParams
    {
        public string PlayerFriendlyName { get; set; }

        public string PlayerId { get; set; }

        public int Score { get; set; }
        
        public int TrainHP { get; set; }
        
        public int MaxTrainHP { get; set; }

        public PubSubPresence.PresenceEvent PresenceEvent { get; set; }
        
        /// <summary>
        /// The default of -1 is the same battle index that UpdatePresencePositions and
        /// GetRandomCenterOffset treat as the pre-battle (LORE) stage.
        /// </summary>
        public int BattleIndex { get; set; } = -1;
        
        public bool IsVictorious { get; set; }
    }

    public void ResetPresences()
    {
        playerPresencesByID.Clear();
        PlayerRank = PLAYER_RANK_UNSET;
        AllPlayersRanked = false;
    }

    public void AddPresence(PubSubPresence presence)
    {
        // Updates with no player id cannot be keyed, so they are dropped.
        if (presence?.PlayerId == null)
        {
            return;
        }
        
        if (playerPresencesByID.ContainsKey(presence.PlayerId))
        {
            var existingPresence = playerPresencesByID[presence.PlayerId].Presence;

            // Compares positions on a common scale: a BattleEnd counts as being one index ahead.
            // For example, if the stored entry is BattleEnd 2 (which counts as 3), a BattleStart 3
            // is accepted, but a late BattleStart 2 (which counts as 2) is dropped.
            int newBattleIndex = presence.Event == PubSubPresence.PresenceEvent.BattleEnd
                ? presence.BattleIndex + 1
                : presence.BattleIndex;
            // A MapChoice carries the same index as the BattleEnd before it, so it is not compared
            // against the adjusted one.
            int existingBattleIndex = existingPresence.Event == PubSubPresence.PresenceEvent.BattleEnd
                                      && presence.Event != PubSubPresence.PresenceEvent.MapChoice
                ? existingPresence.BattleIndex + 1
                : existingPresence.BattleIndex;
            // GameOver and Leave are final states. Once an entry has either, no later update
            // replaces it.
            bool shouldUpdate = newBattleIndex >= existingBattleIndex
                             && existingPresence.Event != PubSubPresence.PresenceEvent.GameOver
                             && existingPresence.Event != PubSubPresence.PresenceEvent.Leave;

            // We may receive presences out of order due to network hiccups, so sanitize any data
            // we have and don't let a lesser presence overwrite a better version
            if (shouldUpdate)
            {
                // Take only the max score observed, so an out-of-order presence can't lower the score
                presence.Score = Mathf.Max(presence.Score, existingPresence.Score);

                // Keep the last given formal event when the new one is the default event
                presence.Event = presence.Event == PubSubPresence.PresenceEvent.None
                    ? existingPresence.Event
                    : presence.Event;

                Log.Verbose(LogGroups.Pubsub,
                    $"Updating presence leaderboard for player {presence.PlayerId}"
                    + $" - Event: {presence.Event}, Score: {presence.Score},"
                    + $" Train HP: {presence.TrainHP}, Battle index: {presence.BattleIndex}");

                // The incoming object replaces the stored one, with its Score and Event already
                // overwritten by the merged values above.
                playerPresencesByID[presence.PlayerId].Presence = presence;
            }
        }
        else
        {
            MapPath.SectionPos sectionPosition = new MapPath.SectionPos();
            PlayerPresence playerPresence = new PlayerPresence { Presence = presence };
            // The local player gets a default section position with no lane offset. Only other
            // players are spread across lanes.
            if (!presence.IsCurrentPlayer)
            {
                // The slot is chosen before the new entry is added to the dictionary, so the new
                // entry's own slot is not counted as taken.
                sectionPosition.SetCenterOffset(GetRandomCenterOffset(presence.BattleIndex, presence.CurrentBranch, out int mapPathSlot));
                playerPresence.MapPathSectionSlot = mapPathSlot;
            }
            playerPresence.MapSectionPosition = sectionPosition;
            HandleNewPlayerPresence(playerPresence);
        }

        // This runs with the incoming presence even when the merge above rejected it.
        UpdatePresencePositions(presence);
    }

    public void RemovePresence(PubSubPresence presence)
    {
        Log.Verbose(LogGroups.Pubsub,
            $"Removing presence leaderboard entry - Player: {presence.PlayerId}"
            + $" - Event: {presence.Event}, Score: {presence.Score},"
            + $" Train HP: {presence.TrainHP}, Battle index: {presence.BattleIndex}");

        if (playerPresencesByID.ContainsKey(presence.PlayerId))
        {
            PlayerPresence playerPresence = playerPresencesByID[presence.PlayerId];
            playerPresencesByID.Remove(presence.PlayerId);
            
            // Reveal one more entry to backfill the one we've removed
            if (playerPresence.Visible)
            {
                // The backfill takes the first hidden entry in dictionary order, without regard to
                // friend status or score.
                PlayerPresence newVisibleEntry = playerPresencesByID.Select(p => p.Value).FirstOrDefault(p => !p.Visible);
                if (newVisibleEntry != null)
                {
                    Log.Verbose(LogGroups.Pubsub,
                        $"Removed visible entry {presence.PlayerId}, replacing with another: {newVisibleEntry.Presence.PlayerId}");
                    
                    newVisibleEntry.Visible = true;
                    GetAvatarImage(newVisibleEntry.Presence.PlayerId);
                }
            }
        }
    }

    public int GetPageCount(int maxRows)
    {
        // Rounds up: 17 entries with maxRows 8 gives (17+7)/8 = 3 pages. An empty board gives 0.
        return (playerPresencesByID.Values.Count + maxRows - 1) / maxRows;
    }

    public void AddCurrentPlayerDataToPresence(PlayerDataPresenceParams presenceParams)
    {
        // The local player's stats go through the same AddPresence merge as network updates, so
        // its score can only grow as well.
        PubSubPresence playerPresence = new PubSubPresence()
        {
            Event = presenceParams.PresenceEvent,
            Score = presenceParams.Score,
            TrainHP = presenceParams.TrainHP,
            MaxTrainHP = presenceParams.MaxTrainHP,
            BattleIndex = presenceParams.BattleIndex,
            IsVictorious = presenceParams.IsVictorious,
            PlayerId = presenceParams.PlayerId,
            IsCurrentPlayer = true
        };
        playerPresence.SetPlayerFriendlyName(presenceParams.PlayerFriendlyName);
        AddPresence(playerPresence);
    }

    public int GetPlayerPage(int maxRows)
    {
        int playerPlace = -1;
        int currentIndex = 0;
        // Players are ranked by score alone across every entry, hidden ones included. The place
        // found is 0-based.
        foreach (PubSubPresence presence in playerPresencesByID.Select(p => p.Value.Presence).OrderByDescending(p => p.Score))
        {
            if (presence.IsCurrentPlayer)
            {
                playerPlace = currentIndex;
                break;
            }
            currentIndex++;
        }

        if (playerPlace < 0)
        {
            return -1;
        }

        // Converts the place to a 1-based page: place 8 with maxRows 8 gives (9+7)/8 = page 2.
        return ((playerPlace + 1) + maxRows - 1) / maxRows;
    }

    public int GetTotalPlayerCount()
    {
        return playerPresencesByID.Count;
    }

    public List<PlayerPresence> GetPagePresenceEntries(int page, int maxRows = -1)
    {
        if (maxRows == -1)
        {
            maxRows = _visibleMaxCount;
        }
        // Pages are 1-based and only visible entries are listed. Unranked entries have
        // BattleModeRank 0, so they sort before ranked ones, and ties are broken by higher score.
        return playerPresencesByID.Select(p => p.Value)
            .Where(p => p.Visible)
            .OrderBy(p => p.BattleModeRank)
            .ThenByDescending(p => p.Presence.Score)
            .Skip((page - 1) * maxRows)
            .Take(maxRows < 0 ? int.MaxValue : maxRows)
            .ToList();
    }

    public Dictionary<string, PlayerPresence> GetPlayerPresences()
    {
        // Returns the live dictionary, so any change a caller makes alters the leaderboard's own
        // state.
        return playerPresencesByID;
    }

    public void UpdatePresenceEntriesRank(
        BattleModeLeaderboardMessage.BattleModeLeaderboardEntry[] leaderboardEntries,
        string currentPlayerId)
    {
        if (AllPlayersRanked || leaderboardEntries.Length == 0)
        {
            return;
        }
        
        int numberRanked = 0;

        foreach (BattleModeLeaderboardMessage.BattleModeLeaderboardEntry entry in leaderboardEntries)
        {
            if (entry.Rank > 0)
            {
                numberRanked++;
            }
            // Only the first positive rank is stored for each player. Entries whose ids are not in
            // the dictionary are still counted below.
            if (playerPresencesByID.TryGetValue(entry.PlayerId, out PlayerPresence playerPresence)
                && playerPresence.BattleModeRank == 0 && entry.Rank > 0)
            {
                playerPresence.BattleModeRank = entry.Rank;
                if (entry.PlayerId == currentPlayerId)
                {
                    // Notify listeners
                    PlayerRank = entry.Rank;
                    BattleModeRankSignal.Dispatch();
                }
            }
        }

        // For example, ranks 1, 0 and 2 give numberRanked 2 against 3 entries, so later messages
        // are still processed.
        AllPlayersRanked = numberRanked == leaderboardEntries.Count();
    }

    public bool PlayerExists(string playerId)
    {
        return playerPresencesByID.ContainsKey(playerId);
    }

    private void HandleAvatarFound(string playerId, Texture2D avatarImage)
    {
        // Avatars can arrive after the player has been removed or the board has been reset. Those
        // avatars are discarded.
        if (!playerPresencesByID.ContainsKey(playerId))
        {
            Log.Warning(LogGroups.Pubsub, "Avatar found but playerID " + playerId +" does not exist in our list - skipping");
            return;
        }
        Log.Debug(LogGroups.Pubsub, "Avatar found - setting " + playerId + " avatar texture");
        playerPresencesByID[playerId].AvatarTexture = avatarImage;
    }

    private void HandleNewPlayerPresence(PlayerPresence playerPresence)
    {
        // Playercard visible if it's the local player
        playerPresence.Visible = playerPresence.Presence.IsCurrentPlayer;
            
        if (!playerPresence.Presence.IsCurrentPlayer)
        {
            // This query is lazy and is re-run on every Count and ElementAt call. It runs before
            // the new entry is added, so the newcomer is never part of it.
            IEnumerable<PlayerPresence> visiblePresences = playerPresencesByID
                .Select(p => p.Value)
                .Where(p => p.Visible && !p.Presence.IsCurrentPlayer);

            // While fewer than seven other players are visible, every newcomer is shown. When the
            // limit is reached, only a friend can get in.
            if (visiblePresences.Count() != _visibleMaxCount - 1)
            {
                // Reveal all new entries that are not the local player till we populate the filtered list
                playerPresence.Visible = true;
            }
            else if (IsFriendUuid(playerPresence.Presence.PlayerId))
            {
                Log.Verbose(LogGroups.Pubsub, "Friend has joined - need to remove an entry");

                // Scans from the last visible entry back to the first and swaps out the first
                // non-friend it finds. If all seven are friends, the newcomer stays hidden.
                for (int i = visiblePresences.Count() - 1; i >= 0; i--)
                {
                    PlayerPresence visiblePresence = visiblePresences.ElementAt(i);
                    if (!IsFriendUuid(visiblePresence.Presence.PlayerId))
                    {
                        Log.Verbose(LogGroups.Pubsub, "Bumping non-friend " + visiblePresence.Presence.PlayerId
                                                                            + " from filtered presence list and adding friend "+ playerPresence.Presence.PlayerId + "");
                        visiblePresence.Visible = false;
                        playerPresence.Visible = true;
                            
                        break;
                    }
                }
            }
        }
        Log.Verbose(LogGroups.Pubsub,
            $"Adding presence leaderboard entry for player {playerPresence.Presence.PlayerId} - Visible: {playerPresence.Visible}, Event: {playerPresence.Presence.Event}, Score: {playerPresence.Presence.Score},"
            + $" Train HP: {playerPresence.Presence.TrainHP}, Battle index: {playerPresence.Presence.BattleIndex}");
            
        // The entry is added only after its visibility is decided. A duplicate id would throw
        // here, but AddPresence only reaches this method for new ids.
        playerPresencesByID.Add(playerPresence.Presence.PlayerId, playerPresence);
            
        if (playerPresence.Visible)
        {
            // Avatars are requested only for visible entries. Hidden ones get theirs when
            // RemovePresence backfills them.
            GetAvatarImage(playerPresence.Presence.PlayerId);
        }
        
        PlayerJoinedSignal.Dispatch(playerPresence.Presence.PlayerId);
    }

    private void GetAvatarImage(string playerId)
    {
        _platformServices.RequestAvatarImageForUsers(new string[] { playerId }, PlatformAvatarImageSize.Large);
    }

    private void UpdatePresencePositions(PubSubPresence presence)
    {
        if (!presence.IsCurrentPlayer)
        {
            MapPath.SectionPos newSectionPosition = new MapPath.SectionPos();
            // Events without a case below keep a default SectionPos.
            switch (presence.Event)
            {
                case PubSubPresence.PresenceEvent.BattleStart:
                    // Travel state is negative when traveling towards a battle screen, so the section position
                    // is at the "previous" ring index with a negative travel state
                    newSectionPosition = new MapPath.SectionPos(presence.BattleIndex, MapPath.TravelState.Leaving, presence.CurrentBranch, 0.5f);
                    break;
                case PubSubPresence.PresenceEvent.BattleEnd:
                    if (presence.BattleIndex == -1) // LORE battle completion
                    {
                        // This places the player at ring 0 as Visiting rather than Entering.
                        newSectionPosition = new MapPath.SectionPos(presence.BattleIndex + 1, MapPath.TravelState.Visiting, presence.CurrentBranch, 0.5f);
                    }
                    else
                    {
                        newSectionPosition = new MapPath.SectionPos(presence.BattleIndex + 1, MapPath.TravelState.Entering, presence.CurrentBranch, 0.5f);
                    }
                    break;
                case PubSubPresence.PresenceEvent.MapChoice:
                    newSectionPosition = new MapPath.SectionPos(presence.BattleIndex + 1, MapPath.TravelState.Visiting, presence.CurrentBranch, 0.5f);
                    break;
            }

            if (playerPresencesByID.ContainsKey(presence.PlayerId))
            {
                // The lane offset chosen when the entry was created is carried over, so a player
                // keeps the same lane on every move.
                newSectionPosition.SetCenterOffset(playerPresencesByID[presence.PlayerId].MapSectionPosition.centerOffset);
                playerPresencesByID[presence.PlayerId].MapSectionPosition = newSectionPosition;
            }
        }
    }

    private float GetRandomCenterOffset(int battleIndex, int currentBranch, out int mapPathSlot)
    {
        const int numMapPathSections = 8;

        // Slot 4 (numMapPathSections / 2) is left out, so other players never share the centre
        // lane.
        List<int> unusedSectionSlots = new List<int> { 0, 1, 2, 3, 5, 6, 7, 8 };
        foreach (KeyValuePair<string, PlayerPresence> p in playerPresencesByID)
        {
            PlayerPresence presence = p.Value;
            if (presence.Presence.BattleIndex == battleIndex && presence.Presence.CurrentBranch == currentBranch
                && !presence.Presence.IsCurrentPlayer)
            {
                // Only non-local players at the same battle index and branch take a slot.
                unusedSectionSlots.Remove(presence.MapPathSectionSlot);
            }
        }

        if (unusedSectionSlots.Count > 0)
        {
            mapPathSlot = unusedSectionSlots[Random.Range(0, unusedSectionSlots.Count)];
        }
        else
        {
            // When all eight slots are used, lanes are reused at random, and the centre result 4
            // is moved to slot 8.
            mapPathSlot = Random.Range(0, numMapPathSections);
            
            // We don't want the local player overlapping any other player
            // Move the center one to the end slot
            if (mapPathSlot == numMapPathSections / 2)
            {
                mapPathSlot = numMapPathSections;
            }
        }
        
        // Maps the slot to an offset: slot 2 at battle 0 gives 0.15 + 0.70 × 0.25 = 0.325, and at
        // battle -1 gives 0.23 + 0.62 × 0.25 = 0.385. Slot 8 gives 0.85 in both cases.
        return Mathf.Lerp(battleIndex == -1 ? 0.23f : 0.15f,
                          0.85f, (float) mapPathSlot / numMapPathSections);
    }

    bool IsFriendUuid(string uuid)
    {
        return _friendIds != null && _friendIds.Contains(uuid);
    }
}
