using UnityEngine;

namespace LansaLix
{
    /// <summary>
    /// Moves a value toward a target a step per frame.
    /// </summary>
    public class CoreInterp
    {
        public enum Method
        {
            // Constant speed in units per second.
            kITLinear,
        }

        private Method _method;
        private float _speed;
        private float _epsilon;

        /// <param name="speed">Units per second.</param>
        /// <param name="epsilon">Distance at which the target counts as reached.</param>
        public CoreInterp(Method method, float speed, float epsilon)
        {
            Set(method, speed, epsilon);
        }

        public void Set(Method method, float speed, float epsilon)
        {
            _method = method;
            _speed = speed;
            _epsilon = epsilon;
        }

        /// <summary>
        /// The position one step of deltaTime from current toward target. Returns true while still
        /// moving, false once the target is reached (result is then the target).
        /// </summary>
        public bool AsVector(Vector3 current, Vector3 target, float deltaTime, out Vector3 result)
        {
            Vector3 toTarget = target - current;
            float distance = toTarget.magnitude;
            // kITLinear, the only method: a constant distance per second.
            float step = _speed * deltaTime;

            if (distance <= _epsilon || step >= distance)
            {
                result = target;
                return false;
            }

            result = current + toTarget * (step / distance);
            return true;
        }
    }
}
