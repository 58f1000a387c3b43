using System;
using System.Collections.Generic;
using System.Globalization;
using Assets.Scripts.WorldData.Broadcast;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;

namespace ZafehouseDiaries.Unity.Entities
{
	/// <summary>
	/// The diary's logic: it listens to the player's diary in the model, turns each new entry into
	/// formatted lines, and hands them to the diary book for layout once the book is open. The
	/// book's layout is what is saved.
	/// </summary>
	public class DiaryGameEntity : GameEntityWithUI<DiaryWorldControl>, IGameEntityNoPool, IGameEntitySupportsSaveLoad, IWorldListener
	{
		/// <summary>
		/// Formatted lines not yet laid out in the book, oldest first.
		/// </summary>
		private readonly List<DiaryEntryGameEntity.FormattedEntryData> awaitingLayout = new List<DiaryEntryGameEntity.FormattedEntryData>();

		/// <summary>
		/// The hour of the last heading written, so each hour's entries get one heading.
		/// </summary>
		private DateTime lastHeadingTime = DateTime.MinValue;

		public int DiaryEntriesAwaitingLayout
		{
			get { return awaitingLayout.Count; }
		}

		protected override void OnStart()
		{
			DiaryWorldControl.OnDiaryFinishedOpening.AddListener(LayoutAwaitingEntries);
		}

		protected override void OnDomainLoad()
		{
			DomainGameEntity.CurrentModel.Player.Diary.Listeners.Subscribe(this, OnDiaryEntry);
		}

		protected override void OnDomainUnload()
		{
			DomainGameEntity.CurrentModel.Player.Diary.UnsubscribeListener(this);
			awaitingLayout.Clear();
			lastHeadingTime = DateTime.MinValue;
		}

		/// <summary>
		/// Takes a new entry from the model. A new day starts a new page and a new hour gets a
		/// heading that is never left alone at the foot of a page.
		/// </summary>
		private void OnDiaryEntry(Entry entry)
		{
			if (entry == null)
				return;

			var hour = entry.Timestamp.Date.AddHours(entry.Timestamp.Hour);
			if (hour != lastHeadingTime)
			{
				if (lastHeadingTime != DateTime.MinValue && hour.Date != lastHeadingTime.Date)
				{
					awaitingLayout.Add(new DiaryEntryGameEntity.FormattedEntryData(entry, null, false, true, false));
				}

				var heading = new DiaryEntryGameEntity.FormattedEntryData(hour.ToString("dddd, h tt", CultureInfo.InvariantCulture), 0);
				heading.NeverOrphan = true;
				awaitingLayout.Add(heading);
				lastHeadingTime = hour;
			}

			awaitingLayout.Add(new DiaryEntryGameEntity.FormattedEntryData(entry, null, false, false, false));

			// Entries that arrive while the book lies open are written at once.
			if (!UserInterface.IsDiaryInHole)
			{
				Events.ScheduleActionForNextUpdateFrame(LayoutAwaitingEntries);
			}
		}

		/// <summary>
		/// Makes an entry entity showing the given line; the book parents and places it.
		/// </summary>
		public DiaryEntryGameEntity CreateNewFromFormattedEntry(DiaryEntryGameEntity.FormattedEntryData entryData)
		{
			var entry = GameEntityManager.GetNewGameEntityForWorld<DiaryEntryGameEntity>();
			entry.gameObject.SetActive(true);
			entry.EntryData = entryData;
			return entry;
		}

		/// <summary>
		/// Writes every waiting line into the book, in order.
		/// </summary>
		private void LayoutAwaitingEntries()
		{
			if (awaitingLayout.Count == 0)
				return;

			var newEntries = new List<DiaryEntryGameEntity>(awaitingLayout.Count);
			foreach (var entryData in awaitingLayout)
			{
				newEntries.Add(CreateNewFromFormattedEntry(entryData));
			}

			awaitingLayout.Clear();
			DiaryWorldControl.LayoutNewDiaryEntries(newEntries);
		}

		void IGameEntitySupportsSaveLoad.SaveState(IDictionary<string, string> saveData)
		{
			// Waiting lines are laid out first so that the saved layout holds them.
			LayoutAwaitingEntries();
			UserInterface.SerialiseDiaryLayout(saveData);
		}

		void IGameEntitySupportsSaveLoad.LoadState(IDictionary<string, string> saveData)
		{
			awaitingLayout.Clear();
			UserInterface.DeserialiseDiaryLayout(saveData);

			var last = DomainGameEntity.CurrentModel.Player.Diary.GetRecentEntries(1);
			lastHeadingTime = last.Count > 0 ? last[0].Timestamp.Date.AddHours(last[0].Timestamp.Hour) : DateTime.MinValue;
		}
	}
}
