/*
 * Collects per-frame input from up to seven device drivers, stored by InputDeviceType, and matches
 * named control mappings against it. Awake registers the drivers, and each LateUpdate runs every
 * driver, then checks every mapping list and stores isSignaled and data on each mapping. Signaled
 * mappings are then dispatched through CoreSignals, replacement groups may dispatch an extra
 * synthetic mapping, and the device that last received input becomes the current input mode. Query
 * methods such as IsSignaled and TryGetSignaledInputMapping read those stored results, while
 * GetAxis polls the drivers directly. Static helpers hold the gesture sensitivity table, UI
 * raycasts filtered by GUI layers, and a pool of implicit MappingIDs.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Diagnostics;
using LansaLix;
using LansaLix.Logging;

#pragma warning disable 0429

namespace LansaLix
{
    //=========================================================================================
    public class CoreInput : MonoBehaviour, ICoreInput
    {
        //-----------------------------------------------------------------------------------------
        [TooltipAttribute("This allows you to set which layers the GUI is on, for input filtering")]
        public LayerMask GuiLayers = (LayerMask)(-5); // everything but "Interactive" layer on GUIs

        //-----------------------------------------------------------------------------------------
        public struct RepeatRate
        {
            public readonly float initialDelaySecs;
            public readonly float delaySecs;

            public RepeatRate(float initialDelaySecs, float delaySecs)
            {
                this.initialDelaySecs = initialDelaySecs;
                this.delaySecs = delaySecs;
            }
        }
        /// <summary>
        /// Static and settable, so one value is shared by every CoreInput instance; the default
        /// pairs a 0.5 initial delay with a 0.1 delay.
        /// </summary>
        public static RepeatRate repeatRate { get; set; } = new RepeatRate(0.5f, 0.1f);
        /// <summary>
        /// Holds the MappingIDs handed out by AllocImplicitQueryID, which searches it by value so
        /// the same string or enum gets back the same pooled ID until Dispose releases them all.
        /// </summary>
        private static ObjectPool<MappingID> _implicitQueryIDPool = new ObjectPool<MappingID>(() => { return new MappingID(); }, 10, 10);
        /// <summary>
        /// Static, so focus is tracked once for the process; while it is false, LateUpdate returns
        /// before running drivers, and every mapping keeps the isSignaled and data from the last
        /// focused frame.
        /// </summary>
        private static bool isApplicationFocused = true;

        /// <summary>
        /// Returned by lookups that find nothing, and callers read its isSignaled as the answer; it
        /// is never in _ctrlMappings, so LateUpdate never changes it.
        /// </summary>
        public static readonly CoreInputControlMapping invalidMapping = new CoreInputControlMapping();
        public static readonly CoreInputDataButton invalidButtonData = null; // default == null
        public static readonly CoreInputDataAxis invalidAxisData = null; // default == null

        /// <summary>
        /// Normalized rectangle spanning 0..1 on both axes; passing it to SetMappingConstraintRect
        /// lets a mouse button or touch mapping accept input anywhere on screen.
        /// </summary>
        public static readonly Rect hitboxFullScreen = new Rect(0,0,1,1);

        //-----------------------------------------------------------------------------------------
        private CoreInputDriver[] _drivers = new CoreInputDriver[7];

        /// <summary>
        /// One MappingID may own several mappings, for example a key and a gamepad button for the
        /// same action; list order is registration order and decides which mapping
        /// GetFirstSignaledControlMapping and GetAxis report.
        /// </summary>
        private Dictionary<MappingID, List<CoreInputControlMapping>> _ctrlMappings = new Dictionary<MappingID, List<CoreInputControlMapping>>();

        /// <summary>
        /// Checked every LateUpdate, in insertion order, after all mappings have been evaluated.
        /// </summary>
        private List<CoreInputControlMappingReplacementGroup> _replacementGroups = new List<CoreInputControlMappingReplacementGroup>();

        /// <summary>
        /// One iterator shared by every touch mapping; each PerformNewQuery replaces the results of
        /// the previous query.
        /// </summary>
        protected CoreInputDataTouchIterator _touchIterator = new CoreInputDataTouchIterator();

        /// <summary>
        /// Cleared and refilled each LateUpdate with every mapping that signaled that frame, across
        /// all ids, in dictionary order and then list order.
        /// </summary>
        private List<CoreInputControlMapping> _signaledMappings = new List<CoreInputControlMapping>(4);

        /// <summary>
        /// Scratch storage shared by every RaycastUI call; RaycastUI returns this same list, so the
        /// next call overwrites it, and callers must copy the results to keep them.
        /// </summary>
        private static List<RaycastResult> _tempRaycastResults = new List<RaycastResult>(10);
        /// <summary>
        /// Created on first use and reset only when EventSystem.current differs from
        /// _tempEventSystem.
        /// </summary>
        private static PointerEventData _tempPointerEventData = null;
        private static EventSystem _tempEventSystem = null;

        // New structures for gesture timing, and sensitivity...
        private static Dictionary<InputGesture, GestureSensitivity> _sensitivityMappings = new Dictionary<InputGesture, GestureSensitivity>() {
            { InputGesture.Held,        new GestureSensitivity(0.00f, 0.15f) },
            { InputGesture.Tap,         new GestureSensitivity(0.30f, 0.03f) },
            { InputGesture.DoubleTap,   new GestureSensitivity(0.50f, 0.03f) },
            { InputGesture.Drag,        new GestureSensitivity(0.00f, 0.01f) },
            { InputGesture.Swipe,       new GestureSensitivity(0.00f, 0.05f) },
            { InputGesture.Pinch,       new GestureSensitivity(0.00f, 0.10f) },
            { InputGesture.Expand,      new GestureSensitivity(0.00f, 0.10f) },
            { InputGesture.Twist,       new GestureSensitivity(0.00f, 0.03f) },
            { InputGesture.Tilt,        new GestureSensitivity(0.00f, 0.01f) },
            { InputGesture.Shake,       new GestureSensitivity(0.00f, 0.03f) }
        };

        /// <summary>
        /// Default-constructed fallback returned for gestures that have no entry in the table.
        /// </summary>
        private static readonly GestureSensitivity _nullSensitivity = new GestureSensitivity();
        /// <summary>
        /// Static copy of GuiLayers that lets the static RaycastUI filter without an instance; it
        /// keeps this default until Initialize runs.
        /// </summary>
        private static LayerMask _currentGuiLayers = (LayerMask)(-5); // everything but "Interactive" layer

        //-----------------------------------------------------------------------------------------
        public virtual void Awake()
        {
            // Mouse and keyboard drivers are looked up only on platforms that report
            // MouseAndKeyboard; elsewhere their slots stay null, so IMouse and IKeyboard return
            // null and their mappings never signal.
            if (AppManager.PlatformServices.SupportsFeature(PlatformFeature.MouseAndKeyboard))
            {
                RegisterDriver(InputDeviceType.Mouse, GetComponentInChildren<CoreInputDriverMouse>());
                
                // @note: There's no way (apparently) for a platform to determine whether a keyboard is attached, so for now just assuming always on on PC platforms
                RegisterDriver(InputDeviceType.Keyboard, GetComponentInChildren<CoreInputDriverKeyboard>());
            }

            // The gamepad is looked up on every platform, but GetComponentInChildren may still
            // return null, which RegisterDriver stores as it is.
            RegisterDriver(InputDeviceType.Gamepad, GetComponentInChildren<CoreInputDriverGamepad>());
        }

        public virtual void Start()
        {
            // Start runs after every Awake, so the drivers already exist here; if the platform's
            // initial device is not Mouse, the setter dispatches InputModeChanged during startup.
            Initialize();
        }

        private void OnDestroy()
        {
            Dispose();
        }

        public virtual void Initialize()
        {
            _currentGuiLayers = GuiLayers;
            currentInputDeviceMode = AppManager.PlatformServices.GetInitialInputDeviceType();
            // Overwrites the previous mode that the setter just recorded, so both modes are equal
            // after startup.
            previousInputDeviceMode = currentInputDeviceMode;
        }

        public virtual void Dispose()
        {
            // Releases every ID that AllocImplicitQueryID handed out back to the shared static
            // pool, not only IDs requested by this instance.
            _implicitQueryIDPool.ReleaseAll();
        }

        public void RegisterDriver(InputDeviceType deviceID, CoreInputDriver driver)
        {
            // A null driver is still stored and clears the slot; registering a device type again
            // replaces the old driver without calling its Dispose.
            if (driver != null)
            {
                driver.Initialize();
            }

            _drivers[(int)deviceID] = driver;
        }

        private InputDeviceType _currentInputDeviceMode = InputDeviceType.Mouse;
        public InputDeviceType currentInputDeviceMode
        {
            get { return _currentInputDeviceMode; }
            protected set
            {
                // Only a real change records the previous mode and dispatches, so the assignment
                // that LateUpdate makes every frame is silent while the device stays the same.
                if (_currentInputDeviceMode != value)
                {
                    previousInputDeviceMode = _currentInputDeviceMode;
                    _currentInputDeviceMode = value;
                    OnInputDeviceModeChanged();
                }
            }
        }

        public bool currentInputModeUsesNavigation => DeviceUsesNavigation(currentInputDeviceMode);

        public static bool DeviceUsesNavigation(InputDeviceType deviceMode) => (deviceMode == InputDeviceType.Keyboard || deviceMode == InputDeviceType.Gamepad);

        public InputDeviceType previousInputDeviceMode { get;  protected set; } = InputDeviceType.Mouse;

        /// <summary>
        /// Null when no gamepad driver is registered.
        /// </summary>
        public List<GamepadDevice> gamepads => IGamePad() != null ? IGamePad().gamepads : null;

        public static LayerMask currentGuiLayers => _currentGuiLayers;

        /// <summary>
        /// Written by OnApplicationFocus and compared against click times in
        /// CanAcceptClickAtEventTime.
        /// </summary>
        public static float lastAppFocusTime { get; protected set; } = 0;
        public static float lastCustomClickHandlerTime { get; set; } = 0;

        /// <summary>
        /// Gestures missing from the table, such as any InputGesture value beyond the ten preset
        /// entries, get _nullSensitivity.
        /// </summary>
        public static GestureSensitivity GetGestureSensitivity(InputGesture gestureID)
        {
            GestureSensitivity val;
            if (_sensitivityMappings.TryGetValue(gestureID, out val)) {
                return val;
            }
            return _nullSensitivity;
        }

        public static void SetGestureSensitivity(InputGesture gestureID, GestureSensitivity setting)
        {
            if(_sensitivityMappings.ContainsKey(gestureID)) {
                _sensitivityMappings[gestureID] = setting;
            }
            else {
                _sensitivityMappings.Add(gestureID, setting);
            }
        }

        //-----------------------------------------------------------------------------------------
        // Strongly typed accessors for drivers...
        public CoreInputDriverMouse IMouse() { return (CoreInputDriverMouse)_drivers[(int)InputDeviceType.Mouse]; }
        /// <summary>
        /// Each accessor casts its slot: it returns null when nothing is registered and throws
        /// InvalidCastException if RegisterDriver stored a different driver type there. Awake never
        /// registers MultiTouch, so IMultiTouch stays null unless RegisterDriver is called for it.
        /// </summary>
        public CoreInputDriverKeyboard IKeyboard() { return (CoreInputDriverKeyboard)_drivers[(int)InputDeviceType.Keyboard]; }
        public CoreInputDriverMultiTouch IMultiTouch() { return (CoreInputDriverMultiTouch)_drivers[(int)InputDeviceType.MultiTouch]; }
        public CoreInputDriverGamepad IGamePad() { return (CoreInputDriverGamepad)_drivers[(int)InputDeviceType.Gamepad]; }

        public bool MultiTouchEnabled() 
        {
            // Needs an Android or iOS runtime as well as Unity's multiTouchEnabled flag, so editor
            // and desktop builds report false.
            return (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) && Input.multiTouchEnabled;
        }

        /// <summary>
        /// Runs after every Update, so gameplay code that queries mappings in Update sees the state
        /// computed in the previous frame's LateUpdate.
        /// </summary>
        protected virtual void LateUpdate()
        {
            if (!isApplicationFocused) {
                return;
            }

            // Starts as the current mode, and every driver that reports input this frame
            // overwrites it, so when several devices are active the last one in _drivers order
            // wins.
            InputDeviceType inputDeviceToSyncOnNextFrame = currentInputDeviceMode;
            // At the start of every frame, we drive all drivers and retrieve input data...
            for (int i = 0; i < 7; ++i) {
                if (_drivers[i] != null) {
                    // Drivers must refresh before mappings are evaluated, because
                    // UpdateControlMappingList reads their per-frame button and axis data.
                    _drivers[i].OnLateUpdate();
                    if (_drivers[i].ReceivedInputThisFrame()) {
                        inputDeviceToSyncOnNextFrame = (InputDeviceType)i;
                    }
                }
            }

            // Then we process all the control mappings (which in turn query any drivers they use)...
            _signaledMappings.Clear();
            foreach (KeyValuePair<MappingID, List<CoreInputControlMapping>> entry in _ctrlMappings) {
                List<CoreInputControlMapping> list = entry.Value;
                // playerIndex -1 scans every connected gamepad, so a gamepad mapping signals if
                // any pad matches; per-player filtering happens later, in IsSignaledForPlayer.
                UpdateControlMappingList(list, playerIndex: -1, _signaledMappings);
            }

            foreach(CoreInputControlMappingReplacementGroup replacementGroup in _replacementGroups) {
                CoreInputControlMapping replacementMapping;
                // The synthetic mapping carries the group's output id and is dispatched before any
                // of the ordinary signaled mappings below.
                if(replacementGroup.TryReplaceSignaledMappings(_signaledMappings, out replacementMapping)) {

                    // A new mapping object is allocated for each replacement on each frame it
                    // fires.
                    var syntheticMapping = new CoreInputControlMapping(replacementGroup.outputMappingID, replacementMapping);
                    CoreSignals.ControlMappingTriggered.Dispatch(syntheticMapping);
                }
            }

            
            bool anyDirectionalMappingSignaled = false;
            foreach (CoreInputControlMapping signaledMapping in _signaledMappings) {
                // isSignaled is checked again because the replacement groups ran after these
                // entries were collected.
                if (signaledMapping.isSignaled) {
                    // Dispatch signaled mappings with particular functionality...
                    CoreSignals.ControlMappingTriggered.Dispatch(signaledMapping);

                    // Remembers whether any dispatched mapping is directional, which decides the
                    // mouse-to-keyboard handover below.
                    anyDirectionalMappingSignaled |= signaledMapping.isDirectional;
                }
            }

            // Leaving mouse mode for keyboard is limited: a key press keeps the Mouse mode unless
            // a directional mapping fired and no TMP_InputField is selected. For example, typing a
            // letter in mouse mode leaves the mode at Mouse. Changes to any other device are not
            // limited.
            if (currentInputDeviceMode == InputDeviceType.Mouse && inputDeviceToSyncOnNextFrame == InputDeviceType.Keyboard) {

                // only let the keyboard take over from the mouse for directional mappings (e.g. moving between buttons in a group)
                if (anyDirectionalMappingSignaled == false) {
                    return;
                }
                
                // This is a temporary tweak to prevent the mouse taking back input mode on subsequent frames
                // when they're entering text in a UITextField
                var selectedGameObject = EventSystem.current?.currentSelectedGameObject;
                // While a text field is selected, even directional keys leave the mode at Mouse.
                if (selectedGameObject != null && selectedGameObject.GetComponent<TMPro.TMP_InputField>() != null) {
                    return;
                }
            }
            // Goes through the setter, which dispatches InputModeChanged only when the mode
            // actually changes.
            currentInputDeviceMode = inputDeviceToSyncOnNextFrame;
        }

        private void OnApplicationFocus(bool focus)
        {
            // Static flag, so every CoreInput instance stops updating while the application is
            // unfocused.
            isApplicationFocused = focus;
            if (focus) {
                // Time of regaining focus, used by CanAcceptClickAtEventTime to refuse clicks
                // close to it.
                lastAppFocusTime = Time.time;
            }

        }

        /// <summary>
        /// Reads state computed in the last LateUpdate, where every pad was scanned, and keeps a
        /// gamepad mapping only if pad playerIndex signals it; the first signaled mapping in
        /// registration order decides.
        /// </summary>
        public bool IsSignaled(MappingID id, int playerIndex = 0)
        {
            List<CoreInputControlMapping> list = null;
            if (_ctrlMappings.TryGetValue(id, out list)) {
                
                // When nothing qualifies this is invalidMapping, whose isSignaled gives the false
                // result.
                CoreInputControlMapping mapping = GetFirstSignaledControlMapping(list, playerIndex);
                return mapping.isSignaled;
            }

            return false;
        }

        /// <summary>
        /// Defaults to player 0, so a gamepad mapping counts only for pad 0; keyboard, mouse and
        /// touch mappings ignore the index.
        /// </summary>
        public bool TryGetSignaledInputMapping(MappingID id, out CoreInputControlMapping mapping)
        {
            return TryGetSignaledInputMapping(id, playerIndex: 0, out mapping);
        }

        public bool TryGetSignaledInputMapping(MappingID id, int playerIndex, out CoreInputControlMapping mapping)
        {
            List<CoreInputControlMapping> list = null;
            if (_ctrlMappings.TryGetValue(id, out list)) {
                mapping = GetFirstSignaledControlMapping(list, playerIndex);
                return mapping.isSignaled;
            }

            // An unknown id yields invalidMapping rather than null, so callers can read fields
            // without a null check.
            mapping = invalidMapping;
            return false;
        }
        public bool TryGetSignaledInputButton(MappingID id, int playerIndex, out CoreInputDataButton button)
        {
            List<CoreInputControlMapping> list = null;
            if (_ctrlMappings.TryGetValue(id, out list)) {
                CoreInputControlMapping mapping = GetFirstSignaledControlMapping(list, playerIndex);
                // data is copied even when nothing signaled, so callers should check the return
                // value before using button.
                button = mapping.data;
                return mapping.isSignaled;
            }

            button = invalidButtonData;
            return false;
        }

        /// <summary>
        /// playerIndex is not used. The dictionary's own list is returned, so adding to it or
        /// removing from it changes what LateUpdate evaluates.
        /// </summary>
        public bool TryGetInputMappingList(MappingID id, int playerIndex, out List<CoreInputControlMapping> list)
        {
            list = null;
            return _ctrlMappings.TryGetValue(id, out list);
        }

        /// <summary>
        /// Returns the first mapping registered for deviceID whether or not it is signaled;
        /// playerIndex only passes through to TryGetInputMappingList.
        /// </summary>
        public bool TryGetInputMappingForDevice(MappingID id, int playerIndex, InputDeviceType deviceID, out CoreInputControlMapping mapping)
        {
            List<CoreInputControlMapping> list = null;
            if (TryGetInputMappingList(id, playerIndex, out list)) {

                for (int i = 0; i < list.Count; ++i) {
                    mapping = list[i];
                    if (mapping.deviceID == deviceID) {
                        return true;
                    }
                }
            }

            mapping = invalidMapping;
            return false;
        }


        /// <summary>
        /// Unlike the signaled queries, this polls the drivers directly instead of reading stored
        /// isSignaled, and returns the first mapping in list order that yields a value. Button
        /// mappings give 1, or -1 with NegativeAxis, so a held key mapped with NegativeAxis returns
        /// -1.
        /// </summary>
        public float GetAxis(MappingID id, int playerIndex = 0)
        {
            List<CoreInputControlMapping> list = null;
            if (_ctrlMappings.TryGetValue(id, out list)) {

                for (int i = 0; i < list.Count; ++i) {
                    CoreInputControlMapping mapping = list[i];

                    InputDeviceType deviceID = mapping.deviceID;
                    switch (deviceID)
                    {
                        case InputDeviceType.Keyboard:
                            if (IKeyboard() != null && IKeyboard().GetButton(mapping.keyCode).IsGestureSignaled(mapping.gestureID, mapping.inputFilterID, mapping.doesRepeat)) {
                                return mapping.inputFilterID == InputFilter.NegativeAxis ? -1 : 1;
                            }
                            break;
                        
                        case InputDeviceType.Mouse:
                            if (IMouse() != null) {
                                switch (mapping.inputTypeID)
                                {
                                    case InputType.Button:
                                        if (((CoreInputDriver)IMouse()).GetButton(mapping.keyCode).IsGestureSignaled(mapping.gestureID, mapping.inputFilterID, false)) {
                                            return mapping.inputFilterID == InputFilter.NegativeAxis ? -1 : 1;
                                        }
                                        break;
                                    case InputType.Axis:
                                        // A mouse axis returns position.x without checking its
                                        // gesture, so a mouse axis mapping earlier in the list
                                        // always answers, and later mappings are never reached.
                                        return IMouse().GetAxis(mapping.mouseAxisID).position.x;
                                }                                
                            }
                            break;
                        case InputDeviceType.Gamepad:
                            // A playerIndex at or beyond the connected pad count skips gamepad
                            // mappings for this id.
                            if (IGamePad() != null && playerIndex < IGamePad().GetGamepadCount()) {
                                switch (mapping.inputTypeID)
                                {
                                    case InputType.Button:
                                        if (IGamePad().GetButton(mapping.padButtonID, playerIndex).IsGestureSignaled(mapping.gestureID, mapping.inputFilterID, mapping.doesRepeat)) {
                                            return mapping.inputFilterID == InputFilter.NegativeAxis ? -1 : 1;
                                        }
                                        break;
                                    case InputType.Axis:
                                        {
                                            CoreInputDataAxis axisData = IGamePad().GetAxis(mapping.padAxisID, playerIndex);
                                            if (axisData.IsGestureSignaled(mapping.gestureID, mapping.inputFilterID, mapping.doesRepeat)) {
                                                // Horizontal sticks and triggers report position.x
                                                // and vertical sticks report position.y; a signaled
                                                // axis not listed here falls through to the next
                                                // mapping.
                                                switch (mapping.padAxisID)
                                                {
                                                    case GamepadAxis.LeftStickX:
                                                    case GamepadAxis.RightStickX:
                                                    case GamepadAxis.LeftTrigger:
                                                    case GamepadAxis.RightTrigger:
                                                        return axisData.position.x;
                                                    case GamepadAxis.LeftStickY:
                                                    case GamepadAxis.RightStickY:
                                                        return axisData.position.y;
                                                }
                                            }
                                            break;
                                        }
                                }
                            }
                            break;
                        default: break; // Touch inputs do not support returning an axis value
                    }

                }
            }

            return 0.0f;
        }

        //-----------------------------------------------------------------------------------------
        // Mapping a name (MappingID) to an input device (InputDevice.ID),
        // and an input control (InputDevice.Enums.Button) and a response (Response)...
        private void AddCtrlMapping(MappingID key, CoreInputControlMapping mapping)
        {
            List<CoreInputControlMapping> list = null;
            if(_ctrlMappings.TryGetValue(key, out list)) {
                list.Add(mapping);
            }
            else {
                list = new List<CoreInputControlMapping>() { mapping };
                _ctrlMappings.Add(key, list);
            }

            // Inform keyboard of custom buttons so that it can be optimised...
            if (mapping.deviceID == InputDeviceType.Keyboard && IKeyboard() != null) {
                // Key data is registered only when the mapping is added, so keyboard mappings
                // added while no keyboard driver is registered never reach AddKeyData.
                IKeyboard().AddKeyData(mapping.keyCode);
            }
        }
        private void RemoveCtrlMapping(CoreInputControlMapping mapping)
        {
            List<CoreInputControlMapping> list = null;
            if (_ctrlMappings.TryGetValue(mapping.id, out list)) {
                // Removes by reference from the list for mapping.id; an emptied list stays in the
                // dictionary under its key.
                list.Remove(mapping);
            }
        }

        public CoreInputControlMapping AddButtonMapping(MappingID id, KeyCode code, InputGesture gesture, InputFilter filter = InputFilter.None, bool isDirectional=false, bool doesRepeat = false)
        {
            // KeyCode.None is 0, so this refuses it and returns null without adding anything.
            if (code > 0) {
                InputDeviceType device = InputDeviceType.Keyboard;

                // Automatically map a mouse device mapping when using a mouse-button keycode...
                if (CoreInputDriverMouse.IsSupportedButton(code)) {
                    device = InputDeviceType.Mouse;
                }

                CoreInputControlMapping mapping = new CoreInputControlMapping(id, device, InputType.Button, filter, gesture, code, isDirectional, doesRepeat);
                AddCtrlMapping(id, mapping);
                return mapping;
            }

            return null;
        }
        public bool AddMouseButtonMapping(MappingID id, MouseButton button, InputGesture gesture, InputFilter filter = InputFilter.None)
        {
            // Accepts only buttons in the range INRANGE checks, from 0 up to Middle; anything else
            // returns false and adds nothing.
            if (((int)button).INRANGE((int)0, (int)MouseButton.Middle)) {
                var mapping = new CoreInputControlMapping(id, InputDeviceType.Mouse, InputType.Button, filter, gesture, button);
                AddCtrlMapping(id, mapping);
                return true;
            }
            return false;
        }

        public bool AddMouseAxisMapping(MappingID id, MouseAxis axis, InputGesture gesture)
        {
            // Axes outside the range from MouseXY to Last are refused with false.
            if (((int)axis).INRANGE((int)MouseAxis.MouseXY, (int)MouseAxis.Last)) {
                var mapping = new CoreInputControlMapping(id, InputDeviceType.Mouse, InputType.Axis, gesture, axis);
                AddCtrlMapping(id, mapping);
                return true;
            }
            return false;
        }

        public bool AddGamepadButtonMapping(MappingID id, GamepadButton button, InputGesture gesture, InputFilter filter = InputFilter.None, bool isDirectional=false, bool doesRepeat=false)
        {
            // No range check is made, so every GamepadButton value is accepted.
            var mapping = new CoreInputControlMapping(id, InputDeviceType.Gamepad, InputType.Button, filter, gesture, button, isDirectional, doesRepeat);
            AddCtrlMapping(id, mapping);
            return true;
        }

        public bool AddGamepadAxisMapping(MappingID id, GamepadAxis axis, InputGesture gesture, InputFilter filter = InputFilter.None, bool isDirectional=false, bool doesRepeat=false)
        {
            // Only axes in the range from LeftStickX to RightTrigger, as checked by INRANGE, are
            // added.
            if (((int)axis).INRANGE((int)GamepadAxis.LeftStickX, (int)GamepadAxis.RightTrigger)) {
                var mapping = new CoreInputControlMapping(id, InputDeviceType.Gamepad, InputType.Axis, filter, gesture, axis, isDirectional, doesRepeat);
                AddCtrlMapping(id, mapping);
                return true;
            }
            return false;
        }

        public bool AddTouchMapping(MappingID id, InputGesture gesture)
        {
            // Touch mappings name no control; they match on the gesture, and on the hitbox once
            // SetMappingConstraintRect sets one.
            var mapping = new CoreInputControlMapping(id, InputDeviceType.MultiTouch, InputType.Touch, gesture);
            AddCtrlMapping(id, mapping);
            return true;
        }

        public void RemoveMapping(CoreInputControlMapping mapping)
        {
            RemoveCtrlMapping(mapping);
        }

        public void AddMappingReplacementGroup(MappingID outputMapping, HashSet<MappingID> inputMappings)
        {
            // The output id does not have to be registered as a mapping; LateUpdate dispatches
            // synthetic mappings under it whenever the group replaces signaled mappings.
            _replacementGroups.Add(new CoreInputControlMappingReplacementGroup(outputMapping, inputMappings));
        }

        /// <summary>
        /// Sets a hitbox in normalized 0..1 screen space on every Button and Touch mapping for id
        /// and returns true if the id exists. UpdateControlMappingList tests the hitbox only for
        /// mouse buttons and touch, so keyboard and gamepad buttons store it without effect.
        /// </summary>
        public bool SetMappingConstraintRect(MappingID id, Rect hitboxNrml)
        {
            List<CoreInputControlMapping> list;
            if (_ctrlMappings.TryGetValue(id, out list)) {
                for(int i = 0; i < list.Count; ++i) {
                    CoreInputControlMapping mapping = list[i];
                    switch (mapping.inputTypeID) {
                        case InputType.Button:
                            mapping.hitboxNrml = hitboxNrml;
                            break;
                        case InputType.Touch:
                            mapping.hitboxNrml = hitboxNrml;
                            break;

                        default:break;
                    }
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Re-evaluates every mapping in list against the current driver data and writes isSignaled
        /// and data back onto each mapping. With playerIndex -1 gamepad mappings consider every
        /// pad, and each signaled mapping is appended to signaledListOut when one is given.
        /// </summary>
        private void UpdateControlMappingList(List<CoreInputControlMapping> list, int playerIndex = -1, List<CoreInputControlMapping> signaledListOut = null)
        {
            CoreInputDataButton btnData = null;
            CoreInputDataAxis axisData = null;
            int maxGamepads;
            int minGamepadIndex;
            int maxGamePadIndex;
            for (int i = 0; i < list.Count; ++i) {
                CoreInputControlMapping mapping = list[i];

                // Reset first, so a missing driver or an unhandled device type leaves the mapping
                // off for this frame.
                mapping.isSignaled = false;

                InputDeviceType deviceID = mapping.deviceID;
                switch (deviceID)
                {
                    case InputDeviceType.Keyboard:
                        if (IKeyboard() != null) {
                            btnData = IKeyboard().GetButton(mapping.keyCode);
                            // A null button from the driver counts as not signaled.
                            mapping.isSignaled = btnData?.IsGestureSignaled(mapping.gestureID, mapping.inputFilterID, mapping.doesRepeat) ?? false;
                            mapping.data = mapping.isSignaled ? btnData : invalidButtonData;
                        }
                        break;
                    
                    case InputDeviceType.Mouse:
                        if (IMouse() != null) {
                            switch (mapping.inputTypeID)
                            {
                                case InputType.Button:
                                {
                                    btnData = ((CoreInputDriver)IMouse()).GetButton(mapping.keyCode);
                                    // Mouse buttons always pass false for repeat, so doesRepeat
                                    // has no effect on them.
                                    mapping.isSignaled = btnData?.IsGestureSignaled(mapping.gestureID, mapping.inputFilterID, false) ?? false;
                                    if (mapping.isSignaled)
                                    {
                                        // A click outside the normalized hitbox cancels the
                                        // signal. With hitbox (0,0,0.5,1), a click at normalized
                                        // (0.25,0.5) is kept and one at (0.75,0.5) is dropped.
                                        mapping.isSignaled = mapping.hitboxNrml.Contains(btnData.GetPosNormalized());
                                    }
                                    mapping.data = mapping.isSignaled ? btnData : invalidButtonData;
                                    break;
                                }

                                case InputType.Axis:
                                {
                                    axisData = IMouse().GetAxis(mapping.mouseAxisID);
                                    mapping.isSignaled = axisData?.IsGestureSignaled(mapping.gestureID, mapping.inputFilterID, false) ?? false;
                                    mapping.data = mapping.isSignaled ? axisData : invalidAxisData;
                                    break;
                                }
                            }
                        }
                        break;
                    
                    case InputDeviceType.Gamepad:
                        if (IGamePad() != null) 
                        {
                            maxGamepads = IGamePad().GetGamepadCount();
                            // With playerIndex -1 the range runs from 0 to count-1, so three pads
                            // give 0..2, and no pads give an upper bound of -1 that skips the
                            // loop. A set index limits the scan to that one pad.
                            minGamepadIndex = (playerIndex >= 0) ? playerIndex : 0;
                            maxGamePadIndex = (playerIndex >= 0) ? playerIndex : maxGamepads - 1;

                            switch (mapping.inputTypeID)
                            {
                                case InputType.Button:
                                {
                                    CoreInputDataButton signaledButton = null;
                                    for(int gamepadIndex = minGamepadIndex; gamepadIndex <= maxGamePadIndex; ++gamepadIndex) {
                                        // Skips a fixed playerIndex that is beyond the connected
                                        // pads.
                                        if(gamepadIndex < IGamePad().GetGamepadCount()) {
                                            btnData = IGamePad().GetButton(mapping.padButtonID, gamepadIndex);
                                            if(btnData != null && btnData.IsGestureSignaled(mapping.gestureID, mapping.inputFilterID, mapping.doesRepeat)) {
                                                signaledButton = btnData;
                                                // For buttons, the first pad in index order wins.
                                                break;
                                            }
                                        }
                                    }
                                    mapping.isSignaled = (signaledButton != null);
                                    mapping.data = mapping.isSignaled ? signaledButton : invalidButtonData;
                                    break;
                                }
                                
                                case InputType.Axis:
                                {
                                    // we need to find the most active analog stick and only use that one 
                                    // in case more than one gamepads are plugged in
                                    axisData = null;
                                    for(int gamepadIndex = minGamepadIndex; gamepadIndex <= maxGamePadIndex; ++gamepadIndex) {
                                        if(gamepadIndex < IGamePad().GetGamepadCount()) {
                                            CoreInputDataAxis btnDataAxis = IGamePad().GetAxis(mapping.padAxisID, gamepadIndex);
                                            if (btnDataAxis != null && btnDataAxis.IsGestureSignaled(mapping.gestureID, mapping.inputFilterID, mapping.doesRepeat)) {
                                                // Among signaled pads the one with the largest
                                                // GetDistance wins; because the comparison is
                                                // strict, a tie keeps the lower index.
                                                if (axisData == null || (axisData.GetDistance() < btnDataAxis.GetDistance())) {
                                                    axisData = btnDataAxis;
                                                }
                                            }
                                        }
                                    }
                                    mapping.isSignaled = (axisData != null);
                                    mapping.data = mapping.isSignaled ? axisData : invalidAxisData;
                                    break;
                                }
                            }
                        }
                        break;
                    
                    case InputDeviceType.MultiTouch:
                        if (IMultiTouch() != null) {
                            
                            // Query any active fingers that began their touch sequence within the given hitbox surface, and collect them...
                            _touchIterator.PerformNewQuery(IMultiTouch().GetSurface(), mapping.gestureID, mapping.hitboxNrml);

                            mapping.isSignaled = _touchIterator.Count > 0;
                            if (mapping.isSignaled) {
                                // The first matching touch becomes data, and the iterator is kept
                                // on the mapping so the other touches can be reached.
                                mapping.data = _touchIterator.First;
                                mapping.iterator = _touchIterator; // store a copy of the iterator the data was found by...
                            }
                        }
                        break;

                    default:break;
                }

                // Only LateUpdate passes a list, so this is where _signaledMappings is filled.
                if (mapping.isSignaled && signaledListOut != null) {
                    signaledListOut.Add(mapping);
                }
            }
        }

        /// <summary>
        /// Walks the list in registration order and returns the first mapping that is stored as
        /// signaled and also passes IsSignaledForPlayer, or invalidMapping if none does.
        /// </summary>
        private CoreInputControlMapping GetFirstSignaledControlMapping(List<CoreInputControlMapping> list, int playerIndex = 0)
        {
            for (int i = 0; i < list.Count; ++i) {
                CoreInputControlMapping mapping = list[i];
                // The stored isSignaled for a gamepad mapping may come from any pad, because
                // LateUpdate scans them all, so gamepad entries are checked again for this player.
                if (mapping.isSignaled && IsSignaledForPlayer(mapping, playerIndex)) {
                    return mapping;
                }
            }

            return invalidMapping;
        }

        private bool IsSignaledForPlayer(CoreInputControlMapping mapping, int playerIndex)
        {
            // Other devices and negative indices keep the stored result, so playerIndex -1 accepts
            // a gamepad signal from any pad.
            if (mapping.deviceID != InputDeviceType.Gamepad || playerIndex < 0) { return true; }
            // A missing gamepad driver, or an index beyond the connected pads, means not signaled.
            if (IGamePad() == null || playerIndex >= IGamePad().GetGamepadCount()) { return false; }
            switch (mapping.inputTypeID)
            {
                case InputType.Button: return IGamePad().GetButton(mapping.padButtonID, playerIndex)?.IsGestureSignaled(mapping.gestureID, mapping.inputFilterID, mapping.doesRepeat) ?? false;
                case InputType.Axis: return IGamePad().GetAxis(mapping.padAxisID, playerIndex)?.IsGestureSignaled(mapping.gestureID, mapping.inputFilterID, mapping.doesRepeat) ?? false;
            }
            return false;
        }

        public virtual void OnInputDeviceModeChanged()
        {
            // Sends the new mode first and the previous mode second.
            CoreSignals.InputModeChanged.Dispatch(_currentInputDeviceMode, previousInputDeviceMode);
        }

        /// <summary>
        /// Both flags have protected setters, so only CoreInput or a subclass can turn this logging
        /// on.
        /// </summary>
        public static bool printInputEventsToConsole { get; protected set; }
        public static bool printRaycastHitsToConsole { get; protected set; }
        
        /// <summary>
        /// Conditional: without LANSALIX_DEVELOPMENT defined, calls and the evaluation of their
        /// arguments are removed.
        /// </summary>
        [Conditional("LANSALIX_DEVELOPMENT")]
        public static void LogInput(object format, params object[] paramList)
        {
            if (printInputEventsToConsole == true) {
                Log.Debug(LogGroups.Engine, format, paramList);
            }
        }
        /// <summary>
        /// Like LogInput, calls to this are compiled out unless LANSALIX_DEVELOPMENT is defined,
        /// and it logs only while printRaycastHitsToConsole is set.
        /// </summary>
        [Conditional("LANSALIX_DEVELOPMENT")]
        protected static void LogInputRaycast(List<RaycastResult> results)
        {
            if (printRaycastHitsToConsole) {
                for (int i = 0; i < results.Count; ++i) {
                    Log.Debug(LogGroups.Engine, "[CoreInput] Raycast hit: {0}", results[i].gameObject.name);
                }
            }
        }

        public static bool CanAcceptClickAtEventTime(float eventTime)
        {
            var sensitivity = GetGestureSensitivity(InputGesture.Tap);
            // Refuses a click within Tap's secEventWindow of the last focus gain, on either side
            // because the difference is absolute. With a 0.3 window and focus at 10.0, a click at
            // 10.2 is refused and one at 10.4 is accepted. lastAppFocusTime starts at 0, so clicks
            // in the first window after startup are refused too.
            if (Mathf.Abs(eventTime - lastAppFocusTime) < sensitivity.secEventWindow) {
                return false;
            }
            return true;
        }

        public static bool PointOverUI(Vector2 screenPosition)
        {
            // Counts only hits left after layer filtering, so UI on layers outside the GUI layers
            // does not count.
            return RaycastUI(screenPosition).Count > 0;
        }

        public static List<RaycastResult> RaycastUI(Vector2 screenPosition)
        {
            return RaycastUI(screenPosition, layerMask: _currentGuiLayers);
        }

        /// <summary>
        /// Returns the shared _tempRaycastResults, which is empty when no EventSystem exists.
        /// </summary>
        public static List<RaycastResult> RaycastUI(Vector2 screenPosition, LayerMask layerMask)
        {
            _tempRaycastResults.Clear();
            
            var evSys = EventSystem.current;
            if (evSys != null) {
                // The pointer data is created on first use and reset only when EventSystem.current
                // changes.
                if (evSys != _tempEventSystem) {
                    _tempEventSystem = evSys;
                    if (_tempPointerEventData == null) { 
                        _tempPointerEventData = new PointerEventData(_tempEventSystem); 
                    }
                    else { 
                        _tempPointerEventData.Reset();
                    }
                }
                
                _tempPointerEventData.position = screenPosition;
                evSys.RaycastAll(_tempPointerEventData, _tempRaycastResults);
                
                if (_tempRaycastResults.Count > 0) {
                    // Walks backwards so that RemoveAt does not shift entries not yet visited.
                    for (int i = _tempRaycastResults.Count - 1; i >= 0; --i) {
                        var hit = _tempRaycastResults[i];
                        // Keeps a hit only if its layer's bit is set in layerMask; a hit on layer
                        // 5 tests bit 1<<5, which is 32.
                        if ((1 << hit.gameObject.layer & layerMask) == 0) {
                            _tempRaycastResults.RemoveAt(i);
                        }
                    }
                }
            }
            
            return _tempRaycastResults;
        }

        public static T GetUIComponentAtScreenPos<T>(Vector2 pos, bool ignoreBlockers=false) where T : class
        {
            List<RaycastResult> results = RaycastUI(pos);
            if (results != null) {

                // Checking from top to bottom, find any desired components a canvas...
                for (int i = ignoreBlockers ? results.Count : Mathf.Min(1, results.Count), hierarchyExtentIndex = 0; hierarchyExtentIndex < i; ++hierarchyExtentIndex) {
                    T uiComp = results[hierarchyExtentIndex].gameObject.GetComponent<T>();
                    if (uiComp != null) {
                        return uiComp;
                    }
                }
            }
            // T is constrained to class, so this returns null.
            return default(T);
        }

        public static MappingID AllocImplicitQueryID(string value)
        {
            if (_implicitQueryIDPool == null) { return null; }

            var list = _implicitQueryIDPool.toList;
            // Matches pooled IDs by the CRC of the string, so equal strings share one MappingID;
            // otherwise a new pool entry is set from the string.
            var crc = CoreCRC.GenerateCRC(value);
            for (int i = 0; i < list.Count; ++i) {
                if (list[i].m_value == crc) {
                    return list[i];
                }
            }

            var newID = _implicitQueryIDPool.Retrieve();
            newID.Set(value);
            return newID;
        }

        public static MappingID AllocImplicitQueryID(System.Enum value)
        {
            if (_implicitQueryIDPool == null) { return null; }

            var list = _implicitQueryIDPool.toList;
            for (int i = 0; i < list.Count; ++i) {
                // Enum Equals also compares the enum type, so values of different enum types with
                // the same number get separate IDs.
                if (value.Equals(list[i].m_evalue)) {
                    return list[i];
                }
            }

            var newID = _implicitQueryIDPool.Retrieve();
            newID.Set(value);
            return newID;
        }
    }
}
