/*
 * Draws one row of the item comparer: a stat name with a left and a right count of 'w' characters,
 * each side coloured by whether it beats the other.
 */
namespace ZafehouseDiaries.Unity.Entities
{
    using UnityEngine;
    using Dalrolin.Unity.UserInterface;
    using Dalrolin.Unity;

    public class StatCompareUIObject : UserInterfaceObject
    {
        [SerializeField] private TMPro.TextMeshProUGUI statName;
        [SerializeField] private TMPro.TextMeshProUGUI leftStars;
        [SerializeField] private TMPro.TextMeshProUGUI rightStars;

        /// <summary>
        /// Quarter-strength green and red with full opacity mark the better and worse sides.
        /// </summary>
        private Color betterColour = (Color.green * 0.25f).WithAlpha(1.0f);
        private Color worseColour = (Color.red * 0.25f).WithAlpha(1.0f);
        private Color equalColor = Color.black;

        public string StatName
        {
            get
            {
                return statName.text;
            }
            set
            {
                statName.text = value;
            }
        }

        /// <summary>
        /// The value lives only in the text: setting 7 writes five characters and reads back 5, and
        /// UpdateColours compares these capped lengths.
        /// </summary>
        public int LeftStarValue
        {
            get
            {
                return leftStars.text.Length;
            }
            set
            {
                leftStars.text = new string('w', Mathf.Min(5, value));

                UpdateColours();
            }
        }

        public int RightStarValue
        {
            get
            {
                return rightStars.text.Length;
            }
            set
            {
                rightStars.text = new string('w', Mathf.Min(5, value));
                UpdateColours();
            }
        }

        private void UpdateColours()
        {
            // For example, left 4 and right 2 colours left green and right red; equal lengths
            // colour both black.
            if (LeftStarValue > RightStarValue)
            {
                leftStars.color = betterColour;
                rightStars.color = worseColour;
            }
            else if (RightStarValue > LeftStarValue)
            {
                leftStars.color = worseColour;
                rightStars.color = betterColour;
            }
            else
            {
                leftStars.color = equalColor;
                rightStars.color = equalColor;
            }
        }

        /// <summary>
        /// Only the texts are emptied; colours stay until the next value is set.
        /// </summary>
        public void Clear()
        {
            statName.text = "";
            rightStars.text = "";
            leftStars.text = "";
        }

    }
}
