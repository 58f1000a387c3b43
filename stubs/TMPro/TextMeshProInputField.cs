// Stand-in for TextMesh Pro's input field (TMPro.TextMeshProInputField): it keeps the text, applies the
// character limit, reports changes through onValueChange and the end of an edit through onEndEdit.
// Nothing types into it without a keyboard; the game and tests set its text.
using UnityEngine;
using UnityEngine.Events;

namespace TMPro
{
    public class TextMeshProInputField : MonoBehaviour
    {
        public class SubmitEvent : UnityEvent<string> { }

        public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] private string m_Text = string.Empty;
        [SerializeField] private int m_CharacterLimit;
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] private OnChangeEvent m_OnValueChange = new OnChangeEvent();
        private bool m_AllowInput;

        public SubmitEvent onEndEdit => m_OnEndEdit;

        public OnChangeEvent onValueChange => m_OnValueChange;

        public string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? string.Empty;
                if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit)
                    value = value.Substring(0, m_CharacterLimit);
                if (value == m_Text)
                    return;
                m_Text = value;
                m_OnValueChange.Invoke(m_Text);
            }
        }

        /// <summary>Most characters the text may hold; 0 for no limit.</summary>
        public int characterLimit
        {
            get { return m_CharacterLimit; }
            set { m_CharacterLimit = value < 0 ? 0 : value; text = m_Text; }
        }

        /// <summary>Gives the field the focus for typing.</summary>
        public void ActivateInputField()
        {
            m_AllowInput = true;
        }

        /// <summary>Takes the focus away; a focused field ends its edit, reporting the text to onEndEdit.</summary>
        public void DeactivateInputField()
        {
            if (!m_AllowInput)
                return;
            m_AllowInput = false;
            m_OnEndEdit.Invoke(m_Text);
        }
    }
}
