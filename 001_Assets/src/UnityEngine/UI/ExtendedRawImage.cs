/*
 * Captures RawImage vertices in the same way as ExtendedImage, but tracks changes in two ways.
 * Update polls world position, texture, material and colour every frame against last-seen values,
 * while setters and the SetDirty overrides raise flags directly. The Material and Colour setters
 * also store the new value as last-seen, so Update does not detect the same change a second time.
 * Rebuilt clears every flag.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;


namespace UnityEngine.UI
{
	public class ExtendedRawImage : RawImage, IExtendedGraphic
	{
		/// <summary>
		/// Last-seen values for Update; lastMaterial is not set in Start, so the first Update with
		/// a material records it and raises isMaterialDirty, which is already true from its
		/// initialiser.
		/// </summary>
		Vector3 lastPosition;
		Texture lastTexture;
		Material lastMaterial;
		Color lastColour;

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

			//set any values that are different for the dirty field checking in update loop
			lastPosition = transform.position;
			lastTexture = mainTexture;
			lastColour = color;

			//set the material render queue to the shader value (fix for unity bug where it changes and doesn't match the shader requirement)
			if (material != null)
				material.renderQueue = material.shader.renderQueue;
		}

		void Update()
		{
			// transform.position is in world space, so moving a parent also marks the mesh dirty.
			// For example, a parent shifted by (10,0,0) changes this child's world position, and
			// isMeshDirty becomes true on the next frame.
			if (transform.position != lastPosition)
			{
				lastPosition = transform.position;
				isMeshDirty = true;
			}
			// A change to either the texture or the material updates both last-seen fields
			// together.
			if (mainTexture != lastTexture || material != lastMaterial)
			{
				lastTexture = mainTexture;
				lastMaterial = material;
				isMaterialDirty = true;
			}
			if (color != lastColour)
			{
				lastColour = color;
				areMeshColoursDirty = true;
			}
		}

		List<UIVertex> vertices = new List<UIVertex>();

		#region Public Members

		public List<UIVertex> Vertices
		{
			get { return vertices; }
		}

		public Material Material
		{
			get { return material; }
			set
			{
				material = value;
				// Keeping the last-seen value in step means the flag is raised here, not on the
				// next Update.
				lastMaterial = value;
				isMaterialDirty = true;
			}
		}

		public Texture2D MainTexture
		{
			get { return mainTexture as Texture2D; }
		}

		public Color Colour
		{
			get { return color; }
			set
			{
				color = value;
				lastColour = value;
				areMeshColoursDirty = true;
			}
		}

		public Vector2 Position
		{
			get { return GraphicTransform.anchoredPosition; }
			set 
			{
				GraphicTransform.anchoredPosition = value;
				// anchoredPosition is not polled by Update, so the flag is raised here.
				isMeshDirty = true;
			}
		}

		public Vector2 Size
		{
			get { return GraphicTransform.rect.size; }
			set
			{
				GraphicTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, value.x);
				GraphicTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, value.y);
				isMeshDirty = true;
			}
		}

		public bool IsMeshDirty { get { return isMeshDirty; } }

		public bool IsMaterialDirty { get { return isMaterialDirty; } }

		public bool AreMeshColoursDirty {get{return areMeshColoursDirty;}}

		public bool AreMaterialPropertiesDirty {get{return areMaterialPropertiesDirty;}}

		public List<UIVertex> GetVertices()
		{
			return new List<UIVertex>(vertices);
		}
		#endregion

		#region IExtendedGraphic implementation

		protected override void OnFillVBO(List<UIVertex> vbo)
		{
			base.OnFillVBO(vbo);

			// Runs after the base fill so that the list holds the final vertices.
			vertices.Clear();
			vertices.AddRange(vbo);
		}

		bool isMeshDirty = true;
		bool isMaterialDirty = true;
		bool areMeshColoursDirty = true;
		bool areMaterialPropertiesDirty = true;

		/// <summary>
		/// Colour is not flagged here; colour changes come through Update or the Colour setter.
		/// </summary>
		public  override void SetAllDirty ()
		{
			base.SetAllDirty ();
			isMaterialDirty = true;
			isMeshDirty = true;
		}

		/// <summary>
		/// A layout change resizes the rect, and that changes the vertex positions.
		/// </summary>
		public override void SetLayoutDirty ()
		{
			base.SetLayoutDirty ();
			isMeshDirty = true;
		}

		public override void SetMaterialDirty ()
		{
			base.SetMaterialDirty ();
			isMaterialDirty = true;
		}

		public override void SetVerticesDirty ()
		{
			base.SetVerticesDirty ();
			isMeshDirty = true;
		}

		public void Rebuilt()
		{
			isMeshDirty = false;
			areMaterialPropertiesDirty = false;
			areMeshColoursDirty = false;
			isMaterialDirty = false;
		}
	}
	#endregion
}
