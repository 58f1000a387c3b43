/*
 * Stores order templates in an id table, a flag table and one of three category tables:
 * residential, reaction or mission. The category is chosen at registration from the template's own
 * properties. Registration goes through the base class first, so every order also lands in the
 * shared id table used by GetTemplateByID and GetMainDataTable. The category getters turn a
 * table's values into a HashSet on each call.
 */
using Assets.Scripts.WorldData.Orders;
using System;
using System.Collections.Generic;

namespace Assets.Scripts.WorldData.Templates
{
	public class OrderTemplateManager : TemplateManager
	{
		private readonly Dictionary<int, OrderTemplate> _orderTemplateLookupById = new Dictionary<int, OrderTemplate>();
		private readonly Dictionary<OrderTemplate.Flags, OrderTemplate> _orderTemplateLookupByFlag = new Dictionary<OrderTemplate.Flags, OrderTemplate>();
		private readonly Dictionary<OrderTemplate.Flags, OrderTemplate> _missionTemplateLookupByFlag = new Dictionary<OrderTemplate.Flags, OrderTemplate>();
		private readonly Dictionary<OrderTemplate.Flags, OrderTemplate> _residentialOrderTemplateLookupByFlag = new Dictionary<OrderTemplate.Flags, OrderTemplate>();
		private readonly Dictionary<OrderTemplate.Flags, OrderTemplate> _reactionOrderTemplateLookupByFlag = new Dictionary<OrderTemplate.Flags, OrderTemplate>();

		public OrderTemplateManager(string mainDataTable) : base(mainDataTable)
		{
		}

		public override void RegisterTemplate(DataTemplate template)
		{
			// The base call runs before the type check, so a template that is not an OrderTemplate
			// is already in the base id table when the exception below is thrown.
			base.RegisterTemplate(template);
			OrderTemplate orderTemplate = template as OrderTemplate;
			if (orderTemplate != null)
			{
				OrderTemplate orderTemplate2 = orderTemplate;
				this._orderTemplateLookupById.Add(orderTemplate2.Id, orderTemplate2);
				this._orderTemplateLookupByFlag.Add(orderTemplate2.Flag, orderTemplate2);
				// ResidentsOnly takes precedence over ReactionOrder. A template with both true
				// goes only into the residential table, and one with neither goes into the mission
				// table, so each order lands in exactly one category.
				if (orderTemplate2.ResidentsOnly)
				{
					this._residentialOrderTemplateLookupByFlag.Add(orderTemplate2.Flag, orderTemplate2);
				}
				else if (orderTemplate2.ReactionOrder)
				{
					this._reactionOrderTemplateLookupByFlag.Add(orderTemplate2.Flag, orderTemplate2);
				}
				else
				{
					this._missionTemplateLookupByFlag.Add(orderTemplate2.Flag, orderTemplate2);
				}
				return;
			}
			throw new Exception("Can't register " + template.GetType() + " in MiscTemplateManager");
		}

		/// <summary>
		/// An unknown flag or id throws KeyNotFoundException.
		/// </summary>
		public OrderTemplate GetOrderTemplate(OrderTemplate.Flags flag)
		{
			return this._orderTemplateLookupByFlag[flag];
		}

		public OrderTemplate GetOrderTemplate(int id)
		{
			return this._orderTemplateLookupById[id];
		}

		public HashSet<OrderTemplate> GetResidentialOrders()
		{
			return this._residentialOrderTemplateLookupByFlag.Values.ToHashSet<OrderTemplate>();
		}

		public HashSet<OrderTemplate> GetMissionOrders()
		{
			return this._missionTemplateLookupByFlag.Values.ToHashSet<OrderTemplate>();
		}

		public HashSet<OrderTemplate> GetReactionOrders()
		{
			return this._reactionOrderTemplateLookupByFlag.Values.ToHashSet<OrderTemplate>();
		}
	}
}
