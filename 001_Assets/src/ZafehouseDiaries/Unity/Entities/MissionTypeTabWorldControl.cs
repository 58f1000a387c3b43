/*
 * Lets a left click on a mission tab's type area switch its linked mission between breach and
 * investigate, then restyles the parent tab from the result. Clicks are ignored while that tab is
 * hidden or unlinked.
 */
namespace ZafehouseDiaries.Unity.Entities
{
	using Assets.Scripts.WorldData.Orders;
	using Assets.Scripts.WorldData.Orders.Missions;
	using Dalrolin.Unity;
	using Dalrolin.Unity.Entities;
	using Dalrolin.Unity.UserInterface;
	using UnityEngine;
	
	public class MissionTypeTabWorldControl : WorldControl
	{
		[SerializeField]
		MissionTabWorldControl parentMissionTab;
		
		protected override void OnUserInterfaceObjectMouseButtonDown(MouseInputState inputState)
		{
			base.OnUserInterfaceObjectMouseButtonDown(inputState);
			
			if (!inputState.LeftMouseButton)
			{
				return;
			}
			
			if (!parentMissionTab.gameObject.activeSelf)
			{
				return;
			}
			
			if (parentMissionTab.LinkedMission != null)
			{
				// Any type other than breach becomes breach, so this switch goes two ways and
				// leaves IsAssault untouched.
				OrderTemplate.Flags newMissionType = parentMissionTab.LinkedMission.Template.Flag == OrderTemplate.Flags.BREACH ? OrderTemplate.Flags.INVESTIGATE : OrderTemplate.Flags.BREACH;
				Mission newMission = SurvivorManagerGameEntity.Orders.ChangeMissionType(parentMissionTab.LinkedMission, newMissionType, false);
				parentMissionTab.ConfigureFromMission(newMission);
			}
		}
	}
}
