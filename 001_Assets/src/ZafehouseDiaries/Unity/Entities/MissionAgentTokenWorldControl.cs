using UnityEngine;

namespace ZafehouseDiaries.Unity.Entities
{
	/// <summary>
	/// A survivor's token in the mission planner. It sits on its survivor's element of the
	/// mission's agent bar, stands for whichever survivor the element shows, and is dragged from
	/// there onto the rooms of the destination to plan a breach.
	/// </summary>
	public class MissionAgentTokenWorldControl : AgentTokenBase
	{
		/// <summary>
		/// The bar element this token belongs to; its survivor is the token's survivor.
		/// </summary>
		private OrderAgentElementGameEntity agentElement;

		private Transform homeParent;

		/// <summary>
		/// Pairs the token with the bar element it sits on.
		/// </summary>
		public void Configure()
		{
			if (agentElement != null)
			{
				return;
			}

			agentElement = GetComponentInParent<OrderAgentElementGameEntity>();
			homeParent = transform.parent;
		}

		/// <summary>
		/// Takes the element's survivor; a new survivor starts back on the bar. A hidden token, or
		/// one whose element shows nobody, also leaves any room it was placed in.
		/// </summary>
		public void UpdateToken(bool visible)
		{
			Configure();

			var agent = agentElement == null ? null : agentElement.WorldData;
			if (Entity.WorldData != agent)
			{
				ReturnToBar();
				Entity.WorldData = agent;
			}

			bool show = visible && agent != null;
			if (!show)
			{
				ReturnToBar();
			}

			gameObject.SetActive(show);
		}

		private void ReturnToBar()
		{
			RemoveFromCurrentTokenHolder();
			transform.SetParent(homeParent, true);
			LoadTransform("Default Position");
		}
	}
}
