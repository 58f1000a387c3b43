/*
 * Shows a tooltip listing the calendar notes for one day in the player's current sector. Show
 * moves the shared instance to the mouse and starts the fade-in. It then fills the title and the
 * text from that day's notes and hides the tooltip at once if the day has none. The panel height
 * grows with the rendered note text.
 */
using Assets.Scripts.WorldData.Places.Data;
using Dalrolin.Text;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ZafehouseDiaries.Unity.UserInterface
{
    public class CalendarNoteTooltip : Tooltip<CalendarNoteTooltip>
    {
        [SerializeField] private TextMeshProUGUI noteTitle;
        [SerializeField] private TextMeshProUGUI noteText;
        [SerializeField] private Color disabledColour;
        [SerializeField] private float minHeight;

        private string cachedDisabledColour;

        protected override void Start()
        {
            base.Start();
        }

        public static void Show(DateTime day)
        {
            CalendarNoteTooltip.Instance.PositionOverMouse();
            CalendarNoteTooltip.Instance.ShowTooltip(0f, 0.1f);

            // ConfigureFromDate runs after ShowTooltip has started, so a day without notes gets a
            // zero-delay hide instead of never being shown.
            if (!CalendarNoteTooltip.Instance.ConfigureFromDate(day))
            {
                Hide(immediate: true);
            }
        }

        public static void Hide(bool immediate)
        {
            if (immediate)
            {
                CalendarNoteTooltip.Instance.HideTooltip(0f, 0f);
            }
            else
            {
                CalendarNoteTooltip.Instance.HideTooltip(0.1f, 0.1f);
            }
        }

        private bool ConfigureFromDate(DateTime day)
        {
            var notes = DomainGameEntity.CurrentModel.Player.CurrentSector.Calendar.GetNotes(day);
            if(notes == null || notes.Count == 0)
            {
                return false;
            }

            // The title is the full month name and the day number in the current culture, such as
            // "March 4".
            this.noteTitle.text = day.ToString("MMMM d");

            using (var builder = SharedStringBuilder.GetSharedStringBuilder())
            { 
                foreach(var note in notes)
                {
                    // Each note becomes a dash line followed by a blank line; the builder is
                    // trimmed at the end before it is assigned.
                    builder.AppendFormat("- {0}\n\n", note.Text);
                }

                this.noteText.text = builder.TrimEnd().ToString();
            }

            // TextMeshPro normally regenerates text geometry later, so without this call the
            // bounds below would still measure the previous text.
            this.noteText.ForceMeshUpdate(false);

            // The height is a fixed padding plus the rendered text height; for example, minHeight
            // 40 and text 60 units tall give a 100-unit panel.
            var newHeight = this.minHeight + this.noteText.bounds.size.y;
            this.RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newHeight);
            return true; 
        }
    }
}
