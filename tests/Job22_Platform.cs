using System.Collections.Generic;
using System.IO;
using Galaxy.Api;
using I2.Loc;
using LansaLix;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Job 22, platform services: the GOG sign-in gives the player their identity, achievements and rich presence reach
    /// Galaxy and Discord; the rules under it (DLC ownership, the platform's achievement keys, unlocks kept until a
    /// platform listens).
    /// </summary>
    public class Job22_Platform : GameTest
    {
        public Job22_Platform()
        {
            GalaxyStandIn.Reset();
        }

        public override void Dispose()
        {
            base.Dispose();
            GalaxyStandIn.Reset();
            LocKit.Clear();
        }

        private static GogClientHades SignedIn()
        {
            var gog = (GogClientHades)AppManager.PlatformServices;
            Assert.True(EngineLoopWait(() => gog.PlatformIsInitialized()), "GOG sign-in did not finish");
            return gog;
        }

        private static bool EngineLoopWait(System.Func<bool> condition)
        {
            // RunUntil's bool result says whether the condition came true within the 5f limit;
            // callers assert on it.
            return UnityEngine.StandIn.EngineLoop.RunUntil(condition, 5f);
        }

        [Fact]
        public void SigningInGivesTheIdentityAndAchievementsAndPresenceReachTheServices()
        {
            // One English source with the presence terms; the one-line term's {0} and {1} take the
            // state and details, giving "In the menus - Getting ready" below.
            LanguageSourceData main = LocKit.Reset(("English", "en", 0));
            LocKit.Term(main, "Presence_OneLine", "{0} - {1}");
            LocKit.Term(main, "Presence_Menu", "In the menus");
            LocKit.Term(main, "Presence_MenuDetails", "Getting ready");
            Boot();
            GogClientHades gog = SignedIn();

            // The platform ID is "GOG-" followed by the Galaxy user's 64-bit number.
            string id = "GOG-" + GalaxyStandIn.LocalUserId.ToUint64();
            Assert.Equal(id, gog.GetPlayerUniquePlatformID());
            Assert.Equal(GalaxyStandIn.LocalPersonaName, gog.GetPlayerDisplayName());
            Assert.True(gog.SupportsFeature(PlatformFeature.Friends));
            // The sign-in is remembered for later signed-out sessions.
            JObject stored = JObject.Parse(File.ReadAllText(Path.Combine(gog.SaveDir.GetUserIdFileDirectory(), GogClientHades.GOG_USERID_FILENAME)));
            Assert.Equal(id, (string)stored["lastKnownGogID"]);

            Find<AchievementManager>().UnlockAchievement(AchievementManager.Achievement.BotherMerchant);
            // With no platform keys set, the achievement's enum name is the key Galaxy stores.
            Assert.Contains("BotherMerchant", GalaxyStandIn.StoredAchievements);

            var go = new GameObject("RichPresenceManager");
            // Inactive while the component is added, so it does not start until its private fields
            // are set; SetActive(true) then starts it with the no-run state.
            go.SetActive(false);
            RichPresenceManager presence = go.AddComponent<RichPresenceManager>();
            var noRun = new RichPresenceManager.StateData();
            UiKit.Set(noRun, "state", RichPresenceManager.RichPresenceState.NoRun);
            UiKit.Set(noRun, "stateDescriptionKey", "Presence_Menu");
            UiKit.Set(noRun, "detailsDescriptionKey", "Presence_MenuDetails");
            UiKit.Set(noRun, "useLevelLocationGraphic", false);
            UiKit.Set(presence, "_stateData", new List<RichPresenceManager.StateData> { noRun });
            UiKit.Set(presence, "oneLineDescriptionKey", "Presence_OneLine");
            go.SetActive(true);
            // Two frames let the manager publish; the one-line status comes from the format term,
            // while Discord gets state and details separately.
            Frames(2);

            Assert.Equal("In the menus - Getting ready", GalaxyStandIn.RichPresence["status"]);
            Assert.Equal("In the menus", DiscordRpc.RecordedPresence.state);
            Assert.Equal("Getting ready", DiscordRpc.RecordedPresence.details);
            Assert.Equal("mainimage", DiscordRpc.RecordedPresence.largeImageKey);
            Assert.True(DiscordRpc.RecordedPresence.startTimestamp > 0);

            // The DLC is not owned unless Galaxy says it is installed.
            Assert.False(gog.IsDlcInstalled(DLC.Hellforged));
            // SaveManager's answer matches the platform's, while DLC.None counts as owned.
            Assert.False(Find<SaveManager>().IsDlcInstalled(DLC.Hellforged));
            Assert.True(Find<SaveManager>().IsDlcInstalled(DLC.None));
        }

        [Fact]
        public void TheDlcIsOwnedOnlyWhenGalaxySaysItIsInstalled()
        {
            // Another product installed does not make the game's DLC owned.
            GalaxyStandIn.SetDlcInstalledForTest(1365071866UL, true);
            Boot();
            SignedIn();
            Assert.False(Find<SaveManager>().IsDlcInstalled(DLC.Hellforged));

            EngineLoopReset();
            GalaxyStandIn.SetDlcInstalledForTest(1365071865UL, true);
            Boot();
            GogClientHades gog = SignedIn();
            Assert.True(gog.IsDlcInstalled(DLC.Hellforged));
            Assert.True(Find<SaveManager>().IsDlcInstalled(DLC.Hellforged));
        }

        private static void EngineLoopReset()
        {
            UnityEngine.StandIn.EngineLoop.Reset();
            BackendStandIn.Stop();
            GalaxyStandIn.Reset();
        }

        [Fact]
        public void AchievementsGoOutUnderThePlatformsKeysAndWaitForAPlatform()
        {
            Boot();
            GogClientHades gog = SignedIn();
            AchievementManager achievements = Find<AchievementManager>();
            // Three entries: the null one is passed over, the empty key falls back to the enum
            // name, and the set key replaces the name, so BotherMerchant goes out as ACH_MERCHANT.
            UiKit.Set(achievements, "platformKeys", new List<AchievementManager.AchievementPlatformKey>
            {
                null,
                new AchievementManager.AchievementPlatformKey { achievement = AchievementManager.Achievement.WinWithoutRelics, sKey = "" },
                new AchievementManager.AchievementPlatformKey { achievement = AchievementManager.Achievement.BotherMerchant, sKey = "ACH_MERCHANT" },
            });

            achievements.UnlockAchievement(AchievementManager.Achievement.BotherMerchant);
            achievements.UnlockAchievement(AchievementManager.Achievement.WinWithoutRelics);
            // Sorted ordinally so the check does not depend on the order the unlocks were sent.
            Assert.Equal(new[] { "ACH_MERCHANT", "WinWithoutRelics" }, Sorted(GalaxyStandIn.StoredAchievements));

            // With no platform listening the unlock waits, and it goes out once the platform is back.
            GalaxyStandIn.StoredAchievements.Clear();
            // With the GOG provider removed no platform listens, so the unlock is held; adding the
            // provider back sends it at once, with no frames in between.
            DepInjector.RemoveProvider(gog);
            achievements.UnlockAchievement(AchievementManager.Achievement.BotherMerchant);
            Assert.Empty(GalaxyStandIn.StoredAchievements);
            DepInjector.AddProvider(gog);
            Assert.Equal(new[] { "ACH_MERCHANT" }, Sorted(GalaxyStandIn.StoredAchievements));
        }

        private static string[] Sorted(IEnumerable<string> values)
        {
            var list = new List<string>(values);
            list.Sort(System.StringComparer.Ordinal);
            return list.ToArray();
        }
    }
}
