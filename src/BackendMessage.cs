/*
 * Defines the serializable message shapes exchanged with the backend. They are plain field holders
 * for Unity's serializer. Every message inherits the messageType string from BackendMessage. Three
 * battle messages wrap a nested payload with a challenge id, and two of them also carry a start
 * time that is stored as text and parsed on each read. EmoteMessage is the only type with a
 * constructor, so it is the only one here that sets messageType itself; the other types get their
 * values only from serialized data.
 */
using System;
using UnityEngine;

[Serializable]
public class BackendMessage
{
    /// <summary>
    /// Public and serialized, so subclasses and the serializer can set it directly; only
    /// EmoteMessage assigns it in the code shown.
    /// </summary>
    [SerializeField] public string messageType;

    //===============================================================
    // Properties
    //===============================================================

    public string MessageType { get { return messageType; } }

}

[Serializable]
public sealed class BattlePlayerJoinMessage : BackendMessage
{
    [SerializeField] BattlePlayerJoinMessagePayload payload;

    //===============================================================
    // Properties
    //===============================================================

    public BattlePlayerJoinMessagePayload Payload { get { return payload; } }

    //===============================================================
    // Inner Classes
    //===============================================================
    [Serializable]
    public class BattlePlayerJoinMessagePayload
    {
        /// <summary>
        /// Kept as a string so the serializer can fill it; StartTime converts it.
        /// </summary>
        [SerializeField] string challengeId;
        [SerializeField] string startTime;

        //===============================================================
        // Properties
        //===============================================================

        public string ChallengeId { get { return challengeId; } }
        public DateTime StartTime
        {
            get
            {
                // The TryParse result is ignored. An unparseable, empty or null string leaves
                // result at default(DateTime), which is DateTime.MinValue, so callers get MinValue
                // instead of an exception. Parsing uses the current culture.
                DateTime.TryParse(startTime, out DateTime result);
                return result;
            }
        }

    }
}

[Serializable]
public sealed class BattleTimerResetMessage : BackendMessage
{
    [SerializeField] BattleTimerResetMessagePayload payload;

    //===============================================================
    // Properties
    //===============================================================

    public BattleTimerResetMessagePayload Payload { get { return payload; } }

    //===============================================================
    // Inner Classes
    //===============================================================
    [Serializable]
    public class BattleTimerResetMessagePayload
    {
        [SerializeField] string challengeId;

        //===============================================================
        // Properties
        //===============================================================

        public string ChallengeId { get { return challengeId; } }

    }
}

[Serializable]
public sealed class BattleModeLeaderboardMessage : BackendMessage
{
    [SerializeField] BattleModeLeaderboardMessagePayload payload;

    //===============================================================
    // Properties
    //===============================================================

    public BattleModeLeaderboardMessagePayload Payload { get { return payload; } }

    //===============================================================
    // Inner Classes
    //===============================================================
    [Serializable]
    public class BattleModeLeaderboardEntry
    {
        [SerializeField] string playerId;
        [SerializeField] string friendlyName;
        /// <summary>
        /// Deserialized as-is; nothing here converts it to a zero- or one-based number.
        /// </summary>
        [SerializeField] int battleIndex;
        [SerializeField] int score;
        [SerializeField] int trainHP;
        [SerializeField] int rank;

        //===============================================================
        // Properties
        //===============================================================

        public string PlayerId { get { return playerId; } }
        public string FriendlyName { get { return friendlyName; } }
        public int BattleIndex { get { return battleIndex; } }
        public int Score { get { return score; } }
        public int TrainHP { get { return trainHP; } }
        public int Rank { get { return rank; } }

    }

    [Serializable]
    public class BattleModeLeaderboardMessagePayload
    {
        [SerializeField] string challengeId;
        [SerializeField] string startTime;
        /// <summary>
        /// Null or empty if the payload has no entries; the Entries property returns it unchanged.
        /// </summary>
        [SerializeField] BattleModeLeaderboardEntry[] entries;

        //===============================================================
        // Properties
        //===============================================================

        public string ChallengeId { get { return challengeId; } }
        public DateTime StartTime
        {
            get
            {
                // Same parse rule as BattlePlayerJoinMessagePayload.StartTime: a failed parse
                // yields DateTime.MinValue.
                DateTime.TryParse(startTime, out DateTime result);
                return result;
            }
        }
        public BattleModeLeaderboardEntry[] Entries { get { return entries; } }

    }
}

[Serializable]
public sealed class EmoteMessage : BackendMessage
{
    /// <summary>
    /// The emote is stored as an int and cast back by the Emote property. If the int has no named
    /// enum member, the cast still succeeds and gives an unnamed value.
    /// </summary>
    [SerializeField] public int _emote;
    [SerializeField] public string _playerName;

    public EmoteMessage(Emote emote, string playerName)
    {
        // The constructor fixes the type tag to "emote", so locally built emote messages always
        // carry it.
        messageType = "emote";
        _emote = (int)emote;
        _playerName = playerName;
    }

    public Emote Emote => (Emote)_emote;

    public string PlayerName => _playerName;
}
