/*
 * Asset that maps an input binding to an icon sprite. Each device type has its own array of key,
 * button or axis entries, searched in order. Labels without a specific key image get a blank
 * keycap chosen by text length. Lookups return false and leave the sprite null when nothing
 * matches.
 */
using System;
using UnityEngine;

namespace LansaLix
{
    [CreateAssetMenu(menuName = "LansaLix/ControlMappingImageSettings")]
    public class ControlMappingImageSettings : ScriptableObject
    {
        [Header("Keyboard")]
        [SerializeField] private Sprite _keyboardBase;
        [SerializeField] private KeyboardButtonImage[] _keyboardButtons;
        [SerializeField] private BlankKeyboardButtonImage[] _blankKeyboardButtons;

        [Header("Mouse")]
        [SerializeField] private MouseButtonImage[] _mouseButtons;

        [Header("Gamepad")]
        [SerializeField] private GamepadButtonImage[] _gamepadButtons;
        [SerializeField] private GamepadAxisImage[] _gamepadAxis;

        [Serializable]
        private class KeyboardButtonImage
        {
            public KeyCode key;
            public Sprite sprite;
        }

        [Serializable]
        private class BlankKeyboardButtonImage
        {
            /// <summary>
            /// Longest label, in characters, that this blank keycap can hold.
            /// </summary>
            public int maxLength;
            public Sprite sprite;
        }

        [Serializable]
        private class MouseButtonImage
        {
            public MouseButton button;
            public Sprite sprite;
        }

        [Serializable]
        private class GamepadButtonImage
        {
            public GamepadButton button;
            public Sprite sprite;
        }

        [Serializable]
        private class GamepadAxisImage
        {
            public GamepadAxis axis;
            public Sprite sprite;
        }

        /// <summary>
        /// Scans only the array for the mapping's device and returns the first matching entry, so
        /// duplicates later in an array are never reached. Device types other than keyboard, mouse
        /// and gamepad return false.
        /// </summary>
        public bool TryGetSpriteForControlMapping(CoreInputControlMapping mapping, out Sprite sprite)
        {
            sprite = null;

            switch (mapping.deviceID)
            {
                case InputDeviceType.Keyboard:
                    for (int i = 0; i < _keyboardButtons.Length; ++i)
                    {
                        if (_keyboardButtons[i].key == mapping.keyCode)
                        {
                            sprite = _keyboardButtons[i].sprite;
                            return true;
                        }
                    }
                    break;

                case InputDeviceType.Mouse:
                    for (int i = 0; i < _mouseButtons.Length; ++i)
                    {
                        if (_mouseButtons[i].button == mapping.mouseButtonID)
                        {
                            sprite = _mouseButtons[i].sprite;
                            return true;
                        }
                    }
                    break;

                case InputDeviceType.Gamepad:
                    // A gamepad button takes precedence: when padButtonID is set, the axis table
                    // is not consulted even if no button sprite is found.
                    if (mapping.padButtonID != GamepadButton.None)
                    {
                        for (int i = 0; i < _gamepadButtons.Length; ++i)
                        {
                            if (_gamepadButtons[i].button == mapping.padButtonID)
                            {
                                sprite = _gamepadButtons[i].sprite;
                                return true;
                            }
                        }
                    }
                    else if (mapping.padAxisID != GamepadAxis.None)
                    {
                        for (int i = 0; i < _gamepadAxis.Length; ++i)
                        {
                            if (_gamepadAxis[i].axis == mapping.padAxisID)
                            {
                                sprite = _gamepadAxis[i].sprite;
                                return true;
                            }
                        }
                    }
                    break;
            }

            return false;
        }

        /// <summary>
        /// Returns the first blank keycap whose maxLength is at least the label length, so array
        /// order matters. With entries of maxLength 1, 3 and 6, the label "Tab" (3) skips the first
        /// and gets the second. A label of 7 or more characters gets nothing.
        /// </summary>
        public bool TryGetSpriteForKeyLabel(string label, out Sprite sprite)
        {
            sprite = null;
            foreach (var blankButton in _blankKeyboardButtons)
            {
                if (blankButton.maxLength >= label.Length)
                {
                    sprite = blankButton.sprite;
                    return true;
                }
            }
            return false;
        }
    }
}
