// Stands in for the Unity engine's Transform: the parent/child hierarchy and local and world
// position, rotation and scale, computed through the parent chain.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentTransform;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();

        internal Vector3 localPos = new Vector3(0f, 0f, 0f);
        internal Quaternion localRot = TransformMath.Identity;
        internal Vector3 localScl = new Vector3(1f, 1f, 1f);

        public bool hasChanged = true;

        internal Transform()
        {
        }

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value, true); }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        /// <summary>
        /// Moves this under parent (last sibling). With worldPositionStays the world position, rotation
        /// and scale are kept, otherwise the local ones. Activation changes and OnTransformParentChanged follow.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == this || (parent != null && parent.IsUnder(this)))
            {
                Debug.LogError("Cannot make a transform the child of itself or of one of its children.");
                return;
            }
            bool wasActive = gameObject.activeInHierarchy;
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = LossyScale();
            Attach(parent);
            if (worldPositionStays)
            {
                rotation = worldRotation;
                Vector3 parentScale = parent != null ? parent.LossyScale() : new Vector3(1f, 1f, 1f);
                localScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
                position = worldPosition;
            }
            hasChanged = true;
            bool isActive = gameObject.activeInHierarchy;
            if (wasActive != isActive)
            {
                if (isActive)
                {
                    PlayerLoop.Activate(gameObject);
                }
                else
                {
                    PlayerLoop.Deactivate(gameObject);
                }
            }
            PlayerLoop.SendParentChanged(this);
        }

        /// <summary>Links this under parent without keeping world values or sending messages.</summary>
        internal void Attach(Transform parent)
        {
            if (parentTransform != null)
            {
                parentTransform.children.Remove(this);
            }
            parentTransform = parent;
            if (parent != null)
            {
                parent.children.Add(this);
            }
        }

        private bool IsUnder(Transform ancestor)
        {
            for (Transform t = parentTransform; t != null; t = t.parentTransform)
            {
                if (t == ancestor)
                {
                    return true;
                }
            }
            return false;
        }

        private static float Divide(float a, float b)
        {
            return b == 0f ? 0f : a / b;
        }

        internal virtual Vector3 GetLocalPosition()
        {
            return localPos;
        }

        internal virtual void SetLocalPosition(Vector3 value)
        {
            localPos = value;
        }

        public Vector3 localPosition
        {
            get { return GetLocalPosition(); }
            set { SetLocalPosition(value); hasChanged = true; }
        }

        public Quaternion localRotation
        {
            get { return localRot; }
            set { localRot = value; hasChanged = true; }
        }

        public Vector3 localScale
        {
            get { return localScl; }
            set { localScl = value; hasChanged = true; }
        }

        public Vector3 position
        {
            get { return parentTransform != null ? parentTransform.TransformPoint(localPosition) : localPosition; }
            set { localPosition = parentTransform != null ? parentTransform.InverseTransformPoint(value) : value; }
        }

        public Quaternion rotation
        {
            get { return parentTransform != null ? TransformMath.Multiply(parentTransform.rotation, localRot) : localRot; }
            set { localRotation = parentTransform != null ? TransformMath.Multiply(TransformMath.Inverse(parentTransform.rotation), value) : value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 localEulerAngles
        {
            get { return localRot.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        public Vector3 forward
        {
            get { return TransformMath.Rotate(rotation, new Vector3(0f, 0f, 1f)); }
        }

        public Vector3 right
        {
            get { return TransformMath.Rotate(rotation, new Vector3(1f, 0f, 0f)); }
        }

        public Vector3 up
        {
            get { return TransformMath.Rotate(rotation, new Vector3(0f, 1f, 0f)); }
            set { rotation = Quaternion.FromToRotation(new Vector3(0f, 1f, 0f), value); }
        }

        public Vector3 lossyScale
        {
            get { return LossyScale(); }
        }

        /// <summary>Product of the scales up the chain (rotations ignored, as Unity's lossyScale approximates).</summary>
        internal Vector3 LossyScale()
        {
            Vector3 s = localScl;
            for (Transform t = parentTransform; t != null; t = t.parentTransform)
            {
                s = new Vector3(s.x * t.localScl.x, s.y * t.localScl.y, s.z * t.localScl.z);
            }
            return s;
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 p = localPosition + TransformMath.Rotate(localRot, Scale(point, localScl));
            return parentTransform != null ? parentTransform.TransformPoint(p) : p;
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 p = parentTransform != null ? parentTransform.InverseTransformPoint(point) : point;
            return Unscale(TransformMath.Rotate(TransformMath.Inverse(localRot), p - localPosition), localScl);
        }

        public Vector3 TransformVector(Vector3 vector)
        {
            Vector3 v = TransformMath.Rotate(localRot, Scale(vector, localScl));
            return parentTransform != null ? parentTransform.TransformVector(v) : v;
        }

        /// <summary>A direction turned by the world rotation; scale does not apply.</summary>
        public Vector3 TransformDirection(Vector3 direction)
        {
            return TransformMath.Rotate(rotation, direction);
        }

        private static Vector3 Scale(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        }

        private static Vector3 Unscale(Vector3 a, Vector3 b)
        {
            return new Vector3(Divide(a.x, b.x), Divide(a.y, b.y), Divide(a.z, b.z));
        }

        public void LookAt(Vector3 worldPosition)
        {
            Vector3 direction = worldPosition - position;
            if (direction.x != 0f || direction.y != 0f || direction.z != 0f)
            {
                rotation = Quaternion.LookRotation(direction);
            }
        }

        public void Rotate(Vector3 eulers)
        {
            localRotation = TransformMath.Multiply(localRot, Quaternion.Euler(eulers));
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            Rotate(new Vector3(xAngle, yAngle, zAngle));
        }

        /// <summary>
        /// An index outside the children throws the list's ArgumentOutOfRangeException in this
        /// stub; Unity throws a UnityException saying the transform child is out of bounds.
        /// </summary>
        public Transform GetChild(int index)
        {
            return children[index];
        }

        public int GetSiblingIndex()
        {
            return parentTransform != null ? parentTransform.children.IndexOf(this) : PlayerLoop.RootIndex(this);
        }

        /// <summary>The child with that name, or a path of names separated by '/'; inactive children included.</summary>
        public Transform Find(string name)
        {
            Transform current = this;
            foreach (string part in name.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        public Transform FindChild(string name)
        {
            return Find(name);
        }

        /// <summary>
        /// This stub enumerates a copy of the children taken when the loop starts, so children
        /// added, removed or moved during the loop do not change what it visits. Unity's enumerator
        /// reads the live child list on each step.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return children.ToArray().GetEnumerator();
        }
    }

    /// <summary>Quaternion operations the transforms need, on the raw components.</summary>
    internal static class TransformMath
    {
        internal static readonly Quaternion Identity = new Quaternion { x = 0f, y = 0f, z = 0f, w = 1f };

        internal static Quaternion Multiply(Quaternion a, Quaternion b)
        {
            return new Quaternion
            {
                x = a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                y = a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
                z = a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
                w = a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z
            };
        }

        internal static Quaternion Inverse(Quaternion q)
        {
            float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
            if (n == 0f)
            {
                return Identity;
            }
            return new Quaternion { x = -q.x / n, y = -q.y / n, z = -q.z / n, w = q.w / n };
        }

        internal static Vector3 Rotate(Quaternion q, Vector3 v)
        {
            float tx = 2f * (q.y * v.z - q.z * v.y);
            float ty = 2f * (q.z * v.x - q.x * v.z);
            float tz = 2f * (q.x * v.y - q.y * v.x);
            return new Vector3(
                v.x + q.w * tx + (q.y * tz - q.z * ty),
                v.y + q.w * ty + (q.z * tx - q.x * tz),
                v.z + q.w * tz + (q.x * ty - q.y * tx));
        }
    }
}
