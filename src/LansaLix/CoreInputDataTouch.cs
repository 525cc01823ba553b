using UnityEngine;

namespace LansaLix
{
    /// <summary>
    /// Filtered state of one finger on a touch screen, kept by CoreInputDriverMultiTouch for as long
    /// as the finger is down and for the frame it lifts.
    /// </summary>
    public class CoreInputDataTouch : CoreInputDataButton
    {
        public int fingerId { get; private set; }

        public CoreInputDataTouch(int fingerId)
        {
            this.fingerId = fingerId;
        }

        /// <summary>
        /// Normalized screen position where the finger came down; touch mappings only take fingers
        /// that began inside their hitbox.
        /// </summary>
        public Vector2 GetBeginPosNormalized()
        {
            return Normalize(_posPressed);
        }
    }
}
