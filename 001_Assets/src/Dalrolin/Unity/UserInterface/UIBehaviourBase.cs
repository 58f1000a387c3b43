namespace Dalrolin.Unity.UserInterface
{
    /// <summary>
    /// Base of interface behaviours. Besides what <see cref="MonoBehaviourBase"/> does on awake,
    /// Start fills the [CacheComponent] fields still empty, for components added to the object
    /// after it woke (interface elements built from code get theirs that way).
    /// </summary>
    public abstract class UIBehaviourBase : MonoBehaviourBase
    {
        protected virtual void Start()
        {
            CacheComponents(this);
        }
    }
}
