/*
 * Keeps a static list of overflowing shelf notes and pages through them in an overlay.
 * MarkNoteAsOverflow fills the list, and a domain unload empties it. TryShowNotes opens the
 * overlay only when no transition or delayed key processing is running and the shelf state is
 * active. It then binds the close and paging keys, starts at the newest note and shows the
 * overlay. CloseNotes unbinds those keys and hides the overlay; it also runs when the shelf state
 * ends or the domain unloads while the overlay is open.
 */
using System.Collections.Generic;
using Assets.Scripts.WorldData.Player.Shelf;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.UserInterface;
using TMPro;
using UnityEngine;
using ZafehouseDiaries.GameStates;
using ZafehouseDiaries.Unity.UserInterface;

namespace ZafehouseDiaries.Unity.Entities
{
	/// <summary>
	/// The envelope on the shelf that keeps the notes too long for their photo in the diary. Opening
	/// it (click, or the notes key on the shelf) shows their full text one note at a time.
	/// </summary>
	public class NotesEnvelopeWorldControl : WorldControl
	{
		/// <summary>
		/// Notes whose text overflowed the diary's note image, in the order they were marked.
		/// </summary>
		private static readonly List<ShelfNote> overflowNotes = new List<ShelfNote>();

		[SerializeField]
		private GameObject notesOverlay;

		[SerializeField]
		private TextMeshProUGUI noteText;

		[SerializeField]
		private TextMeshProUGUI pageText;

		private int noteIndex;

		/// <summary>
		/// Skips null and any note already in the list, so each note takes one page.
		/// </summary>
		public static void MarkNoteAsOverflow(ShelfNote note)
		{
			if (note != null && !overflowNotes.Contains(note))
			{
				overflowNotes.Add(note);
			}
		}

		/// <summary>
		/// Opens the envelope on the shelf; false when it can't open now or holds no notes.
		/// </summary>
		public static bool TryShowNotes()
		{
			if (TransitionManager.AreTransitionsRunning)
			{
				return false;
			}

			if (UserInterfaceManager.IsKeyOverrideProcessingDelayed)
			{
				return false;
			}

			if (!GameStateManager.IsGameStateActive<ShelfWorldGameState>())
			{
				return false;
			}

			var instance = UserInterfaceManager.Controller<NotesEnvelopeWorldControl>.Instance;
			// Checking for an open overlay keeps a second call from queueing the same key bindings
			// again while the notes are showing.
			if (instance.notesOverlay.activeSelf || overflowNotes.Count == 0)
			{
				return false;
			}

			// These bindings are removed pair by pair in CloseNotes.
			UserInterfaceManager.AddToKeyQueue(KeyCode.Escape, instance.CloseNotes);
			UserInterfaceManager.AddToKeyQueue(KeyCode.Tab, instance.CloseNotes);
			UserInterfaceManager.AddToKeyQueue(KeyCode.S, instance.CloseNotes);
			UserInterfaceManager.AddToKeyQueue(KeyCode.DownArrow, instance.CloseNotes);
			UserInterfaceManager.AddToKeyQueue(KeyCode.A, instance.PreviousNote);
			UserInterfaceManager.AddToKeyQueue(KeyCode.LeftArrow, instance.PreviousNote);
			UserInterfaceManager.AddToKeyQueue(KeyCode.D, instance.NextNote);
			UserInterfaceManager.AddToKeyQueue(KeyCode.RightArrow, instance.NextNote);

			// Starts at the last note marked; with three notes the index is 2 and the page reads
			// "3 / 3".
			instance.noteIndex = overflowNotes.Count - 1;
			instance.UpdateNote();
			GameObjects.Activate(instance.notesOverlay);

			return true;
		}

		protected override void OnWorldControlStart()
		{
			base.OnWorldControlStart();

			// The overlay starts hidden, so its activeSelf flag reads false until TryShowNotes
			// opens it.
			GameObjects.Deactivate(notesOverlay);
			DomainGameEntity.OnPreDomainUnload.AddListener(OnDomainUnload);
			GameStateManager.OnGameStateDeactivation += GameStateManager_OnGameStateDeactivation;
		}

		protected override void OnUserInterfaceObjectMouseButtonDown(MouseInputState inputState)
		{
			base.OnUserInterfaceObjectMouseButtonDown(inputState);

			if (inputState.LeftMouseButton && TryShowNotes())
			{
				UserInterfaceManager.PlayInterfaceClick();
			}
		}

		protected override void OnUserInterfaceObjectMouseEnter()
		{
			base.OnUserInterfaceObjectMouseEnter();

			if (GameStateManager.IsGameStateActive<ShelfWorldGameState>())
			{
				GenericTooltip.Show("Notes", overflowNotes.Count == 0 ? "The envelope is empty." : "Read the notes in full.");
			}
		}

		protected override void OnUserInterfaceObjectMouseExit()
		{
			base.OnUserInterfaceObjectMouseExit();

			GenericTooltip.Hide(false);
		}

		private void GameStateManager_OnGameStateDeactivation(GameState gameState)
		{
			// Leaving the shelf with the notes open closes them, which also unbinds their keys.
			if (gameState is ShelfWorldGameState && notesOverlay.activeSelf)
			{
				CloseNotes();
			}
		}

		private void OnDomainUnload()
		{
			// Closes first so the key bindings go with the overlay, then empties the list for the
			// next world.
			if (notesOverlay.activeSelf)
			{
				CloseNotes();
			}

			overflowNotes.Clear();
		}

		private void UpdateNote()
		{
			noteText.text = overflowNotes[noteIndex].FinalText;
			// Pages are shown one-based: index 0 of four notes reads "1 / 4".
			pageText.text = string.Format("{0} / {1}", noteIndex + 1, overflowNotes.Count);
		}

		private bool PreviousNote()
		{
			// Stops at the first note instead of wrapping, and returns true whether or not the
			// page moved.
			if (noteIndex > 0)
			{
				noteIndex--;
				UpdateNote();
			}

			return true;
		}

		private bool NextNote()
		{
			// Stops at the last note; with three notes, index 2 stays 2.
			if (noteIndex < overflowNotes.Count - 1)
			{
				noteIndex++;
				UpdateNote();
			}

			return true;
		}

		private bool CloseNotes()
		{
			UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Escape, CloseNotes);
			UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Tab, CloseNotes);
			UserInterfaceManager.RemoveFromKeyQueue(KeyCode.S, CloseNotes);
			UserInterfaceManager.RemoveFromKeyQueue(KeyCode.DownArrow, CloseNotes);
			UserInterfaceManager.RemoveFromKeyQueue(KeyCode.A, PreviousNote);
			UserInterfaceManager.RemoveFromKeyQueue(KeyCode.LeftArrow, PreviousNote);
			UserInterfaceManager.RemoveFromKeyQueue(KeyCode.D, NextNote);
			UserInterfaceManager.RemoveFromKeyQueue(KeyCode.RightArrow, NextNote);

			GameObjects.Deactivate(notesOverlay);

			return true;
		}
	}
}
