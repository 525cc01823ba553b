// Stand-in for Unity's UI package (UnityEngine.EventSystems): BaseInput (the input source an input module reads,
// replaceable through inputOverride), BaseInputModule and StandaloneInputModule. Input devices are inert here, so the
// modules generate no pointer or navigation events; activating the standalone module applies the event system's
// first selection, as in Unity.
namespace UnityEngine.EventSystems
{
    public class BaseInput : UIBehaviour
    {
        public virtual bool mousePresent
        {
            get { return Input.mousePresent; }
        }
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        private BaseInput m_DefaultInput;
        private BaseInput m_InputOverride;
        private EventSystem m_EventSystem;

        /// <summary>The input this module reads: the override when one is set, else its own BaseInput component.</summary>
        public BaseInput input
        {
            get
            {
                if (m_InputOverride != null) return m_InputOverride;
                if (m_DefaultInput == null)
                {
                    foreach (BaseInput candidate in GetComponents<BaseInput>())
                    {
                        // A derived input on the same object would be an override, so the plain one is the default.
                        if (candidate != null && candidate.GetType() == typeof(BaseInput))
                        {
                            m_DefaultInput = candidate;
                            break;
                        }
                    }
                    if (m_DefaultInput == null) m_DefaultInput = gameObject.AddComponent<BaseInput>();
                }
                return m_DefaultInput;
            }
        }

        public BaseInput inputOverride
        {
            get { return m_InputOverride; }
            set { m_InputOverride = value; }
        }

        protected EventSystem eventSystem
        {
            get
            {
                if (m_EventSystem == null) m_EventSystem = GetComponent<EventSystem>();
                return m_EventSystem;
            }
        }

        protected BaseEventData GetBaseEventData()
        {
            return new BaseEventData(eventSystem);
        }

        public virtual void ActivateModule() { }

        public virtual void DeactivateModule() { }
    }

    public class StandaloneInputModule : BaseInputModule
    {
        [SerializeField]
        private float m_InputActionsPerSecond = 10f;

        [SerializeField]
        private float m_RepeatDelay = 0.5f;

        public float inputActionsPerSecond
        {
            get { return m_InputActionsPerSecond; }
            set { m_InputActionsPerSecond = value; }
        }

        public float repeatDelay
        {
            get { return m_RepeatDelay; }
            set { m_RepeatDelay = value; }
        }

        /// <summary>Selects the event system's current selection, or its first selected object when there is none.</summary>
        public override void ActivateModule()
        {
            base.ActivateModule();
            EventSystem system = eventSystem;
            if (system == null) return;

            GameObject toSelect = system.currentSelectedGameObject;
            if (toSelect == null) toSelect = system.firstSelectedGameObject;
            system.SetSelectedGameObject(toSelect, GetBaseEventData());
        }

        /// <summary>Clears the selection, sending OnDeselect to it.</summary>
        public override void DeactivateModule()
        {
            base.DeactivateModule();
            EventSystem system = eventSystem;
            if (system != null && !system.alreadySelecting) system.SetSelectedGameObject(null, GetBaseEventData());
        }
    }
}
