/*
 * Shows a titled tooltip at the mouse and sizes its RectTransform around a title and a body text.
 * Show positions and reveals the panel before Configure fills both texts. Configure returns early
 * when both strings match what is already shown, which leaves the earlier size in place. Width
 * follows the wider of title and body plus minWidth, capped by maxWidth; that cap is taken from
 * the rect's width on the first Configure that gets past the early return, and is kept from then
 * on. Height is minHeight plus the body's height only, and the title's height is not added.
 */
namespace ZafehouseDiaries.Unity.UserInterface
{
    using System;
    using TMPro;
    using UnityEngine;

    public class GenericTooltip : Tooltip<GenericTooltip>
    {
        #region Inspector Variables
        
        [SerializeField] private TextMeshProUGUI tooltipTitle;
        [SerializeField] private TextMeshProUGUI tooltipText;
        [SerializeField] private Color disabledColour;
        

        [SerializeField] private Single minHeight;
        [SerializeField] private Single minWidth;        
        private Single maxWidth;
        
        #endregion
        
        #region Private Variables

        private String cachedDisabledColour;

        #endregion

        #region Private
        
        protected override void Start()
        {
            base.Start();           

        }
              
        #endregion

        #region Public

        public static void Show(String title, String text)
        {
            Instance.PositionOverMouse();
            Instance.ShowTooltip();
            Instance.Configure(title, text);
        }

        public static void Hide(Boolean immediate = false)
        {
            if (immediate)
            {
                Instance.HideTooltip(0.0f, 0f);
            }
            else
            {
                Instance.HideTooltip(0.1f, 0.1f);
            }
        }

        #endregion

        void Configure(String title, String text)
        {
            // Compares against the texts already on the meshes, so showing the same title and body
            // again skips measuring and resizing entirely.
            if (this.tooltipTitle.text == title && this.tooltipText.text == text)
            {
                //Nothing changed, fine as we are
                return;
            }

            if (this.maxWidth <= 0.0f)
            {
                this.maxWidth = this.RectTransform.rect.width;
            }

            // Expanding to the cap first lets both texts lay out at the widest allowed width
            // before their bounds are read.
            this.RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, maxWidth);

            tooltipTitle.text = title;
            tooltipText.text = text;

            // Both meshes are rebuilt so their bounds reflect the new strings before width and
            // height are derived.
            tooltipTitle.ForceMeshUpdate();
            tooltipText.ForceMeshUpdate();

            Single newHeight =  this.minHeight + this.tooltipText.bounds.size.y; 
            // Example: minWidth 20, a title 120 wide, a body 200 wide and maxWidth 300 give
            // min(300, 220) = 220; a body 290 wide would give 310, capped to 300.
            Single newWidth = Mathf.Min(maxWidth, this.minWidth + Mathf.Max(this.tooltipTitle.bounds.size.x, this.tooltipText.bounds.size.x));
            if (newWidth >= maxWidth)
            {
                //We've maxed out the width, try again
                this.tooltipText.ForceMeshUpdate();

                // Re-reads the body height with the mesh still laid out at maxWidth, which is the
                // width about to be applied.
                newHeight =  this.minHeight + this.tooltipText.bounds.size.y;
            }

            this.RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newWidth);
            this.RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newHeight);
        }
    }
}
