/*
 * Keeps place templates in the base id table and also groups them by exact runtime class, so
 * domain, sector, location and partition templates can be fetched separately.
 * RegisterTemplateFromData reads a row's "type" column to pick the subclass to build, then passes
 * the result to RegisterTemplate. That method stores the template and cross-links its rules with
 * every template already registered.
 */
using Assets.Scripts.WorldData.Templates.Places;
using Dalrolin.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Assets.Scripts.WorldData.Templates
{
	public class PlaceTemplateManager : TemplateManager
	{
		/// <summary>
		/// Keyed by GetType(), so a subclass of DomainTemplate would get its own entry and would
		/// not appear in GetDomainTemplates.
		/// </summary>
		private readonly Dictionary<Type, HashSet<PlaceTemplate>> _templatesByPlaceType = new Dictionary<Type, HashSet<PlaceTemplate>>();

		public PlaceTemplateManager(string mainDataTable) : base(mainDataTable)
		{
		}

		public override void RegisterTemplate(DataTemplate template)
		{
			// Base registration comes first so the new template is already in GetAllTemplates when
			// the loop below runs.
			base.RegisterTemplate(template);
			PlaceTemplate placeTemplate = template as PlaceTemplate;
			if (!this._templatesByPlaceType.ContainsKey(placeTemplate.GetType()))
			{
				this._templatesByPlaceType.Add(placeTemplate.GetType(), new HashSet<PlaceTemplate>());
			}
			this._templatesByPlaceType[placeTemplate.GetType()].Add(placeTemplate);
			// Place rules name other templates by id; each pair is joined once both are registered.
			foreach (PlaceTemplate other in this.GetAllTemplates().Cast<PlaceTemplate>())
			{
				// The loop also visits the new template, which is linked to itself once. Every
				// other template is linked both ways, so with n templates already present, adding
				// one makes 2n+1 LinkRules calls.
				placeTemplate.LinkRules(other);
				if (other != placeTemplate)
				{
					other.LinkRules(placeTemplate);
				}
			}
		}

		public void RegisterTemplateFromData(DataRow data, Database db)
		{
			PlaceTemplate.Categories category = (PlaceTemplate.Categories)DataRowUtilities.GetEnum(data, typeof(PlaceTemplate.Categories), "type");
			switch (category)
			{
			case PlaceTemplate.Categories.DOMAIN:
				this.RegisterTemplate(new DomainTemplate(data, db));
				return;
			case PlaceTemplate.Categories.SECTOR:
				this.RegisterTemplate(new SectorTemplate(data, db));
				return;
			case PlaceTemplate.Categories.LOCATION:
				this.RegisterTemplate(new LocationTemplate(data, db));
				return;
			case PlaceTemplate.Categories.PARTITION:
				this.RegisterTemplate(new PartitionTemplate(data, db));
				return;
			default:
				// A category with no case here throws, and nothing is registered for that row.
				throw new Exception("Couldn't find class for place type: " + category.ToString());
			}
		}

		public HashSet<DomainTemplate> GetDomainTemplates()
		{
			HashSet<PlaceTemplate> source;
			if (!this._templatesByPlaceType.TryGetValue(typeof(DomainTemplate), out source))
			{
				// Returns null, not an empty set, when no domain template has been registered; the
				// other three getters behave the same way.
				return null;
			}
			return source.Cast<DomainTemplate>().ToHashSet<DomainTemplate>();
		}

		public HashSet<SectorTemplate> GetSectorTemplates()
		{
			HashSet<PlaceTemplate> source;
			if (!this._templatesByPlaceType.TryGetValue(typeof(SectorTemplate), out source))
			{
				return null;
			}
			return source.Cast<SectorTemplate>().ToHashSet<SectorTemplate>();
		}

		public HashSet<LocationTemplate> GetLocationTemplates()
		{
			HashSet<PlaceTemplate> source;
			if (!this._templatesByPlaceType.TryGetValue(typeof(LocationTemplate), out source))
			{
				return null;
			}
			return source.Cast<LocationTemplate>().ToHashSet<LocationTemplate>();
		}

		public HashSet<PartitionTemplate> GetPartitionTemplates()
		{
			HashSet<PlaceTemplate> source;
			if (!this._templatesByPlaceType.TryGetValue(typeof(PartitionTemplate), out source))
			{
				return null;
			}
			return source.Cast<PartitionTemplate>().ToHashSet<PartitionTemplate>();
		}
	}
}
