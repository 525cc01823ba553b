/*
 * Simulates other players' presence updates in the editor by dispatching made-up PubSubPresence
 * objects through the sibling PubSubManager's PresenceChangedSignal. TryStartTest caches the
 * manager and then starts the coroutine. The coroutine creates the mock users and, after each
 * wait, picks one at random. It moves that user through join, battle start and end, leave or game
 * over, and dispatches the result. Users that lose or reach MAX_DISTANCE are dropped, and the loop
 * ends when none are left.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using LansaLix;
using UnityEngine;
using Log = LansaLix.Logging.Log;
using LogGroups = LansaLix.Logging.LogGroups;

/// <summary>
/// Easy way to test in editor without building and running a separate build. From editor right click on the
/// MockPresences component and select "Mock Presences Test" from the context menu. It will feed updates for seconds
/// forever until runs out of mock users.
/// </summary>
[RequireComponent(typeof(PubSubManager))]
public sealed class PubSubMockPresences : MonoBehaviour
{
    /// <summary>
    /// Distance at which a mock user wins and is removed. Distance only grows on the BattleEnd
    /// branch of the battle step.
    /// </summary>
    private const int MAX_DISTANCE = 8;

    [Header("Use the context menu to start the test on the current channel.")]
    [SerializeField]
    private int numberOfMockUsers = 5;

    [SerializeField]
    private float secondsBetweenEvents = 5f;

    [SerializeField]
    private float leaveChance = .2f;

    /// <summary>
    /// Rolled first for every event of an active user.
    /// </summary>
    [SerializeField]
    private float gameOverChance = .2f;

    private PubSubManager pubSubManager;

    /// <summary>
    /// Calls made from code compile only when LANSALIX_DEVELOPMENT is defined.
    /// </summary>
    [ContextMenu("Start MockPresences Test")]
    [Conditional("LANSALIX_DEVELOPMENT")]
    private void TryStartTest()
    {
        // Must be set before the coroutine runs, because DispatchPresenceEvent reads it.
        pubSubManager = GetComponent<PubSubManager>();
        StartCoroutine(MockPresencesCoroutine());
    }

    private IEnumerator MockPresencesCoroutine()
    {
        var mockUsers = new List<MockUser>();

        // With zero or fewer users the list stays empty and the coroutine ends at once.
        for (var i = 0; i < numberOfMockUsers; i++)
        {
            mockUsers.Add(new MockUser
            {
                name = "MockUser" + i
            });
        }

        while (mockUsers.Count > 0)
        {
            // Uses RngId.NonDeterministic, unlike the RngId.PubSub draws used for score and
            // health.
            var mockUser = mockUsers.RandomElement(RngId.NonDeterministic);
            // Built from the state before this step's changes. The BattleIndex sent is therefore
            // the distance before any increment below.
            var presence = new PubSubPresence
            {
                PlayerId = mockUser.name,
                BattleIndex = mockUser.distance,
                CurrentBranch = mockUser.branch,
                TrainHP = GetRandomHealth(mockUser.maxHealth),
                MaxTrainHP = mockUser.maxHealth
            };
            presence.SetPlayerFriendlyName(mockUser.name);

            // Covers first-time users and users who left earlier. The join event follows their
            // stored inBattle flag.
            if (!mockUser.active)
            {
                // random join event
                mockUser.active = true;

                if (mockUser.inBattle)
                {
                    presence.Event = PubSubPresence.PresenceEvent.BattleStart;
                    mockUser.score += GetRandomScore();
                }
                else
                {
                    presence.Event = PubSubPresence.PresenceEvent.BattleEnd;
                    // A fresh user at distance 0 gets -1, the same as PubSubPresence's default,
                    // and no score is sent.
                    presence.BattleIndex--; // show battle index on arrival, keep distance the same.

                    if (presence.BattleIndex > -1)
                    {
                        mockUser.score += GetRandomScore();
                        presence.Score = mockUser.score;
                    }
                }
            }
            else if (Random.value < gameOverChance)
            {
                presence.Event = PubSubPresence.PresenceEvent.GameOver;
                mockUser.score += GetRandomScore();
                presence.Score = mockUser.score;
                // HP is forced to 0 and alive is cleared, so the user is removed after dispatch.
                presence.TrainHP = 0;
                mockUser.alive = false;
            }
            else if (Random.value < leaveChance)
            {
                presence.Event = PubSubPresence.PresenceEvent.Leave;
                // The user stays in the list and rejoins when picked again.
                mockUser.active = false;
            }
            else // send "battle" event
            {
                // Alternates between BattleStart and BattleEnd. Score added on BattleStart is kept
                // on the user but is not put in the presence.
                if (mockUser.inBattle)
                {
                    presence.Event = PubSubPresence.PresenceEvent.BattleEnd;
                    mockUser.score += GetRandomScore();
                    presence.Score = mockUser.score;

                    mockUser.inBattle = false;
                    mockUser.distance++;
                }
                else
                {
                    presence.Event = PubSubPresence.PresenceEvent.BattleStart;
                    mockUser.score += GetRandomScore();
                    mockUser.inBattle = true;
                }
            }

            DispatchPresenceEvent(presence);

            // The same presence object is sent a second time, now as a victorious GameOver. For
            // example, the eighth BattleEnd raises distance to 8 and triggers this.
            if (mockUser.distance >= MAX_DISTANCE)
            {
                presence.Event = PubSubPresence.PresenceEvent.GameOver;
                mockUser.score += GetRandomScore();
                presence.Score = mockUser.score;
                presence.IsVictorious = true;

                DispatchPresenceEvent(presence);
                mockUser.alive = false;
            }

            if (!mockUser.alive)
            {
                mockUsers.Remove(mockUser);
            }

            yield return CoreUtil.WaitForSecondsOrBreak(secondsBetweenEvents);
        }
    }

    private void DispatchPresenceEvent(PubSubPresence presence)
    {
        Log.Verbose(LogGroups.Pubsub,
            $"Mock pubSub presence dispatch: {presence.GetPlayerName()} - {presence.Event} - {presence.BattleIndex} - {presence.Score}");
        pubSubManager.PresenceChangedSignal.Dispatch(presence);
    }

    private int GetRandomScore()
    {
        // Integer division then multiplying by 10 rounds down to a multiple of ten. For example,
        // 157 becomes 150.
        return RandomManager.Range(100, 200, RngId.PubSub) / 10 * 10;
    }

    private int GetRandomHealth(int maxHealth)
    {
        // A new value is drawn for every event. Only GameOver sets HP to 0.
        return RandomManager.Range(1, maxHealth, RngId.PubSub);
    }

    /// <summary>
    /// Mutable state for one simulated player, kept across picks.
    /// </summary>
    private sealed class MockUser
    {
        public string name;
        public int distance;
        public bool inBattle;
        public bool active;
        public int score;
        public bool alive = true;
        /// <summary>
        /// Always a multiple of 5. For example, a draw of 8 gives 40.
        /// </summary>
        public int maxHealth = RandomManager.Range(6, 12, RngId.PubSub) * 5;
        public int branch = RandomManager.Range(0, 2, RngId.PubSub);
    }
}
