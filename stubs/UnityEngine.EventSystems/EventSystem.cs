// Stand-in for Unity's UI package (UnityEngine.EventSystems): EventSystem, which holds the current UI selection and
// sends select/deselect events when it changes, activates its input module (which applies the first selection) and
// gathers raycast hits from the active raycasters. EventSystem.current is the first enabled event system.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();

        [SerializeField]
        private GameObject m_FirstSelected;

        [SerializeField]
        private bool m_sendNavigationEvents = true;

        private GameObject m_CurrentSelected;
        private BaseInputModule m_CurrentInputModule;
        private bool m_SelectionGuard;
        private BaseEventData m_DummyData;

        public static EventSystem current
        {
            get { return s_EventSystems.Count > 0 ? s_EventSystems[0] : null; }
            set
            {
                int index = s_EventSystems.IndexOf(value);
                if (index >= 0)
                {
                    s_EventSystems.RemoveAt(index);
                    s_EventSystems.Insert(0, value);
                }
            }
        }

        public GameObject firstSelectedGameObject
        {
            get { return m_FirstSelected; }
            set { m_FirstSelected = value; }
        }

        public GameObject currentSelectedGameObject
        {
            get { return m_CurrentSelected; }
        }

        public bool sendNavigationEvents
        {
            get { return m_sendNavigationEvents; }
            set { m_sendNavigationEvents = value; }
        }

        /// <summary>True while SetSelectedGameObject is sending its deselect/select events.</summary>
        public bool alreadySelecting
        {
            get { return m_SelectionGuard; }
        }

        public BaseInputModule currentInputModule
        {
            get { return m_CurrentInputModule; }
        }

        private BaseEventData baseEventDataCache
        {
            get
            {
                if (m_DummyData == null) m_DummyData = new BaseEventData(this);
                return m_DummyData;
            }
        }

        /// <summary>
        /// Makes the object the current selection: the old selection's IDeselectHandler components get OnDeselect,
        /// then the new one's ISelectHandler components get OnSelect. Refused while a selection change is running.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }

            m_SelectionGuard = true;
            try
            {
                if (selected == m_CurrentSelected)
                {
                    return;
                }

                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
                m_CurrentSelected = selected;
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            }
            finally
            {
                m_SelectionGuard = false;
            }
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            BaseEventData data = baseEventDataCache;
            data.Reset();
            SetSelectedGameObject(selected, data);
        }

        /// <summary>Fills raycastResults with the hits of every active raycaster, front-most first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (BaseRaycaster raycaster in BaseRaycaster.s_Raycasters.ToArray())
            {
                if (raycaster == null || !raycaster.IsActive()) continue;
                raycaster.Raycast(eventData, raycastResults);
            }

            List<RaycastResult> sorted = raycastResults
                .OrderByDescending(r => r.depth)
                .ThenBy(r => r.distance)
                .ThenBy(r => r.index)
                .ToList();
            raycastResults.Clear();
            raycastResults.AddRange(sorted);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!s_EventSystems.Contains(this)) s_EventSystems.Add(this);
        }

        protected override void OnDisable()
        {
            if (m_CurrentInputModule != null)
            {
                m_CurrentInputModule.DeactivateModule();
                m_CurrentInputModule = null;
            }
            s_EventSystems.Remove(this);
            base.OnDisable();
        }

        /// <summary>
        /// The current event system keeps an active input module on its GameObject: a module that stopped being
        /// active is deactivated, and the first active one is activated when there is none.
        /// </summary>
        protected virtual void Update()
        {
            if (current != this) return;

            if (m_CurrentInputModule != null && !m_CurrentInputModule.IsActive())
            {
                ChangeEventModule(null);
            }

            if (m_CurrentInputModule == null)
            {
                foreach (BaseInputModule module in GetComponents<BaseInputModule>())
                {
                    if (module != null && module.IsActive())
                    {
                        ChangeEventModule(module);
                        break;
                    }
                }
            }
        }

        private void ChangeEventModule(BaseInputModule module)
        {
            if (m_CurrentInputModule == module) return;
            if (m_CurrentInputModule != null) m_CurrentInputModule.DeactivateModule();
            if (module != null) module.ActivateModule();
            m_CurrentInputModule = module;
        }

        public override string ToString()
        {
            return "Selected: " + currentSelectedGameObject;
        }
    }
}
