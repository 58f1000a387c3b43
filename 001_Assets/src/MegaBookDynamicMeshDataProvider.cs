/*
 * Base for components that supply mesh, material and colour data to the nearest MBComplexPage
 * above them in the hierarchy. A parent change is recorded as a pending remove target and a
 * pending add target. These are applied later, in LateUpdate or on enable and disable, by one
 * state update that detaches this child from the old page, attaches it to the new one, then asks
 * the current page to refresh it with the accumulated update flags. Subclasses implement
 * UpdateMesh and override the getters and dirty checks; by default the getters read the attached
 * MeshFilter and Renderer and the dirty checks report no change.
 */
using Dalrolin.Unity;
using UnityEngine;
using System.Collections.Generic;

public abstract class MegaBookDynamicMeshDataProvider : MonoBehaviourBase
{
    [SerializeField]
    public MBComplexPage.OnChildColliderMouseEvent OnChildMouseOver = new MBComplexPage.OnChildColliderMouseEvent();
    [SerializeField]
    public MBComplexPage.OnChildColliderMouseEvent OnChildMouseExit = new MBComplexPage.OnChildColliderMouseEvent();
    public MBComplexPage.ChildRenderData RenderData;

    private enum QueueStates
    {
        None,
        AddToPage,
        RemoveFromPage,
    }

    [SerializeField]
    public bool AlwaysVisible = false;

    [SerializeField]
    public bool RenderForMainCameraOnly = false;

    /// <summary>
    /// The active parent is the page this child is registered with. The other two fields are
    /// pending targets that UpdateComplexPageState consumes and clears.
    /// </summary>
    private MBComplexPage activeParentComplexPage;
    private MBComplexPage addToComplexPage;
    private MBComplexPage removeFromComplexPage;
    private QueueStates currentQueueState = QueueStates.None;
    private MaterialPropertyBlock propertyBlock;
    private bool regenerationQueued = false;
    /// <summary>
    /// Set on enable and on disable, so that the next state update forces mesh and material
    /// refreshes.
    /// </summary>
    private bool wasEnabledDisabled = false;

    public abstract bool UpdateMesh(Mesh mesh);

    public virtual bool UseShadows { get { return true; } }

    public virtual bool NeedsMeshNormalUpdates { get { return true; } }

    public virtual void Rebuilt()
    {
    }

    public MBComplexPage ActiveParentComplexPage { get { return activeParentComplexPage; } }

    protected virtual void OnAddedToPage()
    {
    }

    protected virtual void OnRemovedFromPage()
    {
    }

    /// <summary>
    /// Only queues the change; it is applied on the next LateUpdate.
    /// </summary>
    void OnTransformParentChanged()
    {
        UpdateParentComplexPage();
    }

    private void UpdateParentComplexPage()
    {
        MBComplexPage complexPageParent = GetComponentInParent<MBComplexPage>();
        // The null test also queues a removal when no page is found, so a child moved out of every
        // page is detached from its old one. When the parent is unchanged and not null, nothing is
        // queued.
        if (complexPageParent != activeParentComplexPage || complexPageParent == null)
        {
            removeFromComplexPage = activeParentComplexPage;
            addToComplexPage = complexPageParent;
        }
    }

    protected virtual void LateUpdate()
    {
        UpdateComplexPageState();
    }

    /// <summary>
    /// Queues an add without a removal and applies it at once. With no page above, nothing happens.
    /// </summary>
    public void ForceComplexPageUpdate()
    {
        MBComplexPage complexPageParent = GetComponentInParent<MBComplexPage>();
        if (complexPageParent != null)
        {
            addToComplexPage = complexPageParent;
            UpdateComplexPageState();
        }
    }

    private void UpdateComplexPageState()
    {
        // Remove from any old parents
        if (removeFromComplexPage != null)
        {
            removeFromComplexPage.RemoveChild(this);
            activeParentComplexPage = null;
            removeFromComplexPage = null;
            OnRemovedFromPage();
        }

        // Add to any new parents
        if (addToComplexPage != null)
        {
            addToComplexPage.AddChild(this);
            activeParentComplexPage = addToComplexPage;
            addToComplexPage = null;
            OnAddedToPage();
        }

        // No need to regenerate if we have no attached parent
        if (activeParentComplexPage == null)
            return;

        MBComplexPage.ChildUpdateFlags updateRequired = ChildUpdateRequired;
        // Enabling, disabling or moving the transform adds the Mesh and Material flags. For
        // example, a subclass that asked only for Material also gets Mesh after a move. Clearing
        // transform.hasChanged here hides that flag from any other reader of this transform.
        if (wasEnabledDisabled || transform.hasChanged)
        {
            updateRequired |= MBComplexPage.ChildUpdateFlags.Mesh | MBComplexPage.ChildUpdateFlags.Material;
            wasEnabledDisabled = false;
            transform.hasChanged = false;
        }
        activeParentComplexPage.UpdateChild(this, updateRequired);

        // Flags are reset only after UpdateChild, and only while a parent is attached. Without a
        // parent the early return keeps them, so they build up until the child joins a page.
        ChildUpdateRequired = MBComplexPage.ChildUpdateFlags.None;
    }

    protected virtual MBComplexPage.ChildUpdateFlags ChildUpdateRequired { get; set; }

    #region Mesh Data
    public virtual Mesh GetMesh()
    {
        MeshFilter meshFilter = GetComponent<MeshFilter>();
        if (meshFilter != null)
            return meshFilter.sharedMesh;
        return null;
    }

    public virtual Material[] GetMaterials()
    {
        Renderer renderer = GetComponent<Renderer>();
        if (renderer != null)
            return renderer.sharedMaterials;
        return null;
    }

    public virtual MaterialPropertyBlock GetMaterialPropertyBlock()
    {
        Renderer renderer = GetComponent<Renderer>();
        if (renderer != null)
        {
            // One MaterialPropertyBlock is reused and refilled from the renderer on every call, so
            // the returned object is overwritten by the next call.
            if (propertyBlock == null)
                propertyBlock = new MaterialPropertyBlock();
            renderer.GetPropertyBlock(propertyBlock);
            return propertyBlock;
        }
        return null;
    }

    /// <summary>
    /// The request stays pending, and readable through ForceRegeneration, until Regenerated clears
    /// it.
    /// </summary>
    public void QueueMeshRegeneration()
    {
        regenerationQueued = true;
    }

    public virtual bool ForceRegeneration { get { return regenerationQueued; } }

    public virtual void Regenerated()
    {
        regenerationQueued = false;
    }
    #endregion

    #region Material Data
    public virtual void GetMeshColours(Color32[] colours)
    {
    }

    public virtual void GetTextureMaterialProperties(Dictionary<string, Texture2D> properties)
    {
    }

    public virtual void GetFloatMaterialProperties(Dictionary<string, float> properties)
    {
    }

    public virtual void GetVectorMaterialProperties(Dictionary<string, Vector4> properties)
    {
    }

    public virtual void GetColourMaterialProperties(Dictionary<string, Color> properties)
    {
    }

    public virtual void GetMatrixMaterialProperties(Dictionary<string, Matrix4x4> properties)
    {
    }
    #endregion

    #region Dirty Checks
    /// <summary>
    /// The base dirty checks always report no change; subclasses override them to signal updates.
    /// </summary>
    public virtual bool HasMeshDataChanged()
    {
        return false;
    }

    public virtual bool HasMaterialDataChanged()
    {
        return false;
    }

    public virtual bool HaveMeshColoursChanged()
    {
        return false;
    }
    #endregion

    /// <summary>
    /// Runs the state update immediately, because Unity does not call LateUpdate on a disabled
    /// behaviour.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();
        wasEnabledDisabled = true;
        UpdateComplexPageState();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        wasEnabledDisabled = true;
        UpdateComplexPageState();
    }
}
