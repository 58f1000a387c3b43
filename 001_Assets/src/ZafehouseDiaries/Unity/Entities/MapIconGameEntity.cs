using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Places;
using Dalrolin.Core;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.UserInterface;
using ZafehouseDiaries.Unity.UserInterface;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ZafehouseDiaries.Unity.Entities
{
	/// <summary>
	/// Represents an icon on the map, which can consist of various types.
	/// </summary>
	[GameEntityManager.ControllerInitialize]
	public class MapIconGameEntity : GameEntityWithUI<MapIconUserInterfaceObject>
	{
		/// <summary>
		/// Some pretty self-explanatory dumb enum!
		/// </summary>
		public enum IconTypes
		{
			None,
			Ambush,
			Trap,
		}

		/// <summary>
		/// Obtains the current icon type.
		/// </summary>
		public IconTypes IconType { get; private set; }

		/// <summary>
		/// Null once recycled; the tooltip closures test it so a recycled icon gives empty text.
		/// </summary>
		private TrapData linkedData;

		private Func<string> getTooltipTitle = () => string.Empty;
		private Func<string> getTooltipText = () => string.Empty;

		/// <summary>
		/// Gets the tooltip title.
		/// </summary>
		public string TooltipTitle => getTooltipTitle.Invoke();

		/// <summary>
		/// Gets the tooltip text.
		/// </summary>
		public string TooltipText => getTooltipText.Invoke();

		/// <summary>
		/// Configures this icon to a trap. A trap must exist.
		/// </summary>
		public void ConfigureFromTrap(TrapData trap, Location placementLocation, IconTypes type)
		{
			linkedData = trap;
			IconType = type;

			// Set the world space position of the map icon.
			var canvas = UserInterfaceManager.Controller<MapWorldControl>.Instance;
			var newPosition = canvas.Entity.ModelToDrawingPosition(placementLocation.Spatial.GetCentre());
			// The drawing position is local to MapAnchor; it is made world-space here so it can be
			// reparented with worldPositionStays.
			newPosition = canvas.MapAnchor.TransformPoint(newPosition);
			// Z follows the anchor plane so the icon stays at the same depth as the map.
			newPosition.z = canvas.MapAnchor.transform.position.z;

			// Configure the transform to parent to the MapRaycastCanvas.
			var rectTransform = GetComponent<RectTransform>();
			rectTransform.SetParent(canvas.MapRaycastCanvas.transform, worldPositionStays: true);
			rectTransform.position = newPosition;
			rectTransform.localEulerAngles = Vector3.zero;
			rectTransform.localScale = Vector3.one;

			if (trap.FieldTrap != null)
			{
				// Customise the text to display on the tooltip.
				getTooltipTitle = () => (linkedData != null)
					? linkedData.FieldTrap.TrapType == Trap.TrapOptions.EXPERIMENTAL ? "Experimental trap" : "Regular trap"
					: string.Empty;

				getTooltipText = () =>
				{
					if (linkedData == null)
						return string.Empty;

					// Five uses count as full durability; 3 uses gives ceil(0.6 * 100) = 60%.
					int durability = (int)Mathf.Ceil(Mathf.Clamp01(trap.FieldTrap.Uses / 5f) * 100f);

					return $"{trap.FieldTrap.Quality.GetFriendlyName()} quality, {durability}% durability.";
				};
			}
			else
			{
				// Clears closures left over from an earlier configuration of this pooled entity.
				getTooltipText = () => string.Empty;
				getTooltipTitle = () => string.Empty;
			}

			// Must run after IconType is set, since UpdateIcon reads it and recycles the entity
			// when it is None.
			UserInterface.UpdateIcon();
		}

		/// <summary>
		/// Removes this icon, if it exists.
		/// </summary>
		public void RemoveIcon()
		{
			GameEntityManager.RecycleEntity(this);
		}

		/// <summary>
		/// Gets the progress of this icon.
		/// </summary>
		public float IconProgress
		{
			get
			{
				switch(IconType)
				{
					case IconTypes.Ambush:
						// Dereferences linkedData without a check, so an Ambush icon needs a
						// non-null trap.
						return linkedData.AmbushPreparedness;
					default:
						return 1f;
				}
			}
		}

		/// <summary>
		/// Gets the text of this icon.
		/// </summary>
		public string IconText
		{
			get
			{
				switch(IconType)
				{
					case IconTypes.None:
						return string.Empty;
					case IconTypes.Ambush:
						return "Undefined";
					case IconTypes.Trap:
						// One glyph per remaining use, at most five; uses of zero or below give an
						// empty string.
						return new string('W', Mathf.Min(5, linkedData.FieldTrap.Uses));
				}

				return string.Empty;
			}
		}

		#region IGameEntity

		/// <summary>
		/// Invoked when the game entity is recycled.
		/// </summary>
		protected override void OnGameEntityRecycle()
		{
			base.OnGameEntityRecycle();

			// Resets to empty so a pooled entity keeps no closure over the old trap.
			getTooltipText = () => string.Empty;
			getTooltipTitle = () => string.Empty;
			IconType = IconTypes.None;
			linkedData = null;
		}

		#endregion
	}
}
