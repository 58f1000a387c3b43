using Assets.Scripts.WorldData.Orders.Missions;
using Dalrolin.Linq;
using UnityEngine;
using Vectrosity;

namespace ZafehouseDiaries.Unity.Entities
{
	/// <summary>
	/// A survivor's token on the town map. It sits in a slot of the building its survivor is at
	/// and, while the survivor has a mission, draws a route line from the token to the mission's
	/// destination, which can glow (e.g. while the mission's tab is hovered).
	/// </summary>
	public class AgentTokenWorldControl : AgentTokenBase
	{
		[SerializeField]
		private Material routeLineMaterial;

		[SerializeField]
		private float routeLineWidth = 2f;

		[SerializeField]
		private Color routeLineColour = new Color(0f, 0f, 0f, 0.5f);

		[SerializeField]
		private Color routeLineGlowColour = Color.red;

		private VectorLine routeLine;

		private bool glowRouteLine;

		/// <summary>
		/// Draws the route line in its glowing colour.
		/// </summary>
		public bool GlowRouteLine
		{
			get { return glowRouteLine; }
			set
			{
				glowRouteLine = value;
				if (routeLine != null)
				{
					routeLine.SetColor(glowRouteLine ? routeLineGlowColour : routeLineColour);
				}
			}
		}

		/// <summary>
		/// Puts the token back into a slot of the building its survivor is at, unless it already
		/// holds one there.
		/// </summary>
		public void UpdateTokenHolder()
		{
			var agent = Entity.WorldData;
			if (agent == null || agent.Place.CurrentLocation == null)
			{
				return;
			}

			var locationEntity = MapGameEntity.WorldDataToEntity(agent.Place.CurrentLocation);
			if (locationEntity == null)
			{
				return;
			}

			IAcceptsAgentToken holder = locationEntity.UserInterface;
			if (CurrentTokenHolder == holder && locationEntity.UserInterface.TokenPlacement.IsAssigned(this))
			{
				return;
			}

			RemoveFromCurrentTokenHolder();
			if (holder.TryPlaceToken(this))
			{
				SetCurrentTokenHolder(holder);
			}
		}

		/// <summary>
		/// Redraws the route line from where the token now is to the destination of the
		/// survivor's mission; hides it when the survivor has none.
		/// </summary>
		public void UpdateMapPosition()
		{
			var agent = Entity.WorldData;
			Mission mission = null;
			if (agent != null && agent.Place.CurrentLocation != null)
			{
				mission = agent.Place.CurrentLocation.MissionController.MissionsHere.FirstOrDefault(x => x.Assigned.Contains(agent), true);
			}

			var destination = mission == null ? null : MapGameEntity.WorldDataToEntity(mission.Destination);
			if (destination == null)
			{
				if (routeLine != null)
				{
					routeLine.active = false;
				}
				return;
			}

			if (routeLine == null)
			{
				routeLine = new VectorLine("Route Line", new Vector3[2], routeLineMaterial, routeLineWidth, LineType.Discrete, Joins.None);
				GlowRouteLine = glowRouteLine;
			}

			var virtualScreen = MapWorldControl.Instance.VirtualScreen;
			routeLine.points3[0] = transform.position;
			routeLine.points3[1] = virtualScreen.GetWorldPositionForVirtualPosition(destination.UserInterface.transform.position);
			routeLine.active = true;
			routeLine.Draw3D();
		}

		protected override void OnWorldControlAwake()
		{
			base.OnWorldControlAwake();

			// A recycled token has no survivor, so its line goes with it.
			Entity.OnGameEntityRecycleEvent.AddListener(() => VectorLine.Destroy(ref routeLine));
		}
	}
}
