/*
 * Supplies mesh and material data from this object's MeshFilter and MeshRenderer, fetching each
 * component on first use if its cached field is empty. Material change checks and texture
 * properties go to an optional provider set through ConfigureDynamicPropertyProvider. Without a
 * provider, change checks fall back to the base class and no textures are added. Mesh changes
 * follow the transform's hasChanged flag, and normal updates and shadows are always requested.
 */
using System.Collections.Generic;
using UnityEngine;


[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class MegaBookBasicMeshProvider : MegaBookDynamicMeshDataProvider
{

    [CacheComponent]
    private MeshRenderer cachedRenderer;

    [CacheComponent]
    private MeshFilter cachedFilter;

    private bool enableDynamicMaterialProperties;
    private bool materialPropertiesStale;
    private IDynamicMeshMaterialPropertyProvider materialPropertyProvider;

    /// <summary> 
    /// Sets the dynamic material property provider. Pass in null to disable dynamic material properties.
    /// </summary>
    /// <param name="propertyProvider">The <see cref="IDynamicMeshMaterialPropertyProvider"/> to use. </param>
    public void ConfigureDynamicPropertyProvider (IDynamicMeshMaterialPropertyProvider propertyProvider)
    {
        this.materialPropertyProvider = propertyProvider;
        // The flag is true exactly when a provider is set, so a null provider turns dynamic
        // properties off.
        this.enableDynamicMaterialProperties = (this.materialPropertyProvider != null);
    }

    public override bool HasMaterialDataChanged()
    {
        if (!this.enableDynamicMaterialProperties)
        {
            return base.HasMaterialDataChanged();
        }

        return this.materialPropertyProvider.HavePropertiesChanged;
    }

    public override void GetTextureMaterialProperties(Dictionary<string, Texture2D> properties)
    {
        // With no provider, the dictionary is left as the caller passed it.
        if (!this.enableDynamicMaterialProperties)
        {
            return;
        }

        this.materialPropertyProvider.GetUpdatedTextureProperties(properties);
    }

    public override Mesh GetMesh()
    {
        // RequireComponent keeps a MeshFilter on this object, so the lookup only fills an empty
        // cache.
        if (this.cachedFilter == null)
        {
            this.cachedFilter = this.GetComponent<MeshFilter>();
        }

        return this.cachedFilter.sharedMesh;
    }

    public override bool UpdateMesh(Mesh mesh)
    {
        if (this.cachedFilter == null)
        {
            this.cachedFilter = this.GetComponent<MeshFilter>();
        }

        // The filter's shared mesh and the passed mesh go to MeshUtilities.CopyMesh, and true is
        // returned unconditionally.
        MeshUtilities.CopyMesh(this.cachedFilter.sharedMesh, mesh);
        return true;
    }

    public override Material[] GetMaterials()
    {
        if (this.cachedRenderer == null)
        {
            this.cachedRenderer = this.GetComponent<MeshRenderer>();
        }

        return this.cachedRenderer.sharedMaterials;
    }

    public override bool HasMeshDataChanged()
    {
        // The hasChanged flag is not cleared here, so it stays true until other code resets it.
        return (this.transform.hasChanged);
    }

    public override bool NeedsMeshNormalUpdates
    {
        get
        {
            return true;
        }
    }

    public override bool UseShadows
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Interface for interacting with dynamic material properties.
    /// </summary>
    public interface IDynamicMeshMaterialPropertyProvider
    {
        /// <summary>
        /// Polled by HasMaterialDataChanged once this provider is configured.
        /// </summary>
        bool HavePropertiesChanged { get; }
        void GetUpdatedTextureProperties (Dictionary<string, Texture2D> properties);
    }
}
