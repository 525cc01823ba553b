using System;
using System.Collections.Generic;
using System.Linq;
using LansaLix;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Job 16, input: keys, a pad and the wheel reach the game as controls through the input manager's mappings, the player's own key
    /// mappings from the preferences replace the defaults; the rules under it (saved mappings under old names,
    /// fall-backs, held keys repeating, the input mode, Escape and Close folded into one control, scroll speed).
    /// </summary>
    public class Job16_Input : GameTest
    {
        private readonly List<InputManager.Controls> _triggered = new List<InputManager.Controls>();

        private void OnTriggered(CoreInputControlMapping mapping)
        {
            if (mapping.id != null && mapping.id.IsEnum())
            {
                _triggered.Add((InputManager.Controls)mapping.GetID());
            }
        }

        /// <summary>
        /// The boot's input manager has no device drivers (the InputManager object of the scene carries them as
        /// children); it is replaced by one that has its keyboard, and the other drivers <paramref name="more"/> adds.
        /// </summary>
        private InputManager InputWithKeyboard(Action<Transform> more = null)
        {
            InputManager old = Find<InputManager>();
            if (old != null)
            {
                UnityEngine.Object.DestroyImmediate(old.gameObject);
            }
            var go = new GameObject("InputManager");
            go.SetActive(false);
            var keyboard = new GameObject("Keyboard");
            keyboard.transform.SetParent(go.transform, false);
            keyboard.AddComponent<CoreInputDriverKeyboard>();
            more?.Invoke(go.transform);
            InputManager input = go.AddComponent<InputManager>();
            UnityEngine.Object.DontDestroyOnLoad(go);
            go.SetActive(true);
            Frames(2);
            CoreSignals.ControlMappingTriggered.AddListener(OnTriggered);
            return input;
        }

        /// <summary>Presses the key for one frame and releases it; returns the controls triggered meanwhile.</summary>
        private List<InputManager.Controls> Tap(KeyCode key)
        {
            _triggered.Clear();
            UnityEngine.Input.SetKeyForTest(key, true);
            Frames(1);
            UnityEngine.Input.SetKeyForTest(key, false);
            Frames(1);
            return new List<InputManager.Controls>(_triggered);
        }

        public override void Dispose()
        {
            CoreSignals.ControlMappingTriggered.RemoveListener(OnTriggered);
            UnityEngine.Input.ResetForTest();
            base.Dispose();
        }

        [Fact]
        public void ThePlayersKeyMappingsReplaceTheDefaultKeys()
        {
            Boot();
            PreferencesManager prefs = UiKit.BootWithPreferences();
            InputManager input = InputWithKeyboard();

            Assert.Contains(InputManager.Controls.Deck, Tap(KeyCode.Z));
            Assert.DoesNotContain(InputManager.Controls.Deck, Tap(KeyCode.K));

            UserKeyMappings mine = prefs.KeyMappings;
            var deck = new UserKeyMapping(InputManager.Controls.Deck.ToString());
            deck.AddKey(input.GetUserKeyMappingHelper().GetKeyDef(KeyCode.K));
            mine.Add(deck);
            prefs.KeyMappings = mine;
            Frames(1);

            Assert.Contains(InputManager.Controls.Deck, Tap(KeyCode.K));
            Assert.DoesNotContain(InputManager.Controls.Deck, Tap(KeyCode.Z));
            // Other controls keep their default keys.
            Assert.Contains(InputManager.Controls.Minimap, Tap(KeyCode.M));
        }

        [Fact]
        public void APadsButtonsAndStickAndTheWheelReachTheGameAsControls()
        {
            Boot();
            // The pad driver's layout asset: A is joystick button 0, the left stick's X joystick axis 1.
            var layout = ScriptableObject.CreateInstance<GamepadLayout>();
            JsonUtility.FromJsonOverwrite("{\"_buttons\":[{\"button\":0,\"joystickButton\":0}],\"_axes\":[{\"axis\":0,\"joystickAxis\":1}]}", layout);
            InputWithKeyboard(root =>
            {
                var pad = new GameObject("Gamepad");
                pad.transform.SetParent(root, false);
                CoreInputDriverGamepad driver = pad.AddComponent<CoreInputDriverGamepad>();
                UiKit.Set(driver, "_unGamepadConfigs", new List<UnGamepadConfig> { new UnGamepadConfig() });
                UiKit.Set(driver, "_xGamepadLayout", layout);
                var mouse = new GameObject("Mouse");
                mouse.transform.SetParent(root, false);
                mouse.AddComponent<CoreInputDriverMouse>();
            });
            UnityEngine.Input.SetJoystickNamesForTest("Controller (Xbox One For Windows)");
            Frames(1);

            Assert.Contains(InputManager.Controls.Submit, Tap(KeyCode.Joystick1Button0));
            _triggered.Clear();
            UnityEngine.Input.SetAxisForTest("Joystick1Axis1", -1f);
            UnityEngine.Input.SetMouseScrollDeltaForTest(new Vector2(0f, 1f));
            Frames(1);
            Assert.Contains(InputManager.Controls.Left, _triggered);
            Assert.Contains(InputManager.Controls.ScrollWheel, _triggered);
        }

        [Fact]
        public void MappingsSavedUnderOldControlNamesMoveToTheNewNames()
        {
            var cases = new[]
            {
                // Escape's keys go to both Settings and Cancel; the old name does not survive.
                (json: "{\"keyMappings\":[{\"mappingDefName\":\"Escape\",\"keyDefNames\":[\"F1\"]}]}",
                 expected: "Settings:F1|Cancel:F1"),
                (json: "{\"keyMappings\":[{\"mappingDefName\":\"EndTurn\",\"keyDefNames\":[\"Space\"]}]}",
                 expected: "ContextAction:Space"),
                // A newer mapping the save already has is kept.
                (json: "{\"keyMappings\":[{\"mappingDefName\":\"Cancel\",\"keyDefNames\":[\"F2\"]},{\"mappingDefName\":\"Escape\",\"keyDefNames\":[\"F1\"]}]}",
                 expected: "Cancel:F2|Settings:F1"),
            };
            foreach (var c in cases)
            {
                UserKeyMappings loaded = JsonUtility.FromJson<UserKeyMappings>(c.json);
                Assert.Equal(c.expected, string.Join("|", loaded.keyMappings.Select(m => m.mappingDefName + ":" + string.Join(",", m.keyDefNames))));
            }
        }

        [Fact]
        public void SavedMappingsFallBackToDefaultsAndSkipWhatIsNotAllowed()
        {
            Boot();
            UserKeyMappingHelper helper = Find<InputManager>().GetUserKeyMappingHelper();
            var saved = new UserKeyMappings();
            saved.Add(new UserKeyMapping("Deck"));
            saved.Add(new UserKeyMapping("Submit") { keyDefNames = { "NotAKey", "K" } });
            saved.Add(new UserKeyMapping("Cheat") { keyDefNames = { "T" } });
            helper.SetUserMappings(saved);

            string Keys(InputManager.Controls control) => string.Join(",", helper.GetKeysMappedToControl(control).Select(k => k.name));
            Assert.Equal("", Keys(InputManager.Controls.Deck));           // saved empty: unbound
            Assert.Equal("K", Keys(InputManager.Controls.Submit));        // unknown key names skipped
            Assert.Equal("M", Keys(InputManager.Controls.Minimap));       // not saved: its default
            Assert.Equal("Escape", Keys(InputManager.Controls.Settings));
            Assert.Equal("", Keys(InputManager.Controls.Cheat));          // not a player-mappable control
        }

        [Fact]
        public void HeldKeysRepeatOnlyForRepeatingControlsAndDirectionsTakeOverTheMouse()
        {
            Boot();
            InputManager input = InputWithKeyboard();
            Assert.Equal(InputDeviceType.Mouse, input.currentInputDeviceMode);

            // Deck does not repeat and is not a direction: one trigger, the mouse keeps the input mode.
            _triggered.Clear();
            UnityEngine.Input.SetKeyForTest(KeyCode.Z, true);
            EngineLoop.RunFrames(10, 0.1f);
            UnityEngine.Input.SetKeyForTest(KeyCode.Z, false);
            Frames(1);
            Assert.Equal(1, _triggered.Count(c => c == InputManager.Controls.Deck));
            Assert.Equal(InputDeviceType.Mouse, input.currentInputDeviceMode);

            // Left (A) repeats: on the press, once 0.5 s have passed, then each time 0.1 s more have passed (frames
            // of 0.03 s: 0.51, 0.63, 0.75 s); and a direction hands the input mode to the keyboard.
            _triggered.Clear();
            UnityEngine.Input.SetKeyForTest(KeyCode.A, true);
            EngineLoop.RunFrames(27, 0.03f);
            UnityEngine.Input.SetKeyForTest(KeyCode.A, false);
            Frames(1);
            Assert.Equal(4, _triggered.Count(c => c == InputManager.Controls.Left));
            Assert.Equal(InputDeviceType.Keyboard, input.currentInputDeviceMode);
        }

        [Fact]
        public void EscapeAndCloseKeysAreFoldedIntoOneControl()
        {
            Boot();
            InputWithKeyboard();

            // Escape is Cancel's and Settings' key; the two are sent as one Escape.
            List<InputManager.Controls> escape = Tap(KeyCode.Escape);
            Assert.Equal(new[] { InputManager.Controls.Escape }, escape);

            // Q is Close's key; the Close group sends it as Close, once.
            List<InputManager.Controls> close = Tap(KeyCode.Q);
            Assert.Equal(new[] { InputManager.Controls.Close }, close);
        }

        [Fact]
        public void ScrollSpeedIsAPercentageOfAtLeastOne()
        {
            Boot();
            PreferencesManager prefs = UiKit.BootWithPreferences();
            int changes = 0;
            Action changed = () => changes++;
            CoreSignals.ScrollSensitivityChanged.AddListener(changed);
            try
            {
                foreach (var c in new[] { (pref: 250, speed: 2.5f, signals: 1), (pref: 250, speed: 2.5f, signals: 1), (pref: 0, speed: 0.01f, signals: 2), (pref: -40, speed: 0.01f, signals: 2), (pref: 100, speed: 1f, signals: 3) })
                {
                    prefs.ScrollSensitivity = c.pref;
                    Assert.Equal(c.speed, InputManager.ScrollSensitivity, 4);
                    Assert.Equal(c.signals, changes);
                }
            }
            finally
            {
                CoreSignals.ScrollSensitivityChanged.RemoveListener(changed);
            }
        }
    }
}
