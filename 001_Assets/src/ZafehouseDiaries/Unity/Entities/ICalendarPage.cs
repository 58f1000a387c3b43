using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;

namespace ZafehouseDiaries.Unity.Entities
{
	/// <summary>
	/// A calendar page that CalendarWorldControl.ConfigureCalenderPage fills in: the month it
	/// shows, its day labels and the marks drawn over them.
	/// </summary>
	public interface ICalendarPage
	{
		/// <summary>
		/// A date in the month the page shows.
		/// </summary>
		DateTime CalendarDate { get; }

		/// <summary>
		/// Format of a day label: {0} the day's name, {1} its number.
		/// </summary>
		string TextFormat { get; }

		/// <summary>
		/// The month and day last drawn, so an unchanged page isn't redrawn.
		/// </summary>
		int LastMonth { get; set; }

		int LastDay { get; set; }

		TextMeshProUGUI CalendarMonthTextMesh { get; }

		List<TextMeshProUGUI> CalendarDayTextMeshes { get; }

		/// <summary>
		/// One cross and one circle per day label, copied from the templates on first use.
		/// </summary>
		List<Image> DayCrosses { get; }

		List<Image> DayCircles { get; }

		Image Circle { get; }

		Image CrossTemplate { get; }

		/// <summary>
		/// The date each shown day label stands for.
		/// </summary>
		List<DateTime> LinkedDates { get; }
	}
}
