namespace Dalrolin
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using Unity;
    using Core;

    /// <summary>
    /// Shifts the object along one of its own axes each time the inspector validates.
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

            // The offset is added on every validation, so repeated edits accumulate: three
            // validations with offset 0.5 on Forward move the object 1.5 units forward.
            this.transform.position += this.axesDict[this.Axis]();
        }
    }
}
