/*
 * Shows a fixed title and description in the shared GenericTooltip when the pointer enters a
 * location graph bar, choosing the text from the tooltip type set on that bar. It hides the
 * tooltip when the pointer leaves or the bar is disabled.
 */
using Dalrolin.Unity;
using UnityEngine;

namespace ZafehouseDiaries.Unity.UserInterface
{
    public class LocationGraphBarInputHandler : Dalrolin.Unity.UserInterface.UIBehaviourBase, UnityEngine.EventSystems.IPointerEnterHandler, UnityEngine.EventSystems.IPointerExitHandler
    {
        #region Nested Classes & Types
        /// <summary>
        /// Each value selects one title and description pair in OnPointerEnter.
        /// </summary>
        public enum TooltipTypes
        {
            Security,
            Search,
            Furniture,
            Waste,
            Corpses,
            Spoilage
        }
        #endregion

        #region Fields
        /// <summary>
        /// Set per bar in the Inspector. A bar left unset defaults to the first value, Security.
        /// </summary>
        [SerializeField]
        private TooltipTypes tooltipType;
        #endregion

        #region Methods
        /// <summary>
        /// Hiding the tooltip here as well as on pointer exit keeps a tooltip opened on enter from
        /// staying visible if the bar is disabled while the pointer is over it.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();

            // Passes true, unlike the false passed on pointer exit.
            GenericTooltip.Hide(true);
        }

        public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
        {
            // A value outside the enum matches no case, so no tooltip is shown.
            switch (this.tooltipType)
            {
                case TooltipTypes.Security:
                    GenericTooltip.Show("Security Level", "The current level of fortification for this location.");
                    break;

                case TooltipTypes.Search:
                    GenericTooltip.Show("Search Level", "The amount of searching that has been done in this location.");
                    break;

                case TooltipTypes.Furniture:
                    GenericTooltip.Show("Furniture", "The amount of furniture available for barricading.");
                    break;

                case TooltipTypes.Waste:
                    GenericTooltip.Show("Waste", "The level of waste at the current location.");
                    break;

                case TooltipTypes.Corpses:
                    GenericTooltip.Show("Corpses", "The amount of corpses at the current location.");
                    break;

                case TooltipTypes.Spoilage:
                    GenericTooltip.Show("Spoilage", "The amount of spoiled food at the current location.");
                    break;
            }
        }

        public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
        {
            GenericTooltip.Hide(false);
        }
        #endregion
    }
}
