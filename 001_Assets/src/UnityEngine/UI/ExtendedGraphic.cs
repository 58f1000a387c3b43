using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Sprites;
using UnityEngine.UI;


namespace UnityEngine.UI
{
	public static class ExtendedGraphic
	{
		static Vector4 v4Zero = Vector4.zero;
		static Vector3 v3Zero = Vector3.zero;
		static Vector2 v2Zero = Vector2.zero;
		static Color32 colourNull = new Color32(0,0,0,0);

		public static void GraphicToMesh(IExtendedGraphic graphic, UnityEngine.Mesh outputMesh)
		{
			List<UIVertex> vertexes = graphic.Vertices;
			if (vertexes == null || vertexes.Count == 0)
				return;

			int vertexCount = vertexes.Count;

			//we need to discover the first vertex which is zero (this means the mesh didn't use all it's vertices because it had no more triangles to make
			int usedVertices = 0;
			for (int i = 0; i < vertexCount; i++)
			{
				UIVertex v = vertexes[i];
				if (v.position == v3Zero && v.uv0 == v2Zero && v.uv1 == v2Zero && v.normal == v3Zero)
				{
					usedVertices = i;
					break;
				}
			}

			//else the mesh uses all the vertices
			if (usedVertices == 0)
				usedVertices = vertexCount;

			Vector3[] vertices;
			Vector2[] uvs0;
			Vector2[] uvs1;
			Vector3[] normals;
			Vector4[] tangents;
			Color32[] colors;

			// The cached arrays can be longer than needed; the tail is zeroed so leftovers from an
			// earlier, larger mesh do not render.
			int cachedLength = MeshUtilities.GetCachesForLength(usedVertices, out vertices, out normals, out uvs0, out uvs1, out tangents, out colors);
			for (int i = 0; i < cachedLength; ++i)
			{
				if (i < usedVertices)
				{
					UIVertex v = vertexes[i];
					vertices[i] = v.position;
					uvs0[i] = v.uv0;
					uvs1[i] = v.uv1;
					colors[i] = v.color;
					normals[i] = v.normal;
					tangents[i] = v.tangent;
				}
				else
				{
					vertices[i] = v3Zero;
					uvs0[i] = v2Zero;
					uvs1[i] = v2Zero;
					colors[i] = colourNull;
					normals[i] = v3Zero;
					tangents[i] = v4Zero;
				}
			}

			// Four vertices per quad and six indices per quad, so 8 vertices give (8/2)*3 = 12
			// indices for 2 quads.
			int triangleIndexesNeeded = (usedVertices/2)*3;
			int[] indexes = MeshUtilities.GetTriangleCache(triangleIndexesNeeded);

			//we know that the graphic has come from ui and will just be quads, so simply set the indexes to arrive at the end of the loop after 6 * number of quad (length / 6)
			int indexStart = 0;
			int indexCount = 0;
			// Runs at least once, so a single-quad or smaller input still writes six indices; each
			// quad is split into triangles (0,1,2) and (0,2,3).
			do
			{
				indexes[indexCount] = indexStart;
				indexes[indexCount + 1] = indexStart + 1;
				indexes[indexCount + 2] = indexStart + 2;
				indexes[indexCount + 3] = indexStart;
				indexes[indexCount + 4] = indexStart + 2;
				indexes[indexCount + 5] = indexStart + 3;

				indexCount += 6;
				indexStart += 4;
			} 
			while(indexCount < triangleIndexesNeeded);

			//now assign the VBO/index buffer to the mesh
			outputMesh.Clear();
			outputMesh.vertices = vertices;
			outputMesh.triangles = indexes;
			outputMesh.normals = normals;
			outputMesh.tangents = tangents;
			outputMesh.colors32 = colors;
			outputMesh.uv = uvs0;
			outputMesh.uv1 = uvs1;
			outputMesh.Optimize();
		}
			
		/// <summary>
		/// Gets the drawing rect (image.preserveAspect) WITHOUT the padding applied, values are 0-1 normalised. Rect format is x,y = bottom left, z,w = top right)
		/// </summary>
		/// <returns>The drawing dimensions.</returns>
		/// <param name="image">Image.</param>
		public static Vector4 GetDrawingDimensions(Image image)
		{
			//cache properties
			Sprite activeSprite = image.overrideSprite;
			bool preserve = image.preserveAspect;
			RectTransform rt = image.rectTransform;
			Rect pixelRect = image.GetPixelAdjustedRect();

			Vector4 border = DataUtility.GetPadding(activeSprite);
			Vector2 spriteSize = new Vector2(activeSprite.rect.width, activeSprite.rect.height);

			int w = Mathf.RoundToInt(spriteSize.x);
			int h = Mathf.RoundToInt(spriteSize.y);

			// Border in pixels turned into fractions of the sprite; e.g. w=100, border.x=10 gives
			// 0.1, border.z=10 gives right edge 0.9. A sprite that rounds to zero width or height
			// divides by zero here.
			var padding = new Vector4(border.x / w,
				border.y / h,
				(w - border.z) / w,
				(h - border.w) / h);

			// Fit the sprite inside the rect at its own ratio; the leftover space is split by the
			// pivot, so pivot 0.5 centres it.
			if(preserve && spriteSize.sqrMagnitude > 0.0f)
			{
				var spriteRatio = spriteSize.x / spriteSize.y;
				var rectRatio = pixelRect.width / pixelRect.height;

				// Sprite wider than the rect: keep width, shrink height. E.g. sprite 200x100 in a
				// 100x100 rect gives height 50 and y moved up 25 at pivot 0.5.
				if (spriteRatio > rectRatio)
				{
					var oldHeight = pixelRect.height;
					pixelRect.height = pixelRect.width * (1.0f / spriteRatio);
					pixelRect.y += (oldHeight - pixelRect.height) * rt.pivot.y;
				}
				else
				{
					var oldWidth = pixelRect.width;
					pixelRect.width = pixelRect.height * spriteRatio;
					pixelRect.x += (oldWidth - pixelRect.width) * rt.pivot.x;
				}
			}

			// Map the fractional border onto the fitted rect, giving x,y bottom-left and z,w
			// top-right in the rect's local pixel units.
			padding = new Vector4(pixelRect.x + (pixelRect.width * padding.x),
				pixelRect.y + (pixelRect.height * padding.y),
				pixelRect.x + (pixelRect.width * padding.z),
				pixelRect.y + (pixelRect.height * padding.w));

			return padding;
		}

		/// <summary>
		/// Gets the drawing rect (image.preserveAspect). Vector2(Width,Height)
		/// </summary>
		/// <returns>The drawing dimensions.</returns>
		/// <param name="image">Image.</param>
		public static Vector2 GetSpriteSize(Image image)
		{
			//cache properties
			Sprite activeSprite = image.overrideSprite;
			bool preserve = image.preserveAspect;
			RectTransform rt = image.rectTransform;
			Rect pixelRect = image.GetPixelAdjustedRect();

			// Same fitting as GetDrawingDimensions, but only the fitted width and height are
			// returned, with no border applied.
			Vector2 spriteSize = new Vector2(activeSprite.rect.width, activeSprite.rect.height);

			if(preserve && spriteSize.sqrMagnitude > 0.0f)
			{
				var spriteRatio = spriteSize.x / spriteSize.y;
				var rectRatio = pixelRect.width / pixelRect.height;

				if (spriteRatio > rectRatio)
				{
					var oldHeight = pixelRect.height;
					pixelRect.height = pixelRect.width * (1.0f / spriteRatio);
					pixelRect.y += (oldHeight - pixelRect.height) * rt.pivot.y;
				}
				else
				{
					var oldWidth = pixelRect.width;
					pixelRect.width = pixelRect.height * spriteRatio;
					pixelRect.x += (oldWidth - pixelRect.width) * rt.pivot.x;
				}
			}

			return new Vector2(pixelRect.width,pixelRect.height);
		}
	}
}
