/*
 * Builds the rich-text item listings shown by ItemManagementWorldControl and moves artifacts into
 * and out of mission cargo. GenerateItemList groups a set of artifacts by primary category and
 * then by template, and writes one clickable link line per group. It records each group's
 * artifacts under the list name, so GetArtifactForItemListAtIndex can later turn the link number
 * found under the pointer back into an artifact. The cargo methods look up the mission at the
 * origin that heads to the destination, and they raise OnCargoChanged after every attempt, whether
 * or not it succeeded.
 */
namespace ZafehouseDiaries.Unity.Entities
{
    using UnityEngine.Events;
    using Dalrolin.Unity.UserInterface;
    using Dalrolin.Unity.Entities;

    using Dalrolin.Core;
    using Dalrolin.Text;
    using Dalrolin.Linq;
    using Dalrolin.Collections.Generic;

    using Assets.Scripts.WorldData.Artifacts;
    using Assets.Scripts.WorldData.Agents;
    using Assets.Scripts.WorldData.Orders.Missions;

    using Assets.Scripts.WorldData.Places;

    using System.Text;
    using System.Collections.Generic;

    using Assets.Scripts.WorldData.Templates.Artifacts;

    public class ItemManagementGameEntity : GameEntityWithUI<ItemManagementWorldControl>, IGameEntityNoPool
    {
        // event that fires when items are taken from / added to remote missions
        public static UnityEvent OnCargoChanged = new UnityEvent();

        /// <summary>
        /// Maps a list name to the artifact groups of its last generated text; a group's position
        /// in the list equals the link number written for it, and the pooled sets are disposed when
        /// that list is regenerated.
        /// </summary>
        private StringDictionary<List<PooledHashSet<ArtifactWorldData>>> linkedItemList = new StringDictionary<List<PooledHashSet<ArtifactWorldData>>>();
        private List<ArtifactCategory.Flags> artifactCategories;

        /// <summary>
        /// Used in place of a null exclude argument so the Except call always has a set to work
        /// with.
        /// </summary>
        private HashSet<ArtifactWorldData> emptyArtifactSet = new HashSet<ArtifactWorldData>();

        /// <summary>
        /// Returns one artifact from the group behind a link, and any member of that group may be
        /// the one returned; unknown list names and out-of-range indexes give null.
        /// </summary>
        public ArtifactWorldData GetArtifactForItemListAtIndex(string listName, int index)
        {
            List<PooledHashSet<ArtifactWorldData>> linkedList;

            if (!linkedItemList.TryGetValue(listName, out linkedList))
            {
                return null;
            }

            if (index < 0 || index >= linkedList.Count)
            {
                return null;
            }

            return linkedList[index].FirstOrDefault();
        }

        protected override void OnDomainUnload()
        {
            // we need to clear our item list.
            // because items are moved from one domain to the another, which will have different item ID's in 
            // those locations.
            base.OnDomainUnload();
            linkedItemList.Clear();
        }

        /// <summary>
        /// Appends items to given list name, optionally excluding items from right item list (e.g. items being added already selected)
        /// </summary>
        public void GenerateItemList(string listName, HashSet<ArtifactWorldData> sourceData, HashSet<ArtifactWorldData> exclude, out string listText)
        {
            if (artifactCategories == null)
            {
                artifactCategories = EnumExtensions.GetEnumValues<ArtifactCategory.Flags>();
            }

            if (exclude == null)
            {
                exclude = emptyArtifactSet;
            }

            List<PooledHashSet<ArtifactWorldData>> linkedList;

            if (!linkedItemList.TryGetValue(listName, out linkedList))
            {
                linkedList = new List<PooledHashSet<ArtifactWorldData>>();
                linkedItemList.Add(listName, linkedList);
            }
            else
            {
                // Sets from the previous generation are disposed before the list is emptied, since
                // the new text numbers its links from zero again.
                foreach (var item in linkedList)
                {
                    item.Dispose();
                }

                linkedList.Clear();
            }

            using (SharedStringBuilder sharedBuilder = Dalrolin.Text.SharedStringBuilder.GetSharedStringBuilder())
            {
                StringBuilder stringBuilder = sharedBuilder.StringBuilder;

                foreach (var artifactCategoryGrouping in sourceData.ToQuery().GroupBy(
                    x => { return x.Template.PrimaryCategory; },
                    x => { return x; }
                    ).Consume())
                {
                    if (artifactCategoryGrouping.Key == ArtifactCategory.Flags.FURNITURE)
                    {
                        // ignore furniture in listings
                        continue;
                    }

                    // Within a category, artifacts are sorted by name and then grouped by
                    // template, so each line covers one kind of item.
                    var itemGroupings = artifactCategoryGrouping.Value.ToQuery().OrderBy(x => x.Name).GroupBy(
                        x => { return x.Template; },
                        x => { return x; });

                    bool hasListAddition = false;
                    bool hasHeader = false;

                    foreach (var itemTypeGrouping in itemGroupings.Consume())
                    {
                        // Excluded artifacts, such as those already loaded as cargo, are removed
                        // from the group; a group left empty writes nothing, and a category whose
                        // groups are all empty gets no header.
                        using (var set = itemTypeGrouping.Value.Except(exclude))
                        {
                            if (set.Count > 0)
                            {
                                if (!hasHeader)
                                {
                                    stringBuilder.AppendFormat("<u><b>{0}</u></b>\n", artifactCategoryGrouping.Key.ToString());
                                    hasHeader = true;
                                }

                                var artifact = set[0];

                                // left padded space to avoid text clipping in bold display text
                                stringBuilder.AppendFormat(" <link=\"{0}\">{1}x {2}</link>\n", linkedList.Count, set.Count, set.Count == 1 ? artifact.Name : artifact.PluralName);

                                // save entry list to unity control interface
                                linkedList.Add(set.ToPooledHashSet());

                                hasListAddition = true;
                            }
                        }


                    }

                    // A blank line separates categories, written only after a category that listed
                    // something.
                    if (hasListAddition)
                    {
                        stringBuilder.Append("\n");
                    }
                }

                listText = stringBuilder.ToString();
            }
        }

        public bool TryAddCargo(Location origin, Location destination, ArtifactWorldData artifact)
        {
            // Returns false when no mission to the destination exists at the origin; the cargo event fires
            // even when the add fails.
            var result = origin.MissionController.MissionsHere.FirstOrDefault(x => { return x.Destination == destination; }, true)?.TryAddCargo(artifact, false) ?? false;
            OnCargoChanged.Invoke();
            return result;
        }

        /// <summary>
        /// When no mission to the destination exists, mission is null and the call below throws;
        /// that exception is caught with the others, logged, and reported as false.
        /// </summary>
        public bool TryRemoveCargo(Location origin, Location destination, ArtifactWorldData artifact)
        {
            var mission = origin.MissionController.MissionsHere.FirstOrDefault(x => { return x.Destination == destination; }, true);

            bool result = true;

            try
            {
                mission.RemoveCargo(artifact);
            }
            catch (System.Exception e)
            {
                Dalrolin.Unity.Debugging.Log($"Cargo removal failed with exception: {e.Message}", Dalrolin.Unity.Debugging.MessageTypes.Error);
                result = false;
            }

            OnCargoChanged.Invoke();
            return result;
        }
    }
}
