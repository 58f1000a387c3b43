/*
 * Shows a one-text tooltip at the mouse and fits its RectTransform to the text. Show positions the
 * panel, makes it visible and then calls Configure, which measures the text and resizes the rect.
 * Hide passes either zero or 0.1 timings to the base HideTooltip. The widest the panel may grow is
 * whatever width the rect has the first time Configure runs, because that value is stored in
 * maxWidth and reused afterwards.
 */
namespace ZafehouseDiaries.Unity.UserInterface
{
    using System;
    using TMPro;
    using UnityEngine;

    public class GenericTextTooltip : Tooltip<GenericTextTooltip>
    {
        #region Inspector Variables
        
        [SerializeField] private TextMeshProUGUI tooltipText;
        [SerializeField] private Color disabledColour;



        [SerializeField] private Single minHeight;
        [SerializeField] private Single heightToAdd;
        [SerializeField] private Single minWidth;        
        /// <summary>
        /// Not serialized: zero until the first Configure copies the rect's width into it, after
        /// which it stays fixed as the width cap.
        /// </summary>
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

        public static void Show(String text)
        {
            Instance.PositionOverMouse();
            Instance.ShowTooltip();
            Instance.Configure(text);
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


        void Configure(String text)
        {
            if (this.maxWidth <= 0.0f)
            {
                this.maxWidth = this.RectTransform.rect.width;
            }

            // Widening to the cap before assigning text lets the text lay out against the widest
            // allowed box, so its bounds give the natural width up to that cap.
            this.RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, maxWidth);

            tooltipText.text = text;

            // Rebuilds the text mesh now so bounds describe the new string rather than the
            // previous one.
            tooltipText.ForceMeshUpdate();

            // Example: minHeight 40, heightToAdd 20 and a text 30 tall give max(40, 50) = 50;
            // width is the text width plus minWidth, capped at maxWidth.
            Single newHeight = Mathf.Max(this.minHeight, this.heightToAdd + this.tooltipText.bounds.size.y); 
            Single newWidth = Mathf.Min(maxWidth, this.minWidth + this.tooltipText.bounds.size.x);
            if (newWidth >= maxWidth)
            {
                //We've maxed out the width, try again
                this.tooltipText.ForceMeshUpdate();

                // The rect is still at maxWidth here, so the height is re-read from a mesh laid
                // out at the capped width.
                newHeight = Mathf.Max(this.minHeight, this.heightToAdd + this.tooltipText.bounds.size.y);
            }

            this.RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newWidth);
            this.RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newHeight);
        }
    }
}
