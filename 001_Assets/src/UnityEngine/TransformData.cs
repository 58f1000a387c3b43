/*
 * Holds a snapshot of a Transform's world position and rotation, copied in by the constructor or
 * Get and written back by Set, with a flag telling a filled snapshot from a default one.
 */
using UnityEngine;

namespace UnityEngine
{
    public struct TransformData
    {
        private Vector3 position;
        private Quaternion rotation;

        /// <summary>
        /// False only for a default-constructed struct; every setter and copy method sets it.
        /// </summary>
        private bool hasData;

        public Vector3 Position { get { return position; } set { position = value; hasData = true; } }

        public Quaternion Rotation { get { return rotation; } set { rotation = value; hasData = true; } }

        public bool HasData { get { return hasData; } }

        public TransformData(Transform sourceTransform)
        {
            position = sourceTransform.position;
            rotation = sourceTransform.rotation;
            hasData = true;
        }

        public void Get(Transform sourceTransform)
        {
            position = sourceTransform.position;
            rotation = sourceTransform.rotation;
            hasData = true;
        }

        public void Set(Transform destTransform)
        {
            destTransform.position = position;
            destTransform.rotation = rotation;
            hasData = true;
        }
    }
}
