/*
 * Holds one static, read-only signal object per application-wide event, each created once when the
 * class is first used and never replaced, so any system can raise or listen to an event through
 * this class without a reference to the other side. Listeners stay attached for the program's
 * lifetime unless they are removed. The fields are grouped by area, and a signal's type arguments
 * give the values each event carries.
 */
namespace LansaLix
{
    /// <summary>
    /// Application-wide signals, shared by systems that hold no reference to each other.
    /// </summary>
    public static class CoreSignals
    {
        // Input
        public static readonly Signal<CoreInputControlMapping> ControlMappingTriggered = new Signal<CoreInputControlMapping>();
        /// <summary>
        /// Unlike ControlMappingTriggered, this carries no argument.
        /// </summary>
        public static readonly Signal ControlMappingChanged = new Signal();
        /// <summary>New device mode, then the previous one.</summary>
        public static readonly Signal<InputDeviceType, InputDeviceType> InputModeChanged = new Signal<InputDeviceType, InputDeviceType>();
        /// <summary>
        /// Both gamepad signals carry the device concerned, so a listener can match a removal to an
        /// earlier addition.
        /// </summary>
        public static readonly Signal<GamepadDevice> GamepadAdded = new Signal<GamepadDevice>();
        public static readonly Signal<GamepadDevice> GamepadRemoved = new Signal<GamepadDevice>();
        public static readonly Signal ScrollSensitivityChanged = new Signal();

        // Presentation
        public static readonly Signal LanguageChanged = new Signal();
        public static readonly Signal HideAllTooltips = new Signal();
        public static readonly Signal<float> SafeZoneAdjustmentChanged = new Signal<float>();
        public static readonly Signal CameraArrivedAtDestination = new Signal();
        public static readonly Signal CameraLookingAtDestinationDirection = new Signal();

        // Audio
        public static readonly Signal AdaptiveMusicBoardUpdated = new Signal();
        /// <summary>
        /// Carries the damage type applied, so a sound can be chosen per type.
        /// </summary>
        public static readonly Signal<Damage.Type> DamageAppliedPlaySound = new Signal<Damage.Type>();

        // Gameplay
        public static readonly Signal<CharacterState> BossSpawnedSignal = new Signal<CharacterState>();

        // Application and files
        public static readonly Signal QuittingApplicationSignal = new Signal();
        public static readonly Signal CorruptAssetSignal = new Signal();
        /// <summary>Carries the localization key of the message to show.</summary>
        public static readonly Signal<string> FileIOErrorSignal = new Signal<string>();
        public static readonly Signal MetagameCopiedToEnvSignal = new Signal();
    }
}
