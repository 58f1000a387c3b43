/*
 * Drives a side-by-side stat comparison of two items, and setting either item or calling an
 * UpdateComparison overload rebuilds the panel. The rebuild gathers the property flags of both
 * items into one static set and sorts them by name. It writes one StatCompareUIObject row per flag
 * with each side's value and blanks any rows left over. With both items null, the panel is emptied
 * and deactivated instead.
 */
namespace ZafehouseDiaries.Unity.Entities
{
    using Dalrolin.Unity.UserInterface;

    using System.Collections.Generic;
    using UnityEngine;

    using Assets.Scripts.Utilities;
    using Assets.Scripts.WorldData.Artifacts;
    using Assets.Scripts.WorldData.Templates.Artifacts;

    using Dalrolin.Core;
    using Dalrolin.Linq;

    public class ItemComparerUIObject : UserInterfaceObject
    {
        [SerializeField] private TMPro.TextMeshProUGUI leftItemName;
        [SerializeField] private TMPro.TextMeshProUGUI rightItemName;

        [SerializeField] private List<StatCompareUIObject> stats;

        private ArtifactWorldData leftItem;
        private ArtifactWorldData rightItem;

        /// <summary>
        /// Shared by every comparer instance and used only as scratch space within one rebuild; it
        /// is emptied before each rebuild finishes.
        /// </summary>
        private static HashSet<ComponentTemplate.Flags> sharedComponentSet = new HashSet<ComponentTemplate.Flags>(EnumComparer<ComponentTemplate.Flags>.Comparer);


        public ArtifactWorldData LeftItem
        {
            get
            {
                return leftItem;
            }
            set
            {
                leftItem = value;
                UpdateComparison();
            }
        }

        public ArtifactWorldData RightItem
        {
            get
            {
                return rightItem;
            }
            set
            {
                rightItem = value;
                UpdateComparison();
            }
        }

        /// <summary>
        /// Replaces only the left item; the right item stays as it was.
        /// </summary>
        public void UpdateComparison(ArtifactWorldData left)
        {
            leftItem = left;
            UpdateComparison();
        }

        /// <summary>
        /// Note the argument order: the right item comes first.
        /// </summary>
        public void UpdateComparison(ArtifactWorldData right, ArtifactWorldData left)
        {
            rightItem = right;
            leftItem = left;
            UpdateComparison();
        }

        private void UpdateComparison()
        {
            if (leftItem == null && rightItem == null)
            {
                leftItemName.text = "";
                rightItemName.text = "";
                foreach (var statObj in stats)
                {
                    statObj.Clear();
                }

                gameObject.SetActive(false);
                return;
            }

            gameObject.SetActive(true);

            if (leftItem != null)
            {
                // Each present item adds its property flags into the shared set, so after both
                // calls it holds the union of the two items' properties.
                leftItem.GetAllProperties(sharedComponentSet);
                leftItemName.text = leftItem.Name;
            }
            else
            {
                leftItemName.text = "";
            }

            if (rightItem != null)
            {
                rightItem.GetAllProperties(sharedComponentSet);
                rightItemName.text = rightItem.Name;
            }
            else
            {
                rightItemName.text = "";
            }


            // Flags are ordered by their text names so rows appear alphabetically, and the set is
            // cleared ready for the next rebuild.
            var propList = sharedComponentSet.OrderBy(x => x.ToString());
            sharedComponentSet.Clear();
            int index = 0;
            
            foreach(var prop in propList.Consume())
            {
                var statObj = stats[index];

                // Zero is shown for a side whose item is absent, e.g. a flag worth 3 on the left
                // item with a null right item gives a row of 3 against 0.
                int leftValue = 0;
                int rightValue = 0;

                if (leftItem != null)
                {
                    leftItem.TryGetPropertyValue(prop, out leftValue);
                }

                if (rightItem != null)
                {
                    rightItem.TryGetPropertyValue(prop, out rightValue);
                }

                statObj.StatName = prop.ToString().ToSpacedTitles();
                statObj.LeftStarValue = leftValue;
                statObj.RightStarValue = rightValue;

                ++index;
            }

            // Rows beyond the last used flag are blanked so stats from an earlier comparison don't
            // remain.
            for (int i = index; i < stats.Count; ++i)
            {
                stats[i].Clear();
            }
        }
    }
}
