/*
 * Draws a value from 0 to 1 as the fill amount of a bar image, with an optional text label next to
 * it.
 */
using Dalrolin.Unity.UserInterface;

using UnityEngine;
using UnityEngine.UI;

namespace ZafehouseDiaries.Unity.UserInterface
{
    public class SpriteGraphBar : UIBehaviourBase
    {
        [SerializeField]
        private TMPro.TextMeshProUGUI barText = null;

        [SerializeField]
        private Image barImage = null;

        [SerializeField, Range(0f, 1f)]
        private float barValue = 0f;

        public float Value
        {
            get { return this.barValue; }
            // Values outside 0..1 are clamped before the fill is updated, so 1.5 fills the bar
            // fully.
            set
            {
                this.barValue = Mathf.Clamp01(value);
                this.UpdateBar();
            }
        }

        public string Text
        {
            get { if (this.barText != null) return this.barText.text; return null; }
            set { if (this.barText != null) this.barText.text = value; }
        }

        private void UpdateBar()
        {
            this.barImage.fillAmount = this.barValue;
        }

        /// <summary>
        /// Keeps the fill in step with the inspector value while editing.
        /// </summary>
        private void OnValidate()
        {
            this.UpdateBar();
        }
    }
}
