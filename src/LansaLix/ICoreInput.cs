/*
 * Internal contract for the core input layer, set up by Initialize and torn down by Dispose. Named
 * mappings bind keyboard keys, mouse buttons and axes, gamepad buttons and axes, and touch to a
 * gesture and an optional axis filter. Callers then ask whether a mapping is signaled, optionally
 * for one player, and can reach each device driver directly.
 */
using UnityEngine;
using static InputManager;

namespace LansaLix
{
    internal interface ICoreInput
    {
        void Initialize();
        void Dispose();

        /// <summary>
        /// Unlike the other Add methods, this returns the created mapping rather than a success
        /// flag.
        /// </summary>
        CoreInputControlMapping AddButtonMapping(MappingID name, KeyCode code, InputGesture gestureID, InputFilter filter, bool isDirectional, bool doesRepeat);
        bool AddMouseButtonMapping(MappingID name, MouseButton buttonID, InputGesture gestureID, InputFilter filter);
        bool AddMouseAxisMapping(MappingID name, MouseAxis axis, InputGesture gestureID);

        bool AddGamepadButtonMapping(MappingID name, GamepadButton button, InputGesture gestureID, InputFilter filter, bool isDirectional, bool doesRepeat);
        bool AddGamepadAxisMapping(MappingID name, GamepadAxis axis, InputGesture gestureID, InputFilter filter, bool isDirectional, bool doesRepeat);
        bool AddTouchMapping(MappingID name, InputGesture gestureID);

        bool TryGetSignaledInputMapping(MappingID name, out CoreInputControlMapping mapping);
        bool TryGetSignaledInputMapping(MappingID name, int playerIndex, out CoreInputControlMapping mapping);

        bool TryGetSignaledInputButton(MappingID name, int playerIndex, out CoreInputDataButton mapping);

        CoreInputDriverMouse IMouse();
        CoreInputDriverKeyboard IKeyboard();
        CoreInputDriverMultiTouch IMultiTouch();
        CoreInputDriverGamepad IGamePad();

        /// <summary>
        /// playerIndex defaults to 0 when omitted.
        /// </summary>
        bool IsSignaled(MappingID name, int playerIndex = 0);

        bool MultiTouchEnabled();

        void RegisterDriver(InputDeviceType deviceID, CoreInputDriver driver);
    }
}
