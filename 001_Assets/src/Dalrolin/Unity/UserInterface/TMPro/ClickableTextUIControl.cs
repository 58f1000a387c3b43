namespace Dalrolin.Unity.UserInterface.TMPro
{
    using global::TMPro;
    using UnityEngine;

    /// <summary>
    /// A text mesh that answers the pointer like a button; <see cref="Text"/> is the text shown.
    /// </summary>
    public class ClickableTextUIControl : UnityUIMouseInputHandler
    {
        [SerializeField]
        private TextMeshProUGUI textMesh;

        private TextMeshProUGUI TextMesh
        {
            get
            {
                if (textMesh == null)
                {
                    textMesh = this.GetComponentInChildren<TextMeshProUGUI>(true);
                }
                return textMesh;
            }
        }

        public string Text
        {
            get { return TextMesh.text; }
            set { TextMesh.text = value; }
        }
    }
}
