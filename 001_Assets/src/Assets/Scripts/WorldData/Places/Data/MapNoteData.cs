/*
 * Keeps a town's registry of notes pinned to buildings. It listens for the PREPARE_ORDER phase and
 * drops any remove-on-visit note whose building has agents present. Notes can be rebuilt from a
 * stored type name through SideLoadMapNote, and Dispose deregisters the listener through
 * BroadcastRegister.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.WorldData.Broadcast;
using Assets.Scripts.WorldData.Phases;

namespace Assets.Scripts.WorldData.Places.Data
{
	public abstract class MapNote : WorldNote
	{
		public Location Location { get; private set; }
		public bool RemoveOnVisit { get; private set; }

		protected MapNote(Location location, string text, WorldNote.Symbols symbol, DateTime? creationTime, bool removeOnVisit = false) : base(text, symbol, creationTime)
		{
			// Any non-building location throws, so fields and roads never carry notes.
			if (location.Category != Location.Categories.BUILDING)
				throw new Exception("Map notes can only appear on buildings");
			
			Location = location;
			RemoveOnVisit = removeOnVisit;
		}
	}

	/// <summary>
	/// Map notes are things that can be placed on a location, such as 'Key Items etc.'
	/// These can always be viewed on the map.
	/// </summary>
	public class MapNoteData : IWorldListener, IDisposable
	{
		private Sector _town;
		private Dalrolin.Collections.Generic.ReadOnlyList<MapNote> _readonlyNotes;

		private readonly List<MapNote> _registeredNotes = new List<MapNote>();

		public MapNoteData(Sector town)
		{
			_town = town;
			DataManager.Instance.PhaseManager.Listeners.Subscribe(this, Trigger, x => x.Flag == Phase.Phases.PREPARE_ORDER);
		}

		public Dalrolin.Collections.Generic.ReadOnlyList<MapNote> GetMapNotes()
		{
			// The read-only wrapper is created on the first call and returned on every later call.
			if (_readonlyNotes == null)
				_readonlyNotes = new Dalrolin.Collections.Generic.ReadOnlyList<MapNote>(_registeredNotes);

			return _readonlyNotes;
		}

		public List<T> GetMapNotes<T>()
		{
			// Filters by runtime type and builds a new list on each call.
			return _registeredNotes.Where(n => n is T).Cast<T>().ToList();
		}

		public void RegisterMapNote(MapNote note)
		{
			// Registering the same note twice throws.
			if (_registeredNotes.Contains(note))
				throw new Exception("Note already registered");

			_registeredNotes.Add(note);
		}

		public void Trigger(Phase ph)
		{
			// Loops over a snapshot so RemoveMapNote can change the registry inside the loop.
			foreach (var note in GetMapNotes().ToList())
			{
				if (note.RemoveOnVisit)
				{
					if (note.Location.Agents.AgentsHere.Any())
						RemoveMapNote(note);
				}
			}
		}

		public void RemoveMapNote(MapNote note)
		{
			if (!_registeredNotes.Contains(note))
				throw new Exception("Can't remove note, not registered");

			_registeredNotes.Remove(note);
		}

		public void SideLoadMapNote(Location loc, string type, string text, DateTime creationDate, WorldNote.Symbols symbol)
		{
			// Type.GetType returns null for a name it cannot resolve, which falls through to the
			// final exception; only the three listed point-of-interest types are rebuilt.
			Type tp = Type.GetType(type);

			if (tp == typeof (PointOfInterest))
				RegisterMapNote(new PointOfInterest(loc, text, symbol, creationDate));
			else if (tp == typeof (PlayerPointOfInterest))
				RegisterMapNote(new PlayerPointOfInterest(loc, text, symbol, creationDate));
			else if (tp == typeof (TutorialPointOfInterest))
				RegisterMapNote(new TutorialPointOfInterest(loc, text, symbol, creationDate));
			else
				throw new Exception("Couldn't parse map note type: " + type);
		}

		public void Dispose()
		{
			BroadcastRegister.DeregisterListener(this);
		}
	}
}
