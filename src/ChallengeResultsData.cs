using System;
using UnityEngine;

/// <summary>
/// Represents data about the results of a challenge run.
/// </summary>
[Serializable]
public class ChallengeResultsData
{
    #region Child Containers

    /// <summary>
    /// Represents the battle end names for each battle the player faced in the challenge run.
    /// </summary>
    [Serializable]
    public sealed class BattleEndNames
    {
        /// <summary>
        /// The battle index ties each names entry to a battle. Array order alone is not relied on.
        /// </summary>
        [SerializeField]
        private string[] names;
        [SerializeField]
        private int battleIndex;

        public string[] GetNames() { return names; }

        public int GetBattleIndex() { return battleIndex; }
    }

    /// <summary>
    /// Represents the battle end counts for each battle the player faced in the challenge run.
    /// </summary>
    [Serializable]
    public sealed class BattleEndCount
    {
        /// <summary>
        /// These entries pair with BattleEndNames through battleIndex, not by array position.
        /// </summary>
        [SerializeField]
        private int count;
        [SerializeField]
        private int battleIndex;

        public int GetCount() { return count; }

        public int GetBattleIndex() { return battleIndex; }
    }

    #endregion

    #region Data

    /// <summary>
    /// Field names are the JSON keys used by JsonUtility.
    /// </summary>
    [SerializeField]
    private string challengeId;
    [SerializeField]
    private string shareCode;
    [SerializeField]
    private BattleEndNames[] battleEndList;
    [SerializeField]
    private BattleEndCount[] battleEndCount;

    #endregion

    #region Getters

    public string GetID() { return challengeId; }

    public string GetShareCode() { return shareCode; }

    public BattleEndNames[] GetBattleEndNames() { return battleEndList; }

    public BattleEndCount[] GetBattleEndCount() { return battleEndCount; }

    #endregion
}
