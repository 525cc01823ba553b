using UnityEngine;

namespace LansaLix
{
    /// <summary>
    /// Binds one MappingID to one control of one device (a key, a mouse button or axis, a pad
    /// button or axis, or touch) with the gesture that signals it. CoreInput re-evaluates every
    /// mapping once a frame and stores the result in isSignaled and data.
    /// </summary>
    public class CoreInputControlMapping
    {
        /// <summary>
        /// Named input types for callers that compare inputTypeID. Real pointer events from the UI
        /// (UISignals) carry InputType.Axis; fake pointer events carry InputType.None.
        /// </summary>
        public static class InputTypeID
        {
            public const InputType InputTypePointer = InputType.Axis;
        }

        public MappingID id;
        public InputDeviceType deviceID = InputDeviceType.None;
        public InputType inputTypeID = InputType.None;
        public InputFilter inputFilterID = InputFilter.None;
        public InputGesture gestureID = InputGesture.None;

        public KeyCode keyCode = KeyCode.None;
        public MouseButton mouseButtonID = MouseButton.None;
        public MouseAxis mouseAxisID = MouseAxis.None;
        public GamepadButton padButtonID = GamepadButton.None;
        public GamepadAxis padAxisID = GamepadAxis.None;

        /// <summary>
        /// Directional mappings (moving between buttons) are the only ones that let the keyboard
        /// take the input mode over from the mouse.
        /// </summary>
        public bool isDirectional;

        /// <summary>
        /// A held Pressed gesture signals again after CoreInput.repeatRate's delays.
        /// </summary>
        public bool doesRepeat;

        /// <summary>
        /// Normalized screen rect that mouse-button and touch input must fall in.
        /// </summary>
        public Rect hitboxNrml = new Rect(0, 0, 1, 1);

        /// <summary>
        /// Result of the last evaluation.
        /// </summary>
        public bool isSignaled;

        /// <summary>
        /// Input data that signaled the mapping (button, axis or touch data); only meaningful while
        /// isSignaled.
        /// </summary>
        public CoreInputDataButton data;

        /// <summary>
        /// For touch mappings, the iterator over every touch that signaled.
        /// </summary>
        public CoreInputDataTouchIterator iterator;

        /// <summary>
        /// The shared invalid mapping: nothing is signaled and the id is empty.
        /// </summary>
        public CoreInputControlMapping()
        {
            id = new MappingID();
        }

        /// <summary>
        /// A mapping raised by code (UI pointer events) rather than by a device.
        /// </summary>
        public CoreInputControlMapping(MappingID id, InputType inputType)
        {
            this.id = id;
            inputTypeID = inputType;
        }

        /// <summary>
        /// A copy of another mapping under another ID, used when a replacement group stands in for
        /// the mappings it groups.
        /// </summary>
        public CoreInputControlMapping(MappingID id, CoreInputControlMapping source)
        {
            this.id = id;
            deviceID = source.deviceID;
            inputTypeID = source.inputTypeID;
            inputFilterID = source.inputFilterID;
            gestureID = source.gestureID;
            keyCode = source.keyCode;
            mouseButtonID = source.mouseButtonID;
            mouseAxisID = source.mouseAxisID;
            padButtonID = source.padButtonID;
            padAxisID = source.padAxisID;
            isDirectional = source.isDirectional;
            doesRepeat = source.doesRepeat;
            hitboxNrml = source.hitboxNrml;
            isSignaled = source.isSignaled;
            data = source.data;
            iterator = source.iterator;
        }

        /// <summary>
        /// Touch mapping.
        /// </summary>
        public CoreInputControlMapping(MappingID id, InputDeviceType deviceID, InputType inputType, InputGesture gesture)
        {
            this.id = id;
            this.deviceID = deviceID;
            inputTypeID = inputType;
            gestureID = gesture;
        }

        /// <summary>
        /// Mouse axis mapping.
        /// </summary>
        public CoreInputControlMapping(MappingID id, InputDeviceType deviceID, InputType inputType, InputGesture gesture, MouseAxis axis)
            : this(id, deviceID, inputType, gesture)
        {
            mouseAxisID = axis;
        }

        /// <summary>
        /// Mouse button mapping; the button is also stored as its Mouse0.. key code, which is what
        /// the mouse driver is queried with.
        /// </summary>
        public CoreInputControlMapping(MappingID id, InputDeviceType deviceID, InputType inputType, InputFilter filter, InputGesture gesture, MouseButton button)
            : this(id, deviceID, inputType, gesture)
        {
            inputFilterID = filter;
            mouseButtonID = button;
            keyCode = KeyCode.Mouse0 + (int)button;
        }

        /// <summary>
        /// Key mapping (keyboard, or mouse when the key code is a mouse button).
        /// </summary>
        public CoreInputControlMapping(MappingID id, InputDeviceType deviceID, InputType inputType, InputFilter filter, InputGesture gesture, KeyCode code, bool isDirectional, bool doesRepeat)
            : this(id, deviceID, inputType, gesture)
        {
            inputFilterID = filter;
            keyCode = code;
            this.isDirectional = isDirectional;
            this.doesRepeat = doesRepeat;
            if (deviceID == InputDeviceType.Mouse && CoreInputDriverMouse.IsSupportedButton(code)) {
                mouseButtonID = (MouseButton)(code - KeyCode.Mouse0);
            }
        }

        /// <summary>
        /// Gamepad button mapping.
        /// </summary>
        public CoreInputControlMapping(MappingID id, InputDeviceType deviceID, InputType inputType, InputFilter filter, InputGesture gesture, GamepadButton button, bool isDirectional, bool doesRepeat)
            : this(id, deviceID, inputType, gesture)
        {
            inputFilterID = filter;
            padButtonID = button;
            this.isDirectional = isDirectional;
            this.doesRepeat = doesRepeat;
        }

        /// <summary>
        /// Gamepad axis mapping.
        /// </summary>
        public CoreInputControlMapping(MappingID id, InputDeviceType deviceID, InputType inputType, InputFilter filter, InputGesture gesture, GamepadAxis axis, bool isDirectional, bool doesRepeat)
            : this(id, deviceID, inputType, gesture)
        {
            inputFilterID = filter;
            padAxisID = axis;
            this.isDirectional = isDirectional;
            this.doesRepeat = doesRepeat;
        }

        /// <summary>
        /// The numeric ID; for enum IDs this is the enum's value, so it casts back to the enum.
        /// </summary>
        public uint GetID()
        {
            return id != null ? id.GetID() : 0u;
        }

        public bool IsID(MappingID other)
        {
            return id != null && id.Equals(other);
        }

        public override string ToString()
        {
            return $"[{id}] {deviceID} {inputTypeID} {gestureID} {(isSignaled ? "signaled" : "")}";
        }
    }
}
