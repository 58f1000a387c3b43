using UnityEngine;
using UnityEngine.Events;
using Dalrolin.Unity.EditorExtensions;

namespace Dalrolin.Unity.Entities
{
	/// <summary>
	/// Base for every object the manager tracks. Awake registers it by its concrete type and by
	/// each base type up to MonoBehaviourBase.
	/// </summary>
	[DisallowMultipleComponent]
	public abstract class GameEntity : MonoBehaviourBase
	{
		public delegate void GenerationFinalisedDelegate();
		public event GenerationFinalisedDelegate OnPostGenerationFinalisation = () => { };
		public UnityEvent OnGameEntityRecycleEvent = new UnityEvent();
		public UnityEvent OnGameEntityReuseEvent = new UnityEvent();


		// Store this locally so that we don't need to keep getting the time manager instance.
		private static TimeManager cachedTimeManager = null;
		public static ITimeProvider EntityTimeProvider { get { return cachedTimeManager; } }


		/// <summary>
		/// Sealed so that subclasses cannot skip registration; they hook in through OnAwake
		/// instead.
		/// </summary>
		protected sealed override void OnBehaviourAwake()
		{		
			if (cachedTimeManager == null)
			{
				// The time manager is cached once and shared by all entities; UpdateEntity retries
				// the lookup when it is still null here.
				cachedTimeManager = TimeManager.Instance;
			}
			
			// Seems okay to call in awake...
			GameEntityManager.RegisterGameEntity(this);
			// Subscribe to the domain load events.
			DomainGameEntity.OnPostDomainLoad.AddListener(OnDomainLoad);
			// The listeners stay attached while the entity sits in a pool, so pooled entities
			// still receive domain load and unload calls.
			DomainGameEntity.OnPreDomainUnload.AddListener(OnDomainUnload);

			OnAwake();
		}


		void Start()
		{
			OnStart();
		}


		void OnDestroy()
		{
			DomainGameEntity.OnPostDomainLoad.RemoveListener(OnDomainLoad);
			DomainGameEntity.OnPreDomainUnload.RemoveListener(OnDomainUnload);
		}


		public void UpdateEntity()
		{
			// Allow deferred setting.
			if (cachedTimeManager == null)
			{
				cachedTimeManager = TimeManager.Instance;
			}

			// Don't call anything if the game is supposed to be paused.
			if (cachedTimeManager.TimePaused) return;

			// Logic tick always runs before the game tick, and neither runs while time is paused.
			OnGameLogicTick();
			OnGameTick();
		}
		protected virtual void OnGameTick() { }
		protected virtual void OnGameLogicTick() { }
		protected virtual void OnAwake() { }
		protected virtual void OnStart() { }
		protected virtual void OnDomainLoad() { }
		protected virtual void OnDomainUnload() { }


		public void FinaliseGeneration()
		{
			FinaliseEntityGeneration();
			// Subclass finalisation always runs before the event, so event listeners see the
			// finished entity.
			OnPostGenerationFinalisation();
		}
		protected virtual void FinaliseEntityGeneration() { }


		// Invoked by GameEntityManager when recycling entity.
		void OnRecycle()
		{
			OnGameEntityRecycle();
			OnGameEntityRecycleEvent.Invoke();
		}
		// Invoked by GameEntityManager when reusing entity. Only invoked for entities assigned to pools.
		void OnReuse()
		{
			OnGameEntityReuse();
			OnGameEntityReuseEvent.Invoke();
		}
		protected virtual void OnGameEntityRecycle()
		{

		}
		protected virtual void OnGameEntityReuse()
		{

		}


		public virtual bool IsDestroyed
		{
			get
			{
				// Uses Unity's overloaded equality, so this is true once the native object is
				// destroyed even while the C# reference is alive.
				return this == null;
			}
		}

		public virtual bool IsActive
		{
			get
			{
				return isActiveAndEnabled;
			}
		}
	}
}
