/*
 * Checks two mod UI pieces, with the screens and rows built by UiKit. On GOG, which offers no mod
 * services, showing the mod settings screen leaves it inactive and plays the cancel sound. A
 * single ModEntry row is refilled with five data cases. Each case is checked for its title, which
 * root is shown, its background colour and its non-cosmetic flag. The row is then toggled through
 * screen input, and its signal reports the mod and its new state.
 */
using System.Collections.Generic;
using I2.Loc;
using LansaLix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Job 23, mods: the mod settings screen works only on a platform with mod services (GOG has none, so it closes);
    /// each mod's row shows whether it can be toggled and reports the toggle.
    /// </summary>
    public class Job23_Mods : GameTest
    {
        public override void Dispose()
        {
            base.Dispose();
            LocKit.Clear();
        }

        [Fact]
        public void TheModSettingsCloseOnAPlatformWithoutModServices()
        {
            Boot();
            UiKit.GiveAudioContent();
            Assert.False(AppManager.PlatformServices is IModServices);
            Assert.False(AppManager.PlatformServices.IsModSupportEnabled());
            ScreenManager screens = Find<ScreenManager>();
            // Marked inactive before the screen is built, so the state read at the end comes from
            // ShowScreen and what the screen did with it.
            screens.SetScreenActive(ScreenName.ModSettings, false);
            ModSettingsScreen modSettings = UiKit.Build<ModSettingsScreen>("ModSettingsScreen");
            modSettings.gameObject.SetActive(true);
            Frames(2);
            var sounds = new List<string>();
            System.Action<string> played = sounds.Add;
            // Collects every sound effect requested while the screen is shown; the listener is
            // removed in finally so it cannot leak into other tests.
            SoundManager.PlaySfxSignal.AddListener(played);
            try
            {
                screens.ShowScreen(ScreenName.ModSettings);
                Frames(2);
            }
            finally
            {
                SoundManager.PlaySfxSignal.RemoveListener(played);
            }
            Assert.False(screens.GetScreenActive(ScreenName.ModSettings));
            Assert.False(modSettings.gameObject.activeSelf);
            Assert.Contains("UI_Cancel", sounds);
        }

        [Fact]
        public void AModsRowShowsWhetherItCanBeToggledAndReportsTheToggle()
        {
            // The error term titles a row whose mod is null; the prerequisite term is appended to
            // the mod loader's title.
            LanguageSourceData main = LocKit.Reset(("English", "en", 0));
            LocKit.Term(main, "Mods_Error", "Unknown mod");
            LocKit.Term(main, "Mods_Required", "(required)");
            ModEntry entry = UiKit.Build<ModEntry>("ModEntry");
            UiKit.Set(entry, "errorKey", "Mods_Error");
            UiKit.Set(entry, "prerequisiteInfoKey", "Mods_Required");
            ColorSwapper background = UiKit.Get<ColorSwapper>(entry, "bgColorSwapper");
            // An Image gives the swapper something to colour; three distinct colours let each
            // case's chosen index be read back from the image.
            Image backgroundImage = background.gameObject.AddComponent<Image>();
            UiKit.Set(background, "_colors", new List<Color> { Color.white, Color.gray, Color.yellow });
            entry.gameObject.SetActive(true);
            Frames(1);

            TMP_Text title = UiKit.Get<TMP_Text>(entry, "titleLabel");
            GameObject locked = UiKit.Get<GameObject>(entry, "lockedRoot");
            GameObject error = UiKit.Get<GameObject>(entry, "errorRoot");
            GameObject toggleRoot = UiKit.Get<GameObject>(entry, "toggleButtonRoot");
            GameObject nonCosmetic = UiKit.Get<GameObject>(entry, "noncosmeticFlag");
            var loader = new ModDefinition { ModName = "Mod Loader", CosmeticOnly = true, Enabled = false };
            var hats = new ModDefinition { ModName = "Hats", CosmeticOnly = true, Enabled = true };
            var rules = new ModDefinition { ModName = "Harder Rules", CosmeticOnly = false, Enabled = false };
            var gone = new ModDefinition { ModName = "Gone", CosmeticOnly = true, ModFileState = ModFileState.Missing };

            // Rows cover the loader, an enabled cosmetic mod, a game-changing mod with the loader
            // off (locked), a missing file and a null mod (both errors); only the game-changing
            // mod is flagged.
            var cases = new[]
            {
                // (row, index, title, state shown, background, flagged as changing the game)
                (data: new ModEntry.Data { modDef = loader, isModLoaderDef = true }, index: 0, title: "Mod Loader (required)", state: "toggle", background: Color.yellow, flagged: false),
                (data: new ModEntry.Data { modDef = hats, enabled = true, modLoaderEnabled = true }, index: 1, title: "Hats", state: "toggle", background: Color.gray, flagged: false),
                (data: new ModEntry.Data { modDef = rules, modLoaderEnabled = false }, index: 2, title: "Harder Rules", state: "locked", background: Color.white, flagged: true),
                (data: new ModEntry.Data { modDef = gone, modLoaderEnabled = true }, index: 3, title: "Gone", state: "error", background: Color.gray, flagged: false),
                (data: new ModEntry.Data { modDef = null, modLoaderEnabled = true }, index: 4, title: "Unknown mod", state: "error", background: Color.white, flagged: false),
            };
            foreach (var c in cases)
            {
                // The same row object is reused for every case, so each Set must replace all state
                // left by the previous one.
                entry.Set(c.data, c.index);
                // The first active root in the order toggle, locked, error names the state; none
                // active gives "none".
                string state = toggleRoot.activeSelf ? "toggle" : locked.activeSelf ? "locked" : error.activeSelf ? "error" : "none";
                // Comparing one tuple reports all four values when any of them differs.
                Assert.Equal((c.title, c.state, c.background, c.flagged), (title.text, state, backgroundImage.color, nonCosmetic.activeSelf));
            }

            // Toggling a row reports the mod and its new state.
            entry.Set(new ModEntry.Data { modDef = hats, enabled = true, modLoaderEnabled = true }, 0);
            var toggles = new List<(ModDefinition, bool)>();
            entry.ModToggledSignal.AddListener((mod, on) => toggles.Add((mod, on)));
            var toggle = UiKit.Get<GameUISelectableToggle>(entry, "toggleButton");
            // Submit on the toggle is handled, turns the enabled Hats row off and reports (hats,
            // false).
            Assert.True(entry.ApplyScreenInput(toggle, InputManager.Controls.Submit));
            Assert.Equal(new[] { (hats, false) }, toggles.ToArray());
            Assert.False(toggle.isOn);
            entry.Set(null, 0);
            Assert.False(entry.gameObject.activeSelf);
        }
    }
}
