/*
 * A wall calendar in the game world shows the current in-game month with past days crossed out,
 * gives a hover tooltip with the time elapsed since arrival, and on left click opens an overlay of
 * month pages that slide sideways. The static ConfigureCalenderPage fills any ICalendarPage, and
 * this class feeds it its own fields through explicit interface members. It refreshes after a
 * domain load and after watch time acceleration finishes. Opening the overlay registers key
 * handlers with UserInterfaceManager, and CancelCalendarOverlay removes exactly the same set, so
 * the two lists must be kept in step.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Places.Data;
using Dalrolin.Linq;
using Dalrolin.Unity;
using Dalrolin.Unity.Audio;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.UserInterface;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using ZafehouseDiaries.GameStates;
using ZafehouseDiaries.Unity.Cameras;
using ZafehouseDiaries.Unity.UserInterface;

namespace ZafehouseDiaries.Unity.Entities
{
    /// <summary>
    /// Defines a <see cref="WorldControl"/> for the Calendar class.
    /// </summary>
    public class CalendarWorldControl : WorldControl, ICalendarPage
    {
        #region Private Serialized Fields

        /// <summary>
        /// Receives the month name, written by ConfigureCalenderPage through
        /// ICalendarPage.CalendarMonthTextMesh whenever the month changes.
        /// </summary>
        [SerializeField]
        private TextMeshProUGUI calendarMonth;

        /// <summary>
        /// One text per day slot, where slot i shows day i+1. Slots past the month's length are
        /// hidden. DayCrosses, DayCircles and LinkedDates are indexed in parallel with this list.
        /// </summary>
        [SerializeField]
        private List<TextMeshProUGUI> calendarDays;

        /// <remarks>
        /// This is an alternative displayed when
        /// the calendar interface item is clicked, this calendar
        /// is like a desk calendar attached to the wall.
        /// </remarks>
        [SerializeField]
        private GameObject calendarOverlay;

        /// <remarks>
        /// Used for marking dates with circles for key events.
        /// </remarks>
        [SerializeField]
        private Image circle;

        /// <remarks>
        /// Used for marking dates with crosses for passage of time.
        /// </remarks>
        [SerializeField]
        private Image crossTemplate;

        /// <summary>
        /// Laid out in a horizontal row 512 units apart by UpdateCalendarPositions, and each page
        /// is refreshed every time the overlay opens.
        /// </summary>
        [SerializeField]
        private List<CalendarPageUserInterfaceObject> calendarOverlayPages;
        #endregion

        #region Private Fields

        /// <remarks>
        /// Collection of damn crosses.
        /// </remarks>
        private List<Image> dayCrosses = new List<Image>();

        /// <remarks>
        /// Collection of damn circles.
        /// </remarks>
        private List<Image> dayCircles = new List<Image>();

        /// <remarks>
        /// Dates shown on the calendar days.
        /// </remarks>
        private List<DateTime> linkedDates = new List<DateTime>();

        /// <summary>
        /// Index of the overlay page shown at x = 0, clamped to 0 through Count - 1 by the shift
        /// methods and reset to 1 on every open, so the second page is centred first.
        /// </summary>
        private int calendarIndex = 1;

        /// <remarks>
        /// Last month used to update the calendar.
        /// </remarks>
        private int lastMonth = -1;

        /// <remarks>
        /// Last day used to update the calendar.
        /// </remarks>
        private int lastDay = -1;
        #endregion

        /// <summary>
        /// Raised by TryShowCalendar after the overlay becomes active, and by CancelCalendarOverlay
        /// after it is hidden.
        /// </summary>
        public static UnityEvent OnCalendarOpen = new UnityEvent();
        public static UnityEvent OnCalendarClose = new UnityEvent();

        #region Overrides of UserInterfaceObject

        /// <summary>
        /// The cross and circle images act only as templates for the per-day clones made in
        /// ConfigureCalenderPage, so the originals are hidden here.
        /// </summary>
        protected override void OnWorldControlStart()
        {
            base.OnWorldControlStart();

            GameStateManager.OnGameStateActivation += this.GameStateManager_OnGameStateActivation;
            GameStateManager.OnGameStateDeactivation += this.GameStateManager_OnGameStateDeactivation;
            WatchGameEntity.OnWatchEndTimeAcceleration.AddListener(this.OnWatchEnd);
            DomainGameEntity.OnPostDomainLoad.AddListener(this.OnDomainLoad);

            GameObjects.Deactivate(this.crossTemplate.gameObject);
            GameObjects.Deactivate(this.circle.gameObject);
        }

        /// <summary>
        /// Leaving the shelf world with the overlay open closes it, so its key bindings are removed
        /// along with it.
        /// </summary>
        private void GameStateManager_OnGameStateDeactivation(GameState gameState)
        {
            if (gameState is ShelfWorldGameState && calendarOverlay.gameObject.activeSelf)
            {
                this.CancelCalendarOverlay();
            }
        }
        /// <summary>
        /// The whole calendar is hidden in the game over state and shown again when any other state
        /// activates.
        /// </summary>
        private void GameStateManager_OnGameStateActivation(GameState gameState)
        {
            if (gameState is GameOverGameState)
            {
                GameObjects.Deactivate(this.gameObject);
            }
            else
            {
                GameObjects.Activate(this.gameObject);
            }
        }

        public void OnLeftCalendarClicked()
        {
            this.ShiftCalendarsLeft();
        }
        /// <summary>
        /// Clicking the centre area while a side page is centred moves one step back toward index
        /// 1. At index 1, or any index other than 0 and 2, it does nothing.
        /// </summary>
        public void OnCentreCalendarClicked()
        {
            switch (calendarIndex)
            {
                case 0:
                    this.ShiftCalendarsRight();
                    break;
                case 2:
                    this.ShiftCalendarsLeft();
                    break;
            }
        }
        public void OnRightCalendarClicked()
        {
            this.ShiftCalendarsRight();
        }

        /// <summary>
        /// Does nothing while the overlay is closed. The sound plays only when the index can
        /// actually decrease, and at 0 the index stays at 0. Every path returns false, which is the
        /// value handed back to the key queue.
        /// </summary>
        private bool ShiftCalendarsLeft()
        {
            if(!calendarOverlay.activeSelf)
            {
                return false;
            }

            if (calendarIndex != 0)
            {
                Singleton<WorldCamera>.Instance.GetComponent<SoundEmitter>().PlayAttachedSound("MovePhoto", 0f, 0.33f,
                    Singleton<WorldCamera>.Instance.transform);
            }

            calendarIndex=Mathf.Max(0, calendarIndex-1);
            UpdateCalendarPositions();
            return false;
        }
        /// <summary>
        /// Mirror of ShiftCalendarsLeft. With three pages and the index at 2, no sound plays and
        /// Min keeps the index at 2.
        /// </summary>
        private bool ShiftCalendarsRight()
        {
            if (!calendarOverlay.activeSelf)
            {
                return false;
            }
            if (calendarIndex != calendarOverlayPages.Count-1)
            {
                Singleton<WorldCamera>.Instance.GetComponent<SoundEmitter>().PlayAttachedSound("MovePhoto", 0f, 0.33f,
                    Singleton<WorldCamera>.Instance.transform);
            }
            calendarIndex=Mathf.Min(calendarOverlayPages.Count-1, calendarIndex+1);
            UpdateCalendarPositions();
            return false;
        }

        /// <summary>
        /// Places the page at calendarIndex at x = 0. For example, with index 1 the pages land at
        /// -512, 0 and 512.
        /// </summary>
        private void UpdateCalendarPositions()
        {
            Vector2 p=new Vector2(calendarIndex*-512, 0);
            foreach (CalendarPageUserInterfaceObject calendarOverlayPage in calendarOverlayPages)
            {
                calendarOverlayPage.GetComponent<RectTransform>().anchoredPosition = p;
                p.x += 512;
            }
        }


        /// <summary>
        /// Builds the tooltip from the whole days and leftover hours. At 0 days and 0 hours it
        /// shows the arrival line; at 0 days and 1 hour it gives "1 hour has passed"; at 2 days and
        /// 0 hours it gives "2 days, 0 hours have passed". Nothing is shown before a domain is
        /// loaded.
        /// </summary>
        protected override void OnUserInterfaceObjectMouseEnter()
        {
            base.OnUserInterfaceObjectMouseEnter();

            if (!DomainGameEntity.IsDomainLoaded)
            {
                return;
            }

            var days = DomainGameEntity.CurrentModel.ActiveSector.Time.TimePassed.Days;
            var hours = DomainGameEntity.CurrentModel.ActiveSector.Time.TimePassed.Hours;

            string timeText = string.Empty;

            if (days <= 0 && hours <= 0)
            {
                timeText = "The survivors have just arrived in town";
            }
            else if (days <= 0)
            {
                timeText = $"{hours} {(hours == 1 ? "hour" : "hours")} {(hours == 1 ? "has" : "have")} passed since the survivors arrived in town";
            }
            else
            {
                timeText = $"{days} {(days == 1 ? "day" : "days")}, {hours} {(hours == 1 ? "hour" : "hours")} {(hours == 1 ? "has" : "have")} passed since the survivors arrived in town";
            }

            string calendarHintText =
                $"Click to view calendar sheets for the current and adjacent months.\n\n<#eee6aa>{timeText}.</color>";

            GenericTooltip.Show("Calendar", calendarHintText);
        }

        /// <summary>
        /// Uses the same domain guard as mouse enter, so it only hides a tooltip that enter could
        /// have shown.
        /// </summary>
        protected override void OnUserInterfaceObjectMouseExit()
        {
            base.OnUserInterfaceObjectMouseExit();

            if (!DomainGameEntity.IsDomainLoaded)
            {
                return;
            }

            GenericTooltip.Hide(false);
        }

        protected override void OnUserInterfaceObjectMouseButtonDown(MouseInputState inputState)
        {
            if (!inputState.LeftMouseButton)
            {
                return;
            }

            TryShowCalendar();
        }

        /// <summary>
        /// Static so other code can open the calendar too. It refuses while transitions run, while
        /// key override processing is delayed, outside the shelf world state, or when the overlay
        /// is already open. Escape, Tab, S and the Down arrow close the overlay; A, D and the Left
        /// and Right arrows shift pages; W and the Up arrow go to BlockSpace.
        /// </summary>
        public static bool TryShowCalendar()
        {
            if (TransitionManager.AreTransitionsRunning)
            {
                return false;
            }
            if(UserInterfaceManager.IsKeyOverrideProcessingDelayed)
            {
                return false;
            }
            if (!GameStateManager.IsGameStateActive<ShelfWorldGameState>())
            {
                return false;
            }

            // The single instance is fetched from UserInterfaceManager, so the static method can
            // reach the private fields.
            var instance = UserInterfaceManager.Controller<CalendarWorldControl>.Instance;
            if (instance.calendarOverlay.activeSelf)
            {
                return false;
            }

            // Pages are refreshed before positioning and activation, so they never show stale
            // months.
            foreach(var x in instance.calendarOverlayPages)
            {
                x.UpdateCalendarPage();
            }
            instance.calendarIndex = 1;
            instance.UpdateCalendarPositions();

            UserInterfaceManager.AddToKeyQueue(KeyCode.Escape, instance.CancelCalendarOverlay);
            UserInterfaceManager.AddToKeyQueue(KeyCode.Tab, instance.CancelCalendarOverlay);
            UserInterfaceManager.AddToKeyQueue(KeyCode.W, instance.BlockSpace);
            UserInterfaceManager.AddToKeyQueue(KeyCode.A, instance.ShiftCalendarsLeft);
            UserInterfaceManager.AddToKeyQueue(KeyCode.S, instance.CancelCalendarOverlay);
            UserInterfaceManager.AddToKeyQueue(KeyCode.D, instance.ShiftCalendarsRight);
            UserInterfaceManager.AddToKeyQueue(KeyCode.UpArrow, instance.BlockSpace);
            UserInterfaceManager.AddToKeyQueue(KeyCode.LeftArrow, instance.ShiftCalendarsLeft);
            UserInterfaceManager.AddToKeyQueue(KeyCode.DownArrow, instance.CancelCalendarOverlay);
            UserInterfaceManager.AddToKeyQueue(KeyCode.RightArrow, instance.ShiftCalendarsRight);

            GameObjects.Activate(instance.calendarOverlay);

            Singleton<WorldCamera>.Instance.GetComponent<SoundEmitter>().PlayAttachedSound("CalendarOpen", 0f, 0.5f,
                Singleton<WorldCamera>.Instance.transform);

            OnCalendarOpen.Invoke();

            return true;
        }

        public void OnCloseCalendarClicked()
        {
            this.CancelCalendarOverlay();
        }

        /// <summary>
        /// Removes the same ten key and handler pairs that TryShowCalendar added. Method groups on
        /// the same instance produce equal delegates, which lets the removal match. Reached from
        /// the close button, the bound keys and shelf world deactivation, and it does not itself
        /// check whether the overlay is open.
        /// </summary>
        private bool CancelCalendarOverlay()
        {
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Escape, this.CancelCalendarOverlay);
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Tab, this.CancelCalendarOverlay);
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.W, this.BlockSpace);
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.A, this.ShiftCalendarsLeft);
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.S, this.CancelCalendarOverlay);
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.D, this.ShiftCalendarsRight);
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.UpArrow, this.BlockSpace);
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.LeftArrow, this.ShiftCalendarsLeft);
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.DownArrow, this.CancelCalendarOverlay);
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.RightArrow, this.ShiftCalendarsRight);

            Singleton<WorldCamera>.Instance.GetComponent<SoundEmitter>().PlayAttachedSound("CalendarClose", 0f, 0.5f,
                Singleton<WorldCamera>.Instance.transform);

            // A note tooltip may still be showing over an overlay page, so it is hidden before the
            // overlay goes away.
            CalendarNoteTooltip.Hide(true);

            GameObjects.Deactivate(this.calendarOverlay);

            OnCalendarClose.Invoke();

            return true;
        }

        /// <summary>
        /// No-op bound to W and the Up arrow while the overlay is open. It returns false, as the
        /// shift handlers do.
        /// </summary>
        private bool BlockSpace()
        {
            return false;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Time acceleration reports progress along the way, but the calendar is redrawn only once
        /// it has finished.
        /// </summary>
        private void OnWatchEnd(WatchGameEntity.WatchAccelerationData watchData)
        {
            if (!watchData.IsAccelerationFinished)
            {
                return;
            }

            this.UpdateCalendar();
        }

        /// <summary>
        /// Setting both caches to -1 forces the month and day blocks of ConfigureCalenderPage to
        /// run, even when the newly loaded domain has the same date as the old one.
        /// </summary>
        private void OnDomainLoad()
        {
            this.lastMonth = -1;
            this.lastDay = -1;
            this.UpdateCalendar();
        }

        #endregion

        private void UpdateCalendar()
        {
            // Use "this" instead of "instance" to ensure that we're using the ICalendarPage properties.
            CalendarWorldControl.ConfigureCalenderPage(this, false);
        }

        /// <summary>
        /// Works in three stages. First it lazily clones one cross and one circle per day text.
        /// Then, when the cached month differs, it relabels the month and days and rebuilds
        /// LinkedDates. Finally, when the cached day differs, it sets crosses and, if addMarks is
        /// true, circles. LastMonth and LastDay act as caches, so calling this repeatedly on the
        /// same day does no work after the first call.
        /// </summary>
        public static void ConfigureCalenderPage(ICalendarPage calendarPage, bool addMarks)
        {
            var worldTime = calendarPage.CalendarDate;

            // The clones are made only while the list is empty, and each sits over its day text.
            // Turning off blocksRaycasts keeps the marks from catching clicks meant for the page
            // beneath.
            if (calendarPage.DayCrosses.Count == 0)
            {
                foreach (var txt in calendarPage.CalendarDayTextMeshes)
                {
                    var cross = MonoBehaviourBase.Instantiate(calendarPage.CrossTemplate, false);
                    calendarPage.DayCrosses.Add(cross);

                    cross.rectTransform.SetParent(calendarPage.CrossTemplate.transform.parent, false);

                    cross.rectTransform.anchoredPosition = txt.rectTransform.anchoredPosition;
                    cross.rectTransform.localScale = calendarPage.CrossTemplate.rectTransform.localScale;
                    cross.rectTransform.localRotation = Quaternion.identity;
                    cross.gameObject.AddComponent<CanvasGroup>().blocksRaycasts = false;

                    GameObjects.Deactivate(cross.gameObject);
                }
            }

            // Circles are built the same way as crosses, from the Circle template.
            if (calendarPage.DayCircles.Count == 0)
            {
                foreach (var txt in calendarPage.CalendarDayTextMeshes)
                {
                    var circle = MonoBehaviourBase.Instantiate(calendarPage.Circle, false);
                    calendarPage.DayCircles.Add(circle);

                    circle.rectTransform.SetParent(calendarPage.Circle.transform.parent, false);

                    circle.rectTransform.anchoredPosition = txt.rectTransform.anchoredPosition;
                    circle.rectTransform.localScale = calendarPage.Circle.rectTransform.localScale;
                    circle.rectTransform.localRotation = Quaternion.identity;
                    circle.gameObject.AddComponent<CanvasGroup>().blocksRaycasts = false;

                    GameObjects.Deactivate(circle.gameObject);
                }
            }

            // For a 30-day month with 31 slots, slot 30 (day 31) is hidden and gets no LinkedDates
            // entry. LinkedDates therefore holds daysInMonth entries, and entry i is day i+1.
            if (calendarPage.LastMonth != worldTime.Month)
            {
                // Update cross day calendar.
                calendarPage.LastMonth = worldTime.Month;
                calendarPage.CalendarMonthTextMesh.text = worldTime.ToString("MMMM");

                var daysInMonth = DateTime.DaysInMonth(worldTime.Year, worldTime.Month);
                calendarPage.LinkedDates.Clear();

                for (var i = 0; i < calendarPage.CalendarDayTextMeshes.Count; i++)
                {
                    var txt = calendarPage.CalendarDayTextMeshes[i];
                    var day = i + 1;
                    if (day > daysInMonth)
                    {
                        GameObjects.Deactivate(txt.gameObject);
                        continue;
                    }

                    var date = new DateTime(worldTime.Year, worldTime.Month, day);
                    calendarPage.LinkedDates.Add(date);

                    GameObjects.Activate(txt.gameObject);

                    // The first seven slots cover the first week and also show the uppercased
                    // abbreviated weekday through TextFormat. The abbreviation follows the current
                    // culture's "ddd" format.
                    if (i < 7)
                    {
                        txt.text = string.Format(calendarPage.TextFormat, date.ToString("ddd").ToUpper(), day.ToString());
                    }
                    else
                    {
                        txt.text = day.ToString();
                    }
                }
            }

            if (calendarPage.LastDay != worldTime.Day)
            {
                // Update day.
                calendarPage.LastDay = worldTime.Day;

                for (var i = 0; i < calendarPage.CalendarDayTextMeshes.Count; i++)
                {
                    var txt = calendarPage.CalendarDayTextMeshes[i];
                    var cross = calendarPage.DayCrosses[i];
                    var circle = calendarPage.DayCircles[i];

                    // Hidden slots must be skipped before indexing LinkedDates, because that list
                    // is shorter than the slot list whenever the month has fewer days than slots.
                    if (!txt.gameObject.activeSelf)
                    {
                        GameObjects.Deactivate(cross.gameObject);
                        GameObjects.Deactivate(circle.gameObject);
                        continue;
                    }

                    var date = calendarPage.LinkedDates[i];
                    // Only dates strictly before the current game day get a cross, and today is
                    // left unmarked. The check uses TimeManager.GameWorldTime rather than
                    // CalendarDate, so every page is compared against the real current day.
                    GameObjects.SetActiveChecked(cross.gameObject, date.Date < TimeManager.GameWorldTime.Date);
                    GameObjects.Deactivate(circle.gameObject);

                    // A date is circled when at least one of its notes has a symbol other than
                    // NONE. A date with no notes, or only NONE symbols, keeps its circle hidden.
                    if(addMarks)
                    {
                        List<CalendarNote> notes = DomainGameEntity.CurrentModel.Player.CurrentSector.Calendar.GetNotes(date);
                        if (notes != null && notes.Count > 0)
                        {
                            GameObjects.SetActiveChecked(circle.gameObject, notes.Any(x => x.Symbol != WorldNote.Symbols.NONE));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Puts a small weekday label on the line above the day number, for example "MON" over "1".
        /// </summary>
        string ICalendarPage.TextFormat
        {
            get
            {
                return "<size=0.075>{0}</size>\n{1}";
            }
        }

        /// <summary>
        /// The wall calendar always follows the current game world time, so it shows the current
        /// month.
        /// </summary>
        DateTime ICalendarPage.CalendarDate
        {
            get
            {
                return TimeManager.GameWorldTime;
            }
        }

        /// <summary>
        /// Backing cache for ConfigureCalenderPage, reset to -1 in OnDomainLoad.
        /// </summary>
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

        TextMeshProUGUI ICalendarPage.CalendarMonthTextMesh
        {
            get
            {
                return calendarMonth;
            }
        }

        List<TextMeshProUGUI> ICalendarPage.CalendarDayTextMeshes
        {
            get
            {
                return calendarDays;
            }
        }

        List<Image> ICalendarPage.DayCrosses
        {
            get
            {
                return dayCrosses;
            }
        }

        List<Image> ICalendarPage.DayCircles
        {
            get
            {
                return dayCircles;
            }
        }

        Image ICalendarPage.Circle
        {
            get
            {
                return circle;
            }
        }

        Image ICalendarPage.CrossTemplate
        {
            get
            {
                return crossTemplate;
            }
        }

        List<DateTime> ICalendarPage.LinkedDates
        {
            get
            {
                return linkedDates;
            }
        }
    }
}
