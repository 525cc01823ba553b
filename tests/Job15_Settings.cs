/*
 * Tests that the game's settings are written to preference files and applied by the running
 * managers, plus the rules behind them, with helpers to build that setup. Most tests boot the
 * game, call UiKit.BootWithPreferences so a preferences manager exists and its file tasks can run,
 * change values through PreferencesManager or by driving screen buttons with ApplyScreenInput,
 * step frames, and then check engine state and the JSON written to disk. UiKit reaches serialized
 * fields by reflection, builds components wired the way a prefab would be, and adds the loading
 * screen, story, scoring and audio objects the boot lacks. Providers registers with DepInjector
 * and collects the providers it announces, which is how BootWithPreferences waits for the
 * preferences manager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using LansaLix;
using LansaLix.Audio;
using LansaLix.Loading;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Job 15, settings: the preferences the settings screens write are kept in the preference files and applied by the
    /// managers that listen to them; the rules under them (safe zone limits, the screen options offered on a monitor,
    /// custom accessibility colours, screen values out of range).
    /// </summary>
    public class Job15_Settings : GameTest
    {
        /// <summary>
        /// Teardown for every test in the class: base teardown runs first, then LocKit.Clear drops
        /// whatever localization setup a test made through LocKit.Reset or LocKit.Term.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            LocKit.Clear();
        }

        [Fact]
        public void SettingsAreKeptInThePreferenceFilesAndApplied()
        {
            Boot();
            // A truncated file does not parse: none of it is taken, the defaults are.
            ISaveDir dir = AppManager.PlatformServices.SaveDir;
            // File.WriteAllText does not create folders, so the preferences directory must exist
            // before the broken file is written, and before the boot below reads it.
            Directory.CreateDirectory(dir.GetPreferencesDirectory());
            // The JSON stops after "enableCameraShake": so the file fails to parse as a whole; the
            // checks below show that neither the 65 nor the 2 it held was used: scroll sensitivity
            // is 100 and game speed is Normal.
            File.WriteAllText(Path.Combine(dir.GetPreferencesDirectory(), "preferences.json"), "{\"scrollSensitivity\": 65, \"gameSpeed\": 2, \"enableCameraShake\": ");
            PreferencesManager prefs = UiKit.BootWithPreferences();
            Assert.Equal(100, prefs.ScrollSensitivity);
            Assert.Equal(SaveManager.GameSpeed.Normal, prefs.GameSpeedMode);
            GraphicsSettingsManager graphics = Find<GraphicsSettingsManager>();

            // Scroll sensitivity is kept as a whole number; the input manager gets it divided by
            // 100, so 250 becomes the 2.5 checked below.
            prefs.ScrollSensitivity = 250;
            prefs.GameSpeedMode = SaveManager.GameSpeed.Ultra;
            prefs.SafeZoneAdjustPct = 0.1f;
            // The resolution is created with fullScreen true, and FullScreen is set to false only
            // afterwards; the checks on the screen and on the local file expect false, so the
            // later setting is the one that must win.
            prefs.SetScreenResolutionButPreserveFullScreen(GraphicsSettingsManager.ResolutionSetting.Create(1600, 900, true));
            prefs.FullScreen = false;
            // Gives the graphics and input managers a few frames to react to the new values before
            // the engine state is read.
            Frames(5);

            // Applied: the input manager's scroll speed and the screen the graphics manager set.
            Assert.Equal(2.5f, InputManager.ScrollSensitivity);
            Assert.Equal(1600, Screen.width);
            Assert.Equal(900, Screen.height);
            Assert.False(Screen.fullScreen);
            // The graphics manager's own record of the screen has to agree with the engine's
            // Screen values, not just the display.
            Assert.Equal(1600, graphics.CurrentScreenSettings.resolution.width);

            // Kept: the per-player file and the machine's file hold the new values.
            Assert.True(WaitFor(() => !LoadingScreen.IsWorking()));
            // The values are split between two files: scroll sensitivity and game speed go to
            // preferences.json in the preferences directory, while the safe zone and screen
            // settings go to preferences-local.json in the local directory.
            JObject primary = JObject.Parse(File.ReadAllText(Path.Combine(dir.GetPreferencesDirectory(), "preferences.json")));
            JObject local = JObject.Parse(File.ReadAllText(Path.Combine(dir.GetPreferencesLocalDirectory(), "preferences-local.json")));
            Assert.Equal(250, (int)primary["scrollSensitivity"]);
            Assert.Equal((int)SaveManager.GameSpeed.Ultra, (int)primary["gameSpeed"]);
            // Compared to 4 decimal places because the float goes through JSON text and back.
            Assert.Equal(0.1f, (float)local["safeZoneAdjustPct"], 4);
            // Setting the safe zone also records that it has been set, which is a separate key in
            // the same file.
            Assert.True((bool)local["hasSafeZoneBeenSet"]);
            Assert.Equal(1600, (int)local["screenSettings"]["resolution"]["width"]);
            Assert.False((bool)local["screenSettings"]["resolution"]["fullScreen"]);
        }

        [Fact]
        public void TheSettingsScreensTogglesAreWrittenToThePreferences()
        {
            // Two languages are registered before boot; Dispose clears them after the test.
            LocKit.Reset(("English", "en", 0), ("French", "fr", 0));
            Boot();
            PreferencesManager prefs = UiKit.BootWithPreferences();
            ScreenManager screens = Find<ScreenManager>();
            CardStatistics statistics = UiKit.Build<CardStatistics>("CardStatistics");
            statistics.gameObject.SetActive(true);
            // The Settings screen is marked inactive before its object exists, so the ShowScreen
            // call below is what makes it active, and the check after Escape can see it go
            // inactive again.
            screens.SetScreenActive(ScreenName.Settings, false);
            SettingsScreen settings = UiKit.Build<SettingsScreen>("SettingsScreen");
            PauseDialog pause = UiKit.Get<PauseDialog>(settings, "pauseDialog");
            SettingsDialog dialog = UiKit.Get<SettingsDialog>(settings, "settingsDialog");
            // The screen opens with its pause dialog.
            UiKit.Set(settings, "screenTransition", pause);
            settings.gameObject.SetActive(true);
            Frames(2);
            // An empty control mapping: the calls below pass the selected button directly, so no
            // raw input data is needed.
            var none = new CoreInputControlMapping();

            // From the pause dialog to the settings, a toggle, and back out to the pause dialog.
            screens.ShowScreen(ScreenName.Settings);
            Assert.True(pause.Active);
            // ApplyScreenInput returns true when the screen handled the input; each step is
            // checked so an ignored press fails right there and not at a later state check.
            Assert.True(settings.ApplyScreenInput(none, UiKit.Get<GameUISelectableButton>(pause, "settingsButton"), InputManager.Controls.Submit));
            Assert.True(dialog.Active);
            Assert.False(prefs.BattlePreviewEnabled);
            Assert.True(settings.ApplyScreenInput(none, UiKit.Get<GameUISelectableToggle>(dialog, "previewToggle"), InputManager.Controls.Submit));
            Assert.True(prefs.BattlePreviewEnabled);
            // Cancel with nothing selected leaves the settings dialog and returns to the pause
            // dialog, and the Settings screen as a whole stays active.
            Assert.True(settings.ApplyScreenInput(none, null, InputManager.Controls.Cancel));
            Assert.False(dialog.Active);
            Assert.True(pause.Active);
            Assert.True(screens.GetScreenActive(ScreenName.Settings));

            // Shown on its own (as the main menu does), backing out closes the whole screen.
            settings.ShowSettingsOnly();
            Assert.True(settings.ApplyScreenInput(none, UiKit.Get<GameUISelectableToggle>(dialog, "cameraShakeToggle"), InputManager.Controls.Submit));
            Assert.False(prefs.CameraShakeEnabled);
            Assert.True(settings.ApplyScreenInput(none, null, InputManager.Controls.Escape));
            Assert.False(screens.GetScreenActive(ScreenName.Settings));

            // Files are read only once the loading screen is idle, because the preference file is
            // written as one of its tasks.
            Assert.True(WaitFor(() => !LoadingScreen.IsWorking()));
            JObject primary = JObject.Parse(File.ReadAllText(Path.Combine(AppManager.PlatformServices.SaveDir.GetPreferencesDirectory(), "preferences.json")));
            Assert.True((bool)primary["battlePreviewEnabled"]);
            Assert.False((bool)primary["enableCameraShake"]);
        }

        [Fact]
        public void SafeZoneMovesOnlyWhileHeldAndStaysWithinItsLimits()
        {
            // No Boot: the helper is a plain object, advanced here by stepping the engine clock
            // and calling Update directly.
            var helper = new SafeZoneAdjustScreen.Helper();
            var press = new CoreInputControlMapping { gestureID = InputGesture.Pressed };
            var release = new CoreInputControlMapping { gestureID = InputGesture.Released };

            // (start, control held, seconds held in frames of 0.1 s, expected): 0.04 a second, each frame counted
            // at most 0.033 s, kept between 0 and 0.15.
            var cases = new[]
            {
                (start: 0.05f, control: InputManager.Controls.SafeZoneIncr, frames: 3, expected: 0.05f + 3 * 0.033f * 0.04f),
                (start: 0.149f, control: InputManager.Controls.SafeZoneIncr, frames: 10, expected: 0.15f),
                (start: 0.001f, control: InputManager.Controls.SafeZoneDecr, frames: 10, expected: 0f),
            };
            foreach (var c in cases)
            {
                helper.Initialize(c.start);
                // A press of a safe zone control is handled and starts the movement; the value
                // changes only across the Update calls that follow.
                Assert.True(helper.ApplyScreenInput(press, null, c.control));
                for (int i = 0; i < c.frames; i++)
                {
                    EngineLoop.Step(0.1f);
                    helper.Update();
                }
                Assert.Equal(c.expected, helper.GetSafeZoneAdjustPct(), 5);

                // Released: the value stays where it got to.
                helper.ApplyScreenInput(release, null, c.control);
                EngineLoop.Step(0.1f);
                helper.Update();
                Assert.Equal(c.expected, helper.GetSafeZoneAdjustPct(), 5);
            }
            // Controls other than the two safe zone ones are not handled, so ApplyScreenInput
            // returns false.
            Assert.False(helper.ApplyScreenInput(press, null, InputManager.Controls.Submit));
        }

        [Fact]
        public void ScreenOptionsFollowTheMonitor()
        {
            Boot();
            GraphicsSettingsManager graphics = Find<GraphicsSettingsManager>();

            // The stand-in's monitor is 1920x1080 at 60 Hz: only its 16:9 modes, smallest first (1366x768 is not
            // exactly 16:9), and the special rates below 60.
            Assert.Equal(new[] { "1280 x 720", "1600 x 900", "1920 x 1080" }, graphics.SupportedResolutions.ConvertAll(r => r.ToString()).ToArray());
            // The monitor's 60 Hz comes first, followed by the lower rates 30 and 20.
            Assert.Equal(new[] { 60, 30, 20 }, graphics.TargetFramerates);

            // Leaving full screen shrinks 1920x1080 to the largest size that fits in 80% of the monitor;
            // going back to full screen picks the largest full-screen size.
            Assert.True(graphics.CurrentScreenSettings.resolution.fullScreen);
            // 80% of 1920x1080 is 1536x864. 1600x900 is larger than that, so 1280x720 is the
            // largest supported size that fits, and it comes back windowed.
            GraphicsSettingsManager.ResolutionSetting windowed = graphics.GetToggledFullscreenResolution(false);
            Assert.Equal("1280 x 720", windowed.ToString());
            Assert.False(windowed.fullScreen);
        }

        [Fact]
        public void CustomAccessibilityColorsAreCleanedOrFallBackToTheGameColor()
        {
            Boot();
            var colors = ScriptableObject.CreateInstance<ColorDisplayData>();
            var entries = new ColorDisplayData.ColorDictionary();
            // Only Positive is defined: it can be remapped and defaults to blue, which is the
            // colour any unusable custom text falls back to.
            entries.Add(ColorDisplayData.ColorType.Positive, new ColorDisplayData.ColorEntry { isRemappable = true, defaultColor = Color.blue });
            UiKit.Set(colors, "colorDictionary", entries);
            PreferencesManager prefs = Find<PreferencesManager>();
            // The colour data is put on the preferences manager before BootWithPreferences so that
            // loading picks it up.
            UiKit.Set(prefs, "colorDisplayData", colors);
            UiKit.BootWithPreferences();
            prefs.ColorblindMode = PreferencesManager.AccessibilityColorMode.Custom;

            // The same AccessibilityColors object is used for every case; each case overwrites its
            // positiveColor text and then asks again, so GetColor is expected to read the current
            // text.
            PreferencesManager.AccessibilityColors custom = prefs.GetAccessibilityColors();
            var cases = new[]
            {
                (text: " 12-ab-34", expected: new Color(0x12 / 255f, 0xab / 255f, 0x34 / 255f, 1f)),
                (text: "##FF0000", expected: Color.red),
                (text: "", expected: Color.blue),
                (text: "#12345", expected: Color.blue),
            };
            foreach (var c in cases)
            {
                UiKit.Set(custom, "positiveColor", c.text);
                Color got = custom.GetColor(ColorDisplayData.ColorType.Positive);
                Assert.True(got == c.expected, "'" + c.text + "' gave " + got);
            }
        }

        [Fact]
        public void RebindingAKeyAnotherControlUsesAsksWhetherToTakeItAway()
        {
            Boot();
            PreferencesManager prefs = UiKit.BootWithPreferences();
            ScreenManager screens = Find<ScreenManager>();
            // Conflict questions appear on this dialog screen; Asked below reads them from it.
            DialogScreen dialogs = Job26_Dialogs.DialogScreen(screens);
            I2.Loc.LanguageSourceData main = I2.Loc.LocalizationManager.Sources[0];
            // Fixed terms make the dialog text predictable: "{0} is used by {1}" filled with a key
            // and a control's display name gives, for example, "M is used by Map".
            LocKit.Term(main, "ScreenKeyMapping_ConflictDialog_Message", "{0} is used by {1}");
            LocKit.Term(main, "ScreenKeyMapping_Control_Minimap", "Map");
            LocKit.Term(main, "ScreenKeyMapping_Control_Submit", "Confirm");
            LocKit.Term(main, "DialogConfirmation_Button1", "Take it");
            LocKit.Term(main, "DialogConfirmation_Button2", "Keep both");
            screens.SetScreenActive(ScreenName.KeyMapping, false);
            KeyMappingScreen keys = UiKit.Build<KeyMappingScreen>("KeyMappingScreen");
            // A KeyMappingRow is built under the screen's layout group before the screen wakes;
            // the rows the tests look up are read back from the screen's "rows" field.
            UiKit.Build<KeyMappingRow>("Row", UiKit.Get<UnityEngine.UI.VerticalLayoutGroup>(keys, "layout").transform);
            keys.gameObject.SetActive(true);
            Frames(2);
            screens.ShowScreen(ScreenName.KeyMapping);
            var none = new CoreInputControlMapping();

            // Finds the row for a control and key by their names. Passing a null key matches a row
            // with no key, since keyDef?.name is then null.
            KeyMappingRow Row(string control, string key) => UiKit.Get<List<KeyMappingRow>>(keys, "rows")
                .Find(r => r.keyMappingData.mappingDef.name == control && r.keyMappingData.keyDef?.name == key);
            // Submits the row's button and checks that Escape is swallowed while the screen waits
            // for a key. The key is then held for one frame and released on the next so the screen
            // sees a single press.
            void Press(string button, KeyMappingRow row, KeyCode key)
            {
                Assert.True(keys.ApplyScreenInput(none, UiKit.Get<GameUISelectableButton>(row, button), InputManager.Controls.Submit));
                // While waiting for the key, the close keys do not close the screen.
                Assert.True(keys.ApplyScreenInput(new CoreInputControlMapping { keyCode = KeyCode.Escape }, null, InputManager.Controls.Escape));
                Assert.True(screens.GetScreenActive(ScreenName.KeyMapping));
                UnityEngine.Input.SetKeyForTest(key, true);
                Frames(1);
                UnityEngine.Input.SetKeyForTest(key, false);
                Frames(1);
            }
            // A control with no saved mapping reads "default"; a saved mapping with no keys reads
            // as an empty string, as Minimap does after its key is taken.
            string Saved(string control) => string.Join(",", prefs.KeyMappings.FindMappingDef(control)?.keyDefNames ?? new List<string> { "default" });
            Dialog Asked(string text)
            {
                // Exactly one dialog may be active, and its text must match, so a missing or
                // duplicated question fails here.
                Dialog asked = Assert.Single(dialogs.GetComponentsInChildren<Dialog>(false));
                Assert.Equal(text, UiKit.Get<TMPro.TMP_Text>(asked, "contentLabel").text);
                return asked;
            }

            // Deck's Z rebound to M, the map's key: the player is asked, and takes it from the map.
            Press("rebindButton", Row("Deck", "Z"), KeyCode.M);
            // Before the player answers, nothing has been saved for Deck.
            Assert.Equal("default", Saved("Deck"));
            Dialog ask = Asked("M is used by Map");
            // button1 ("Take it") moves M to Deck and leaves Minimap with an empty mapping, which
            // still shows as a row with no key.
            dialogs.ApplyScreenInput(none, UiKit.Get<GameUISelectableButton>(ask, "button1"), InputManager.Controls.Submit);
            Frames(2);
            Assert.Equal("M", Saved("Deck"));
            Assert.Equal("", Saved("Minimap"));
            Assert.NotNull(Row("Minimap", null));

            // E added to Deck, though Confirm has it: kept on both.
            Press("addButton", Row("Deck", "M"), KeyCode.E);
            ask = Asked("E is used by Confirm");
            // button2 ("Keep both") adds E to Deck and leaves Confirm's saved mapping unchanged.
            dialogs.ApplyScreenInput(none, UiKit.Get<GameUISelectableButton>(ask, "button2"), InputManager.Controls.Submit);
            Frames(2);
            Assert.Equal("M,E", Saved("Deck"));
            Assert.Equal("default", Saved("Submit"));

            // A key of its own is taken without asking; reset puts every default back.
            Press("addButton", Row("Deck", "M"), KeyCode.K);
            Assert.Empty(dialogs.GetComponentsInChildren<Dialog>(false));
            Assert.Equal("M,E,K", Saved("Deck"));
            // Reset removes the saved mappings, so Deck reads "default" again and its default Z
            // row is back.
            keys.ApplyScreenInput(none, UiKit.Get<GameUISelectableButton>(keys, "resetButton"), InputManager.Controls.Submit);
            Assert.Equal("default", Saved("Deck"));
            Assert.NotNull(Row("Deck", "Z"));
        }

        [Fact]
        public void ScreenValuesOutOfRangeAreNotApplied()
        {
            Boot();
            PreferencesManager prefs = UiKit.BootWithPreferences();
            Frames(5);
            int vSync = QualitySettings.vSyncCount;
            int frameRate = Application.targetFrameRate;

            // Changes only take effect when the whole settings value is assigned back through the
            // ScreenSettings setter, as at 683 and 691.
            GraphicsSettingsManager.ScreenSettings settings = prefs.ScreenSettings;
            // A vSync count of 7, a rate of 4 and a 300x150 size are all outside what the screen
            // accepts; none of them may reach the engine, so vSync, frame rate and the 1920 width
            // keep their earlier values.
            settings.vSyncCount = 7;
            settings.framerateForVsyncCount0 = 4;
            settings.resolution = GraphicsSettingsManager.ResolutionSetting.Create(300, 150, false);
            prefs.ScreenSettings = settings;
            Frames(5);
            Assert.Equal(vSync, QualitySettings.vSyncCount);
            Assert.Equal(frameRate, Application.targetFrameRate);
            Assert.Equal(1920, Screen.width);

            // Valid values given through the same path are applied: with vSync 0, the chosen 30
            // becomes the target frame rate.
            settings.vSyncCount = 0;
            settings.framerateForVsyncCount0 = 30;
            prefs.ScreenSettings = settings;
            Frames(5);
            Assert.Equal(0, QualitySettings.vSyncCount);
            Assert.Equal(30, Application.targetFrameRate);
        }
    }

    /// <summary>
    /// What these tests need of Unity's inspector and of the game's content: set serialized fields, build UI objects
    /// with their serialized references wired to child objects (as a prefab has them), and the few boot objects the
    /// start leaves out for want of content.
    /// </summary>
    internal static class UiKit
    {
        /// <summary>
        /// DeclaredOnly makes GetField look only at the one type, and private fields of a base
        /// class are not found through a derived type anyway, so Set and Get walk up the base types
        /// themselves.
        /// </summary>
        private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>
        /// Sets the first field with that name, looking from the most derived type upward. An
        /// unknown name throws MissingFieldException, so a renamed field makes the test fail.
        /// </summary>
        public static void Set(object target, string field, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, Fields);
                if (f != null)
                {
                    f.SetValue(target, value);
                    return;
                }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        /// <summary>
        /// Same search as Set; the cast to T throws if the field holds some other type.
        /// </summary>
        public static T Get<T>(object target, string field)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, Fields);
                if (f != null)
                {
                    return (T)f.GetValue(target);
                }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        /// <summary>An inactive object with the component, its serialized references wired; SetActive(true) wakes it.</summary>
        public static T Build<T>(string name, Transform parent = null) where T : Component
        {
            var go = new GameObject(name);
            // The object is made inactive before AddComponent so the component's Awake and
            // OnEnable wait until its references are wired, and then run when the caller activates
            // it.
            go.SetActive(false);
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            T component = go.AddComponent<T>();
            Wire(component, 0);
            return component;
        }

        /// <summary>
        /// Gives every serialized field that is still null what a prefab would: strings empty, lists and arrays
        /// empty, [Serializable] data an instance, and a reference to a GameObject or component a child object of its
        /// own (itself wired, a few levels deep).
        /// </summary>
        public static void Wire(Component component, int depth)
        {
            // Stops at MonoBehaviour and Component so only the game's own fields are filled, never
            // Unity's.
            for (Type t = component.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    // Skips readonly, const and static fields, private fields without
                    // SerializeField, and anything that already has a value, so fields set on
                    // purpose are kept.
                    if (f.IsInitOnly || f.IsLiteral || f.IsStatic || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) || f.GetValue(component) != null)
                    {
                        continue;
                    }
                    // When MakeValue returns null the field is left empty, for example an
                    // interface, an abstract type, or a reference past the depth limit.
                    object value = MakeValue(component, f, depth);
                    if (value != null)
                    {
                        f.SetValue(component, value);
                    }
                }
            }
        }

        /// <summary>
        /// Strings, arrays and lists are made at any depth. References to objects stop once depth
        /// passes 4: Build wires at 0, and each nested component wires at depth + 1, so at most
        /// five levels of child objects are made under the built object.
        /// </summary>
        private static object MakeValue(Component owner, FieldInfo f, int depth)
        {
            Type type = f.FieldType;
            if (type == typeof(string))
            {
                return string.Empty;
            }
            if (type.IsArray)
            {
                return Array.CreateInstance(type.GetElementType(), 0);
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Activator.CreateInstance(type);
            }
            if (depth > 4)
            {
                return null;
            }
            if (type == typeof(GameObject))
            {
                return Child(owner, f.Name).gameObject;
            }
            if (type == typeof(Transform))
            {
                return Child(owner, f.Name);
            }
            if (type == typeof(RectTransform))
            {
                // The field's child is given a RectTransform, and that component is what the field
                // gets.
                return Child(owner, f.Name).gameObject.AddComponent<RectTransform>();
            }
            // TMP_Text is abstract and would fail the check below, so a TextMeshProUGUI is made in
            // its place.
            if (type == typeof(TMPro.TMP_Text))
            {
                type = typeof(TMPro.TextMeshProUGUI);
            }
            if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
            {
                // The new component is wired one level deeper, so its own references get children
                // as well.
                Component c = Child(owner, f.Name).gameObject.AddComponent(type);
                Wire(c, depth + 1);
                return c;
            }
            // Plain [Serializable] classes that have a parameterless constructor get a new
            // instance; Unity objects, interfaces and abstract types are skipped.
            if (!typeof(UnityEngine.Object).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface && type.IsClass
                && type.IsDefined(typeof(SerializableAttribute), false) && type.GetConstructor(Type.EmptyTypes) != null)
            {
                return Activator.CreateInstance(type);
            }
            return null;
        }

        /// <summary>
        /// Each reference gets its own child object, named after its field, under the owner.
        /// </summary>
        private static Transform Child(Component owner, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(owner.transform, false);
            return go.transform;
        }

        /// <summary>
        /// The boot leaves out the scene's loading screen (and the StoryManager it waits for), so no save or
        /// preference file task runs; this adds them, with the content they read: a master story, the scoring data
        /// a save computes, and the sound manager's audio data (its volumes are set once preferences load). Then waits
        /// for the preferences to load and returns their manager.
        /// </summary>
        public static PreferencesManager BootWithPreferences()
        {
            // Audio comes first, since the sound manager's volumes are set when preferences load.
            GiveAudioContent();
            // If a loading screen already exists, nothing is added and the method only waits.
            if (UnityEngine.Object.FindObjectOfType<LoadingScreen>() == null)
            {
                AllGameData all = UnityEngine.Object.FindObjectOfType<SaveManager>().GetAllGameData();
                BalanceData balance = all.GetBalanceData();
                // A master story file that is already set is kept; only a missing one is replaced
                // with an empty JSON object.
                if (balance.MasterStoryFile == null)
                {
                    Set(balance, "masterStoryFile", new TextAsset("{}"));
                }
                var scoring = ScriptableObject.CreateInstance<ScoringData>();
                // One level entry worth 100, with coins and crystals worth nothing.
                Set(scoring, "scoresPerLevelCompleted", new float[] { 100f });
                Set(scoring, "scoresPerCoinsPerLevelCompleted", new float[] { 0f });
                Set(scoring, "scoresPerCrystalsPerLevelCompleted", new float[] { 0f });
                Set(scoring, "scoreEventData", new List<ScoreEventData>());
                Set(balance, "scoreEventData", scoring);

                if (UnityEngine.Object.FindObjectOfType<StoryManager>() == null)
                {
                    var story = new GameObject("StoryManager");
                    // The story object stays inactive until its content fields are set, and it is
                    // kept across scene loads like the other boot objects.
                    story.SetActive(false);
                    story.AddComponent<InkWriter>();
                    StoryManager storyManager = story.AddComponent<StoryManager>();
                    Set(storyManager, "_allGameData", all);
                    Set(storyManager, "_inkStateInspectorFilters", new List<CardUpgradeMaskData>());
                    Set(storyManager, "_inkSpellMergeRewards", new List<SpellMergeRewardData>());
                    UnityEngine.Object.DontDestroyOnLoad(story);
                    story.SetActive(true);
                }

                // Built wired and inactive, kept across scene loads, then activated so its tasks
                // start.
                LoadingScreen loading = Build<LoadingScreen>("LoadingScreen");
                UnityEngine.Object.DontDestroyOnLoad(loading.gameObject);
                loading.gameObject.SetActive(true);
            }
            // Registering with DepInjector is how the preferences manager is seen to be ready. The
            // client is removed once it shows up, and the method then waits for the loading screen
            // to finish its tasks.
            var providers = new Providers();
            Assert.True(StepUntil(() => providers.Get<PreferencesManager>() != null), "the preferences did not load");
            providers.Dispose();
            PreferencesManager prefs = UnityEngine.Object.FindObjectOfType<PreferencesManager>();
            Assert.True(StepUntil(() => !LoadingScreen.IsWorking()));
            return prefs;
        }

        /// <summary>
        /// The audio content of the sound manager's object (a scene object with its data assets): a main mixer, one
        /// sound cue "UI_Click" of a 1 s clip, and a music track "Battle1". The boot's sound object has none, so it
        /// is replaced by one that has it.
        /// </summary>
        public static SoundManager GiveAudioContent(params CoreSoundEffectData.SoundCueDefinition[] extraCues)
        {
            SoundManager old = UnityEngine.Object.FindObjectOfType<SoundManager>();
            // If the current sound manager's audio system already has data, it is returned as is,
            // and any extra cues passed in are not added.
            if (old != null && Get<CoreAudioSystemData>(old.GetComponent<CoreAudioSystem>(), "AudioSystemData") != null)
            {
                return old;
            }
            // "UI_Click" is always the first cue; any cues from the caller come after it.
            var cues = new List<CoreSoundEffectData.SoundCueDefinition> { Cue("UI_Click", 1f) };
            cues.AddRange(extraCues);
            var sfx = ScriptableObject.CreateInstance<CoreSoundEffectData>();
            sfx.Sounds = cues.ToArray();

            var musicMixer = new AudioMixer();
            var music = ScriptableObject.CreateInstance<CoreMusicData>();
            // Two music tracks, Battle1 and Battle2, which the battle and boss track lists below
            // point to.
            music.Tracks = new[] { Track("Battle1", musicMixer), Track("Battle2", musicMixer) };

            var data = ScriptableObject.CreateInstance<CoreAudioSystemData>();
            data.MainMixer = new AudioMixer();
            data.MusicMixer = musicMixer;
            data.MusicMixGroupOne = new AudioMixerGroup();
            data.MusicMixGroupTwo = new AudioMixerGroup();
            data.MusicMixMuteSnapshot = musicMixer.FindSnapshot("Mute");
            data.GlobalSoundEffectData = sfx;
            data.MusicDefData = music;

            if (old != null)
            {
                // The old sound object is destroyed immediately, so later FindObjectOfType calls
                // find only the new one.
                UnityEngine.Object.DestroyImmediate(old.gameObject);
            }
            var go = new GameObject("SoundManager");
            // Inactive until the audio data and track lists are set, so the components wake up
            // with them in place.
            go.SetActive(false);
            CoreAudioSystem audio = go.AddComponent<CoreAudioSystem>();
            Set(audio, "AudioSystemData", data);
            SoundManager sound = go.AddComponent<SoundManager>();
            var tracks = new List<SoundManager.BattleMusicTrack>
            {
                new SoundManager.BattleMusicTrack { publicTrackNameKey = "Track_Battle1", trackNameData = "Battle1" },
            };
            Set(sound, "battleMusicTracks", tracks);
            Set(sound, "bossBattleMusicTracks", new List<SoundManager.BattleMusicTrack>
            {
                new SoundManager.BattleMusicTrack { publicTrackNameKey = "Track_Battle2", trackNameData = "Battle2" },
            });
            UnityEngine.Object.DontDestroyOnLoad(go);
            go.SetActive(true);
            return sound;
        }

        /// <summary>
        /// A mono 44100 Hz clip of seconds × 44100 samples, truncated to a whole number; 1 s gives
        /// 44100 samples and 0.5 s gives 22050. Volume and pitch are fixed at 1.
        /// </summary>
        public static CoreSoundEffectData.SoundCueDefinition Cue(string name, float seconds, params string[] tags)
        {
            return new CoreSoundEffectData.SoundCueDefinition
            {
                Name = name,
                Clips = new[] { AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false) },
                VolumeMin = 1f,
                VolumeMax = 1f,
                PitchMin = 1f,
                PitchMax = 1f,
                Tags = tags,
            };
        }

        /// <summary>
        /// Two 10 s mono clips of 441000 samples each, and no snapshots.
        /// </summary>
        private static CoreMusicData.MusicDefinition Track(string name, AudioMixer mixer)
        {
            return new CoreMusicData.MusicDefinition
            {
                Name = name,
                Mixer = new AudioMixer(),
                Clips = new[]
                {
                    new CoreMusicData.MusicClipDefinition { Clip = AudioClip.Create(name + "_drums", 44100 * 10, 1, 44100, false) },
                    new CoreMusicData.MusicClipDefinition { Clip = AudioClip.Create(name + "_strings", 44100 * 10, 1, 44100, false) },
                },
                Snapshots = new CoreMusicData.MusicSnapshotDefinition[0],
            };
        }

        /// <summary>
        /// The condition is checked before each step, so one that is already true returns at once
        /// without stepping. Otherwise the engine advances 1/60 s with a 2 ms sleep between checks,
        /// and after 10 s of real time it returns false for the caller to assert on.
        /// </summary>
        private static bool StepUntil(Func<bool> condition)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(10);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                {
                    return false;
                }
                EngineLoop.Step(1f / 60f);
                System.Threading.Thread.Sleep(2);
            }
            return true;
        }
    }

    /// <summary>Finds managers as the game's clients do: through DepInjector.</summary>
    internal sealed class Providers : IClient, IDisposable
    {
        /// <summary>
        /// Filled by DepInjector's callbacks while this client is registered.
        /// </summary>
        private readonly List<IProvider> _providers = new List<IProvider>();

        public Providers()
        {
            DepInjector.AddClient(this);
        }

        /// <summary>
        /// Returns the first matching provider, skipping Unity objects that have been destroyed;
        /// Unity's == reports those as null even though the reference is still in the list.
        /// </summary>
        public T Get<T>() where T : class
        {
            foreach (IProvider p in _providers)
            {
                if (p is T t && !(p is UnityEngine.Object o && o == null))
                {
                    return t;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds without checking, so a provider announced twice is listed twice; Get still returns
        /// the first match.
        /// </summary>
        public void NewProviderAvailable(IProvider newProvider) { _providers.Add(newProvider); }
        public void NewProviderFullyInstalled(IProvider newProvider) { }
        public void ProviderRemoved(IProvider removeProvider) { _providers.Remove(removeProvider); }
        /// <summary>
        /// Unregisters from DepInjector so the client stops receiving provider events after the
        /// test.
        /// </summary>
        public void Dispose() { DepInjector.RemoveClient(this); }
    }
}
