/*
 * Turns the pads reported by a gamepad manager into per-pad button and axis state that callers
 * read by pad index. Initialize creates the manager only when gamepad configs are assigned, hooks
 * its add and remove events and reads the dead zone. OnLateUpdate then advances the manager once
 * per frame and feeds each button and each dead-zoned stick or trigger value of up to eight pads
 * into preallocated caches. Without a manager, queries return null, zero, false or the shared
 * invalid data, and Dispose only unhooks the events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix {
    /// <summary>
    /// Gamepad input driver. Polls the backing driver, filters input, and exposes API for retrieving filtered state.
    /// </summary>
    public class CoreInputDriverGamepad : CoreInputDriver {
        /// <summary>
        /// Holds one pad's state objects, built once and reused every frame, so polling creates no
        /// new objects.
        /// </summary>
        private class PadDataCache {
            public int buttonCount;
            public CoreInputDataButton[] buttonList;
            public int axisCount;
            public CoreInputDataAxis[] axisList;

            public PadDataCache() {
                // Sized one below the number of GamepadButton names, so a button whose integer
                // value reaches that count has no slot and indexing it goes past the array.
                buttonCount = Enum.GetNames(typeof(GamepadButton)).Length - 1;
                buttonList = new CoreInputDataButton[buttonCount];
                for (int i = 0; i < buttonCount; ++i) {
                    buttonList[i] = new CoreInputDataButton();
                }
                // Same sizing rule as the buttons, applied to GamepadAxis.
                axisCount = Enum.GetNames(typeof(GamepadAxis)).Length - 1;
                axisList = new CoreInputDataAxis[axisCount];
                for (int i = 0; i < axisCount; ++i) {
                    axisList[i] = new CoreInputDataAxis();
                }
            }
        }

        [SerializeField] private List<UnGamepadConfig> _unGamepadConfigs = null;
        [SerializeField] private GamepadLayout _xGamepadLayout = null;
        [SerializeField] private GamepadLayout _switchLayout = null;

        private const int _maxPadCount = 8;

        /// <summary>
        /// Null until Initialize has created a manager.
        /// </summary>
        public List<GamepadDevice> gamepads {
            get {
                if (_manager == null) {
                    return null;
                }

                return _manager.gamepads;
            }
        }

        private GamepadManager _manager;

        /// <summary>
        /// Eight caches, one per pad slot up to _maxPadCount; the pad index passed to the getters
        /// selects the cache directly.
        /// </summary>
        private PadDataCache[] _gamePadDataCacheList = new[]
        {
            new PadDataCache(), new PadDataCache(), new PadDataCache(), new PadDataCache(),
            new PadDataCache(), new PadDataCache(), new PadDataCache(), new PadDataCache()
        };

        /// Direct pad access

        private GamepadDevice _cachedGamepad = null;
        private CoreInputDataButton _cachedButton = null;
        private CoreInputDataAxis _cachedAxis = null;
        private bool _isActive = false;
        private float _valueDeadZone;
        private float _valueCurrent;

        /// <summary>
        /// Returns the live cached object, so its state changes on the next OnLateUpdate. Pad
        /// indexes must be 0 to 7 and below the connected count; otherwise invalidButtonData is
        /// returned or the cache array is overrun.
        /// </summary>
        public virtual CoreInputDataButton GetButton(GamepadButton button, int gamepadIndex) {
            if (_manager != null && gamepadIndex < _manager.gamepads.Count) {
                return _gamePadDataCacheList[gamepadIndex].buttonList[(int)button];
            }

            return CoreInput.invalidButtonData;
        }

        /// <summary>
        /// Reads the same cache as GetButton and is false when there is no manager or the pad index
        /// is not below the connected count.
        /// </summary>
        public virtual bool IsButtonSignaled(int gamepadIndex, GamepadButton button, InputGesture gesture) {
            return (_manager != null && gamepadIndex < _manager.gamepads.Count
                    && _gamePadDataCacheList[gamepadIndex].buttonList[(int)button].IsGestureSignaled(gesture, InputFilter.None, false));
        }

        public virtual CoreInputDataAxis GetAxis(GamepadAxis axis, int gamepadIndex) {
            if (_manager != null && gamepadIndex < _manager.gamepads.Count) {
                return _gamePadDataCacheList[gamepadIndex].axisList[(int)axis];
            }

            return CoreInput.invalidAxisData;
        }

        /// <summary>
        /// Does not read the axis caches and returns false for every axis and gesture.
        /// </summary>
        public virtual bool IsAxisSignaled(GamepadAxis axis, InputGesture gesture) {
            return false;
        }

        /// <summary>
        /// This count can exceed the eight cached slots, which only the first eight pads fill.
        /// </summary>
        public virtual int GetGamepadCount() {
            if (_manager == null) {
                return 0;
            } else {
                return _manager.gamepads.Count;
            }
        }

        public override void Initialize() {
            lastInputTime = UnityEngine.Time.time;

            // Gamepad support stays off, and _manager stays null, when no configs are assigned.
            if (_unGamepadConfigs != null && _unGamepadConfigs.Count > 0) {
                _manager = new XGamepadManager(_xGamepadLayout);

                // The handlers are attached before Init, so any add or remove event that Init
                // raises reaches them.
                _manager.OnGamepadAdded += GamepadAdded;
                _manager.OnGamepadRemoved += GamepadRemoved;

                _manager.Init();

                GestureSensitivity inputSensitivity = CoreInput.GetGestureSensitivity(InputGesture.Held);
                // The Held gesture's event dead zone is reused as the stick and trigger dead zone
                // for every pad.
                _valueDeadZone = inputSensitivity.distEventDeadzone;
            }
        }

        public override void Dispose() {
            if (_manager == null) {
                return;
            }

            // The manager reference is kept, so OnLateUpdate still polls it after Dispose.
            _manager.OnGamepadAdded -= GamepadAdded;
            _manager.OnGamepadRemoved -= GamepadRemoved;
        }

        /// Updates 
        public override void OnLateUpdate() {
            if (_manager == null) {
                return;
            }

            // The manager is updated first so that the reads below see this frame's device state.
            _manager.Update();

            //update our generics
            for (int i = 0; i < _manager.gamepads.Count && i < _maxPadCount; ++i) {
                _cachedGamepad = _manager.gamepads[i];

                //Update last input time
                if (_cachedGamepad.lastInputTime > lastInputTime) {
                    lastInputTime = _cachedGamepad.lastInputTime;
                }

                for (int buttonIndex = 0; buttonIndex < _gamePadDataCacheList[i].buttonCount; ++buttonIndex) {
                    _cachedButton = _gamePadDataCacheList[i].buttonList[buttonIndex];

                    // The loop index doubles as the GamepadButton value, which relies on the enum
                    // numbering matching cache positions.
                    _isActive = _cachedGamepad.GetButton((GamepadButton)buttonIndex);
                    _cachedButton.UpdateButtonParams(_isActive);
                }

                for (int axisIndex = 0; axisIndex < _gamePadDataCacheList[i].axisCount; ++axisIndex) {
                    _cachedAxis = _gamePadDataCacheList[i].axisList[axisIndex];

                    int multiplier = 0;

                    switch ((GamepadAxis)axisIndex) {
                        case GamepadAxis.LeftStickX:
                        case GamepadAxis.RightStickX:
                            _valueCurrent = _cachedGamepad.GetAxis((GamepadAxis)axisIndex);
                            // Rescales the magnitude so the dead zone maps to 0 and full
                            // deflection to 1, then restores the sign. Example with a dead zone of
                            // 0.2: a raw value of -0.6 gives InverseLerp(0.2, 1, 0.6) = 0.5, times
                            // -1 = -0.5, and a raw value of 0.1 clamps to 0.
                            _cachedAxis.position.x = Mathf.InverseLerp(_valueDeadZone, 1.0f, Mathf.Abs(_valueCurrent)) * Mathf.Sign(_valueCurrent);

                            _isActive = _cachedAxis.position.x != 0.0f;
                            // Multiplier is -1, 0 or 1 from the sign of the filtered value, 0
                            // inside the dead zone.
                            multiplier = !_isActive ? 0 : (_cachedAxis.position.x < 0.0f ? -1 : 1);

                            _cachedAxis.UpdateButtonParams(_isActive, _cachedAxis.position, multiplier);
                            break;
                        case GamepadAxis.LeftStickY:
                        case GamepadAxis.RightStickY:
                            _valueCurrent = _cachedGamepad.GetAxis((GamepadAxis)axisIndex);
                            // Vertical sticks write only the y component of their own axis entry,
                            // using the same dead-zone remap as x.
                            _cachedAxis.position.y = Mathf.InverseLerp(_valueDeadZone, 1.0f, Mathf.Abs(_valueCurrent)) * Mathf.Sign(_valueCurrent);

                            _isActive = _cachedAxis.position.y != 0.0f;
                            multiplier = !_isActive ? 0 : (_cachedAxis.position.y < 0.0f ? -1 : 1);

                            _cachedAxis.UpdateButtonParams(_isActive, _cachedAxis.position, multiplier);
                            break;
                        case GamepadAxis.LeftTrigger:
                        case GamepadAxis.RightTrigger:
                            _valueCurrent = _cachedGamepad.GetAxis((GamepadAxis)axisIndex);
                            // Triggers reuse the x component and the same remap, so a negative raw
                            // trigger value yields a negative position.
                            _cachedAxis.position.x = Mathf.InverseLerp(_valueDeadZone, 1.0f, Mathf.Abs(_valueCurrent)) * Mathf.Sign(_valueCurrent);

                            _isActive = _cachedAxis.position.x != 0.0f;
                            multiplier = !_isActive ? 0 : (_cachedAxis.position.x < 0.0f ? -1 : 1);

                            _cachedAxis.UpdateButtonParams(_isActive, _cachedAxis.position, multiplier);
                            break;
                        // Other GamepadAxis values are not polled and keep their previous state.
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Forwards manager events to the global signals.
        /// </summary>
        private void GamepadAdded(GamepadDevice gamepadDevice) {
            CoreSignals.GamepadAdded.Dispatch(gamepadDevice);
        }

        private void GamepadRemoved(GamepadDevice gamepadDevice) {
            CoreSignals.GamepadRemoved.Dispatch(gamepadDevice);
        }
    }
}
