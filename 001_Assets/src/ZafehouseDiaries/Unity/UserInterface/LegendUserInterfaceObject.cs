/*
 * Shows a map legend of location photo flags for the active sector. After each domain load it
 * hides every legend icon, then activates one icon per distinct flag among the sector's child
 * locations, up to eleven. The active icons are then laid out right to left, starting from the
 * rightmost icon's original position, and the panel is resized to fit them.
 */
using System.Collections.Generic;
using Dalrolin.Unity.UserInterface;
using TMPro;
using UnityEngine;
using Dalrolin.Unity;
using Assets.Scripts.WorldData;
using System;
using Dalrolin.Linq;
using Assets.Scripts.WorldData.Places;
using UnityEngine.UI;
using Dalrolin.Unity.Entities;

namespace ZafehouseDiaries.Unity.UserInterface
{
  public class LegendUserInterfaceObject : UserInterfaceObject
  {
    /// <summary>
    /// Flags beyond this cap are not shown; they only produce a warning.
    /// </summary>
    private const int maxLegendIcons = 11;

    [SerializeField]
    private List<LegendIconData> legendIcons;

    [CacheComponent]
    private RectTransform rectTransform;

    private Vector2 startIconOffset;

    protected override void OnUserInterfaceObjectStart ()
    {
      DomainGameEntity.OnPostDomainLoad.AddListener(OnDomainLoad);

      // Calculate start position of icon drawing.
      startIconOffset = legendIcons
                        .Select(x => x.LegendIcon.GetComponent<RectTransform>())
                        .OrderByDescending(x => x.anchoredPosition.x)
                        .FirstOrDefault(true)
                        .anchoredPosition;
    }

    private void OnDomainLoad ()
    {
      HideAllIcons();

      using (var locationsWorldData = DomainGameEntity.CurrentModel.ActiveSector.Hierarchy.Children.OfType<Location>()
                                      .DistinctBy(x => x.PhotoFlag)) {
        // Show icon for max icons. Don't exceed maximum icons.
        int iconsToShow = Mathf.Min(locationsWorldData.Count, maxLegendIcons);
        for (int i = 0; i < iconsToShow; i++) {
          Location.PhotoFlags flag = locationsWorldData[i].PhotoFlag;
          ShowIcon(flag);
        }
        if (locationsWorldData.Count > maxLegendIcons) {
          Debugging.Log("[MAP LEGEND] Icon maximum exceeded. Wanted " + locationsWorldData.Count + ". Capped at " +
            maxLegendIcons + ".", Debugging.MessageTypes.Warning);
        }
      }

      FitAndOrderIcons();
    }

    public void HideAllIcons ()
    {
      foreach (var icon in legendIcons) {
        icon.LegendIcon.Deactivate();
      }
    }

    public void ShowIcon (Location.PhotoFlags flag)
    {
      // A flag with no configured entry is skipped silently. If entries repeat a flag, the first
      // one wins.
      LegendIconData legendIcon = legendIcons.FirstOrDefault(x => x.PhotoFlag == flag, true);
      if (legendIcon != null) {
        legendIcon.LegendIcon.Activate();
      }
    }

    /// <summary>
    /// Each active icon is given width 0.9 plus its text width, placed at the draw position, and
    /// the cursor then moves left by that width plus 0.4. For example, starting at x 100 with text
    /// widths 2 and 3: the first icon sits at 99.6 with width 2.9, and the second at 96.3 with
    /// width 3.9. That gives a total of 7.6 and a panel width of 8.2.
    /// </summary>
    private void FitAndOrderIcons ()
    {
      // Calculate total width, first.
      float totalWidth = 0;

      // Width of text, then a gap.
      Vector2 iconPadding = new Vector2(0.9f, 0.75f);
      Vector2 iconGap = new Vector2(0.4f, 0);

      // So it starts off the screen.
      Vector2 drawPosition = startIconOffset;
      drawPosition.x -= iconGap.x;

      // Also, order by number so 11 is last, not first.
      foreach (LegendIconData icon in legendIcons
                                      .Where(x => x.LegendIcon.gameObject.activeSelf)
                                      .OrderByDescending(x => x.LegendIcon.GetComponentInChildren<TextMeshProUGUI>().text)
                                      .Consume()) {
        var iconTransform = icon.LegendIcon.GetComponent<RectTransform>();
        TextMeshProUGUI iconText = icon.LegendIcon.GetComponentInChildren<TextMeshProUGUI>();

        // Calculate size.
        float drawnSize = iconPadding.x + iconText.bounds.size.x;
        iconTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, drawnSize);

        // Draw at proper position.
        iconTransform.anchoredPosition = drawPosition;

        // Advance draw position.
        totalWidth += drawnSize + iconGap.x;
        drawPosition.x -= drawnSize + iconGap.x;
      }

      // Resize and save old pivot.
      Vector2 pivot = rectTransform.anchoredPosition;
      // The panel gets half a gap of extra width beyond the accumulated total.
      rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, totalWidth + (iconGap.x * 1.5f));
      rectTransform.anchoredPosition = pivot;
    }

    /// <summary>
    /// Pairs a legend icon object with the photo flag it stands for, and is editable in the
    /// inspector.
    /// </summary>
    [Serializable]
    public class LegendIconData
    {
      public GameObject LegendIcon;
      public Location.PhotoFlags PhotoFlag;
    }
  }
}
