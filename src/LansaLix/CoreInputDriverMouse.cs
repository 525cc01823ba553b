using UnityEngine;

namespace LansaLix
{
    /// <summary>
    /// Mouse input driver. Polls the mouse buttons (Left, Right, Middle, queried as the key codes
    /// Mouse0 to Mouse2), the pointer position (MouseAxis.MouseXY) and the wheel
    /// (MouseAxis.MouseWheel), and exposes their filtered state.
    /// </summary>
    public class CoreInputDriverMouse : CoreInputDriver
    {
        private const int _buttonCount = (int)MouseButton.Last + 1;

        private readonly CoreInputDataButton[] _buttons = CreateButtons();
        private readonly CoreInputDataAxis _positionAxis = new CoreInputDataAxis();
        private readonly CoreInputDataAxis _wheelAxis = new CoreInputDataAxis();

        private Vector2 _lastPosition;

        /// <summary>
        /// True for the key codes of the mouse buttons this driver polls.
        /// </summary>
        public static bool IsSupportedButton(KeyCode code)
        {
            return code >= KeyCode.Mouse0 && code < KeyCode.Mouse0 + _buttonCount;
        }

        private static CoreInputDataButton[] CreateButtons()
        {
            var buttons = new CoreInputDataButton[_buttonCount];
            for (int i = 0; i < _buttonCount; ++i) {
                buttons[i] = new CoreInputDataButton();
            }
            return buttons;
        }

        public override void Initialize()
        {
            lastInputTime = Time.time;
            _lastPosition = Input.mousePosition;
        }

        public override void Dispose()
        {
            // Leaves every button released, so nothing stays signaled once the driver is gone.
            for (int i = 0; i < _buttonCount; ++i) {
                _buttons[i].UpdateButtonParams(false);
            }
            _wheelAxis.UpdateButtonParams(false, Vector2.zero, 0);
        }

        public override CoreInputDataButton GetButton(KeyCode code)
        {
            if (IsSupportedButton(code)) {
                return _buttons[code - KeyCode.Mouse0];
            }
            return CoreInput.invalidButtonData;
        }

        public override bool IsButtonSignaled(KeyCode code, InputGesture gesture)
        {
            return IsSupportedButton(code) && _buttons[code - KeyCode.Mouse0].IsGestureSignaled(gesture, InputFilter.None, false);
        }

        public CoreInputDataAxis GetAxis(MouseAxis axis)
        {
            switch (axis) {
                case MouseAxis.MouseXY: return _positionAxis;
                case MouseAxis.MouseWheel: return _wheelAxis;
                default: return CoreInput.invalidAxisData;
            }
        }

        public override void OnLateUpdate()
        {
            Vector2 position = Input.mousePosition;
            bool moved = position != _lastPosition;
            _lastPosition = position;
            bool anyInput = moved;

            for (int i = 0; i < _buttonCount; ++i) {
                bool down = Input.GetMouseButton(i);
                anyInput |= down;
                _buttons[i].UpdateButtonParams(down, position);
            }

            // The pointer axis is active on the frames the pointer moves.
            _positionAxis.UpdateButtonParams(moved, position, 0);

            // The wheel axis holds this frame's scroll; its direction is the sign of the vertical
            // scroll.
            Vector2 scroll = Input.mouseScrollDelta;
            bool scrolled = scroll != Vector2.zero;
            anyInput |= scrolled;
            int direction = scroll.y > 0f ? 1 : (scroll.y < 0f ? -1 : 0);
            _wheelAxis.UpdateButtonParams(scrolled, scroll, direction);

            if (anyInput) {
                lastInputTime = Time.time;
            }
        }
    }
}
