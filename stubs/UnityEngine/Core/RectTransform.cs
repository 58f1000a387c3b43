// Stands in for the Unity engine's RectTransform: anchors, pivot, size and anchored position of a
// UI element, with its rectangle and corners computed from its parent's rectangle.
using System;

namespace UnityEngine
{
    /// <summary>
    /// This stub has no offsetMin, offsetMax or GetLocalCorners, which Unity's RectTransform
    /// provides.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        public enum Edge
        {
            Left = 0,
            Right = 1,
            Top = 2,
            Bottom = 3
        }

        private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        private Vector2 m_SizeDelta = new Vector2(100f, 100f);
        private Vector2 m_AnchoredPosition = new Vector2(0f, 0f);

        internal RectTransform()
        {
        }

        /// <summary>Takes the place of the plain Transform the GameObject had.</summary>
        internal void TakeOver(Transform old)
        {
            localRot = old.localRot;
            localScl = old.localScl;
            foreach (Transform child in old.children.ToArray())
            {
                child.Attach(this);
            }
            Transform parentOfOld = old.parentTransform;
            if (parentOfOld != null)
            {
                int index = parentOfOld.children.IndexOf(old);
                parentOfOld.children[index] = this;
                parentTransform = parentOfOld;
            }
            localPosition = old.localPos;
        }

        public Vector2 anchorMin
        {
            get { return m_AnchorMin; }
            set { m_AnchorMin = value; hasChanged = true; }
        }

        public Vector2 anchorMax
        {
            get { return m_AnchorMax; }
            set { m_AnchorMax = value; hasChanged = true; }
        }

        public Vector2 pivot
        {
            get { return m_Pivot; }
            set { m_Pivot = value; hasChanged = true; }
        }

        public Vector2 sizeDelta
        {
            get { return m_SizeDelta; }
            set { m_SizeDelta = value; hasChanged = true; }
        }

        /// <summary>The pivot's position relative to the anchors' reference point.</summary>
        public Vector2 anchoredPosition
        {
            get { return m_AnchoredPosition; }
            set { m_AnchoredPosition = value; hasChanged = true; }
        }

        public Vector3 anchoredPosition3D
        {
            get { return new Vector3(m_AnchoredPosition.x, m_AnchoredPosition.y, localPos.z); }
            set
            {
                m_AnchoredPosition = new Vector2(value.x, value.y);
                localPos = new Vector3(localPos.x, localPos.y, value.z);
                hasChanged = true;
            }
        }

        /// <summary>The rectangle in local space: its size from the anchors and sizeDelta, placed by the pivot.</summary>
        public Rect rect
        {
            get
            {
                Vector2 size = Size();
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        private Rect ParentRect()
        {
            RectTransform parentRect = parentTransform as RectTransform;
            return parentRect != null ? parentRect.rect : new Rect(0f, 0f, 0f, 0f);
        }

        private Vector2 Size()
        {
            Rect p = ParentRect();
            return new Vector2(
                p.width * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x,
                p.height * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y);
        }

        /// <summary>Where in the parent the anchored position is measured from.</summary>
        private Vector2 AnchorReference()
        {
            Rect p = ParentRect();
            return new Vector2(
                p.x + p.width * (m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x),
                p.y + p.height * (m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y));
        }

        internal override Vector3 GetLocalPosition()
        {
            Vector2 reference = AnchorReference();
            return new Vector3(reference.x + m_AnchoredPosition.x, reference.y + m_AnchoredPosition.y, localPos.z);
        }

        internal override void SetLocalPosition(Vector3 value)
        {
            Vector2 reference = AnchorReference();
            m_AnchoredPosition = new Vector2(value.x - reference.x, value.y - reference.y);
            localPos = new Vector3(localPos.x, localPos.y, value.z);
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Rect p = ParentRect();
            if (axis == Axis.Horizontal)
            {
                m_SizeDelta = new Vector2(size - p.width * (m_AnchorMax.x - m_AnchorMin.x), m_SizeDelta.y);
            }
            else
            {
                m_SizeDelta = new Vector2(m_SizeDelta.x, size - p.height * (m_AnchorMax.y - m_AnchorMin.y));
            }
            hasChanged = true;
        }

        /// <summary>Anchors the element to one parent edge, inset from it and sized along that axis.</summary>
        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            bool vertical = edge == Edge.Top || edge == Edge.Bottom;
            bool farEdge = edge == Edge.Top || edge == Edge.Right;
            float anchor = farEdge ? 1f : 0f;
            float pivotValue = vertical ? m_Pivot.y : m_Pivot.x;
            float offset = farEdge ? -inset - size * (1f - pivotValue) : inset + size * pivotValue;
            if (vertical)
            {
                m_AnchorMin = new Vector2(m_AnchorMin.x, anchor);
                m_AnchorMax = new Vector2(m_AnchorMax.x, anchor);
                m_SizeDelta = new Vector2(m_SizeDelta.x, size);
                m_AnchoredPosition = new Vector2(m_AnchoredPosition.x, offset);
            }
            else
            {
                m_AnchorMin = new Vector2(anchor, m_AnchorMin.y);
                m_AnchorMax = new Vector2(anchor, m_AnchorMax.y);
                m_SizeDelta = new Vector2(size, m_SizeDelta.y);
                m_AnchoredPosition = new Vector2(offset, m_AnchoredPosition.y);
            }
            hasChanged = true;
        }

        /// <summary>Fills four corners in world space: bottom left, top left, top right, bottom right.</summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements.");
                return;
            }
            Rect r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.x, r.y, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.x, r.y + r.height, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.x + r.width, r.y + r.height, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.x + r.width, r.y, 0f));
        }
    }
}
