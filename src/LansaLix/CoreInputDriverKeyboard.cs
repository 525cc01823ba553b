/*
 * Tracks held state for keyboard keys that have been registered through AddKeyData. OnLateUpdate
 * polls each registered key with Input.GetKey once per frame, feeds the result into that key's
 * button data and moves lastInputTime to the current time whenever a key is down. Lookups for keys
 * that were never registered return the shared invalid data or false.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix {
    /// <summary>
    /// Standard keyboard input driver. Polls the backing driver, filters input, and exposes API for retrieving filtered state.
    /// </summary>
    public class CoreInputDriverKeyboard : CoreInputDriver  {
        private Dictionary<KeyCode, CoreInputDataButton> _keyData = new Dictionary<KeyCode, CoreInputDataButton>();

        private CoreInputDataButton _cachedButton = null;
        private bool _isActive = false;

        public override void Initialize() {
            lastInputTime = UnityEngine.Time.time;
        }

        public override void Dispose() {

        }

        /// <summary>
        /// Registering a key twice keeps its first data object. Registration must not happen while
        /// OnLateUpdate is iterating the dictionary, because that throws.
        /// </summary>
        public void AddKeyData(KeyCode code) {
            if (!_keyData.ContainsKey(code)) {
                _keyData.Add(code, new CoreInputDataButton());
            }
        }

        public override CoreInputDataButton GetButton(KeyCode code) {
            if (_keyData.TryGetValue(code, out CoreInputDataButton buttonData)) {
                return buttonData;
            }

            return CoreInput.invalidButtonData;
        }

        /// <summary>
        /// False for keys that were never registered.
        /// </summary>
        public override bool IsButtonSignaled(KeyCode code, InputGesture gesture) {
            return _keyData.TryGetValue(code, out CoreInputDataButton buttonData) ? (buttonData.IsGestureSignaled(gesture, InputFilter.None, false)) : false;
        }

        /// Updates 
        public override void OnLateUpdate() {
            foreach (KeyValuePair<KeyCode, CoreInputDataButton> kvPair in _keyData) {
                _cachedButton = kvPair.Value;
                _isActive = Input.GetKey(kvPair.Key);

                if (_isActive) {
                    // Set to the current frame time on each held key, not only on a new press, so
                    // holding a key keeps input recent.
                    lastInputTime = UnityEngine.Time.time;
                }

                _cachedButton.UpdateButtonParams(_isActive);
            }
        }
    }
}
