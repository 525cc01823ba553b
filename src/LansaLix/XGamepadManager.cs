using System.Collections.Generic;
using UnityEngine;

namespace LansaLix
{
    /// <summary>
    /// Gamepad manager for XInput-style pads, all read with one layout. Unity reports joysticks by
    /// slot (Input.GetJoystickNames): a slot with a name holds a connected pad, and an empty name
    /// means the pad in that slot was unplugged.
    /// </summary>
    public class XGamepadManager : GamepadManager
    {
        private readonly GamepadLayout _layout;
        private readonly List<GamepadDevice> _toRemove = new List<GamepadDevice>();

        public XGamepadManager(GamepadLayout layout)
        {
            _layout = layout;
        }

        public override void Init()
        {
            RefreshConnections();
        }

        public override void Update()
        {
            RefreshConnections();
            for (int i = 0; i < gamepads.Count; ++i) {
                gamepads[i].Poll();
            }
        }

        private void RefreshConnections()
        {
            string[] names = Input.GetJoystickNames() ?? new string[0];

            // Pads whose slot emptied, or now holds another pad, are gone.
            _toRemove.Clear();
            foreach (GamepadDevice pad in gamepads) {
                int slot = pad.joystickNumber - 1;
                if (slot >= names.Length || string.IsNullOrEmpty(names[slot]) || names[slot] != pad.name) {
                    _toRemove.Add(pad);
                }
            }
            foreach (GamepadDevice pad in _toRemove) {
                RemoveGamepad(pad);
            }

            for (int slot = 0; slot < names.Length; ++slot) {
                if (!string.IsNullOrEmpty(names[slot]) && FindBySlot(slot) == null) {
                    AddGamepad(new GamepadDevice(slot + 1, names[slot], _layout));
                }
            }
        }

        private GamepadDevice FindBySlot(int slot)
        {
            foreach (GamepadDevice pad in gamepads) {
                if (pad.joystickNumber == slot + 1) {
                    return pad;
                }
            }
            return null;
        }
    }
}
