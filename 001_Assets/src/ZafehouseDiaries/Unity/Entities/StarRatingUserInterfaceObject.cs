/*
 * Shows a named star rating, optionally against a second, ideal value drawn on a tinted copy of
 * the star text laid over the original. SetValue builds both star strings through
 * SurvivorManagerUserInterfaceObject.GenerateStarRatingText, and its first call clones the star
 * text to make the overlay. When the strings differ, the larger value goes on the overlay, tinted
 * red when the current value falls short and green when it exceeds the ideal.
 */
namespace ZafehouseDiaries.Unity.Entities
{
    using Dalrolin.Unity.UserInterface;
    using Dalrolin.Unity;

    using UnityEngine;



    public class StarRatingUserInterfaceObject : UserInterfaceObject
    {
        [SerializeField] private TMPro.TextMeshProUGUI ratingName;
        [SerializeField] private TMPro.TextMeshProUGUI starText;
        /// <summary>
        /// Created by Initialise rather than assigned in the inspector; its null check is what
        /// makes Initialise run its setup only once.
        /// </summary>
        private TMPro.TextMeshProUGUI secondStarText;

        [SerializeField, Range(0, 10)] private int currentValue = 5;
        [SerializeField, Range(0, 10)] private int maxRating = 10;

        /// <summary>
        /// Forces the first write in UpdateTextMesh even when the text already matches.
        /// </summary>
        private bool unset = true;
        private Color defaultStarColour;

        private Color secondStarColourLess = new Color(0.33f, 0.0f, 0.0f, 0.66f);
        private Color secondStarColourMore = new Color(0.0f, 0.33f, 0.0f, 0.75f);

        private void Initialise()
        {
            if (secondStarText != null)
            {
                return;
            }

            defaultStarColour = starText.color;

            // The clone copies the original's parent, scale, position, rotation and size so it
            // sits exactly over it, and starts deactivated until a differing value needs it.
            secondStarText = Instantiate(starText, false);
            secondStarText.rectTransform.SetParent(starText.transform.parent);
            secondStarText.rectTransform.localScale = starText.transform.localScale;
            secondStarText.rectTransform.localPosition = starText.transform.localPosition;
            secondStarText.rectTransform.localEulerAngles = starText.transform.localEulerAngles;

            secondStarText.rectTransform.sizeDelta = starText.rectTransform.sizeDelta;
            
            secondStarText.color = secondStarColourLess;
            GameObjects.Deactivate(secondStarText.gameObject);
        }

        public string Name
        {
            get { return ratingName.text; }
            set
            {
                if (ratingName.text != value)
                {
                    ratingName.text = value;
                }
            }
        }

        public void SetValue(float currentValue)
        {
            SetValue(currentValue, currentValue);
        }

        private void UpdateTextMesh(TMPro.TextMeshProUGUI textMesh, string text)
        {
            GameObjects.Activate(textMesh.gameObject);

            if (textMesh.text != text || unset)
            {
                textMesh.text = text;
            }
        }

        public void SetValue(float currentValue, float idealValue)
        {
            Initialise();

            string current = SurvivorManagerUserInterfaceObject.GenerateStarRatingText(currentValue);
            string ideal = SurvivorManagerUserInterfaceObject.GenerateStarRatingText(idealValue);
            

            // Values are compared by their generated text, so two values that produce the same
            // stars count as equal and the overlay is hidden.
            if (current == ideal)
            {
                UpdateTextMesh(starText, current);
                starText.color = defaultStarColour;
                GameObjects.Deactivate(secondStarText.gameObject);
            }
            else if (currentValue < idealValue)
            {
                // Example: current 2 with ideal 4 puts the text for 2 on the base and the text for
                // 4 on the red-tinted overlay; current 4 with ideal 2 puts 2 on the base and 4 on
                // the green overlay.
                UpdateTextMesh(starText, current);
                starText.color = defaultStarColour;

                UpdateTextMesh(secondStarText, ideal);
                secondStarText.color = secondStarColourLess;
            }
            else
            {
                UpdateTextMesh(starText, ideal);
                starText.color = defaultStarColour;
                UpdateTextMesh(secondStarText, current);
                secondStarText.color = secondStarColourMore;
            }

            unset = false;
        }
    }
}
