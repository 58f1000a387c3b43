using UnityEngine;
using System;
using System.Linq;
using System.Reflection;
using System.Linq.Expressions;
using System.Collections.Generic;
using Dalrolin.Collections.Generic;
using Dalrolin.Linq;
using Dalrolin.Reflection;
using Dalrolin.Unity.EditorExtensions;

namespace Dalrolin.Unity.Entities
{
	/// <summary>
	/// Tracks entities per type, drives updates for IUnityUpdate entities and pools recycled
	/// entities per concrete type.
	/// </summary>
	public sealed class GameEntityManager : Singleton<GameEntityManager>
	{
		/// <summary>
		/// Each entity appears in the set for its concrete type and in the set for every base type
		/// up to MonoBehaviourBase, so a query for a base type also returns derived entities.
		/// </summary>
		private Dictionary<Type, IGameEntitySet> entities = new Dictionary<Type, IGameEntitySet>(8, ReflectionUtilities.TypeComparer.Comparer);
		private HashSet<GameEntity> allEntities = new HashSet<GameEntity>();
		public static ReadOnlyHashSet<GameEntity> AllEntities
		{
			get
			{
				// Made on first use, so it is there for entities that wake before the manager starts.
				if (Instance.readOnlyAllEntities == null)
					Instance.readOnlyAllEntities = new ReadOnlyHashSet<GameEntity>(Instance.allEntities);
				return Instance.readOnlyAllEntities;
			}
		}

		/// <summary>
		/// Free entities keyed by concrete type. Reuse pops by the exact requested type, so a
		/// pooled subclass is never handed out for its base type.
		/// </summary>
		private Dictionary<Type, Stack<GameEntity>> entityPools = new Dictionary<Type, Stack<GameEntity>>(8, ReflectionUtilities.TypeComparer.Comparer);
		private GameObject entityPoolObject = null;


		// Entities that should have their update functions called.
		private StaleSet<IUnityUpdate> entityUpdateRegistry = new StaleSet<IUnityUpdate>();
		// A cache of the entityUpdateRegistry entities so that we can iterate quickly.
		private IUnityUpdate[] entityUpdateCache = new IUnityUpdate[64];

		// Prefabs loaded from resources folder.
		private static Dictionary<Type, StringDictionary<GameObject>> gameEntityPrefabCache = new Dictionary<Type, StringDictionary<GameObject>>(ReflectionUtilities.TypeComparer.Comparer);

		private ReadOnlyHashSet<GameEntity> readOnlyAllEntities;


		private void Start()
		{
			// Instantiate as early as Awake. '
			// This is because new renderers need to touch the manager in their Awake, which depends on Instance being non-null.
			// If we instantiate this in Awake, then we'd get all kinds of different results depending on how Awake
			// in GameEntity and GameEntityManager end up.
			if (Instance.entityPoolObject == null)
			{
				var obj = new GameObject();
				obj.name = "Entity Pool";
				obj.transform.position = Vector3.zero;
				obj.transform.rotation = Quaternion.identity;
				obj.SetActive(false);

				Instance.entityPoolObject = obj;
			}

			// Entity types marked [ControllerInitialize] have their controller resolved now, so
			// their scene instance is found before anything asks for it.
			foreach (var type in ReflectionUtilities.GetGameAssembly().GetTypes())
			{
				if (typeof(GameEntity).IsAssignableFrom(type) && type.IsDefined(typeof(ControllerInitializeAttribute), false))
				{
					typeof(Controller<>).MakeGenericType(type).GetProperty("Instance").GetValue(null, null);
				}
			}
		}

		/// <summary>
		/// Marks an entity type whose Controller instance is resolved when the manager starts.
		/// </summary>
		[AttributeUsage(AttributeTargets.Class, Inherited = false)]
		public sealed class ControllerInitializeAttribute : Attribute
		{
		}



		private void Update()
		{
			// A few notes on this:
			// 1. Entities may have started out active, and then had been later disabled due to activeness changing.
			// 2. Entites may not have been active at all before registering, but then become active later.
			// Therefore, multiple entities may be registered that are not enabled. In this case, extend functionality
			// should occur by subscribing to OnEnable and OnDisable, cleaning up before serialization if needed.
			var count = entityUpdateRegistry.Count;

			if (count > entityUpdateCache.Length)
			{
				// Doubling leaves room to grow; for example 65 registered entities give a cache of
				// 130.
				entityUpdateCache = new IUnityUpdate[count * 2];
			}

			// The cache is rebuilt only when the registry changed, and cleared first so no stale
			// references remain past the copied range.
			if (entityUpdateRegistry.IsStale())
			{
				Array.Clear(entityUpdateCache, 0, entityUpdateCache.Length);
				entityUpdateRegistry.CopyTo(entityUpdateCache, 0);
			}

			// Ensure that entities are in sync with the whole CPU loop without having any frame lag.
			for (int i = 0; i < count; i++)
			{
				var updateCall = entityUpdateCache[i];

				// Destroyed entities are dropped from the registry during the loop. They remain in
				// the cache until the next rebuild, so the per-slot check still guards them.
				if (updateCall.IsDestroyed)
				{
					entityUpdateRegistry.Remove(updateCall);
				}
				else if (updateCall.IsActive)
				{
					updateCall.OnUnityUpdate();
				}
			}
		}



		// Can supply entityType for recursion if it hasn't been initialised already.
		private void Register(GameEntity entity, Type entityType = null)
		{
			// Needs to be registered for update.
			var castedUpdate = entity as IUnityUpdate;
			if (castedUpdate != null)
			{
				entityUpdateRegistry.Add(castedUpdate);
			}

			// The first call starts at the concrete type. Recursive calls pass each base type in
			// turn.
			entityType = entityType == null ? entity.GetType() : entityType;
			if (!entities.ContainsKey(entityType))
			{
				// Hack using dlr as we know the generic constructor doesnt take arguments (thus is more efficient).
				var newList = ReflectionUtilities.CreateInstanceOfGenericTypeAndCast<IGameEntitySet>(typeof(GameEntitySet<>), entityType);
				entities.Add(entityType, newList);
			}

			entities[entityType].Add(entity);

			// Recursion stops at the type deriving directly from MonoBehaviourBase, and only that
			// last step adds to allEntities.
			if (entityType.BaseType != typeof(MonoBehaviourBase))
			{
				// Your really shouldn't use more than 3 or 4 layers of inheritance anyway.
				Register(entity, entityType.BaseType);
			}
			else
			{
				allEntities.Add(entity);
			}
		}

		// Can supply entityType for recursion if it hasn't been initialised already.
		private void Unregister(GameEntity entity, Type entityType = null)
		{
			var castedUpdate = entity as IUnityUpdate;
			if (castedUpdate != null)
			{
				entityUpdateRegistry.Remove(castedUpdate);
			}

			entityType = entityType == null ? entity.GetType() : entityType;
			if (entities.ContainsKey(entityType))
			{
				entities[entityType].Remove(entity);
			}

			// Walks the same chain as Register, so every per-type set is left consistent.
			if (entityType.BaseType != typeof(MonoBehaviourBase))
			{
				Unregister(entity, entityType.BaseType);
			}
			else
			{
				allEntities.Remove(entity);
			}
		}


		private static bool arePrivateMethodsCached = false;
		private static Action<GameEntity> callPrivateRecycleMethod;
		private static Action<GameEntity> callPrivateReuseMethod;
		private static void InitialisePrivateMethodCallersForGameEntity()
		{
			if (arePrivateMethodsCached)
			{
				return;
			}

			if (callPrivateRecycleMethod == null)
			{
				var recycleInfo = typeof(GameEntity).GetMethod("OnRecycle", BindingFlags.NonPublic | BindingFlags.Instance);
				var recycleParam = Expression.Parameter(typeof(GameEntity), "p");
				var recycleExpression = Expression.Call(recycleParam, recycleInfo);
				// Compiled delegates reach the private OnRecycle and OnReuse without reflection on
				// each call; they are built once and shared.
				callPrivateRecycleMethod = Expression.Lambda<Action<GameEntity>>(recycleExpression, new[] { recycleParam }).Compile();
			}

			if (callPrivateReuseMethod == null)
			{
				var reuseInfo = typeof(GameEntity).GetMethod("OnReuse", BindingFlags.NonPublic | BindingFlags.Instance);
				var reuseParam = Expression.Parameter(typeof(GameEntity), "p");
				var reuseExpression = Expression.Call(reuseParam, reuseInfo);
				callPrivateReuseMethod = Expression.Lambda<Action<GameEntity>>(reuseExpression, new[] { reuseParam }).Compile();
			}

			arePrivateMethodsCached = true;
		}



		public static void RegisterGameEntity(GameEntity entity)
		{
			Instance.Register(entity);
		}
		public static void UnregisterGameEntity(GameEntity entity)
		{
			Instance.Unregister(entity);
		}
		public static ReadOnlyHashSet<T> GetEntitiesOfType<T>() where T : GameEntity
		{
			// If the item doesn't exist in the manager, initialise it and return that hierarchy.
			// This is so that we ensure that we can subscribe to AddPattern and RemovePattern and get all entities afterwards.
			// This will hit for characters for example.
			IGameEntitySet uncastedHierarchy;

			var type = typeof(T);
			if (!Instance.entities.TryGetValue(type, out uncastedHierarchy))
			{
				// Creating an empty set for an unseen type lets callers hold the live read-only
				// view before any entity of that type exists.
				uncastedHierarchy = new GameEntitySet<T>();
				Instance.entities.Add(type, uncastedHierarchy);
			}

			var castedHierarchy = uncastedHierarchy as GameEntitySet<T>;
			return castedHierarchy.Entities;
		}
		public static ReadOnlyHashSet<GameEntity> GetEntitiesOfType(System.Type entityType)
		{
			// If the item doesn't exist in the manager, initialise it and return that hierarchy.
			// This is so that we ensure that we can subscribe to AddPattern and RemovePattern and get all entities afterwards.
			// This will hit for characters for example.
			IGameEntitySet castedEntitySet;

			if (!Instance.entities.TryGetValue(entityType, out castedEntitySet))
			{
				castedEntitySet = ReflectionUtilities.CreateInstanceOfGenericTypeAndCast<IGameEntitySet>(typeof(GameEntitySet<>), entityType);
				Instance.entities.Add(entityType, castedEntitySet);
			}

			return castedEntitySet.UncastedEntities;
		}
		public static void GetEntitiesOfType(System.Type type, HashSet<GameEntity> entitySet)
		{
			// Only list entities that already exist. This thus only returns entities rather than the pool for speed.
			IGameEntitySet uncastedHierarchy;

			if (!Instance.entities.TryGetValue(type, out uncastedHierarchy))
			{
				return;
			}

			// Unlike the overloads above, this one never creates a set for an unseen type.
			entitySet.UnionWith(uncastedHierarchy.UncastedEntities);
		}
		public static void GetEntitiesOfTypes(ICollection<GameEntity> entities, params Type[] entityTypes)
		{
			if (entityTypes == null || entityTypes.Length == 0)
			{
				return;
			}

			var entityHashSet = entities as HashSet<GameEntity>;
			if (entityHashSet != null)
			{
				for (int i = 0; i < entityTypes.Length; i++)
				{
					entityHashSet.UnionWith(GetEntitiesOfType(entityTypes[i]));
				}

				return;
			}

			var entityList = entities as List<GameEntity>;
			if (entityList != null)
			{
				for (int i = 0; i < entityTypes.Length; i++)
				{	
					entityList.AddRange(GetEntitiesOfType(entityTypes[i]));
				}

				return;
			}

			for (int i = 0; i < entityTypes.Length; i++)
			{	
				foreach (var entity in GetEntitiesOfType(entityTypes[i]))
				{
					entities.Add(entity);
				}
			}
		}
		public static T GetSingleEntityOfType<T>() where T : GameEntity
		{
			IGameEntitySet uncastedHierarchy;
			Type type = typeof(T);

		    if (!Instance.entities.TryGetValue(type, out uncastedHierarchy) || uncastedHierarchy.Count == 0)
		        return default(T);

		    GameEntitySet<T> castedHierarchy = uncastedHierarchy as GameEntitySet<T>;
            // Returns any one member; HashSet order is unspecified.
            foreach (T entity in castedHierarchy) return entity;

			return default(T);
		}
		public static bool DoesEntityExist(GameEntity entity)
		{
			return entity != null && AllEntities.Contains(entity);
		}



		/// <summary>
		/// Raised before an entity is recycled or destroyed, while it is still registered.
		/// </summary>
		public static event Action<GameEntity> OnPreEntityRecycle = delegate { };

		/// <summary>
		/// Destroy or recycle an entity depending on its type and assignment to the manager.
		/// Without <paramref name="firePreRecycleEvent"/> OnPreEntityRecycle is not raised, as when
		/// a whole domain is torn down.
		/// </summary>
		public static void RecycleEntity(GameEntity entity, bool forceDestruction = false, bool firePreRecycleEvent = true)
		{
			// In the case where it's double destroyed.
			if (!DoesEntityExist(entity))
			{
				Debugging.Log("Tried to recycle non-existent entity " + (entity != null ? entity.name : "null"), Debugging.MessageTypes.Warning);
				return;
			}

			if (firePreRecycleEvent)
			{
				OnPreEntityRecycle(entity);
			}
			
			// If the entity is assigned to a pool, or we are forcing destruction then we need to unregister it so it doesn't get updated.
			bool entityIsntAssignedToPool = entity as IGameEntityNoPool == null;
			InitialisePrivateMethodCallersForGameEntity();

			// NoPool entities stay registered unless destruction is forced, so they keep being
			// updated and queried.
			if (entityIsntAssignedToPool || forceDestruction) 
			{
				UnregisterGameEntity(entity); 
			}

			var go = entity.gameObject;

			if (forceDestruction)
			{
				callPrivateRecycleMethod(entity);
				Destroy(go);
				return;
			}

			// If no pooling, don't do anything. Still call the recycle regardless to allow for optional clean up if necessary (e.g terrain destruction)
			if (!entityIsntAssignedToPool)
			{
				callPrivateRecycleMethod(entity);
				return;
			}


			// Otherwise, reparent and bring up to scene root for faster performance.
			var tform = entity.transform;
			// Parenting under the inactive pool object takes the entity out of the scene
			// hierarchy; worldPositionStays false keeps its local values.
			tform.SetParent(Instance.entityPoolObject.transform, false);
			tform.localPosition = Vector3.zero;
			tform.localEulerAngles = Vector3.zero;

			// Get a stack of free entities of the entity's type.
			Stack<GameEntity> entityPool;
			var entityType = entity.GetType();
			if (!Instance.entityPools.TryGetValue(entityType, out entityPool))
			{
				entityPool = new Stack<GameEntity>();
				Instance.entityPools.Add(entityType, entityPool);
			}

			entityPool.Push(entity);

			// Don't do this until the end of the tree since otherwise our get components fails.
			go.SetActive(false);

			// Invoke OnRecycle events on children, on self, on parent, on parent's parent... This should be done after all SetActive and Transform work.
			callPrivateRecycleMethod(entity);
		}

		// Requires Linq
		/// <summary>
		/// With <paramref name="eraseDependencies"/> a source collection that can be changed is
		/// emptied afterwards, so nothing keeps referring to the recycled entities.
		/// </summary>
		public static void RecycleEntities(IEnumerable<GameEntity> source, bool forceDestruction = false, bool eraseDependencies = false)
		{
			// Copying first lets the source be a live entity set that RecycleEntity modifies
			// during the loop.
			using (var list = source.ToPooledList())
			{
				for (int i = 0; i < list.Count; i++)
					RecycleEntity(list[i], forceDestruction);
			}
			EraseDependencies(source, eraseDependencies);
		}


		// Requires Linq
		public static void RecycleEntities<TEntity>(IEnumerable<TEntity> source, bool forceDestruction = false, bool eraseDependencies = false) where TEntity : GameEntity
		{
			using (var list = source.ToPooledList())
			{
				for (int i = 0; i < list.Count; i++)
					RecycleEntity(list[i], forceDestruction);
			}
			EraseDependencies(source, eraseDependencies);
		}

		private static void EraseDependencies<TEntity>(IEnumerable<TEntity> source, bool eraseDependencies)
		{
			var collection = source as ICollection<TEntity>;
			if (eraseDependencies && collection != null && !collection.IsReadOnly)
			{
				collection.Clear();
			}
		}


		// Requires Linq
		public static void RecycleEntities<TEntity>(bool forceDestruction = false) where TEntity : GameEntity
		{
			var entities = GetEntitiesOfType<TEntity>();

			using (var list = entities.ToPooledList())
			{
				for (int i = 0; i < list.Count; i++)
					RecycleEntity((GameEntity)list[i], forceDestruction);
			}
		}


		public static T GetNewGameEntityForWorld<T>(Transform parent = null, Vector3 localPosition = default(Vector3), string subTypeName = null) where T : GameEntity
		{
			return (T)(object)GetNewGameEntityForWorld(typeof(T), parent, localPosition, subTypeName);
		}
		public static GameEntity GetNewGameEntityForWorld(Type entityType, Transform parent, Vector3 localPosition = default(Vector3), string subTypeName = null)
		{
			string hierarchyName, prefabName;
			GenerateInternalNames(entityType, subTypeName, out hierarchyName, out prefabName);


			// If the pool already exists, pop an element out.
			Stack<GameEntity> existingStack;

			// A pooled entity is reused only when it was made from the same variant, which its
			// hierarchy name records.
			if (Instance.entityPools.TryGetValue(entityType, out existingStack) && existingStack.Count > 0 &&
			    existingStack.Peek().name == hierarchyName)
			{
				GameEntity entity = existingStack.Pop();
				entity.gameObject.SetActive(true);

				// Registration comes before the reuse callbacks so handlers can find the entity
				// through queries.
				RegisterGameEntity(entity); // Note this must occur before invoking the reuse events.

				// We need to reparent here since we need to reparent/teleport if no pooling is enabled.
				entity.transform.SetParent(parent);
				entity.transform.localPosition = localPosition;

				InitialisePrivateMethodCallersForGameEntity();
				callPrivateReuseMethod(entity);
				return entity;
			}


			// Pool doesn't exist, so create the entity
			GameObject newEntityObject = null;
			GameEntity newEntity = null;

			// This is slow the first time for this type, fast afterwards.			
			if (entityType.ImplementsInterface<IGameEntityNoPrefab>())
			{
				// Set up and initialise entities that don't have a prefab, such as buttons, spawners etc.
				newEntityObject = new GameObject();
				newEntity = newEntityObject.AddComponent(entityType) as GameEntity;

				(newEntity as IGameEntityNoPrefab).OnCreation(newEntityObject);
			}
			else
			{
				// Get the dictionary of this gameEntity if it exists. If not, create a new one.
				StringDictionary<GameObject> cachedPrefabs;
				if (!gameEntityPrefabCache.TryGetValue(entityType, out cachedPrefabs))
				{
					cachedPrefabs = new StringDictionary<GameObject>();
					gameEntityPrefabCache.Add(entityType, cachedPrefabs);
				}
				
				// Get the entity prefab. If it doesn't exist, retrieve from resources. If that doesn't exist, throw.
				GameObject entityPrefab;
				if (!cachedPrefabs.TryGetValue(prefabName, out entityPrefab))
				{
					// Loaded from Resources/Prefabs/<prefabName>. A missing prefab throws and is
					// not cached, so every later request retries the load.
					entityPrefab = (GameObject)Resources.Load("Prefabs/" + prefabName);

					if (entityPrefab == null) throw new Exception("Prefab does not exist for GameEntity type - " + prefabName);

					cachedPrefabs.Add(prefabName, entityPrefab);
				}

				// Use the helper instantiate version of monobehaviourbase to instantiate the entity in a hierarchy more efficiently.
				newEntityObject = MonoBehaviourBase.Instantiate(entityPrefab, false);
				// Takes the first GameEntity on the root; a prefab without one yields null, which
				// then fails at registration.
				newEntity = newEntityObject.GetComponent<GameEntity>();
			}

			newEntityObject.name = hierarchyName;
			newEntityObject.transform.SetParent(parent);
			newEntityObject.transform.localPosition = localPosition;

			// RegisterGameEntity important since can occur in logic executed in Awake/OnEnable
			RegisterGameEntity(newEntity);
			return newEntity;
		}


		// Provides a way to provide good looking hierarchy names without generating garbage everytime a new entity is created.
		private static Dictionary<Type, StringDictionary<string[]>> cachedInternalNames = new Dictionary<Type, StringDictionary<string[]>>(ReflectionUtilities.TypeComparer.Comparer);
		private static void GenerateInternalNames(Type type, string subTypeName, out string hierarchyName, out string prefabName)
		{
			// First, retrieve the dictionary of subtype names and store it in a temporary variable.
			StringDictionary<string[]> subDictionary;

			if (!cachedInternalNames.TryGetValue(type, out subDictionary))
			{
				subDictionary = new StringDictionary<string[]>();
				cachedInternalNames.Add(type, subDictionary);
			}

			// We need to initialise a value for this to avoid issues down the road.
			if (subTypeName == null) subTypeName = "";

			// Now, check if the names have been generated before with this subtype name. If they haven't, generate them.
			string[] cachedNames;
			if (!subDictionary.TryGetValue(subTypeName, out cachedNames))
			{
				// Initialise the array and preallocate some values.
				cachedNames = new string[2];
				// For example type EnemyGameEntity with subtype "Boss" gives "BossEnemy" and
				// "BossEnemyPrefab". A null subtype is treated as empty.
				cachedNames[0] = subTypeName + type.Name.Replace("GameEntity", "");
				cachedNames[1] = cachedNames[0] + "Prefab";

				// Caching per type and subtype means the same string instances are returned, so no
				// garbage is made on later calls.
				subDictionary.Add(subTypeName, cachedNames);
			}

			// Pass out the references.
			hierarchyName = cachedNames[0];
			prefabName = cachedNames[1];
		}
		


		private interface IGameEntitySet
		{
			bool Add(GameEntity entity);
			bool Remove(GameEntity entity);
			bool Contains(GameEntity entity);
			int Count { get; }
			ReadOnlyHashSet<GameEntity> UncastedEntities { get; }
		}


		// This design obviously won't work for multiple domains.
		public static class Controller<TEntity> where TEntity : GameEntity
		{
			private static TEntity instance;
			public static TEntity Instance
			{
				get
				{
					// Re-resolved whenever the cached instance is gone or unregistered, including
					// while it sits in a pool.
					if (!GameEntityManager.DoesEntityExist(instance))
					{
						instance = GetSingleEntityOfType<TEntity>();

						// If it still doesn't exist, just grab it from the root of the hierarchy (ie. not flagged don't destroy)
						if (instance == null)
						{
							instance = MonoBehaviourBase.FindComponentInRootOfType<TEntity>();
						}
					}

					return instance;
				}
			}
		}


		// This could have been done simply by using Dictionary<Type, HashSet<GameEntity>> but this requires that we go through a foreach loop to cast all the values every time we want them.
		// Instead, we can cache the casted values by using Dictionary<Type, IGameEntityHierarchy<TEntity>> and having an interface so that these casted instances can be accessed in raw form.
		private class GameEntitySet<TEntity> : IGameEntitySet, ICollection<TEntity> where TEntity : GameEntity
		{
			public ReadOnlyHashSet<TEntity> Entities { get; private set; }
			public ReadOnlyHashSet<GameEntity> UncastedEntities { get; private set; }

			private readonly HashSet<TEntity> entitySet = new HashSet<TEntity>();
			private readonly HashSet<GameEntity> uncastedEntitySet = new HashSet<GameEntity>();


			public GameEntitySet()
			{
				Entities = new ReadOnlyHashSet<TEntity>(entitySet);
				UncastedEntities = new ReadOnlyHashSet<GameEntity>(uncastedEntitySet);
			}

			public int Count
			{
				get
				{
					return entitySet.Count;
				}
			}
			private TEntity CheckEntityType(GameEntity entity)
			{
				TEntity castedEntity = entity as TEntity;
				if (castedEntity == null)
				{
					// Any entity that is not a TEntity throws here, including a null entity.
					throw new ArgumentNullException("Entity must be the same type as entity set.");
				}

				return castedEntity;
			}

			private bool InternalAdd(GameEntity entity)
			{
				// Check if we can cast.
				TEntity castedEntity = CheckEntityType(entity);

				// If we added successfully, we add on the casted version as well.
				if (uncastedEntitySet.Add(castedEntity))
				{
					entitySet.Add(castedEntity);
					return true;
				}

				// Or, we tried to add an existing entity.
				return false;
			}
			private bool InternalRemove(GameEntity entity)
			{
				// Check if we can cast.
				TEntity castedEntity = CheckEntityType(entity);

				// If we removed, remove the casted version as well.
				if (uncastedEntitySet.Remove(castedEntity))
				{
					entitySet.Remove(castedEntity);
					return true;
				}

				// Or, we failed to remove the nonexistent entity.
				return false;
			}

			public bool Add(GameEntity entity)
			{
				return InternalAdd(entity);
			}
			public bool Add(TEntity entity)
			{
				return InternalAdd(entity);
			}
			public bool Remove(GameEntity entity)
			{
				return InternalRemove(entity);
			}
			public bool Remove(TEntity entity)
			{
				return InternalRemove(entity);
			}
			public bool Contains(GameEntity entity)
			{
				return uncastedEntitySet.Contains(entity);
			}
			public bool Contains(TEntity entity)
			{
				return entitySet.Contains(entity);
			}
			public HashSet<TEntity>.Enumerator GetEnumerator()
			{
				return entitySet.GetEnumerator();
			}

			System.Collections.Generic.IEnumerator<TEntity> System.Collections.Generic.IEnumerable<TEntity>.GetEnumerator()
			{
				return GetEnumerator();
			}
			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			void ICollection<TEntity>.Add(TEntity item)
			{
				InternalAdd(item);
			}

			public void Clear()
			{
				if (uncastedEntitySet.Count > 0) uncastedEntitySet.Clear();
				if (entitySet.Count > 0) entitySet.Clear();
			}
			public void CopyTo(TEntity[] array, int arrayIndex)
			{
				entitySet.CopyTo(array, arrayIndex);
			}
			public void CopyTo(GameEntity[] array, int arrayIndex)
			{
				uncastedEntitySet.CopyTo(array, arrayIndex);
			}
			public bool IsReadOnly
			{
				get
				{
					return false;
				}
			}
		}
	}
}
