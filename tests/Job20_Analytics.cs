/*
 * Tests analytics in four ways: a full boot whose events are read back from BackendStandIn, a boot
 * with the config's analytics key emptied so the none provider is used, direct calls to Analytics
 * with a recording provider, and the PostHog event factory called on its own. CommonProps supplies
 * the run properties the run events read; Properties serializes an event with JsonUtility and
 * takes its properties object. Analytics is static, so the test that calls Init shuts it down
 * before and after.
 */
using System.Collections.Generic;
using System.Linq;
using LansaLix;
using LansaLix.Analytics;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Job 20: Analytics and AnalyticsManager sending events through AnalyticsProviderPostHog to the backend.</summary>
    public class Job20_Analytics : GameTest
    {
        /// <summary>
        /// EnabledDlcs holds a blank name, which the events are expected to drop; the backend test
        /// sees only Hellforged.
        /// </summary>
        private static AnalyticsProps CommonProps()
        {
            return new AnalyticsProps
            {
                { "RunID", new AnalyticsValueString("run-1") },
                { "RunType", new AnalyticsValueString("Class") },
                { "Class", new AnalyticsValueString("Hellhorned") },
                { "SubClass", new AnalyticsValueString("Awoken") },
                { "ClassLevel", new AnalyticsValueInt(3) },
                { "SubClassLevel", new AnalyticsValueInt(2) },
                { "ClassChampionId", new AnalyticsValueInt(1) },
                { "SubClassChampionId", new AnalyticsValueInt(0) },
                { "BattleIndex", new AnalyticsValueInt(4) },
                { "AscensionLevel", new AnalyticsValueInt(5) },
                { "EnabledDlcs", new AnalyticsValueList(new AnalyticsValue[] { new AnalyticsValueString("Hellforged"), new AnalyticsValueString(" ") }) },
            };
        }

        private static JObject Properties(IAnalyticsEvent e)
        {
            // JsonUtility serializes the event's fields; the cast gives null if the event has no
            // properties object.
            return (JObject)JObject.Parse(JsonUtility.ToJson(e))["properties"];
        }

        [Fact]
        public void ATrackedEventReachesTheBackendForTheSignedInPlayer()
        {
            Boot();
            // Waits for GameBoot so the provider is running before CardPick is tracked.
            Assert.True(WaitFor(() => BackendStandIn.AnalyticsEvents.Any(e => e.Name == "GameBoot")), "analytics did not start");

            AnalyticsProps props = CommonProps();
            props.Add("CardChosen", new AnalyticsValueString("Torch"));
            props.Add("Card1", new AnalyticsValueString("Torch"));
            props.Add("Card2", new AnalyticsValueString("Ember"));
            Analytics.Track("CardPick", props);

            Assert.True(WaitFor(() => BackendStandIn.AnalyticsEvents.Any(e => e.Name == "CardPick")), "CardPick did not arrive");
            BackendStandIn.AnalyticsEvent sent = BackendStandIn.AnalyticsEvents.Single(e => e.Name == "CardPick");
            // The event is sent under the platform's unique player ID.
            Assert.Equal(AppManager.PlatformServices.GetPlayerUniquePlatformID(), sent.DistinctId);
            JObject json = JObject.Parse(sent.Json);
            Assert.Equal(BackendStandIn.AnalyticsApiKey, (string)json["api_key"]);
            JObject p = (JObject)json["properties"];
            // GameVersion is not among the tracked props; the sent event gets it from
            // AppManager.BuildNumber.
            Assert.Equal(AppManager.BuildNumber, (string)p["GameVersion"]);
            Assert.Equal("Torch", (string)p["CardChosen"]);
            Assert.Equal("Ember", (string)p["Card2"]);
            Assert.Equal("run-1", (string)p["RunID"]);
            // ClassChampionId from the props arrives under the name ClassChampionIndex.
            Assert.Equal(1, (int)p["ClassChampionIndex"]);
            // The blank DLC name is dropped from the list.
            Assert.Equal(new[] { "Hellforged" }, p["EnabledDlcs"].ToObject<string[]>());
        }

        /// <summary>With no PostHog key in the environment config, analytics runs with the "none" provider: nothing is sent.</summary>
        [Fact]
        public void WithoutAnApiKeyNothingIsSent()
        {
            Boot(0);
            // Rewrites the config on disk with an empty analytics key and reloads it, so the empty
            // key is in place when analytics starts.
            string config = System.IO.Path.Combine(Application.streamingAssetsPath, "EnvironmentConfig.json");
            JObject json = JObject.Parse(System.IO.File.ReadAllText(config));
            json["postHogApiKey"] = "";
            System.IO.File.WriteAllText(config, json.ToString());
            AppManager.LoadEnvironmentConfig();

            // The player logs in (analytics starts just before).
            Assert.True(WaitFor(() => BackendStandIn.Sessions.Any(s => s.Token == HadesNetworkCaller.AuthorizationToken)), "no login");
            Frames(10);
            Analytics.Track("GameBoot", new AnalyticsProps { { "Platform", new AnalyticsValueString("GOG") } });
            Frames(10);

            Assert.True(Analytics.IsNone());
            Assert.DoesNotContain(BackendStandIn.Requests, r => r.Path.StartsWith("/capture"));
        }

        /// <summary>
        /// Records only event names and the super properties it is given; ThrowOnInit makes Init
        /// fail.
        /// </summary>
        private sealed class RecordingProvider : IAnalyticsProvider
        {
            public readonly List<string> Tracked = new List<string>();
            public AnalyticsProps Super;
            public bool ThrowOnInit;

            public void Init(IAnalyticsEventFactory analyticsEventFactory)
            {
                if (ThrowOnInit)
                {
                    throw new System.InvalidOperationException("no network");
                }
            }

            public void Shutdown() { }
            public void SetSuperProperties(AnalyticsProps properties) { Super = properties; }
            public AnalyticsProps GetSuperProperties() { return Super; }
            public void Track(string eventName, AnalyticsProps properties) { Tracked.Add(eventName); }
            public void Update() { }
        }

        /// <summary>
        /// Before Init, up to 20 events are kept and handed to the provider at Init, in order; later ones are skipped.
        /// A provider whose Init throws is replaced by the "none" provider.
        /// </summary>
        [Fact]
        public void EventsBeforeInitAreKeptUpToTwenty()
        {
            // With Analytics shut down, the tracks below go into the queue kept before Init.
            Analytics.Shutdown();
            for (int i = 0; i < 25; i++)
            {
                Analytics.Track("E" + i, new AnalyticsProps());
            }
            var provider = new RecordingProvider();
            var super = new AnalyticsProps { { "GameVersion", new AnalyticsValueString("7") } };
            Analytics.Init(provider, null, super);
            Analytics.Track("After", new AnalyticsProps());

            // E0 to E19 are delivered in order before After; E20 to E24 were dropped when the
            // queue was full.
            Assert.Equal(Enumerable.Range(0, 20).Select(i => "E" + i).Concat(new[] { "After" }), provider.Tracked);
            // The super properties reach the provider as the same instance.
            Assert.Same(super, provider.Super);
            Assert.False(Analytics.IsNone());

            Analytics.Shutdown();
            // The throw in Init leaves Analytics on the none provider instead of failing the call.
            Analytics.Init(new RecordingProvider { ThrowOnInit = true }, null, null);
            Assert.True(Analytics.IsNone());
            // Leaves Analytics shut down for the tests that follow.
            Analytics.Shutdown();
        }

        /// <summary>
        /// The PostHog factory makes only the events it knows (by exact name); GameBoot carries no run properties;
        /// offered cards are optional; blank names are dropped from lists.
        /// </summary>
        [Fact]
        public void TheFactoryMakesOnlyKnownEventsFromTheirProperties()
        {
            var factory = new AnalyticsEventFactoryPostHog();
            Assert.Null(factory.Generate("Unknown", CommonProps()));
            // Names match exactly: lowercase cardpick makes no event.
            Assert.Null(factory.Generate("cardpick", CommonProps()));

            JObject boot = Properties(factory.Generate("GameBoot", new AnalyticsProps { { "Platform", new AnalyticsValueString("GOG") } }));
            Assert.Equal("GOG", (string)boot["Platform"]);
            Assert.Null(boot["RunID"]);

            AnalyticsProps pick = CommonProps();
            pick.Add("CardChosen", new AnalyticsValueString("Torch"));
            JObject card = Properties(factory.Generate("CardPick", pick));
            Assert.Equal("Torch", (string)card["CardChosen"]);
            // An offered card not in the props becomes an empty string.
            Assert.Equal("", (string)card["Card1"]);

            AnalyticsProps start = CommonProps();
            // The empty and tab entries are dropped, so Covenants keeps C1 and C3 and Mutators
            // ends up empty.
            start.Add("Covenants", new AnalyticsValueList(new AnalyticsValue[] { new AnalyticsValueString("C1"), new AnalyticsValueString(""), new AnalyticsValueString("C3") }));
            start.Add("Mutators", new AnalyticsValueList(new AnalyticsValue[] { new AnalyticsValueString("\t") }));
            JObject run = Properties(factory.Generate("RunStart", start));
            Assert.Equal(new[] { "C1", "C3" }, run["Covenants"].ToObject<string[]>());
            Assert.Empty(run["Mutators"]);
            // The run properties from CommonProps are carried into RunStart.
            Assert.Equal(5, (int)run["AscensionLevel"]);
        }
    }
}
