/*
 * Extends the UI Image so that the vertices it generates are kept and can be read back, together
 * with dirty flags that tell a consumer what has changed. Each vertex fill is copied into a
 * private list after the base class fills it. Geometry and material updates raise the flags, and
 * Rebuilt lowers all of them, so they stay true until a consumer calls it.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;


namespace UnityEngine.UI
{
	/// <summary>
	/// This graphic can process the vertex buffer into an equivalent visual mesh, which is more useful to process.
	/// </summary>
	public class ExtendedImage : Image, IExtendedGraphic
	{
		/// <summary>
		/// Fetches the RectTransform once and caches it; Position and Size both go through this.
		/// </summary>
		public RectTransform GraphicTransform
		{
			get
			{
				if (cachedRectTransform == null)
					cachedRectTransform = GetComponent<RectTransform>();
				return cachedRectTransform;
			}
		}

		RectTransform cachedRectTransform;

		protected override void Start()
		{
			base.Start();

			//set the material render queue to the shader value (fix for unity bug where it changes and doesn't match the shader requirement)
			if (material != null)
				material.renderQueue = material.shader.renderQueue;
		}

		/// <summary>
		/// Replaced wholesale on every fill, so it holds only the vertices of the most recent
		/// geometry build.
		/// </summary>
		List<UIVertex> vertices = new List<UIVertex>();

		#region Public Members

		/// <summary>
		/// Returns the live list, which the next fill clears and refills; use GetVertices to keep a
		/// snapshot.
		/// </summary>
		public List<UIVertex> Vertices
		{
			get { return vertices; }
		}

		public Material Material
		{
			get { return material; }
			set { material = value; }
		}

		public Texture2D MainTexture
		{
			get { return mainTexture as Texture2D; }
		}

		public Sprite Sprite
		{
			get { return sprite; }
			set { sprite = value; }
		}

		public Color Colour
		{
			get { return color; }
			set { color = value; }
		}

		public Vector2 Position
		{
			get { return GraphicTransform.anchoredPosition; }
			set { GraphicTransform.anchoredPosition = value; }
		}

		public Vector2 Size
		{
			get { return GraphicTransform.rect.size; }
			set
			{
				GraphicTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, value.x);
				GraphicTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, value.y);
			}
		}

		public bool IsMeshDirty { get { return isMeshDirty; } }

		public bool IsMaterialDirty { get { return isMaterialDirty; } }

		public bool AreMeshColoursDirty {get{return areMeshColoursDirty;}}

		public bool AreMaterialPropertiesDirty {get{return areMaterialPropertiesDirty;}}

		/// <summary>
		/// UIVertex is a struct, so the copy holds vertex values that later fills cannot change.
		/// </summary>
		public List<UIVertex> GetVertices()
		{
			return new List<UIVertex>(vertices);
		}
		#endregion

		#region IExtended implementation

		protected override void OnFillVBO(List<UIVertex> vbo)
		{
			// The base must fill vbo first so that the copy captures the finished vertices.
			base.OnFillVBO(vbo);
			vertices.Clear();
			vertices.AddRange(vbo);
		}

		protected override void UpdateGeometry()
		{
			base.UpdateGeometry ();
			isMeshDirty = true;
			// Colours are marked too, because vertex colours are written into the rebuilt
			// vertices.
			areMeshColoursDirty = true;
		}

		protected override void UpdateMaterial()
		{
			base.UpdateMaterial();
			isMaterialDirty = true;
			areMaterialPropertiesDirty = true;
		}

		/// <summary>
		/// All flags start true, so the first check after creation reports everything as needing
		/// processing.
		/// </summary>
		bool isMeshDirty = true;
		bool isMaterialDirty = true;
		bool areMeshColoursDirty = true;
		bool areMaterialPropertiesDirty = true;

		public void Rebuilt()
		{
			isMaterialDirty = false;
			isMeshDirty = false;
			areMaterialPropertiesDirty = false;
			areMeshColoursDirty = false;
		}

		#endregion
	}
}
