using System.IO;
using System.Linq;
using Galaxy.Api;
using LansaLix;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Job 1: the boot, AppManager's Awake and Start with the managers of the first scene.</summary>
    public class Job01_Boot : GameTest
    {
        [Fact]
        public void BootSignsInReadsTheConfigAndReceivesStartUpData()
        {
            bool startUpDataReceived = false;
            System.Action received = () => startUpDataReceived = true;
            AppManager.StartUpDataReceivedSignal.AddListener(received);
            try
            {
                Boot();
                Booted(() => startUpDataReceived);
            }
            finally
            {
                AppManager.StartUpDataReceivedSignal.RemoveListener(received);
            }
        }

        private void Booted(System.Func<bool> startUpDataReceived)
        {

            // Build number and environment config come from the data folder the start filled.
            Assert.Equal(File.ReadAllText(Path.Combine(Application.dataPath, "Resources", "build_number.txt")), AppManager.BuildNumber);
            Assert.Equal(BackendStandIn.ApiRoot, AppManager.EnvironmentConfig.ApiRoot);
            Assert.Equal(BackendStandIn.AnalyticsApiKey, AppManager.EnvironmentConfig.PostHogApiKey);
            Assert.Equal(EnvironmentConfig.NetworkEnvironment.Development, AppManager.EnvironmentConfig.Environment);

            // The platform services are GOG's, signed in to the Galaxy stand-in, with the save folder in persistent data.
            GogClientHades gog = Assert.IsType<GogClientHades>(AppManager.PlatformServices);
            Assert.True(GalaxyInstance.User().SignedIn());
            string playerId = "GOG-" + GalaxyStandIn.LocalUserId.ToUint64();
            Assert.Equal(playerId, gog.GetPlayerUniquePlatformID());
            Assert.Equal(Application.persistentDataPath, gog.SaveDir.GetRootDirectory());
            Assert.Contains(playerId, File.ReadAllText(Path.Combine(gog.SaveDir.GetUserIdFileDirectory(), GogClientHades.GOG_USERID_FILENAME)));

            // AnalyticsManager, wired through DepInjector, logs in and sends the GameBoot event; AppManager then gets
            // the start-up data with the token.
            Assert.True(WaitFor(startUpDataReceived), "no start-up data");
            Assert.NotNull(AppManager.StartUpData);
            Assert.Contains(BackendStandIn.Sessions, s => s.Token == HadesNetworkCaller.AuthorizationToken && s.PlatformUserId == playerId);
            Assert.Contains(BackendStandIn.Requests, r => r.Method == "GET" && r.Path == "/api/v1/start" && r.Status == 200 && r.PlatformUserId == playerId);
            BackendStandIn.AnalyticsEvent boot = Assert.Single(BackendStandIn.AnalyticsEvents, e => e.Name == "GameBoot");
            Assert.Equal(playerId, boot.DistinctId);
            Assert.Contains("\"Platform\":\"GOG\"", boot.Json);
        }

        /// <summary>A second AppManager (a scene that holds one too) destroys itself and changes nothing.</summary>
        [Fact]
        public void ASecondAppManagerDestroysItself()
        {
            Boot();
            IPlatformServices services = AppManager.PlatformServices;

            var second = new GameObject("AppManager 2");
            second.AddComponent<AppManager>();
            Frames(1);

            Assert.True(second == null);
            Assert.Same(services, AppManager.PlatformServices);
            Assert.Single(Object.FindObjectsOfType<GogClientHades>());
        }

        /// <summary>
        /// EnvironmentConfig.json: a missing file gives the defaults; the environment changes only for the exact name
        /// of a member, anything else leaves Development.
        /// </summary>
        [Fact]
        public void EnvironmentIsTakenOnlyFromAMemberName()
        {
            string path = Path.Combine(DataFolder, "config.json");
            EnvironmentConfig missing = EnvironmentConfig.LoadFromFile(path);
            Assert.Equal(EnvironmentConfig.NetworkEnvironment.Development, missing.Environment);
            Assert.Null(missing.ApiRoot);

            var cases = new (string value, EnvironmentConfig.NetworkEnvironment expected)[]
            {
                ("Production", EnvironmentConfig.NetworkEnvironment.Production),
                ("PublicTest", EnvironmentConfig.NetworkEnvironment.PublicTest),
                ("production", EnvironmentConfig.NetworkEnvironment.Development),
                ("Live", EnvironmentConfig.NetworkEnvironment.Development),
                ("3", EnvironmentConfig.NetworkEnvironment.Development),
                ("42", EnvironmentConfig.NetworkEnvironment.Development),
                ("", EnvironmentConfig.NetworkEnvironment.Development),
            };
            foreach (var c in cases)
            {
                File.WriteAllText(path, "{\"apiRoot\":\"root\",\"environment\":\"" + c.value + "\"}");
                EnvironmentConfig config = EnvironmentConfig.LoadFromFile(path);
                Assert.True(c.expected == config.Environment, "\"" + c.value + "\" gave " + config.Environment);
                Assert.Equal("root", config.ApiRoot);
            }
        }
    }
}
