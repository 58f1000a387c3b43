/*
 * Shows a skill as a labelled row of star images: one template star plus copies laid out to its
 * right, built once when the control wakes. IdealValue sets how many stars are visible, and
 * ActualValue tints every star from its index onward in the actual colour, so the two values read
 * together as a target and a shortfall. The IdealValue setter repaints every star in the ideal
 * colour, so ActualValue has to be set after it.
 */
using System;
using System.Collections.Generic;
using Dalrolin.Linq;
using Dalrolin.Unity;
using Dalrolin.Unity.UserInterface;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ZafehouseDiaries.Unity.Entities
{
   public class AgentSkillBarWorldControl : WorldControl
   {
      [Range(1, 10)]
      [SerializeField]
      private int maximumStars = 5;

      [Range(0f, 1f)]
      [SerializeField]
      private float starGap = 0.1f;

      [SerializeField]
      private TextMeshProUGUI nameText;

      [SerializeField]
      private Image starTemplate;

      [SerializeField]
      private Color idealColour = Color.black;

      [SerializeField]
      private Color actualColour = Color.red;

      private List<Image> stars = new List<Image>();

      public string Text
      {
         get
         {
            return nameText.text;
         }
         set
         {
            nameText.text = value;
         }
      }

      public int IdealValue
      {
         get
         {
            // Counts the visible stars, so it returns the last IdealValue clamped to 0..MaxValue.
            // With 5 stars, setting 7 reads back as 5 and setting -1 reads back as 0.
            return stars.CountOf(x => x.gameObject.activeSelf);
         }
         set
         {
            for (int a = 0; a < stars.Count; a++)
            {
               stars[a].gameObject.SetActive(a < value);
               stars[a].color = idealColour;
            }
         }
      }

      public int ActualValue
      {
         get
         {
            // Counts the stars that are not in the actual colour, hidden ones included. With 5
            // stars, ideal 4 and actual 2, stars 2 to 4 are tinted, so this returns 5 - 3 = 2.
            return stars.Count - stars.CountOf(x => x.color == actualColour);
         }
         set
         {
            for (int a = 0; a < stars.Count; a++)
            {
               // Colours every star, visible or not, and overwrites the ideal colour that the
               // IdealValue setter applied.
               stars[a].color = (a >= value ? actualColour : idealColour);
            }
         }
      }

      public int MaxValue
      {
         get
         {
            return stars.Count;
         }
      }

      public void Initialise()
      {
         // The list is only filled here, so a second call, such as a manual call after Awake, adds
         // no further stars.
         if (stars.Count > 0)
         {
            return;
         }

         float starSize = starTemplate.GetRenderedSize().width;
         float starTrueGap = starSize * starGap;

         // The loop starts at 1, so it makes maximumStars - 1 copies. The template is added to the
         // list first, so MaxValue counts it with the copies.
         stars.Add(starTemplate);
         for (int a = 1; a < maximumStars; a++)
         {
            Image nextStarImage = starTemplate.Instantiate();
            nextStarImage.name = "Star";

            nextStarImage.rectTransform.SetParent(starTemplate.rectTransform.parent, false);
            nextStarImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, starSize);

            Vector2 newStarPosition = starTemplate.rectTransform.anchoredPosition;
            // Each copy is offset by a whole star width per index plus one gap. With starSize 20
            // and starGap 0.1, starTrueGap is 2, so copy 1 sits at +22 and copy 2 at +42.
            newStarPosition.x += (a * starSize) + starTrueGap;
            nextStarImage.rectTransform.anchoredPosition = newStarPosition;

            stars.Add(nextStarImage);
         }
      }

      protected override void OnWorldControlAwake()
      {
         base.OnWorldControlAwake();
         Initialise();
      }
   }
}
