using System.Collections.Generic;
using UnityEngine;

namespace LansaLix
{
    /// <summary>
    /// Touch screen input driver. Keeps one CoreInputDataTouch per finger on the screen (the
    /// "surface"), updated from Unity's touches every frame. A finger that lifts stays on the
    /// surface for the frame it lifts, so Released, Tap and Swipe can be read, and is dropped the
    /// frame after.
    /// </summary>
    public class CoreInputDriverMultiTouch : CoreInputDriver
    {
        private readonly List<CoreInputDataTouch> _surface = new List<CoreInputDataTouch>(10);
        private readonly HashSet<int> _fingersSeen = new HashSet<int>();

        public override void Initialize()
        {
            lastInputTime = Time.time;
        }

        public override void Dispose()
        {
            _surface.Clear();
        }

        /// <summary>
        /// Every finger currently tracked, in the order the fingers came down.
        /// </summary>
        public IList<CoreInputDataTouch> GetSurface()
        {
            return _surface;
        }

        public override void OnLateUpdate()
        {
            // Fingers that lifted last frame have been readable for one frame; drop them now.
            _surface.RemoveAll(touch => !touch.isActive);

            _fingersSeen.Clear();
            int touchCount = Input.touchCount;
            for (int i = 0; i < touchCount; ++i) {
                Touch touch = Input.GetTouch(i);
                _fingersSeen.Add(touch.fingerId);

                CoreInputDataTouch data = FindTouch(touch.fingerId);
                if (data == null) {
                    data = new CoreInputDataTouch(touch.fingerId);
                    _surface.Add(data);
                }

                bool down = touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled;
                data.UpdateButtonParams(down, touch.position);
                lastInputTime = Time.time;
            }

            // A finger Unity no longer reports has lifted.
            for (int i = 0; i < _surface.Count; ++i) {
                if (!_fingersSeen.Contains(_surface[i].fingerId)) {
                    _surface[i].UpdateButtonParams(false);
                }
            }
        }

        private CoreInputDataTouch FindTouch(int fingerId)
        {
            for (int i = 0; i < _surface.Count; ++i) {
                if (_surface[i].fingerId == fingerId) {
                    return _surface[i];
                }
            }
            return null;
        }
    }
}
