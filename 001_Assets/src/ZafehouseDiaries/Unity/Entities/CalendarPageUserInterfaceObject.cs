/*
 * Shows one month of a calendar. Hovering a day label shows a note tooltip, and the page's widgets
 * and lists are exposed through ICalendarPage. On start, it wires pointer enter and leave on every
 * day label and hides the circle and the cross template. UpdateCalendarPage passes the page to
 * CalendarWorldControl.ConfigureCalenderPage. Hovering looks up a date in linkedDates at the same
 * index as the label in calendarDays, so the two lists must stay in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrolin.Unity.UserInterface;
using UnityEngine;
using ZafehouseDiaries.Unity.UserInterface;
using Dalrolin.Unity;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

namespace ZafehouseDiaries.Unity.Entities
{
    public class CalendarPageUserInterfaceObject : UserInterfaceObject, ICalendarPage
    {
        public enum CalendarPage
        {
            PreviousMonth,
            CurrentMonth,
            NextMonth
        }

        #region Serialized Fields

        /// <summary>
        /// Chooses which month ICalendarPage.CalendarDate returns, relative to the game clock.
        /// </summary>
        [SerializeField] private CalendarPage calendarPage = CalendarPage.CurrentMonth;
        [SerializeField] private TextMeshProUGUI calendarMonth;
        [SerializeField] private List<TextMeshProUGUI> calendarDays = null;
        [SerializeField] private Image circle;
        [SerializeField] private Image crossTemplate;

        #endregion

        #region Private Fields
        
        /// <summary>
        /// This class never adds to these three lists; other code reaches them only through the
        /// ICalendarPage properties below.
        /// </summary>
        private List<Image> dayCrosses = new List<Image>();
        private List<Image> dayCircles = new List<Image>();
        private List<DateTime> linkedDates = new List<DateTime>();
        #endregion // Private Fields

        #region UserInterfaceObject Overrides

        /// <summary>
        /// Finds the hovered label's position in calendarDays and shows the tooltip for the date at
        /// that position in linkedDates. A target outside calendarDays gives -1 and is ignored, as
        /// is any label past the end of linkedDates. With 31 linked dates, the 32nd label and later
        /// show nothing.
        /// </summary>
        private void OnDayEnter(PointerEventData eventData)
        {
            var text = eventData.GetTargetComponent<TextMeshProUGUI>();
            if (text == null)
                return;

            var index = calendarDays.IndexOf(text);
            if (index < 0 || index >= linkedDates.Count)
                return;
            
            CalendarNoteTooltip.Show(linkedDates[index]);
        }

        private void OnDayLeave(PointerEventData eventData)
        {
            // Hides the tooltip on any leave, even from a label that never showed one.
            CalendarNoteTooltip.Hide(false);
        }

        protected override void OnUserInterfaceObjectStart()
        {
            foreach (var day in calendarDays)
            {
                day.OnEnter(OnDayEnter, false);
                day.OnLeave(OnDayLeave, false);
            }
            // Both images start hidden when the page starts.
            crossTemplate.gameObject.Deactivate();
            circle.gameObject.Deactivate();
        }
        
        #endregion // UserInterfaceObject Overrides

        #region ICalendarPage Implementation
        
        public void UpdateCalendarPage()
        {
            CalendarWorldControl.ConfigureCalenderPage(this, true);
        }

        int ICalendarPage.LastMonth
        {
            get
            {
                return lastMonth;
            }
            set
            {
                lastMonth = value;
            }
        }
        int ICalendarPage.LastDay
        {
            get
            {
                return lastDay;
            }
            set
            {
                lastDay = value;
            }
        }
        string ICalendarPage.TextFormat
        {
            // TextMeshPro rich text: the first argument is drawn at size 16, with the second on
            // the next line.
            get { return "<size=16>{0}</size>\n{1}"; }
        }

        DateTime ICalendarPage.CalendarDate
        {
            get
            {
                switch (calendarPage)
                {
                    case CalendarPage.PreviousMonth:
                        // DateTime.AddMonths clamps to the last valid day, so 31 March gives the
                        // last day of February.
                        return TimeManager.GameWorldTime.AddMonths(-1);
                    case CalendarPage.CurrentMonth:
                        return TimeManager.GameWorldTime;
                    case CalendarPage.NextMonth:
                        return TimeManager.GameWorldTime.AddMonths(1);
                }
                // Reached only for an enum value outside the three named cases, such as one cast
                // from an integer; it falls back to the current month.
                return TimeManager.GameWorldTime;
            }
        }
        TextMeshProUGUI ICalendarPage.CalendarMonthTextMesh
        {
            get { return calendarMonth; }
        }
        List<TextMeshProUGUI> ICalendarPage.CalendarDayTextMeshes
        {
            get { return calendarDays; }
        }
        List<Image> ICalendarPage.DayCrosses
        {
            get { return dayCrosses; }
        }
        Image ICalendarPage.Circle
        {
            get { return circle; }
        }
        Image ICalendarPage.CrossTemplate
        {
            get { return crossTemplate; }
        }
        List<DateTime> ICalendarPage.LinkedDates
        {
            get { return linkedDates; }
        }
        List<Image> ICalendarPage.DayCircles
        {
            get { return dayCircles; }
        }

        #endregion // ICalendarPage Implementation

        #region CalendarPageObject

        /// <summary>
        /// Both start at -1, which matches no real month or day number.
        /// </summary>
        private int lastMonth = -1;
        private int lastDay = -1;
        
        #endregion // CalendarPageObject
    }
}
