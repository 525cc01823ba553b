// Stand-in for Unity's UI package (UnityEngine.EventSystems): the data passed with events (BaseEventData,
// PointerEventData) and the hit record of a raycast (RaycastResult).
namespace UnityEngine.EventSystems
{
    public abstract class AbstractEventData
    {
        protected bool m_Used;

        public virtual bool used { get { return m_Used; } }

        public virtual void Reset()
        {
            m_Used = false;
        }

        public virtual void Use()
        {
            m_Used = true;
        }
    }

    public class BaseEventData : AbstractEventData
    {
        private readonly EventSystem m_EventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            m_EventSystem = eventSystem;
        }

        /// <summary>
        /// With no event system this getter gives null and the selectedObject setter below does
        /// nothing, whereas Unity's BaseEventData reads straight through the event system and would
        /// throw.
        /// </summary>
        public BaseInputModule currentInputModule
        {
            get { return m_EventSystem != null ? m_EventSystem.currentInputModule : null; }
        }

        /// <summary>The event system's selection; setting it selects through the event system.</summary>
        public GameObject selectedObject
        {
            get { return m_EventSystem != null ? m_EventSystem.currentSelectedGameObject : null; }
            set
            {
                if (m_EventSystem != null) m_EventSystem.SetSelectedGameObject(value, this);
            }
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
            button = InputButton.Left;
        }

        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public bool eligibleForClick { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public int clickCount { get; set; }
        public InputButton button { get; set; }

        /// <summary>
        /// Gives a one-line summary of five fields, whereas Unity's version prints a multi-line
        /// listing that also covers delta, drag state, click eligibility and the raycasts.
        /// </summary>
        public override string ToString()
        {
            return "PointerEventData: button " + button + ", position " + position + ", press " + pointerPress
                + ", enter " + pointerEnter + ", clicks " + clickCount;
        }
    }

    public struct RaycastResult
    {
        private GameObject m_GameObject;

        public GameObject gameObject
        {
            get { return m_GameObject; }
            set { m_GameObject = value; }
        }

        public BaseRaycaster module;
        public float distance;
        public int index;
        public int depth;
        public Vector2 screenPosition;

        public bool isValid
        {
            get { return module != null && gameObject != null; }
        }

        public void Clear()
        {
            this = default(RaycastResult);
        }

        public override string ToString()
        {
            if (!isValid) return "";
            return "Name: " + gameObject + ", module: " + module + ", distance: " + distance + ", depth: " + depth;
        }
    }
}
