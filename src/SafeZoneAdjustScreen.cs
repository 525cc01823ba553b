/*
 * Lets the player shrink or grow the screen safe zone by holding increase or decrease inputs, and
 * saves the result to preferences when the screen closes. The nested Helper holds the working
 * percentage and the key states. ApplyScreenInput records presses and releases, Update moves the
 * value each frame while a key is held, and every change is broadcast through a signal. The screen
 * seeds the helper from preferences in Initialize and ticks it only once initialized.
 */
using LansaLix;
using UnityEngine;

public sealed class SafeZoneAdjustScreen : UIScreen
{
    [SerializeField] private GameUISelectableButton _doneButton = default;

    /// <summary>
    /// Its value is meaningful only after Initialize seeds it from preferences.
    /// </summary>
    private Helper _safeZoneAdjustHelper = new Helper();
    private PreferencesManager _preferencesManager;

    public override ScreenName GetScreenName()
    {
        return ScreenName.SafeZoneAdjust;
    }

    public override Hud.State GetHudState()
    {
        return Hud.State.NONE;
    }

    public override ScreenManager.ScreenPriority GetScreenPriority()
    {
        return ScreenManager.ScreenPriority.AboveHud;
    }

    public override IGameUIComponent GetDefaultGameUISelectable()
    {
        return _doneButton;
    }

    public override void NewProviderAvailable(IProvider newProvider)
    {
        base.NewProviderAvailable(newProvider);
        DepInjector.MapProvider(newProvider, ref _preferencesManager);
    }

    protected override bool CanInitialize()
    {
        return base.CanInitialize() && _preferencesManager != null;
    }

    protected override void Initialize()
    {
        base.Initialize();
        _safeZoneAdjustHelper.Initialize(_preferencesManager.SafeZoneAdjustPct);
    }

    public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        if (_safeZoneAdjustHelper.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID))
        {
            return true;
        }

        // Click or Submit is consumed whether or not it hit the Done button, but only Done closes
        // the screen.
        if (triggeredMappingID == InputManager.Controls.Clicked || triggeredMappingID == InputManager.Controls.Submit)
        {
            if (triggeredUI != null && triggeredUI.IsGameUIComponent(_doneButton)) {
                Close();
            }
            return true;
        }

        return true;
    }

    private void Update()
    {
        if (!initialized)
        {
            return;
        }

        _safeZoneAdjustHelper.Update();
    }

    public override void Close()
    {
        // The write is skipped when preferences were never provided.
        if (_preferencesManager != null)
        {
            _preferencesManager.SafeZoneAdjustPct = _safeZoneAdjustHelper.GetSafeZoneAdjustPct();
        }

        base.Close();
    }

    /// <summary>
    /// The intro screen uses this helper too, so both screens adjust the safe zone the same way.
    /// </summary>
    public sealed class Helper
    {
        public void Initialize(float initialSafeZoneAdjustPct)
        {
            _safeZoneAdjustPct = initialSafeZoneAdjustPct;
            _incrKeyDown = false;
            _decrKeyDown = false;
        }

        public float GetSafeZoneAdjustPct()
        {
            return _safeZoneAdjustPct;
        }

        public bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
        {
            switch (triggeredMappingID)
            {
                case InputManager.Controls.SafeZoneIncr:
                    // A key counts as held from a Pressed gesture until any other gesture arrives
                    // for the same control.
                    _incrKeyDown = mapping.gestureID == LansaLix.InputGesture.Pressed;
                    break;
                case InputManager.Controls.SafeZoneDecr:
                    _decrKeyDown = mapping.gestureID == LansaLix.InputGesture.Pressed;
                    break;
                // Other controls are not consumed here, so the screen can handle them.
                default:
                    return false;
            }

            return true;
        }

        public void Update()
        {
            // When both keys are held, both steps apply and they cancel out.
            if (_incrKeyDown)
            {
                UpdateAdjust(1.0f);
            }

            if (_decrKeyDown)
            {
                UpdateAdjust(-1.0f);
            }
        }

        public void UpdateAdjust(float adjustDir)
        {
            // Frame time is capped at 0.033 s, so a long frame can't jump the value. For example,
            // a 16 ms frame while increasing adds 0.04 × 0.016 = 0.00064, so going from 0 to the
            // 0.15 maximum takes about 3.75 s.
            var deltaTime = Mathf.Clamp(Time.unscaledDeltaTime, 0.0f, 0.033f);
            _safeZoneAdjustPct += adjustDir * PercentPerSec * deltaTime;
            _safeZoneAdjustPct = Mathf.Clamp(_safeZoneAdjustPct, 0.0f, MaxPercent);

            // Listeners get the value on every frame a key is held, even when clamping has left it
            // unchanged.
            CoreSignals.SafeZoneAdjustmentChanged.Dispatch(_safeZoneAdjustPct);
        }

        private float _safeZoneAdjustPct = 0.0f;

        // input support
        private bool _incrKeyDown = false;
        private bool _decrKeyDown = false;

        private const float PercentPerSec = 0.04f;
        private const float MaxPercent = 0.15f;
    }
}
