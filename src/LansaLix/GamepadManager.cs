using System;
using System.Collections.Generic;

namespace LansaLix
{
    /// <summary>
    /// Finds pads as they connect and disconnect and polls them. Subclasses decide how pads are
    /// found and read; this base keeps the list and raises the events.
    /// </summary>
    public abstract class GamepadManager
    {
        /// <summary>
        /// Connected pads, in the order they connected.
        /// </summary>
        public List<GamepadDevice> gamepads { get; } = new List<GamepadDevice>();

        public event Action<GamepadDevice> OnGamepadAdded;
        public event Action<GamepadDevice> OnGamepadRemoved;

        /// <summary>
        /// Looks for the pads already connected; each found raises OnGamepadAdded.
        /// </summary>
        public abstract void Init();

        /// <summary>
        /// Once a frame: picks up connection changes, then polls every pad.
        /// </summary>
        public abstract void Update();

        protected void AddGamepad(GamepadDevice gamepad)
        {
            gamepads.Add(gamepad);
            OnGamepadAdded?.Invoke(gamepad);
        }

        protected void RemoveGamepad(GamepadDevice gamepad)
        {
            if (gamepads.Remove(gamepad)) {
                OnGamepadRemoved?.Invoke(gamepad);
            }
        }
    }
}
