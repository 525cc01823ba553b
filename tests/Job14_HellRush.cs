using System;
using System.Collections.Generic;
using System.Linq;
using LansaLix;
using LansaLix.Networking;
using PubNubAPI;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Job 14, Hell Rush: matchmaking through HadesNetworkCaller to the backend stand-in, the battle's pub/sub channel
    /// and presence (PubSubManager on the PubNub in-process replacement) and the round timer of BattleModeManager, as
    /// GameStateManager.SetBattleChallenge and SetupPubSub join them. The other players are PubNub clients of the test.
    /// </summary>
    public class Job14_HellRush : GameTest
    {
        /// <summary>Another player on the channel: its own PubNub client, recording the presence events it hears.</summary>
        private sealed class Player
        {
            public readonly PubNub Client;
            public readonly string Id;
            public readonly List<PNPresenceEventResult> Heard = new List<PNPresenceEventResult>();
            private readonly string _channel;

            public Player(string id, string channel)
            {
                Id = id;
                _channel = channel;
                Client = new PubNub(new PNConfiguration { PublishKey = "pub", SubscribeKey = "sub", UUID = id }, new GameObject(id));
                Client.SubscribeCallback += (sender, e) =>
                {
                    var args = (SubscribeEventEventArgs)e;
                    if (args.PresenceEventResult != null)
                    {
                        Heard.Add(args.PresenceEventResult);
                    }
                };
                Client.Subscribe().Channels(new List<string> { channel }).WithPresence().Execute();
            }

            /// <summary>The presence state the game sets (PubSubManager.SetPresenceState), name encoded as the game does.</summary>
            public void SetState(string presenceEvent, int battleIndex, int score = 0, string name = null)
            {
                string encoded = string.Join(".", System.Text.Encoding.UTF8.GetBytes(name ?? Id));
                Client.SetPresenceState().Channels(new List<string> { _channel }).UUID(Id).State(new Dictionary<string, object>
                {
                    { "event", presenceEvent }, { "battleIndex", battleIndex }, { "name", encoded }, { "playerId", Id },
                    { "runId", "run-" + Id }, { "trainHP", 90 }, { "maxTrainHP", 100 }, { "score", score }, { "currentBranch", 0 },
                    { "isAbandonNonCombat", "False" }, { "isVictorious", "False" },
                }).Async((result, status) => { });
            }

            public void Leave()
            {
                Client.Unsubscribe().Channels(new List<string> { _channel }).Async((result, status) => { });
            }
        }

        private static (T value, NetworkErrorInformation? error) Call<T>(Action<Action<T>, Action<NetworkErrorInformation>> request)
        {
            bool done = false;
            T value = default(T);
            NetworkErrorInformation? error = null;
            request(v => { value = v; done = true; }, e => { error = e; done = true; });
            Assert.True(WaitFor(() => done), "no reply");
            return (value, error);
        }

        /// <summary>Boots with the pub/sub keys a deployed EnvironmentConfig.json holds.</summary>
        private static PubSubManager BootForHellRush()
        {
            PubNubHub.Reset();
            Assert.True(WaitFor(() => !string.IsNullOrEmpty(HadesNetworkCaller.AuthorizationToken)), "no backend session");
            AssetFields.Set(AppManager.EnvironmentConfig, "pubSubPublishKey", "pub-key");
            AssetFields.Set(AppManager.EnvironmentConfig, "pubSubSubscribeKey", "sub-key");
            return Find<PubSubManager>();
        }

        private static void Join(PubSubManager pubsub, string channel)
        {
            pubsub.ResetPresenceLeaderboard();
            pubsub.Subscribe(new PubSubManager.PubSubJoinData { ChannelName = channel, PresenceTimeout = 120, PresenceInterval = 30 });
            Assert.True(WaitFor(() => pubsub.Subscribed), "not subscribed");
        }

        [Fact]
        public void MatchmadeBattleJoinsItsChannelSeesRivalsAndTimesTheFirstRound()
        {
            Boot();
            PubSubManager pubsub = BootForHellRush();
            SaveManager saveManager = Find<SaveManager>();
            string me = saveManager.GetAnalyticsUserId();
            BackendStandIn.SeedChallenge(BackendStandIn.SeedKind.Battle, "{\"startingConditions\":{\"ascensionLevel\":2}}");

            var start = new BattleStartData();
            start.Initialize(saveManager.GetBalanceData());
            var battle = Call<ChallengeData>((ok, fail) => HadesNetworkCaller.JoinBattleChallenge(start, ok, fail, forceRequest: true));
            Assert.Null(battle.error);
            StartingConditions conditions = battle.value.GetStartingConditions();
            Assert.True(conditions.IsBattleMode);
            string channel = battle.value.GetPubSubChannel();
            Assert.False(string.IsNullOrEmpty(channel));

            // A rival is already waiting in the lobby when the player joins.
            var rival = new Player("rival", channel);
            rival.SetState("BattleStart", 0, name: "Rival");
            Frames(2);

            // GameStateManager.SetBattleChallenge: a fresh Hell Rush save (the clans the challenge names are content, not
            // made here), the round timer synced to the battle's start, then SetupPubSub joins the battle's channel.
            AssetFields.FreshRunSave(saveManager, RunType.Matchmaker, battle.value.GetSharecodeOrID());
            BattleModeManager battleMode = Find<BattleModeManager>();
            battleMode.ResetBattleMode(conditions.BattleModeTimerScalar);
            battleMode.SyncBattleModeTimer(conditions.BattleModeStartTime);
            Join(pubsub, channel);

            Assert.True(WaitFor(() => pubsub.PresenceLeaderboard.PlayerExists("rival")), "rival not seen");
            PubSubPresence seen = pubsub.PresenceLeaderboard.GetPlayerPresences()["rival"].Presence;
            Assert.Equal("Rival", seen.GetPlayerName(false));
            Assert.Equal(PubSubPresence.PresenceEvent.BattleStart, seen.Event);
            Assert.Equal(90, seen.TrainHP);

            // The first round's timer runs to the battle's start time from the server, once subscribed.
            Assert.True(WaitFor(() => battleMode.BattleModeLevelIndex == 0), "round timer not started");
            Frames(2);
            Assert.InRange(battleMode.BattleModeTimeLeft.TotalSeconds, 150, 181);

            // The player's own presence is on the leaderboard and reaches the rival.
            pubsub.UpdatePresence(new PubSubPresence { Event = PubSubPresence.PresenceEvent.BattleStart, BattleIndex = 0, TrainHP = 70, MaxTrainHP = 100 });
            Assert.True(pubsub.PresenceLeaderboard.PlayerExists(me));
            Assert.True(WaitFor(() => rival.Heard.Any(p => p.Event == "state-change" && p.UUID == me)), "rival did not hear the player");
            Assert.Equal(new[] { "rival", me }, PubNubHub.GetOccupants(channel).ToArray());
        }

        /// <summary>
        /// Presence join and leave before the run has started: a player who sets a battle state joins the leaderboard,
        /// a state with no known event is ignored, a stale presence (an earlier battle) does not replace a later one,
        /// and a player who leaves the channel or whose game is over is removed.
        /// </summary>
        [Fact]
        public void PresenceJoinAndLeave()
        {
            Boot();
            PubSubManager pubsub = BootForHellRush();
            const string channel = "battle-presence";
            AssetFields.FreshRunSave(Find<SaveManager>(), RunType.Matchmaker, "presence-battle");
            Join(pubsub, channel);
            PresenceLeaderboard board = pubsub.PresenceLeaderboard;

            var ada = new Player("ada", channel);
            var bo = new Player("bo", channel);
            var cy = new Player("cy", channel);
            ada.SetState("BattleStart", 0);
            bo.SetState("Dancing", 0);
            cy.SetState("BattleEnd", 0, score: 15);
            Assert.True(WaitFor(() => board.PlayerExists("ada") && board.PlayerExists("cy")), "players not joined");
            Frames(5);
            Assert.False(board.PlayerExists("bo"));

            ada.SetState("BattleEnd", 1, score: 40);
            Assert.True(WaitFor(() => board.GetPlayerPresences()["ada"].Presence.BattleIndex == 1));
            ada.SetState("BattleStart", 0, score: 10);
            Frames(5);
            PubSubPresence adaNow = board.GetPlayerPresences()["ada"].Presence;
            Assert.Equal(PubSubPresence.PresenceEvent.BattleEnd, adaNow.Event);
            Assert.Equal(1, adaNow.BattleIndex);
            Assert.Equal(40, adaNow.Score);

            ada.Leave();
            cy.SetState("GameOver", 1, score: 20);
            Assert.True(WaitFor(() => !board.PlayerExists("ada") && !board.PlayerExists("cy")), "players not removed");
            Assert.Equal(0, board.GetTotalPlayerCount());
        }
    }
}
