/*
 * Serves the shared mesh from this object's MeshFilter, and the renderer's shared materials,
 * through per-page and per-side queries. The base versions ignore the page and side arguments, so
 * subclasses can override them to return different data. Each mesh getter finds and caches the
 * mesh on first use, so calling BuildMesh first is not required.
 */
using UnityEngine;

public class MegaBookDynamicMesh : MonoBehaviour 
{
	public MeshFilter	mf;
	public Mesh			mesh;

	public virtual int GetNumMaterials(int page, bool front)
	{
		return renderer.sharedMaterials.Length;
	}

	/// <summary>
	/// Both the count and the indexing use the renderer's shared material array, so i must be below
	/// GetNumMaterials.
	/// </summary>
	public virtual Material GetMaterial(int page, bool front, int i)
	{
		return renderer.sharedMaterials[i];
	}

	// This is where everything gets setup for accessing the object.
	public virtual void BuildMesh(int page, bool front)
	{
		// The MeshFilter is looked up only while no mesh is cached. After that, the cached mesh is
		// kept even if the filter is later given a different mesh.
		if ( mesh == null ) 
		{ 
			mf = (MeshFilter)GetComponent( typeof( MeshFilter ) ); 
	
			if ( mf != null ) 
			{ 
				mesh = mf.sharedMesh; 
			} 
		} 
	}

	public virtual Vector3[] GetVertices(int page, bool front)
	{
		if ( mesh == null ) 
		{ 
			mf = (MeshFilter)GetComponent( typeof( MeshFilter ) ); 
			
			if ( mf != null ) 
			{ 
				mesh = mf.sharedMesh; 
			} 
		}

		if ( mesh != null )
		{
			return mesh.vertices;
		}
		// With no MeshFilter or no shared mesh, an empty array is returned instead of null, so
		// callers can loop over the result without null checks.
		return new Vector3[0];
	}

	public virtual Color[] GetColors(int page, bool front)
	{
		if ( mesh == null ) 
		{ 
			mf = (MeshFilter)GetComponent( typeof( MeshFilter ) ); 
			
			if ( mf != null ) 
			{ 
				mesh = mf.sharedMesh; 
			} 
		}
		
		if ( mesh != null )
		{
			return mesh.colors;
		}
		return new Color[0];
	}

	public virtual Vector2[] GetUVs(int page, bool front)
	{
		if ( mesh == null ) 
		{ 
			mf = (MeshFilter)GetComponent( typeof( MeshFilter ) ); 
			
			if ( mf != null ) 
			{ 
				mesh = mf.sharedMesh; 
			} 
		}
		
		if ( mesh != null )
		{
			return mesh.uv;
		}
		return new Vector2[0];
	}

	public virtual int[] GetTris(int page, bool front, int m)
	{
		if ( mesh == null ) 
		{ 
			mf = (MeshFilter)GetComponent( typeof( MeshFilter ) ); 
			
			if ( mf != null ) 
			{ 
				mesh = mf.sharedMesh; 
			} 
		}

		if ( mesh != null ) 
		{ 
			return mesh.GetTriangles( m ); 
		}
		
		return new int[0];
	}

	public virtual void CleanUp()
	{
	}
}
