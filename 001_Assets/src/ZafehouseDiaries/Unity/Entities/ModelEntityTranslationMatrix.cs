using Dalrolin.Data;
using UnityEngine;

namespace ZafehouseDiaries.Unity.Entities
{
	/// <summary>
	/// Maps model space (town grid units) onto an entity's local drawing space: the model area is
	/// centred on the entity's origin and scaled by a single factor, onto the XY plane or the XZ
	/// plane.
	/// </summary>
	public struct ModelEntityTranslationMatrix
	{
		public enum TranslationModes
		{
			XY,
			XZ
		}

		/// <summary>
		/// Unit scale with no offset: model vectors come out unchanged on the XY plane.
		/// </summary>
		public static readonly ModelEntityTranslationMatrix Identity = new ModelEntityTranslationMatrix(0f, 0f, 0f, 0f, 1f, TranslationModes.XY);

		private readonly Vector2 modelCentre;
		private readonly float scale;
		private readonly TranslationModes mode;

		/// <summary>
		/// A model area from (x, y) of the given width and length.
		/// </summary>
		public ModelEntityTranslationMatrix(float x, float y, float width, float length, float scale, TranslationModes mode)
		{
			modelCentre = new Vector2(x + width * 0.5f, y + length * 0.5f);
			this.scale = scale;
			this.mode = mode;
		}

		public ModelEntityTranslationMatrix(Rect modelBounds, float scale, TranslationModes mode)
			: this(modelBounds.x, modelBounds.y, modelBounds.width, modelBounds.height, scale, mode)
		{
		}

		/// <summary>
		/// A model point in local drawing space; with rounding it first snaps to the nearest whole
		/// grid point.
		/// </summary>
		public Vector3 ModelVectorToWorldVector(Vector2 position, bool roundToNearestSectorPoint)
		{
			if (roundToNearestSectorPoint)
			{
				position = new Vector2(Mathf.Round(position.x), Mathf.Round(position.y));
			}

			var local = (position - modelCentre) * scale;

			return mode == TranslationModes.XY ? new Vector3(local.x, local.y, 0f) : new Vector3(local.x, 0f, local.y);
		}

		/// <summary>
		/// A model box as a rectangle in local drawing space (on the drawing plane's two axes).
		/// </summary>
		public Rect ModelBoundsToWorldBounds(BoxSpatial modelBox)
		{
			var min = (new Vector2(modelBox.X, modelBox.Y) - modelCentre) * scale;

			return new Rect(min, new Vector2(modelBox.Width, modelBox.Length) * scale);
		}
	}
}
