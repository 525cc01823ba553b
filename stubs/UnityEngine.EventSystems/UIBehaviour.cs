// Stand-in for Unity's UI package (UnityEngine.EventSystems): UIBehaviour, the base of the UI and event-system
// components. It only declares the life-cycle methods as overridable, so the engine's frame loop finds them by name.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }

        protected virtual void OnEnable() { }

        protected virtual void Start() { }

        protected virtual void OnDisable() { }

        protected virtual void OnDestroy() { }

        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }
}
