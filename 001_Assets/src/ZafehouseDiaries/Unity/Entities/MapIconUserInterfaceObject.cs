using Dalrolin.Unity;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.UserInterface;
using ZafehouseDiaries.Unity.UserInterface;
using System;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.WorldData.Places;

namespace ZafehouseDiaries.Unity.Entities
{
	/// <summary>
	/// Defines the user interface object for <seealso cref="MapIconGameEntity"/>.
	/// </summary>
	[RequireComponent(typeof(RectTransform))]
	public class MapIconUserInterfaceObject : UserInterfaceObject<MapIconGameEntity>
	{
		[SerializeField]
		private RectTransform ambushIconObjects;
		[SerializeField]
		private Image ambushFillIcon;
		[SerializeField]
		private TMPro.TextMeshProUGUI ambushText;
		[SerializeField]
		private RectTransform trapIconObjects;
		[SerializeField]
		private TMPro.TextMeshProUGUI trapText;

		/// <summary>
		/// Gets the current icon type.
		/// </summary>
		public MapIconGameEntity.IconTypes IconType => Entity.IconType;

		/// <summary>
		/// Updates this icon to match the parent game entity.
		/// </summary>
		public void UpdateIcon()
		{
			Image activeFill = null;
			TMPro.TextMeshProUGUI activeText = null;

			switch(IconType)
			{
				case MapIconGameEntity.IconTypes.None:
					ambushIconObjects.gameObject.Deactivate();
					trapIconObjects.gameObject.Deactivate();

					// No need for this entity if no icon is to be displayed.
					GameEntityManager.RecycleEntity(Entity);
					break;
				case MapIconGameEntity.IconTypes.Ambush:
					ambushIconObjects.gameObject.Activate();
					trapIconObjects.gameObject.Deactivate();

					activeFill = ambushFillIcon;
					activeText = ambushText;
					break;
				case MapIconGameEntity.IconTypes.Trap:
					ambushIconObjects.gameObject.Deactivate();
					trapIconObjects.gameObject.Activate();

					// The tooltip is taken once here, so it only changes when UpdateIcon runs
					// again.
					trapIconObjects.GetComponent<UIButton>().SetTooltip(Entity.TooltipTitle, Entity.TooltipText);

					activeText = trapText;
					break;
			}

			if (activeFill != null)
				activeFill.fillAmount = Entity.IconProgress;

			if (activeText != null)
				activeText.text = Entity.IconText;
		}

		/// <summary>
		/// Static method to place a map icon at a placement.
		/// </summary>
		public static MapIconGameEntity PlaceMapIcon(TrapData trap, Location placementLocation, MapIconGameEntity.IconTypes type)
		{
			// Rejected up front because a None icon would be recycled straight away inside
			// ConfigureFromTrap.
			if (type == MapIconGameEntity.IconTypes.None)
				throw new ArgumentException("Icon type cannot be none.");

			var entity = GameEntityManager.GetNewGameEntityForWorld<MapIconGameEntity>(null);
			entity.ConfigureFromTrap(trap, placementLocation, type);
			return entity;
		}
	}
}
