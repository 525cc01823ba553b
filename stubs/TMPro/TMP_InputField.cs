// Stand-in for the TextMesh Pro package (TMPro): TMP_InputField, a Selectable holding the entered text. A change of
// text invokes onValueChanged; the field takes focus when activated (by ActivateInputField, a left click or being
// selected) and loses it when deactivated, deselected or disabled. There is no keyboard entry or caret drawing.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField]
        protected string m_Text = "";

        [SerializeField]
        private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        [SerializeField]
        private Color m_CaretColor = new Color(50f / 255f, 50f / 255f, 50f / 255f, 1f);

        [SerializeField]
        private bool m_CustomCaretColor;

        private bool m_AllowInput;

        /// <summary>The entered text (null is kept as empty); a change invokes onValueChanged.</summary>
        public string text
        {
            get { return m_Text; }
            set
            {
                string newText = value ?? "";
                if (m_Text == newText) return;
                m_Text = newText;
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        public OnChangeEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public bool isFocused
        {
            get { return m_AllowInput; }
        }

        /// <summary>The caret colour used while customCaretColor is on.</summary>
        public Color caretColor
        {
            get { return m_CaretColor; }
            set { m_CaretColor = value; }
        }

        public bool customCaretColor
        {
            get { return m_CustomCaretColor; }
            set { m_CustomCaretColor = value; }
        }

        /// <summary>Gives the field focus if it is active and interactable.</summary>
        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_AllowInput = true;
        }

        public void DeactivateInputField()
        {
            m_AllowInput = false;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            ActivateInputField();
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }
    }
}
