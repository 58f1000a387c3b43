/*
 * Base for places in the world model. It holds the template and a position box, plus hierarchy,
 * artifact, agent and knowledge containers, each built with a back reference to the place. The
 * naming properties build readable phrases by comparing this place's template name with the
 * template names of its siblings.
 */
using System;
using Assets.Scripts.WorldData.Templates.Places;
using UnityEngine;
using Assets.Scripts.Utilities;
using System.Linq;
using Assets.Scripts.WorldData.Places.Data;
using Dalrolin.Data;

namespace Assets.Scripts.WorldData.Places
{
    public class PlaceData : WorldData
    {
        public Hierarchy Hierarchy;
        public BoxSpatial Spatial;
        public ArtifactData Artifacts;
        public AgentData Agents;
        public KnowledgeData Knowledge;

        public string NameWithArticle { get => StringUtilities.AorAnOrThe(Template.Name, Hierarchy.Siblings.Select(s => s.Template.Name)); }
        public string Article { get => StringUtilities.AorAnOrThe(Template.Name, Hierarchy.Siblings.Select(s => s.Template.Name), appendWord: false); }
        public string Ordinal {
            get
            {
                // Siblings that share this template name are sorted by X and then Y, so the
                // ordinal follows position rather than creation order.
                var ofMyType = Hierarchy.Siblings.Where(s => s.Template.Name == Template.Name)
                    .OrderBy(x => x.Spatial.X)
                    .ThenBy(x => x.Spatial.Y)
                    .ToList();

                // No ordinal is given when the group has one member or more than ten. For example,
                // with three "Shed" siblings where this one is second by X, DigitToOrdinal
                // receives 2.
                if(ofMyType.Count == 1 || ofMyType.Count > 10)
                {
                    return "";
                }

                return StringUtilities.DigitToOrdinal(ofMyType.IndexOf(this) + 1, "one of the");
            }
        }
        public string NameWithOrdinal {
            get
            {
                string o = Ordinal;
                return string.IsNullOrEmpty(o) ? 
                    Template.Name : $"{o} {Template.Name}";
            }
        }

        public string NameWithArticleAndOrdinal { 
            get
            {
                // When there is an ordinal the article is always "the". Without one, the article
                // comes from Article.
                return string.IsNullOrEmpty(Ordinal) ?
                    $"{Article} {NameWithOrdinal}" :
                    $"the {NameWithOrdinal}";
            }
        }
        public PlaceTemplate Template { get; private set; }

        public PlaceData(PlaceTemplate template, PlaceData parent)
        {
            Template = template;
            // Hierarchy must exist before SetParent below, and each container gets this place as
            // its owner.
            Hierarchy = new Hierarchy(this);
            Spatial = new BoxSpatial();
            Artifacts = new ArtifactData(this);
            Agents = new AgentData(this);
            Knowledge = new KnowledgeData(this);

            // A null parent leaves the place as a root with no parent set.
            if(parent != null)
            {
                Hierarchy.SetParent(parent);
            }
        }
    }
}
