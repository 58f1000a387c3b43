namespace Dalrolin.Unity.Entities
{
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Marks an entity type that is never pooled: recycling it destroys it.
    /// </summary>
    public interface IGameEntityNoPool
    {
    }

    /// <summary>
    /// An entity type made without a prefab: the manager creates a bare GameObject, adds the
    /// entity and lets it build the rest itself.
    /// </summary>
    public interface IGameEntityNoPrefab
    {
        void OnCreation(GameObject parent);
    }

    /// <summary>
    /// An entity that writes its state into the saved session data and reads it back on load.
    /// </summary>
    public interface IGameEntitySupportsSaveLoad
    {
        void SaveState(IDictionary<string, string> saveData);

        void LoadState(IDictionary<string, string> saveData);
    }
}
