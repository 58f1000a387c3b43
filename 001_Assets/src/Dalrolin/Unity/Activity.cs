namespace Dalrolin.Unity
{
    /// <summary>
    /// Something an owner does over several frames, e.g. a visual effect on a user-interface
    /// object. An <see cref="ActivityList{TOwner}"/> starts it, updates it each frame and ends it
    /// when <see cref="OnUpdate"/> returns false or <see cref="FinishNextUpdate"/> is set.
    /// </summary>
    public abstract class Activity<TOwner> where TOwner : class
    {
        public TOwner Owner { get; private set; }

        /// <summary>
        /// Seconds since the activity started, by the list's clock.
        /// </summary>
        public float ElapsedTime { get; private set; }

        /// <summary>
        /// Set to end the activity at the next update without another <see cref="OnUpdate"/>.
        /// </summary>
        public bool FinishNextUpdate { get; set; }

        public bool IsFinished { get; private set; }

        internal void Start(TOwner owner)
        {
            Owner = owner;
            ElapsedTime = 0f;
            IsFinished = false;
            OnStart();
        }

        /// <summary>
        /// Returns false once the activity has ended.
        /// </summary>
        internal bool Update(float deltaTime)
        {
            if (!IsFinished && !FinishNextUpdate)
            {
                ElapsedTime += deltaTime;
                if (OnUpdate(deltaTime))
                {
                    return true;
                }
            }
            End();
            return false;
        }

        internal void End()
        {
            if (IsFinished)
            {
                return;
            }
            IsFinished = true;
            OnEnd();
        }

        protected virtual void OnStart()
        {
        }

        /// <summary>
        /// Advances the activity; false when it is done.
        /// </summary>
        protected abstract bool OnUpdate(float deltaTime);

        protected virtual void OnEnd()
        {
        }
    }
}
