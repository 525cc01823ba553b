using System.Collections.Generic;
using UnityEngine;

namespace LansaLix
{
    /// <summary>
    /// The touches that answered the last query: the fingers of a touch surface that began inside
    /// a hitbox and show a gesture this frame. Each PerformNewQuery replaces the previous result.
    /// </summary>
    public class CoreInputDataTouchIterator
    {
        private readonly List<CoreInputDataTouch> _matches = new List<CoreInputDataTouch>(4);

        public int Count => _matches.Count;

        /// <summary>
        /// The first matching touch, or null when nothing matched.
        /// </summary>
        public CoreInputDataTouch First => _matches.Count > 0 ? _matches[0] : null;

        public void PerformNewQuery(IList<CoreInputDataTouch> surface, InputGesture gesture, Rect hitboxNrml)
        {
            _matches.Clear();
            if (surface == null) {
                return;
            }

            for (int i = 0; i < surface.Count; ++i) {
                CoreInputDataTouch touch = surface[i];
                if (touch != null
                    && hitboxNrml.Contains(touch.GetBeginPosNormalized())
                    && touch.IsGestureSignaled(gesture, InputFilter.None, false)) {
                    _matches.Add(touch);
                }
            }
        }
    }
}
