/*
 * Abstract base for the device drivers that CoreInput stores by InputDeviceType and updates every
 * LateUpdate; subclasses supply setup and per-frame polling, and the button queries return nothing
 * unless overridden.
 */
using UnityEngine;

namespace LansaLix
{
    //=========================================================================================
    public abstract class CoreInputDriver : MonoBehaviour
    {
        public abstract void Initialize();
        public abstract void Dispose();
        public abstract void OnLateUpdate();

        // Keep track of the last input event time...
        public virtual float lastInputTime { get; protected set; } = 0;

        public virtual bool ReceivedInputThisFrame()
        {
            // Input counts only when lastInputTime equals this frame's Time.time; a value of 0
            // means never.
            return lastInputTime > 0 ? lastInputTime == Time.time : false;
        }

        public virtual CoreInputDataButton GetButton(KeyCode code) { return CoreInput.invalidButtonData; }
        public virtual bool IsButtonSignaled(KeyCode btn, InputGesture gesture) { return false; }
        public virtual void DrawDebug() { }
    }
}
