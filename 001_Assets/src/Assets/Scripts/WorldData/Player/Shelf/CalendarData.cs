/*
 * Keeps a town's calendar notes in lists grouped by each note's day. Notes are added or cleared
 * one at a time, a day drops out once its last note is cleared, and lookup by date ignores the
 * time of day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Places.Data;

namespace Assets.Scripts.WorldData.Player.Shelf
{
	/// <summary>
	/// Stores the player's notes mapped to in-game dates.
	/// 
	/// Would be easier to do with reverse DateTime keys, but OK, we'll do it this way
	/// </summary>
	public class CalendarData
	{
		public Sector Town { get; private set; }

		private readonly Dictionary<DateTime, List<CalendarNote>> _notes = new Dictionary<DateTime, List<CalendarNote>>();

		public CalendarData(Sector town)
		{
			Town = town;
		}

		public void RegisterNote(CalendarNote note)
		{
			if (!_notes.ContainsKey(note.Day))
			{
				_notes.Add(note.Day, new List<CalendarNote>());
			}

			_notes[note.Day].Add(note);
		}

		public void ClearNote(CalendarNote note)
		{
			if (!_notes.ContainsKey(note.Day))
			{
				throw new Exception("Trying to clear note from " + note.Day + " but no notes registered on this day");
			}
			if (!_notes[note.Day].Contains(note))
			{
				throw new Exception("Trying to clear note from " + note.Day + " but note can't be found on this day");
			}
			_notes[note.Day].Remove(note);
			// Removing the emptied list keeps every stored day holding at least one note.
			if (!_notes[note.Day].Any())
			{
				_notes.Remove(note.Day);
			}
		}

		public List<CalendarNote> GetNotes(DateTime day)
		{
			// Drops the time, so 14:30 on a day looks up that day's midnight key; a note whose Day
			// carries a time is never matched here.
			DateTime key = new DateTime(day.Year, day.Month, day.Day);
			if (_notes.ContainsKey(key))
			{
				return _notes[key].ToList();   
			}
			return null;
		}

		public Dictionary<DateTime, List<CalendarNote>> GetNotes()
		{
			// The dictionary is new but its lists are the stored ones, so changing them changes
			// this calendar.
			return _notes.ToDictionary(x => x.Key, x => x.Value);
		}
		
		public void SideloadCalendarNote(String text, WorldNote.Symbols symbol, DateTime creationTime, DateTime timeReference)
		{
			RegisterNote(new CalendarNote(timeReference, text, symbol, creationTime));
		}
	}
}
