namespace Dalrolin
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using Unity;
    using Core;

    /// <summary>
    /// Shifts the object along one of its own axes by the offset, set again each time the inspector
    /// validates.
    /// </summary>
    public class TransformHelper : MonoBehaviourBase
    {
        public enum Axes
        {
            Up,
            Forward,
            Right
        }

        [SerializeField]
        private Axes Axis = Axes.Forward;

        [SerializeField, Range(-1, 1)]
        private float offset = 0f;

        /// <summary>
        /// The shift last added to the position; saved with it, so a reload adds nothing again.
        /// </summary>
        [SerializeField, HideInInspector]
        private Vector3 appliedOffset;

        /// <summary>
        /// The lookup is filled lazily because the lambdas read this.transform, which is only
        /// usable once the component exists.
        /// </summary>
        private Dictionary<Axes, Func<Vector3>> axesDict = new Dictionary<Axes, Func<Vector3>>(EnumComparer<Axes>.Comparer);

        private void OnValidate()
        {
            if (this.axesDict.Count == 0)
            {
                this.axesDict.Add(
                    Axes.Forward,
                    () => { return this.transform.forward * this.offset; }
                );

                this.axesDict.Add(
                    Axes.Right,
                    () => { return this.transform.right * this.offset; }
                );

                this.axesDict.Add(
                    Axes.Up,
                    () => { return this.transform.up * this.offset; }
                );
            }

            // Only the change from the offset applied last is added, so repeated validations with
            // offset 0.5 on Forward leave the object 0.5 units forward of where it started.
            var shift = this.axesDict[this.Axis]();
            this.transform.position += shift - this.appliedOffset;
            this.appliedOffset = shift;
        }
    }
}
