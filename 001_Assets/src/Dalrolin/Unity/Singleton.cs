namespace Dalrolin.Unity
{
    /// <summary>
    /// A behaviour with one scene instance reached through <see cref="Instance"/>. The instance
    /// registers itself in Awake, before its own OnBehaviourAwake runs. If Instance is read before
    /// that Awake, or after the instance was destroyed, it is looked up again under the scene's
    /// root objects.
    /// </summary>
    public abstract class Singleton<T> : MonoBehaviourBase where T : MonoBehaviourBase
    {
        private static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindComponentInRootOfType<T>();
                }
                return instance;
            }
        }

        internal override void OnBeforeBehaviourAwake()
        {
            instance = this as T;
        }

        private void OnDestroy()
        {
            if (ReferenceEquals(instance, this))
            {
                instance = null;
            }
        }
    }
}
