// Stand-in for TextMesh Pro's TextContainer (TMPro.TextContainer): the box a world-space text sits in
// and the anchor it is placed by; the value is kept.
using UnityEngine;

namespace TMPro
{
    public enum TextContainerAnchors { TopLeft, Top, TopRight, Left, Middle, Right, BottomLeft, Bottom, BottomRight, Custom }

    public class TextContainer : MonoBehaviour
    {
        [SerializeField] private TextContainerAnchors m_anchorPosition = TextContainerAnchors.Middle;

        public TextContainerAnchors anchorPosition
        {
            get { return m_anchorPosition; }
            set { m_anchorPosition = value; }
        }
    }
}
