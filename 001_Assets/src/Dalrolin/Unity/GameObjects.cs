namespace Dalrolin.Unity
{
    using System;
    using UnityEngine;
    using Object = UnityEngine.Object;

    public static class GameObjects
    {
        /// <summary>
        ///     Checks <see cref="GameObject.activeSelf" /> to make sure this <paramref name="obj" /> is not
        ///     already active and then attempts to activate it.
        /// </summary>
        public static void Activate(this GameObject obj)
        {
            if (obj.activeSelf)
            {
                return;
            }
            obj.SetActive(true);
        }

        /// <summary>
        ///     Checks <see cref="GameObject.activeSelf" /> to make sure this <paramref name="obj" /> is currently
        ///     active and then attempts to deactivate it.
        /// </summary>
        public static void Deactivate(this GameObject obj)
        {
            if (!obj.activeSelf)
            {
                return;
            }
            obj.SetActive(false);
        }

        /// <summary>
        ///     Checks <see cref="GameObject.activeSelf" /> to make sure this <paramref name="obj" /> isn't redundantly
        ///     set to the <paramref name="active" /> state.
        /// </summary>
        public static void SetActiveChecked(this GameObject obj, bool active)
        {
            // The state is read once so that SetActive is called only when the state actually
            // changes. Equal states do nothing.
            bool isCurrentlyActive = obj.activeSelf;

            if (isCurrentlyActive == false && active)
            {
                obj.SetActive(true);
                return;
            }
            if (isCurrentlyActive && active == false)
            {
                obj.SetActive(false);
            }
        }
    }
}
