/*
 * Drives the diary book on screen: it places diary entries onto fixed-size pages, shows the
 * visible pair of pages (a spread) on the page-turning book mesh, and handles opening, closing,
 * page turns, curls, splat backgrounds, page indicators and save data. New entries go through
 * UpdateLayout, which measures each entry on the active page transform (GenerateEntryLayoutData)
 * and asks DiaryLayoutData.LayoutDiaryEntry for a page and vertical offset. An entry is shown only
 * if its page is in the visible spread; otherwise its entity is queued and handed back to the
 * entity manager one per 60 frames. During a page turn, OnStartPageTurn fills the spread being
 * revealed, OnUpdatePageTurn shifts currentVisiblePage by two once progress reaches 0.8 and
 * refills the centre spread, and OnEndPageTurn re-enables input. OnWorldControlStart must run
 * before any PageLayoutData is built or GetImageSizeForLayout is called, because it sets the
 * static page dimensions and image sizes they read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Dalrolin.Linq;
using Dalrolin.Unity.UserInterface;
using UnityEngine;
using UnityEngine.Events;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.Audio;
using ZafehouseDiaries.GameStates;
using Dalrolin.Core;
using Dalrolin.Collections.Generic;
using Dalrolin.Serialisation;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ZafehouseDiaries.Unity.Cameras;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;
using DG.Tweening;
using ZafehouseDiaries.Unity.Directors;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Agents;

namespace ZafehouseDiaries.Unity.Entities
{
	public class DiaryWorldControl : WorldControl<DiaryGameEntity>, IChildWorldControlParent
    {
		/// <summary>
		/// Gap added below every entry when GetEntryOffset stacks entries; it is also taken off the
		/// height of laid-out images in OnWorldControlStart.
		/// </summary>
		public static float EntrySpacing = 0.0075f;

		/// <summary>
		/// Depth value passed to SetDepthBlackEffect whenever the diary is brought out in front of
		/// the world.
		/// </summary>
		public const float DiaryDepthCutoff = 0.0445f;

		private const string diaryLayoutSaveKey = "DiaryLayoutData";

		/// <summary>
		/// Filled once in OnWorldControlStart; GetImageSizeForLayout throws until then.
		/// </summary>
		private static EnumDictionary<DiaryEntryUserInterfaceObject.ImageLayoutSizes, Vector2> imageLayoutToSize;

		/// <summary>
		/// The three page-pair slots on the book mesh: Current is the open spread, while Previous
		/// and Next hold the spread being revealed by a backward or forward turn.
		/// </summary>
		enum Spreads { Previous, Current, Next }
		enum Pages { LeftHandPage, RightHandPage }

		[CacheComponent] private MegaBookBuilder diaryMegaBook;
		[SerializeField]
		private RectTransform leftPreviousPage;
		[SerializeField]
		private RectTransform rightPreviousPage;
		[SerializeField]
		private RectTransform leftCurrentPage;
		[SerializeField]
		private RectTransform rightCurrentPage;
		[SerializeField]
		private RectTransform leftNextPage;
		[SerializeField]
		private RectTransform rightNextPage;

		[SerializeField]
		private GameObject diaryObjects;
		[SerializeField]
		private List<UnityUIMouseInputHandler> pageTurnInputHandlers;
        /// <summary>
        /// Added to diaryObjects at start so mouse events on the stowed diary reach this class
        /// through the IChildWorldControlParent methods.
        /// </summary>
        private ChildWorldControl diaryProxyWorldControl;

        [SerializeField]
        private List<MeshRenderer> diaryCoverRenderers;

		[SerializeField] private List<Transform> diaryMovementTransforms;

		[SerializeField]
		private GameObject closeDiaryButton;
		private TMPro.TextMeshProUGUI closeDiaryButtonText;

		/// <summary>
		/// Built lazily in ApplySplatToSpread; each list holds the two page materials that face the
		/// reader for one spread slot.
		/// </summary>
		private List<Material> previousPageMaterials;
		private List<Material> currentPageMaterials;
		private List<Material> nextPageMaterials;
		[SerializeField]
		private List<Texture2D> pageSplatTextures;
		/// <summary>
		/// Hands out splat textures in random order; it is reset when game entities are recycled.
		/// </summary>
		private ShuffleBag<Texture2D> pageSplatShuffleBag;

		private int previousIndicatorCount;
		private Sequence previousPageIndicatorTween;
		[SerializeField]
		private TMPro.TextMeshProUGUI previousPagesIndicator;

		private int nextIndicatorCount;
		private Sequence nextPageIndicatorTween;
		[SerializeField]
		private Image nextPagesIndicator;
		/// <summary>
		/// Set after the next-pages indicator's one-time detach and reattach in
		/// UpdatePageIndicators.
		/// </summary>
		private bool initialisedNextIndicator;

        [SerializeField]
        private PhotoWorldControl frontCoverPhoto;

        [SerializeField] private GameObject strapObject;
		[SerializeField] private Transform topStrapTransform;
		private Vector3 topStrapStartRotation;
		private Vector3 topStrapTargetRotation;
		[SerializeField] private Transform strapTransform;
		private Vector3 strapStartRotation;
		private Vector3 strapTargetRotation;

		public static UnityEvent OnDiaryFinishedOpening = new UnityEvent();

		[CacheComponent] private SoundEmitter sfxEmitter;

		/// <summary>
		/// Entities taken off pages are deactivated and queued here; RecycleEntries returns only
		/// one per call, so clearing a full spread spreads its cost over many frames.
		/// </summary>
		private Queue<DiaryEntryGameEntity> entryRecycleQueue = new Queue<DiaryEntryGameEntity>();
		/// <summary>
		/// Non-null while the diary is moving in or out; MoveDiaryOut and MoveDiaryIn refuse to
		/// start while it is set, and IsBusy reports true.
		/// </summary>
		private Sequence moveTween;
		private RectTransform activePageTransform;
		/// <summary>
		/// Parent used when measuring and presenting entries; it falls back to the left page of the
		/// current spread when unset.
		/// </summary>
		private RectTransform ActivePageTransform
		{
			get
			{
				if (activePageTransform == null)
				{
					activePageTransform = leftCurrentPage;
				}
				return activePageTransform;
			}
			set
			{
				activePageTransform = value;
			}
		}

		/// <summary>
		/// Set from the current-spread rects in OnWorldControlStart; each PageLayoutData copies one
		/// of them at construction, so a page built before start would get a zero size.
		/// </summary>
		public static Vector2 LeftPageDimensions;
		public static Vector2 RightPageDimensions;

		/// <summary>
		/// False until the first MoveDiaryIn call; while false, opening and closing use the long
		/// animated path and camera moves skip the crossfade. OnGameEntityRecycle resets it.
		/// </summary>
		private bool doneFirstTurnAnimations;

		/// <summary>
		/// Set by OpenDiary and CloseDiary before the book is sent to a page and cleared only in
		/// OnEndPageTurn; while set, the page-turn callbacks skip their layout work.
		/// </summary>
		private bool openingOrClosingDiary;

		/// <summary>
		/// The full diary model: every entry, an ID lookup, the pages and the page that new entries
		/// go onto. It is stored as JSON in the save data.
		/// </summary>
		public class DiaryLayoutData
		{
			public readonly List<EntryLayoutData> AllEntries = new List<EntryLayoutData>();
			public readonly Dictionary<int, EntryLayoutData> AllEntriesByID = new Dictionary<int, EntryLayoutData>();

			public readonly List<PageLayoutData> Pages = new List<PageLayoutData>();

			public PageLayoutData ActivePage { get; private set; }

			private int nextEntryID;

			private PageLayoutData AddNewPage()
			{
				PageLayoutData newPage = new PageLayoutData(Pages.Count);
				Pages.Add(newPage);
				return newPage;
			}

			/// <summary>
			/// Entries that arrive with EntryID -1 get the next ID, so IDs follow arrival order,
			/// while entries laid out again keep theirs. Dictionary.Add throws on a duplicate ID,
			/// so an entry must be removed before it is added again.
			/// </summary>
			private void AddDiaryEntry(PageLayoutData page, EntryLayoutData entry)
			{
				page.Entries.Add(entry);

				if (entry.EntryID < 0)
				{
					entry.EntryID = nextEntryID++;
				}

				AllEntries.Add(entry);
				AllEntriesByID.Add(entry.EntryID, entry);
			}

			/// <summary>
			/// Returns null for an empty page; otherwise it removes the bottom entry from the page
			/// and from both global collections.
			/// </summary>
			private EntryLayoutData RemoveLastDiaryEntry(PageLayoutData page)
			{
				if (page.Entries.Count == 0)
				{
					return null;
				}

				var entryToRemove = page.Entries[page.Entries.Count - 1];
				page.Entries.Remove(entryToRemove);

				AllEntries.Remove(entryToRemove);
				AllEntriesByID.Remove(entryToRemove.EntryID);

				return entryToRemove;
			}

			/// <summary>
			/// Places one entry on ActivePage or moves on to a later page. Entries that already had
			/// a place and get moved during the call are added to staleEntries, so the caller can
			/// present them again at their new position.
			/// </summary>
			public void LayoutDiaryEntry(EntryLayoutData entryLayout, List<EntryLayoutData> staleEntries)
			{
				// Moves ActivePage one page on, reusing a page already at that index or appending
				// a new one.
				var nextPage = new Action(() => {
					int nextPageIndex = ActivePage.PageNumber + 1;
					ActivePage = nextPageIndex < Pages.Count ? Pages[nextPageIndex] : AddNewPage();
				});

				if (Pages.Count == 0)
				{
					ActivePage = AddNewPage();
				}

				// Do page break
				if (entryLayout.IsPageBreak)
				{
					AddDiaryEntry(ActivePage, entryLayout);
					
					// A break that is the very first entry of page 0 does not advance, so the
					// diary does not open on a page that holds only a break. A second break finds
					// two entries on page 0 and moves to page 1.
					if (ActivePage.PageNumber == 0 && ActivePage.Entries.Count == 1)
					{
						return;
					}

					nextPage();
					return;
				}

				// The first entry on an empty page is accepted whatever its height, so an entry
				// taller than a page takes a page of its own instead of creating new pages without
				// end.
				if (ActivePage.Entries.Count == 0)
				{
					AddDiaryEntry(ActivePage, entryLayout);
					return;
				}

				// Offsets run downward from the top of the page as negative numbers. With entries
				// 100 and 50 high, the next offset is -(100.0075 + 50.0075) = -150.015. A 200-high
				// entry on a page 300 high would reach -350.015, which is below -300, so it
				// overflows.
				float nextPosition = ActivePage.GetEntryOffset();
				float pageBottomEdge = -ActivePage.Size.y;

				// New entry extends over the bottom of the page.
				if (nextPosition - entryLayout.OriginalLayoutHeight < pageBottomEdge)
				{
					// Trailing NeverOrphan entries are pulled off this page, from the bottom up,
					// so they travel to the next page together with the overflowing entry. The
					// loop stops at the first entry that may be left behind, and never takes the
					// page's first entry, so a page is never emptied.
					var orphanVictims = PooledList<EntryLayoutData>.GetFreeCollection();

					for (int i = ActivePage.Entries.Count - 1; i > 0; i--)
					{
						if (!ActivePage.Entries[i].DiaryEntry.NeverOrphan)
						{
							break;
						}

						orphanVictims.Add(RemoveLastDiaryEntry(ActivePage));
					}

					int nextPageIndex = ActivePage.PageNumber + 1;
					// Same step as the nextPage action above.
					ActivePage = nextPageIndex < Pages.Count ? Pages[nextPageIndex] : AddNewPage();

					if (orphanVictims.Count > 0)
					{
						// Victims were gathered from the bottom up, so walking the list backwards
						// lays them out again in their original top-down order, starting on the
						// new page. Their offset is cleared and they are marked stale before being
						// placed.
						for (int i = orphanVictims.Count - 1; i >= 0; i--)
						{
							var victim = orphanVictims[i];
							victim.VerticalOffset = 0f;
							staleEntries.Add(victim);
							LayoutDiaryEntry(victim, staleEntries);
						}
					}

					orphanVictims.Dispose();

					// The overflowing entry is then tried again on the new page and may move on
					// once more if the pulled-over entries have filled it.
					LayoutDiaryEntry(entryLayout, staleEntries);
					return;
				}

				entryLayout.VerticalOffset = nextPosition;
				AddDiaryEntry(ActivePage, entryLayout);
			}

			public bool TryGetEntryByID(int entryID, out EntryLayoutData entry)
			{
				return AllEntriesByID.TryGetValue(entryID, out entry);
			}

			/// <summary>
			/// Lays out every entry again in ID order on freshly created pages, which take their
			/// size from the current static page dimensions. Pages are rebuilt from scratch, so
			/// their background settings do not carry over, and the stale list is thrown away.
			/// </summary>
			public void Rebuild()
			{
				if (AllEntries.Count == 0)
				{
					return;
				}

				var orderedEntries = new List<EntryLayoutData>(AllEntries);
				orderedEntries.Sort((a, b) => a.EntryID.CompareTo(b.EntryID));

				Clear();
				AllEntries.Clear();
				AllEntriesByID.Clear();

				using (var staleEntries = PooledList<EntryLayoutData>.GetFreeCollection())
				{
					foreach (var entryLayout in orderedEntries)
					{
						LayoutDiaryEntry(entryLayout, staleEntries);
					}
				}
			}

			public void Clear()
			{
				if (Pages == null)
				{
					return;
				}

				Pages.Clear();
				ActivePage = null;
			}

			public string Serialise()
			{
				return JSONFormatter.Serialise(this, true);
			}
		}

		/// <summary>
		/// One page of the diary. Even page numbers are left-hand pages, and the size is fixed from
		/// the matching static dimensions when the page is built.
		/// </summary>
		public class PageLayoutData
		{
			public enum BackgroundTextureTypes { None, Blood, Oil }
			public BackgroundTextureTypes BackgroundTextureType;
			/// <summary>
			/// -1 means no saved splat texture; ApplySplatToSpread then draws one from the shuffle
			/// bag.
			/// </summary>
			public int BackgroundTextureIndex = -1;

			public int PageNumber { get; private set; }
			public Vector2 Size { get; private set; }

			public bool IsLeftHandPage => PageNumber % 2 == 0;

			public List<EntryLayoutData> Entries { get; private set; }

			public EntryLayoutData FirstEntry => Entries[0];
			public EntryLayoutData LastEntry => Entries[Entries.Count - 1];

			private PageLayoutData() { }

			public PageLayoutData(int pageNumber)
			{
				PageNumber = pageNumber;
				Size = IsLeftHandPage ? LeftPageDimensions : RightPageDimensions;
				Entries = new List<EntryLayoutData>();
			}

			/// <summary>
			/// Sums each entry's height plus EntrySpacing and returns the negative total, which is
			/// where the next entry's top would sit.
			/// </summary>
			public float GetEntryOffset()
			{
				float offset = 0f;
				for (int i = 0; i < Entries.Count; i++)
				{
					offset -= Entries[i].OriginalLayoutHeight + DiaryWorldControl.EntrySpacing;
				}
				return offset;
			}
		}

		/// <summary>
		/// Snapshot of one measured entry: its layout settings, heights, position on its page, and
		/// the image and location references needed to rebuild it.
		/// </summary>
		public class EntryLayoutData
		{
			public DiaryEntryGameEntity.FormattedEntryData DiaryEntry;
			public DiaryEntryUserInterfaceObject.LayoutModes Layout;
			public DiaryEntryUserInterfaceObject.ImageLayoutSizes ImageLayoutSize;
			public Vector3 ImageRotation;

			/// <summary>
			/// Distance below the top of the page, negative or zero; PresentEntry uses it as the
			/// anchored y position.
			/// </summary>
			public float VerticalOffset;
			public float OriginalLayoutHeight;
			public float TextOnlyHeight;

			/// <summary>
			/// Stays -1 until AddDiaryEntry assigns an ID.
			/// </summary>
			public int EntryID = -1;

			/// <summary>
			/// True only until the first presentation, which UpdateLayout ends by clearing it; only
			/// new entries fade in.
			/// </summary>
			public bool IsNew;
			public bool IsPageBreak;
			public bool Underline;
			public float BottomMargin = 0;

			public bool HasImage;
			public ulong ImageReferenceHash;
			public string ImageReferenceTag;

			public ulong LocationReferenceHash;

			private EntryLayoutData() { }

			/// <summary>
			/// The heights are the absolute yMax of the entry UI bounds, measured by
			/// GenerateEntryLayoutData while the entry sits at the page origin.
			/// </summary>
			public EntryLayoutData(DiaryEntryGameEntity.FormattedEntryData entry, DiaryEntryUserInterfaceObject entryUI)
			{
				Layout = entryUI.Layout;
				ImageLayoutSize = entryUI.ImageSize;
				ImageRotation = entryUI.ImageRotation;
				OriginalLayoutHeight = Mathf.Abs(entryUI.Bounds.yMax);
				TextOnlyHeight = Mathf.Abs(entryUI.TextOnlyBounds.yMax);
				BottomMargin = entry.BottomMargin;
				VerticalOffset = 0f;
				DiaryEntry = entry;
				IsNew = true;
				IsPageBreak = entry.PageBreak;
				Underline = entry.Underline;
				LocationReferenceHash = entry.LocationReferenceHash;

				// Image fields are filled only when the entry has an image tag; ReleaseOldSprites
				// relies on HasImage.
				if (!string.IsNullOrEmpty(entry.ImageTag))
				{
					HasImage = true;
					ImageReferenceHash = entry.ImageHash;
					ImageReferenceTag = entry.ImageTag;
				}
			}
		}

		/// <summary>
		/// Turns shadow casting on or off for every page mesh of the singleton's book, skipping
		/// missing pages and renderers, and does nothing if the book has no pages.
		/// </summary>
		public static void SetPageShadowCastingState(bool enabled)
		{
			var dwc = UserInterfaceManager.Controller<DiaryWorldControl>.Instance;
			if (dwc.diaryMegaBook == null)
			{
				return;
			}

			if (dwc.diaryMegaBook.pages == null || dwc.diaryMegaBook.pages.Count == 0)
			{
				return;
			}

			foreach (var page in dwc.diaryMegaBook.pages)
			{
				if (page == null || page.obj == null)
				{
					continue;
				}

				var renderer = page.obj.GetComponent<MeshRenderer>();
				if (renderer == null)
				{
					continue;
				}

				renderer.castShadows = enabled;
			}
		}

		public static Vector2 GetImageSizeForLayout(DiaryEntryUserInterfaceObject.ImageLayoutSizes layout)
		{
			if (imageLayoutToSize == null)
			{
				throw new InvalidOperationException("Diary world control hasn't initialised.");
			}

			return imageLayoutToSize[layout];
		}

		/// <summary>
		/// True while any diary entry entity reports that it is presenting.
		/// </summary>
		public static bool AreDiaryEntriesBeingPresented => GameEntityManager.GetEntitiesOfType<DiaryEntryGameEntity>().Any(x => x.UserInterface.IsDiaryEntryPresenting);

		/// <summary>
		/// Subscribes to game-state, domain-load, recycle and book page-turn events, then records
		/// page dimensions and image sizes before anything is laid out.
		/// </summary>
		protected override void OnWorldControlStart()
		{
			base.OnWorldControlStart();

			GameStateManager.OnGameStateActivation += GameStateManager_OnGameStateActivation;
			GameStateManager.OnGameStateReactivation += GameStateManager_OnGameStateActivation;
			GameStateManager.OnGameStateDeactivation += GameStateManager_OnGameStateDeactivation;

			DomainGameEntity.OnPostDomainLoad.AddListener(OnDomainLoad);

			HideCloseDiaryPaper();

			Entity.OnGameEntityRecycleEvent.AddListener(OnGameEntityRecycle);

			diaryMegaBook.OnStartMegaBookPageTurn.AddListener(OnStartPageTurn);
			diaryMegaBook.OnEndMegaBookPageTurn.AddListener(OnEndPageTurn);
			diaryMegaBook.OnUpdateProgressMegaBookPageTurn.AddListener(OnUpdatePageTurn);
			diaryMegaBook.OnTryMegaBookPageTurn.AddListener(OnTryPageTurn);

			LeftPageDimensions = leftCurrentPage.rect.size;
			RightPageDimensions = rightCurrentPage.rect.size;

			// The image table is built from one page's rect, chosen by comparing the x of the two
			// rects.
			var longerPageRect = leftCurrentPage.rect.x > rightCurrentPage.rect.x ? leftCurrentPage.rect : rightCurrentPage.rect;
			
			imageLayoutToSize = new EnumDictionary<DiaryEntryUserInterfaceObject.ImageLayoutSizes, Vector2>(4);
			float width = longerPageRect.width;
			// Images get the full page width and half the page height less one spacing; for a 400
			// by 600 page, Full is 400 by 299.9925, ThreeQuarters 320, Half 200 and Quarter 100
			// wide at that same height.
			float height = (longerPageRect.height / 2) - EntrySpacing;
			imageLayoutToSize.Add(DiaryEntryUserInterfaceObject.ImageLayoutSizes.Full, new Vector2(width, height));
			imageLayoutToSize.Add(DiaryEntryUserInterfaceObject.ImageLayoutSizes.ThreeQuarters, new Vector2(width * 0.8f, height));
			imageLayoutToSize.Add(DiaryEntryUserInterfaceObject.ImageLayoutSizes.Half, new Vector2(width * 0.5f, height));
			imageLayoutToSize.Add(DiaryEntryUserInterfaceObject.ImageLayoutSizes.Quarter, new Vector2(width * 0.25f, height));

			diaryProxyWorldControl = diaryObjects.AddComponent<ChildWorldControl>();
			diaryProxyWorldControl.SetParentWorldControl(this, true);

			// OpenDiary turns the book to this page; CloseDiary turns it to -1.
			diaryMegaBook.mainInPlacePage = 8f;

			Dalrolin.Unity.GameObjects.Deactivate(nextPagesIndicator.gameObject);
			Dalrolin.Unity.GameObjects.Deactivate(previousPagesIndicator.gameObject);

            closeDiaryButtonText = closeDiaryButton.GetComponentsInChildren<TMPro.TextMeshProUGUI>(true).FirstOrDefault();

            pageSplatShuffleBag = new ShuffleBag<Texture2D>(pageSplatTextures);

			strapStartRotation = strapTransform.localEulerAngles;
			topStrapStartRotation = topStrapTransform.localEulerAngles;

			// The diary starts stowed, which allows TryShowDiary and MoveDiaryOut.
			IsDiaryInHole = true;

			// Drains the recycle queue at one entity per 60 frames.
			Events.ScheduleRepeatingActionByFrame(RecycleEntries, 60);
		}

		private void OnDomainLoad()
		{
			UpdateCoverPhoto();
		}

		/// <summary>
		/// Names the cover photo after the town. A photo name of "&lt;RANDOM&gt;" picks a random
		/// location portrait, any other name loads that portrait, and a null or empty name uses the
		/// portrait for the first survivor's current location.
		/// </summary>
		private void UpdateCoverPhoto(string photoName = null)
		{
			frontCoverPhoto.PhotoText = DomainGameEntity.CurrentModel.ActiveSector.TownMap.TownName;

			Texture2D texture;
			Vector4 scaleOffset;

			if (!string.IsNullOrEmpty(photoName))
			{
				if (photoName == "<RANDOM>")
				{
					using (var portraits = PooledList<Directors.PortraitDirector.PortraitResult>.GetFreeCollection())
					{
						Directors.PortraitDirector.GetPortraits(Directors.PortraitDirector.PortraitAttributes.Location, false, true, portraits);
						var randomPortrait = portraits.Random();
						texture = randomPortrait.Texture;
						scaleOffset = randomPortrait.ScaleOffset;
					}
				}
				else
				{
					Directors.PortraitDirector.GetPortrait(photoName, out texture, out scaleOffset);
				}
			}
			else
			{
				Directors.PortraitDirector.GetPortraitForLocation(DomainGameEntity.CurrentModel.Survivors.FirstOrDefault().Place.CurrentLocation, out texture, out scaleOffset);
			}

			frontCoverPhoto.PhotoImage = texture;
			frontCoverPhoto.ScaleOffset = scaleOffset;
		}

		public bool DoneFirstTurnAnimations => doneFirstTurnAnimations;

		/// <summary>
		/// Returns at most one queued entity per call.
		/// </summary>
		private void RecycleEntries()
		{
			if (entryRecycleQueue.Count > 0)
			{
				GameEntityManager.RecycleEntity(entryRecycleQueue.Dequeue());
			}
		}

		/// <summary>
		/// Frees image sprites for pages more than 16 away from the visible spread, and only once
		/// the diary has over 16 pages. With 40 pages and visible page 20, pages 0 to 3 and 36 to
		/// 39 are freed; with visible page 10, only pages 26 to 39 are.
		/// </summary>
		private void ReleaseOldSprites()
		{
			if (currentLayoutData == null)
			{
				return;
			}

			if (currentLayoutData.Pages.Count <= 16)
			{
				return;
			}

			int start, end;

			start = currentVisiblePage - 16;
			end = 0;

			if (start >= end)
			{
				for (int p = end; p < start; p++)
				{
					var page = currentLayoutData.Pages[p];
					foreach (var entry in page.Entries)
					{
						if (entry.HasImage)
						{
							DiaryEntryUserInterfaceObject.SpriteMetaData.ReleaseSpriteInDatabase(entry.ImageReferenceHash, entry.ImageReferenceTag);
						}
					}
				}
			}

			start = currentVisiblePage + 16;
			end = currentLayoutData.Pages.Count;

			if (start <= end)
			{
				for (int p = start; p < end; p++)
				{
					var page = currentLayoutData.Pages[p];
					foreach (var entry in page.Entries)
					{
						if (entry.HasImage)
						{
							DiaryEntryUserInterfaceObject.SpriteMetaData.ReleaseSpriteInDatabase(entry.ImageReferenceHash, entry.ImageReferenceTag);
						}
					}
				}
			}
		}

		/// <summary>
		/// Also handles reactivation: the close button is shown only while the diary game state is
		/// active.
		/// </summary>
		private void GameStateManager_OnGameStateActivation(GameState gameState)
		{
			if (gameState is DiaryWorldGameState)
			{
				ShowCloseDiaryPaper();
				return;
			}

			HideCloseDiaryPaper();
		}

		private void GameStateManager_OnGameStateDeactivation(GameState gameState)
		{

		}

		public bool IsDiaryInHole { get; private set; }

		/// <summary>
		/// The book counts as busy unless it is only curled; a running move tween or any splat
		/// tween also makes the control busy.
		/// </summary>
		public bool IsBusy => diaryMegaBook.IsBusy && !diaryMegaBook.IsPageCurled || moveTween != null || pageSplatTweens.Count > 0;

		public bool IsPageCurled => diaryMegaBook.IsPageCurled;

		private bool flashIndicator = true;

		/// <summary>
		/// Ignored while anything is busy or fading. After the epilogue the button leads to the
		/// main menu; before the first close the camera moves straight to the map, and after that
		/// it moves inside a 0.2 s crossfade.
		/// </summary>
		public void OnCloseDiaryButtonClicked(PointerEventData eventData)
		{   
			if (IsBusy)
			{
				return;
			}

			if (TransitionManager.AreTransitionsRunning)
			{
				return;
			}

			if (UserInterfaceManager.IsKeyOverrideProcessingDelayed)
			{
				return;
			}

			if (WorldCamera.PostProcess.IsCrossFading)
			{
				return;
			}

            if (GameOverManager.GameOverState == GameOverManager.GameOverStates.PostEpilogue)
            {
                // Return user to main menu after epilogue has finished.
                GameOverManager.EndGameAndGoToMainMenuFromDiary();
                return;
            }

			if (!doneFirstTurnAnimations)
			{
				WorldCamera.MoveCameraToPosition(WorldCamera.WorldCameraPositions.Map);
				return;
			}

            WorldCamera.PostProcess.DoCrossFade(() => WorldCamera.MoveCameraToPosition(WorldCamera.WorldCameraPositions.Map), 0.2f);
		}

		/// <summary>
		/// The button reads "Main menu" after the epilogue, is hidden before it, and reads "Close
		/// diary" otherwise.
		/// </summary>
		private void ShowCloseDiaryPaper()
		{
            if (GameOverManager.GameOverState == GameOverManager.GameOverStates.PostEpilogue)
            {
                closeDiaryButtonText.text = "Main\nmenu";
            }
            else if (GameOverManager.GameOverState == GameOverManager.GameOverStates.PreEpilogue)
            {
                closeDiaryButton.Deactivate();
                return;
            }
            else
            {
                closeDiaryButtonText.text = "Close\ndiary";
            }

            closeDiaryButton.Activate();
        }

		private void HideCloseDiaryPaper()
		{
            closeDiaryButton.Deactivate();
        }

		/// <summary>
		/// entryFadeDelay is reset every update, so fade-in staggering only applies within one
		/// frame: three new entries in one frame fade in after 0, 0.125 and 0.25 s.
		/// </summary>
		public override void OnUserInterfaceObjectUpdate()
		{
			base.OnUserInterfaceObjectUpdate();

			UpdateCoverEmission();

			ProcessKeyboardInputs();
			entryFadeDelay = 0f;
		}

		/// <summary>
		/// Arrow keys turn pages only in the diary state, with the diary out and no turn,
		/// transition or input delay running.
		/// </summary>
		void ProcessKeyboardInputs()
		{
			if (diaryMegaBook.IsBusy && !diaryMegaBook.IsPageCurled)
			{
				return;
			}

			if (!GameStateManager.IsGameStateActive<DiaryWorldGameState>())
			{
				return;
			}

			if (TransitionManager.AreTransitionsRunning)
			{
				return;
			}

			if (IsDiaryInHole)
			{
				return;
			}

			if (UserInterfaceManager.IsKeyOverrideProcessingDelayed)
			{
				return;
			}

			if (InputManager.GetBasicInputDown(InputManager.BasicInputs.Left))
			{
				if (currentVisiblePage > 0)
				{
					float startingProgress = 0f;

					// A turn starts from the current curl target, so it carries on from an
					// existing curl instead of jumping back.
					startingProgress = diaryMegaBook.PageCurlTarget;
					diaryMegaBook.ResetPageCurl();
					diaryMegaBook.PrevPage(startingProgress);
				}
			}
			else if (InputManager.GetBasicInputDown(InputManager.BasicInputs.Right))
			{
				// Forward needs at least one page after the visible spread: with 5 pages, visible
				// page 2 can turn (2 < 3), but visible page 4 cannot.
				if ((currentVisiblePage == 0 && currentLayoutData.Pages.Count > 2) || currentVisiblePage < currentLayoutData.Pages.Count - 2)
				{
					float startingProgress = 0f;

					startingProgress = diaryMegaBook.PageCurlTarget;
					diaryMegaBook.ResetPageCurl();
					diaryMegaBook.NextPage(startingProgress);
				}
			}
		}

		protected override void OnUserInterfaceObjectMouseButtonDown(MouseInputState inputState)
		{
			if (!inputState.LeftMouseButton)
			{
				return;
			}

			TryShowDiary();
		}

		/// <summary>
		/// Starts bringing the diary up from the map state only. It returns false if a transition,
		/// input delay or open/close is running, or if the diary is already out. The first time,
		/// the camera moves directly; later it moves inside a 0.2 s crossfade.
		/// </summary>
		public static bool TryShowDiary()
		{
			if (TransitionManager.AreTransitionsRunning)
			{
				return false;
			}

			if (UserInterfaceManager.IsKeyOverrideProcessingDelayed)
			{
				return false;
			}

			var dwc = UserInterfaceManager.Controller<DiaryWorldControl>.Instance;

			if (!dwc.IsDiaryInHole)
			{
				return false;
			}

			if (dwc.openingOrClosingDiary)
			{
				return false;
			}

			if (GameStateManager.IsGameStateActive<DiaryWorldGameState>())
			{
				return false;
			}

			if (!GameStateManager.IsGameStateActive<MapWorldGameState>())
			{
				return false;
			}

			if (!dwc.doneFirstTurnAnimations)
			{
				WorldCamera.MoveCameraToPosition(WorldCamera.WorldCameraPositions.Diary);
			}
			else
			{
				WorldCamera.PostProcess.DoCrossFade(() => WorldCamera.MoveCameraToPosition(WorldCamera.WorldCameraPositions.Diary), 0.2f);
			}

			return true;
		}

		/// <summary>
		/// Brings the diary out of its stowed spot. The collider is disabled and the cover glow
		/// cleared first. Before the first close, and with no game over, it plays the full move and
		/// strap animation and opens the book 0.5 s in. Otherwise it snaps into place, opens the
		/// book instantly and fires OnDiaryFinishedOpening on the next frame.
		/// </summary>
		public void MoveDiaryOut()
		{
			if (moveTween != null)
			{
				return;
			}

			if (diaryMegaBook.IsBusy)
			{
				return;
			}

			if (!IsDiaryInHole)
			{
				return;
			}

			isOverCover = false;
			diaryObjects.GetComponent<Collider>().enabled = false;
			coverEmission = 0f;
			foreach (var renderer in diaryCoverRenderers)
			{
				renderer.StartSettingMaterialProperties().Clear().Apply();
			}

			if (!doneFirstTurnAnimations && GameOverManager.GameOverState == GameOverManager.GameOverStates.None)
			{
				Events.ScheduleActionAfterSeconds(() =>
				{
					moveTween = DOTween.Sequence();

					// The zero-length move snaps the diary to the second movement point before the
					// one-second move to the reading position.
					moveTween.Join(diaryObjects.transform.DOMove(diaryMovementTransforms[1].position, 0f).SetEase(Ease.InOutSine));
					moveTween.Append(diaryObjects.transform.DOMove(diaryMovementTransforms[2].position, 1f).SetEase(Ease.InOutSine).SetDelay(0.1f));
					moveTween.Join(diaryObjects.transform.DOLocalRotate(Vector3.zero, 0.5f));

					topStrapTransform.localEulerAngles = topStrapStartRotation;
					topStrapTargetRotation = topStrapStartRotation + new Vector3(90f, 0f, 0f);
					moveTween.Join(topStrapTransform.DOLocalRotate(topStrapTargetRotation, 0.25f));

					// Only on completion does the diary count as out; the close button and the
					// opening event wait for this.
					moveTween.OnComplete(() =>
					{
						moveTween = null;
						IsDiaryInHole = false;

						ShowCloseDiaryPaper();
						OnDiaryFinishedOpening.Invoke();
					});

					WorldCamera.PostProcess.SetDepthBlackEffect(false, 0f, Color.clear, 0f);

					Events.ScheduleActionAfterSeconds(() =>
					{
						WorldCamera.PostProcess.SetDepthBlackEffect(true, DiaryDepthCutoff, Color.black, 0f);
					}, 0f);

					Events.ScheduleActionAfterSeconds(() =>
					{
						OpenDiary(true);
						sfxEmitter.PlaySound("OpenBook");
					}, 0.5f);
				}, 0f);
			}
			else
			{
                diaryObjects.transform.position = diaryMovementTransforms[2].position;
                diaryObjects.transform.localEulerAngles = Vector3.zero;
                IsDiaryInHole = false;
				moveTween = null;

				ShowCloseDiaryPaper();

				OpenDiary(false);

                if (GameOverManager.GameOverState != GameOverManager.GameOverStates.None)
                {
                    // Black out the world (e.g. ending is happening).
                    WorldCamera.PostProcess.SetDepthBlackEffect(true, DiaryDepthCutoff, Color.black, 0f);
                }
                else
                {
                    // Otherwise just avoid the world showing through the wind marks.
                    WorldCamera.PostProcess.SetDepthBlackEffect(true, DiaryDepthCutoff, Color.black.WithAlpha(0.9f), 0f);
                }

                sfxEmitter.PlaySound("OpenBook");

				// In the snap path the strap is hidden and both strap parts return to their start
				// rotations.
				strapObject.Deactivate();
				topStrapTransform.localEulerAngles = topStrapStartRotation;
				strapTransform.localEulerAngles = strapStartRotation;

				Events.ScheduleActionForNextUpdateFrame(OnDiaryFinishedOpening.Invoke);
			}

			// The condition becomes true once the diary is out, either when the tween completes or
			// at once in the snap path.
			TransitionManager.AddRunningTransition(() => !IsDiaryInHole);
		}

		/// <summary>
		/// Puts the diary back. Before the first close, and with no game over, it closes the book
		/// with animation and waits 0.65 s before moving the diary through the middle point back to
		/// its stowed pose; completion re-enables the collider, clears the depth effect and
		/// triggers the intro tutorial 0.2 s later. Otherwise every step happens at once.
		/// </summary>
		public void MoveDiaryIn()
		{
			if (moveTween != null)
			{
				return;
			}

			if (diaryMegaBook.IsBusy)
			{
				return;
			}

			if (IsDiaryInHole)
			{
				return;
			}

			HideCloseDiaryPaper();

			if (!doneFirstTurnAnimations && GameOverManager.GameOverState == GameOverManager.GameOverStates.None)
			{
				WorldCamera.PostProcess.SetDepthBlackEffect(true, 0f, Color.clear, 1f);
				CloseDiary(true);
				sfxEmitter.PlaySound("CloseBook", 0.35f);

				// With the tutorial enabled on a custom scenario, key overrides are held off for 4
				// s.
				if (TutorialDirector.IsTutorialEnabled == TutorialDirector.TutorialEnableStates.Enabled && DomainGameEntity.CurrentModel.ActiveSector.Scenario.GetTemplate().Label == ScenarioDirector.ScenarioLabel.Custom)
				{
					UserInterfaceManager.DelayKeyOverrideProcessing(4f);
				}

				Events.ScheduleActionAfterSeconds(() =>
				{
					moveTween = DOTween.Sequence();
					topStrapTargetRotation = topStrapStartRotation;

					moveTween.Append(diaryObjects.transform.DOMove(diaryMovementTransforms[1].position, 0.5f).SetEase(Ease.InOutSine));
					moveTween.Join(topStrapTransform.DOLocalRotate(topStrapTargetRotation, 0.75f));
					moveTween.Join(diaryObjects.transform.DOLocalRotate(diaryMovementTransforms[0].localEulerAngles, 0.5f));
					moveTween.Append(diaryObjects.transform.DOMove(diaryMovementTransforms[0].position, 0.5f).SetEase(Ease.InOutSine).SetDelay(0.01f));
					moveTween.OnComplete(() =>
					{
						moveTween = null;
						IsDiaryInHole = true;
						
                        diaryObjects.GetComponent<Collider>().enabled = true;

						WorldCamera.PostProcess.SetDepthBlackEffect(false, 0f);

						Events.ScheduleActionAfterSeconds(() =>
						{
							TutorialDirector.TriggerTutorial<TutorialDirector.IntroTutorial>();
						}, 0.2f);
					});
				}, 0.65f);
			}
			else
			{
				WorldCamera.PostProcess.SetDepthBlackEffect(false, 0f);
				CloseDiary(false);
				diaryObjects.GetComponent<Collider>().enabled = true;
				diaryObjects.transform.position = diaryMovementTransforms[0].position;
				diaryObjects.transform.localEulerAngles = diaryMovementTransforms[0].localEulerAngles;
				IsDiaryInHole = true;
				strapObject.Activate();
				sfxEmitter.PlaySound("CloseBook", 0f);

				strapTransform.localEulerAngles = strapStartRotation;
				topStrapTransform.localEulerAngles = topStrapStartRotation;
			}

			TransitionManager.AddRunningTransition(() => IsDiaryInHole);

			// Set at the end of every call, so later openings and closings take the instant path.
			doneFirstTurnAnimations = true;
		}

		/// <summary>
		/// Vetoes book turns past either end by adding false to tryBool. With 6 pages, a forward
		/// turn from visible page 4 is refused, and a backward turn from page 0 is refused. Nothing
		/// is vetoed while opening or closing, or before a domain is loaded.
		/// </summary>
		void OnTryPageTurn(TryBool tryBool, int currentPage, int newPage)
		{
			if (openingOrClosingDiary)
			{
				return;
			}

			if (!DomainGameEntity.IsDomainLoaded)
			{
				return;
			}


			if (currentLayoutData == null)
			{
				currentLayoutData = new DiaryLayoutData();
			}

			if (newPage > currentPage && currentVisiblePage == Mathf.Max(0, currentLayoutData.Pages.Count - 2))
			{
				tryBool += false;
				return;
			}

			if (newPage < currentPage && currentVisiblePage == 0)
			{
				tryBool += false;
				return;
			}
		}

		/// <summary>
		/// Sets or clears a splat background on one spread slot and, unless writeToLayout is false,
		/// records it on the visible page and the one after it. It returns false only when
		/// allowOverwrite is false and the visible page already has a background. A valid
		/// textureIndex picks that texture; otherwise the shuffle bag supplies one.
		/// </summary>
		private bool ApplySplatToSpread(
			Spreads spread,
			PageLayoutData.BackgroundTextureTypes textureType,
			bool writeToLayout = true,
			int textureIndex = -1,
			bool immediate = false,
			bool allowOverwrite = true
		) {
			if (!allowOverwrite && (CurrentLayoutData.Pages[currentVisiblePage].BackgroundTextureType != PageLayoutData.BackgroundTextureTypes.None))
			{
				return false;
			}

			var writeToDatabase = new Action<PageLayoutData.BackgroundTextureTypes, int, int>((texType, pageSaveIndex, textureSaveIndex) =>
			{
				if (!writeToLayout)
				{
					return;
				}

				// Both pages of the spread get the same type and index; indices outside the page
				// list are skipped.
				for (int p = pageSaveIndex; p < (pageSaveIndex + 2); p++)
				{
					if (p >= 0 && p < CurrentLayoutData.Pages.Count)
					{
						var page = CurrentLayoutData.Pages[p];
						page.BackgroundTextureIndex = textureSaveIndex;
						page.BackgroundTextureType = texType;
					}
				}
			});

			if (currentPageMaterials == null ||
				previousPageMaterials == null ||
				nextPageMaterials == null
			) {
				currentPageMaterials = new List<Material>();
				previousPageMaterials = new List<Material>();
				nextPageMaterials = new List<Material>();

				// Page renderers 6 to 9 provide the materials: each slot takes the back of one
				// page mesh and the front of the next.
				var renderers = diaryMegaBook.GetComponentsInChildren<MeshRenderer>().Where(x => x.name == "Page").ToArray();
				for (int i = 6; i < 10; i++)
				{
					var materials = renderers[i].sharedMaterials;
					if (i == 6)
					{
						previousPageMaterials.Add(materials[1]);
					}
					else if (i == 7)
					{
						previousPageMaterials.Add(materials[0]);
						currentPageMaterials.Add(materials[1]);
					}
					else if (i == 8)
					{
						currentPageMaterials.Add(materials[0]);
						nextPageMaterials.Add(materials[1]);
					}
					else if (i == 9)
					{
						nextPageMaterials.Add(materials[0]);
					}
				}
			}

			List<Material> materialsToApplyTo = null;

			switch (spread)
			{
				case Spreads.Previous:	materialsToApplyTo = previousPageMaterials;	break;
				case Spreads.Current:	materialsToApplyTo = currentPageMaterials;	break;
				case Spreads.Next:		materialsToApplyTo = nextPageMaterials;		break;
			}

			// Clearing sets no texture and level 0 and records index -1.
			if (textureType == PageLayoutData.BackgroundTextureTypes.None)
			{
				foreach (var m in materialsToApplyTo)
				{
					m.SetTexture("_BackgroundTex", null);
					m.SetFloat("_BackgroundLevel", 0f);
				}

				writeToDatabase(textureType, currentVisiblePage, -1);

				return true;
			}

			List<Texture2D> texturesToPickFrom = null;
			ShuffleBag<Texture2D> shuffleBag = null;
			string sfxName = string.Empty;
			Color splatColour = Color.white;

			switch (textureType)
			{
				case PageLayoutData.BackgroundTextureTypes.Blood:
				{
					texturesToPickFrom = this.pageSplatTextures;
					shuffleBag = this.pageSplatShuffleBag;
					sfxName = "BloodSplat";
					splatColour = new Color(0.5f, 0f, 0f, 1f);
					break;
				}
				case PageLayoutData.BackgroundTextureTypes.Oil:
				{
					texturesToPickFrom = this.pageSplatTextures;
					shuffleBag = this.pageSplatShuffleBag;
					sfxName = "OilSplat";
					splatColour = new Color(0f, 0f, 0f, 1f);
					break;
				}
			}

			Texture2D texture;
			if (textureIndex >= 0 && textureIndex < texturesToPickFrom.Count)
			{
				texture = texturesToPickFrom[textureIndex];
			}
			else
			{
				texture = shuffleBag.Pop();
			}

			// The immediate path sets the final level of 0.5 at once; LayoutPage uses it to
			// restore saved backgrounds without sound.
			if (immediate)
			{
				foreach (var m in materialsToApplyTo)
				{
					m.SetTexture("_BackgroundTex", texture);
					m.SetColor("_BackgroundColor", splatColour);
					m.SetFloat("_BackgroundLevel", 0.5f);
				}

				writeToDatabase(textureType, currentVisiblePage, texturesToPickFrom.IndexOf(texture));

				return true;
			}

			// Each material gets a single splat tween: an existing one is killed and replaced. The
			// level rises to 2 over 0.2 s, then settles to 0.5 over 1.5 s, and completion removes
			// the tween from the dictionary.
			foreach (var m in materialsToApplyTo)
			{
				Sequence tween;
				if (!pageSplatTweens.TryGetValue(m, out tween))
				{
					tween = DOTween.Sequence();
					pageSplatTweens.Add(m, tween);
				}
				else
				{
					TweenUtilities.NullTween(ref tween);
					tween = DOTween.Sequence();
					pageSplatTweens[m] = tween;
				}

				m.SetTexture("_BackgroundTex", texture);
				m.SetColor("_BackgroundColor", splatColour);

				tween.Append(m.DOFloat(2f, "_BackgroundLevel", 0.2f).SetEase(Ease.OutQuad));
				tween.Append(m.DOFloat(0.5f, "_BackgroundLevel", 1.5f).SetEase(Ease.InQuad));
				tween.OnComplete(() =>
				{
					pageSplatTweens.Remove(m);
				});

				writeToDatabase(textureType, currentVisiblePage, texturesToPickFrom.IndexOf(texture));
			}

			if (!string.IsNullOrEmpty(sfxName))
			{
				sfxEmitter.PlayAttachedSound(sfxName, 0f, sfxName == "OilSplat" ? 0.3f : 0.15f, WorldCamera.Instance.transform);
			}

			return true;
		}

		/// <summary>
		/// While any entry remains, IsBusy is true.
		/// </summary>
		private readonly Dictionary<Material, Sequence> pageSplatTweens = new Dictionary<Material, Sequence>(3);

		/// <summary>
		/// Plays an animated splat on the open spread without overwriting one it already has;
		/// returns false in that case.
		/// </summary>
		public static bool PlaySplatSoundAndAnimationOnCurrentSpread(PageLayoutData.BackgroundTextureTypes type)
		{
			return UserInterfaceManager.Controller<DiaryWorldControl>.Instance.ApplySplatToSpread(Spreads.Current, type, true, -1, false, false);
		}

		/// <summary>
		/// Fills one page of a spread slot from the layout. Existing entry entities under that page
		/// are first deactivated, unparented and queued, so an out-of-range index leaves the page
		/// empty. Backgrounds are restored from the left-hand page only, since both pages of a
		/// spread share one; then a new entity is created and positioned for each entry that is not
		/// a page break.
		/// </summary>
		private void LayoutPage(int pageIndex, Spreads spread, Pages page)
		{
			var spreadPageLeft = leftCurrentPage;
			var spreadPageRight = rightCurrentPage;

			switch (spread)
			{
				case Spreads.Previous:
					spreadPageLeft = leftPreviousPage;
					spreadPageRight = rightPreviousPage;
					break;

				case Spreads.Next:
					spreadPageLeft = leftNextPage;
					spreadPageRight = rightNextPage;
					break;
			}


			float layoutWidth = page == Pages.LeftHandPage ? LeftPageDimensions.x : RightPageDimensions.x;
			var pageTransform = page == Pages.LeftHandPage ? spreadPageLeft : spreadPageRight;
			using (var entries = PooledList<DiaryEntryGameEntity>.GetFreeCollection())
			{
				pageTransform.GetComponentsInChildren<DiaryEntryGameEntity>(true, entries);
				foreach (var entry in entries)
				{
					entry.gameObject.Deactivate();
					entry.transform.SetParent(null);
					entryRecycleQueue.Enqueue(entry);
				}
			}

			if (pageIndex < 0 || pageIndex >= currentLayoutData.Pages.Count)
			{
				return;
			}

			var pageLayout = currentLayoutData.Pages[pageIndex];

			if (pageLayout.IsLeftHandPage)
			{
				// writeToLayout is false so restoring a background does not write it back into the
				// layout.
				ApplySplatToSpread(spread, pageLayout.BackgroundTextureType, false, pageLayout.BackgroundTextureIndex, true);
			}

			foreach (var entryLayout in pageLayout.Entries)
			{
				if (entryLayout.IsPageBreak)
				{
					continue;
				}

				var entry = Entity.CreateNewFromFormattedEntry(entryLayout.DiaryEntry);
				var entryUI = entry.UserInterface;

				entryUI.Transform.SetParent(pageTransform, false);

				// The stored layout data is passed so the new entity takes the size and settings
				// recorded when it was first measured.
				entryUI.UpdateLayout(layoutWidth, entryLayout);

				PresentEntry(entryUI, entryLayout, pageTransform);
			}
		}

		/// <summary>
		/// +2 or -2 while a turn's spread change is pending; UpdateCentrePages applies it and sets
		/// it back to 0.
		/// </summary>
		private int endPageTurnIncrement;

		/// <summary>
		/// Fills the spread being revealed: from visible page 4, a forward turn lays out pages 6
		/// and 7 in the Next slot and a backward turn pages 2 and 3 in the Previous slot. Page-turn
		/// input is disabled and the indicators hidden until the turn ends.
		/// </summary>
		private void OnStartPageTurn(int currentPage, int newPage)
		{
			if (openingOrClosingDiary)
			{
				return;
			}

			if (newPage > currentPage)
			{
				endPageTurnIncrement = 2;
				int leftPage = currentVisiblePage + 2;
				LayoutPage(leftPage, Spreads.Next, Pages.LeftHandPage);

				int rightPage = currentVisiblePage + 3;
				LayoutPage(rightPage, Spreads.Next, Pages.RightHandPage);
			}
			else if (newPage < currentPage)
			{
				endPageTurnIncrement = -2;
				int leftPage = currentVisiblePage - 2;
				LayoutPage(leftPage, Spreads.Previous, Pages.LeftHandPage);

				int rightPage = currentVisiblePage - 1;
				LayoutPage(rightPage, Spreads.Previous, Pages.RightHandPage);
			}
			else
			{
				Debugging.Log("[DIARY] Start page turn to page is the same as current!", Debugging.MessageTypes.Warning);
			}

			foreach (var ih in pageTurnInputHandlers)
			{
				ih.Disable();
			}

			sfxEmitter.PlaySound("PageTurn");

			UpdatePageIndicators(true);
		}

		/// <summary>
		/// Once progress reaches 0.8 the centre spread is swapped. The increment is zeroed there,
		/// so this happens once per turn.
		/// </summary>
		private void OnUpdatePageTurn(float progress)
		{
			if (openingOrClosingDiary)
			{
				return;
			}

			if (endPageTurnIncrement == 0)
			{
				return;
			}

			if (progress < 0.8f)
			{
				return;
			}

			UpdateCentrePages();
		}

		/// <summary>
		/// This is the only place that clears openingOrClosingDiary. Input handlers come back a
		/// frame later, pages far from the spread free their sprites, and the indicators are
		/// refreshed a frame later.
		/// </summary>
		private void OnEndPageTurn()
		{
			openingOrClosingDiary = false;

			Events.ScheduleActionForNextUpdateFrame(() =>
			{
				foreach (var ih in pageTurnInputHandlers)
				{
					ih.Enable();
				}
			});

			if (fireFinishedOpeningEvent)
			{
				fireFinishedOpeningEvent = false;
			}

			ReleaseOldSprites();

			Events.ScheduleActionForNextUpdateFrame(() => UpdatePageIndicators());
		}

		/// <summary>
		/// Applies the pending increment, points ActivePageTransform at the left current page and
		/// lays out both pages of the current spread.
		/// </summary>
		private void UpdateCentrePages()
		{
			currentVisiblePage += endPageTurnIncrement;
			endPageTurnIncrement = 0;

			ActivePageTransform = leftCurrentPage;

			int leftPage = currentVisiblePage;
			LayoutPage(leftPage, Spreads.Current, Pages.LeftHandPage);

			int rightPage = currentVisiblePage + 1;
			LayoutPage(rightPage, Spreads.Current, Pages.RightHandPage);
		}

		/// <summary>
		/// Hides both indicators when forced or when there is no layout. Otherwise only the
		/// next-pages indicator is handled: if later pages exist, it is shown, the first time with
		/// a pen sound and three white-and-black pulses, and after that with an endless red fade
		/// loop.
		/// </summary>
		private void UpdatePageIndicators(bool forceHide = false)
		{
			if (currentLayoutData == null)
			{
				forceHide = true;
			}

			if (forceHide)
			{
				TweenUtilities.NullTween(ref previousPageIndicatorTween);
				TweenUtilities.NullTween(ref nextPageIndicatorTween);
				previousPagesIndicator.gameObject.Deactivate();
				nextPagesIndicator.gameObject.Deactivate();
				previousIndicatorCount = 0;
				previousPagesIndicator.text = string.Empty;
				nextIndicatorCount = 0;
				return;
			}

			bool hasNextPages = (currentVisiblePage == 0 && currentLayoutData.Pages.Count > 2) || currentVisiblePage < currentLayoutData.Pages.Count - 2;
			if (hasNextPages)
			{
				TweenUtilities.NullTween(ref nextPageIndicatorTween);

				if (!initialisedNextIndicator)
				{
					// The first time, the indicator is detached and reattached to the same parent,
					// and its saved transform is restored afterwards.
					var savedTransformData = nextPagesIndicator.transform.Save();
					var parent = nextPagesIndicator.transform.parent;
					nextPagesIndicator.transform.SetParent(null);
					nextPagesIndicator.transform.SetParent(parent);
					nextPagesIndicator.transform.Load(savedTransformData);
					initialisedNextIndicator = true;
				}

				nextPagesIndicator.gameObject.Activate();

				nextIndicatorCount = 0;

				var cg = nextPagesIndicator.GetComponent<CanvasGroup>();
				cg.alpha = 0f;

				Action flashAction = () =>
				{
					nextPageIndicatorTween = DOTween.Sequence();
					nextPagesIndicator.color = new Color(0.53333336f, 0f, 0f);
					nextPagesIndicator.transform.localScale = Vector3.one;
					nextPageIndicatorTween.Append(cg.DOFade(1f, 0.2f)).AppendInterval(0.25f).Append(cg.DOFade(0f, 0.75f));
					nextPageIndicatorTween.SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Restart);
				};

				if (flashIndicator)
				{
					var originalColour = nextPagesIndicator.color;
					nextPageIndicatorTween = DOTween.Sequence();
					cg.alpha = 1f;
					sfxEmitter.PlayAttachedSound("PenWrite", 0f, 0.33f, WorldCamera.Instance.transform);
					nextPageIndicatorTween
						.Append(nextPagesIndicator.DOColor(Color.white, 0.2f))
							.Join(nextPagesIndicator.transform.DOScale(1.33f, 0.2f))
						.Append(nextPagesIndicator.DOColor(Color.black, 0.5f))
							.Join(nextPagesIndicator.transform.DOScale(1f, 0.5f))
						.SetLoops(3, LoopType.Restart)
						.OnComplete(() => {
							cg.alpha = 0f;
							nextPagesIndicator.color = originalColour;
							nextPagesIndicator.transform.localScale = Vector3.one;
							flashAction();
						});
					
					flashIndicator = false;
					return;
				}

				flashAction();
			}
		}

		public void PlayPaperRipSound(float delay)
		{
			sfxEmitter.PlayAttachedSound("PaperRip", delay, 0.33f, WorldCamera.Instance.transform);
		}

		/// <summary>
		/// Creates an empty layout if needed. It returns at once if the book is already at a
		/// negative page; otherwise it turns to page -1, instantly or with animation.
		/// </summary>
		private void CloseDiary(bool animate)
		{
			if (currentLayoutData == null)
			{
				currentLayoutData = new DiaryLayoutData();
				currentVisiblePage = 0;
			}

			if (diaryMegaBook.page < 0f)
			{
				return;
			}

			openingOrClosingDiary = true;

			if (animate)
			{
				diaryMegaBook.temporaryBulkTurningMode = MegaBookBuilder.BulkTurningModes.Normal;
			}
			else
			{
				diaryMegaBook.temporaryBulkTurningMode = MegaBookBuilder.BulkTurningModes.Instant;
			}

			diaryMegaBook.GotoPage(-1);
		}

		/// <summary>
		/// Returns if the book is already at page 0 or above. The current spread is laid out before
		/// the book turns, so its pages are filled as they come into view, and an empty diary skips
		/// this.
		/// </summary>
		private void OpenDiary(bool animate)
		{
			if (currentLayoutData == null)
			{
				currentLayoutData = new DiaryLayoutData();
				currentVisiblePage = 0;
			}

			if (diaryMegaBook.page >= 0)
			{
				return;
			}

			openingOrClosingDiary = true;

			endPageTurnIncrement = 0;

			if (currentLayoutData.Pages.Count > 0)
			{
				UpdateCentrePages();
			}

			fireFinishedOpeningEvent = true;

			if (animate)
			{
				diaryMegaBook.temporaryBulkTurningMode = MegaBookBuilder.BulkTurningModes.Normal;
			}
			else
			{
				diaryMegaBook.temporaryBulkTurningMode = MegaBookBuilder.BulkTurningModes.Instant;
			}

			diaryMegaBook.GotoPage((int)diaryMegaBook.mainInPlacePage);
		}

		private bool fireFinishedOpeningEvent;

		private int currentVisiblePage;
		/// <summary>
		/// Creates an empty layout on first access, so it never returns null.
		/// </summary>
		public DiaryLayoutData CurrentLayoutData
		{
			get
			{
				if (currentLayoutData == null)
				{
					currentLayoutData = new DiaryLayoutData();
				}

				return currentLayoutData;
			}
		}
		private DiaryLayoutData currentLayoutData;
		/// <summary>
		/// Non-null while a jump runs; JumpToLocationFromDiary ignores requests until LocationJump
		/// clears it.
		/// </summary>
		private IEnumerator jumpCoroutine;

		/// <summary>
		/// Acts only in the diary state. Before the first close it moves the camera to the map,
		/// waits for transitions and one more frame, then selects the location; afterwards it does
		/// both inside a 0.25 s crossfade and waits for transitions.
		/// </summary>
		private IEnumerator LocationJump(LocationGameEntity locationEntity)
		{
			var ui = locationEntity.UserInterface;

			if (GameStateManager.IsGameStateActive<DiaryWorldGameState>())
			{
				if (!doneFirstTurnAnimations)
				{
					WorldCamera.MoveCameraToPosition(WorldCamera.WorldCameraPositions.Map);

					while (TransitionManager.AreTransitionsRunning)
					{
						yield return null;
					}

					yield return null;

					ui.TrySelectLocation(true);
				}
				else
				{
					Action jumpMethod = () =>
					{
						WorldCamera.MoveCameraToPosition(WorldCamera.WorldCameraPositions.Map);
						ui.TrySelectLocation(false);
					};

					WorldCamera.PostProcess.DoCrossFade(jumpMethod, 0.25f);

					while (TransitionManager.AreTransitionsRunning)
					{
						yield return null;
					}
				}
			}

			jumpCoroutine = null;
		}

		/// <summary>
		/// Ignores the request if a jump is running, the control is busy, or the location has no
		/// entity or cannot be reached; a page curl is flattened at once first.
		/// </summary>
		public static void JumpToLocationFromDiary(Location location)
		{
			var dwc = UserInterfaceManager.Controller<DiaryWorldControl>.Instance;
			if (dwc.jumpCoroutine != null)
			{
				return;
			}

			if (dwc.IsBusy)
			{
				return;
			}

			var locationEntity = GameEntityManager.GetEntitiesOfType<LocationGameEntity>().FirstOrDefault(x => x.WorldData == location);
			if (locationEntity == null)
			{
				return;
			}

			if (locationEntity.IsInaccessible)
			{
				return;
			}

			if (dwc.IsPageCurled)
			{
				dwc.StopPageCurl(true);
			}

			dwc.RestartCoroutine(ref dwc.jumpCoroutine, dwc.LocationJump(locationEntity));
		}

		/// <summary>
		/// Throws if the key is already present, so it can run only once per save dictionary. The
		/// cover texture name is saved so the same photo returns on load.
		/// </summary>
		public void SerialiseDiaryLayout(IDictionary<string, string> saveData)
		{
			if (saveData.ContainsKey(diaryLayoutSaveKey))
			{
				throw new Exception("Save data already contains diary layout key!");
			}

			saveData.Add(diaryLayoutSaveKey, CurrentLayoutData == null ? string.Empty : JSONFormatter.Serialise(CurrentLayoutData, true));
			saveData.Add("CoverPhotoTextureName", frontCoverPhoto.PhotoImage.name);
		}

		/// <summary>
		/// Throws if no layout was saved. State is reset first, then the visible spread is the one
		/// holding ActivePage: page 7 (a right-hand page) gives visible page 6. A save without a
		/// cover name gets a random portrait.
		/// </summary>
		public void DeserialiseDiaryLayout(IDictionary<string, string> saveData)
		{
			if (!saveData.TryGetValue(diaryLayoutSaveKey, out string saveString))
			{
				throw new Exception("Diary layout save data not found!");
			}

			OnGameEntityRecycle();

			currentLayoutData = JSONFormatter.Deserialise<DiaryLayoutData>(saveString);

			if (currentLayoutData.ActivePage.IsLeftHandPage)
			{
				currentVisiblePage = currentLayoutData.ActivePage.PageNumber;
			}
			else
			{
				currentVisiblePage = currentLayoutData.ActivePage.PageNumber - 1;
			}


			if (!saveData.TryGetValue("CoverPhotoTextureName", out string texName))
			{
				texName = "<RANDOM>";
			}

			UpdateCoverPhoto(texName);
		}

		/// <summary>
		/// Lays out the entries in list order on the singleton, then refreshes the indicators once.
		/// </summary>
		public static void LayoutNewDiaryEntries(List<DiaryEntryGameEntity> newEntries)
		{
			var dwc = UserInterfaceManager.Controller<DiaryWorldControl>.Instance;

			foreach (var entry in newEntries)
			{
				dwc.UpdateLayout(entry);
			}

			dwc.UpdatePageIndicators();
		}

		/// <summary>
		/// Parents the entry to the given page, or to ActivePageTransform, at (0, VerticalOffset)
		/// with no rotation; new entries fade in with a delay that grows by 0.125 s per entry this
		/// frame.
		/// </summary>
		public void PresentEntry(DiaryEntryUserInterfaceObject entryUI, EntryLayoutData entryData, RectTransform pageTransform = null)
		{
			if (pageTransform == null)
			{
				pageTransform = ActivePageTransform;
			}

			// Fade new entries in.
			if (entryData.IsNew)
			{
				entryUI.FadeIn(entryFadeDelay);
				entryFadeDelay += 0.125f;
			}

			entryUI.Transform.SetParent(pageTransform, false);
			entryUI.Transform.localEulerAngles = Vector3.zero;
			entryUI.Transform.anchoredPosition = new Vector2(0f, entryData.VerticalOffset);
		}

		/// <summary>
		/// Measures an entry with default settings on the active page: text only, unless there is
		/// no text but there is an image, half-size image and no rotation. The UI is unparented
		/// before its measurements are copied into new layout data.
		/// </summary>
		public EntryLayoutData GenerateEntryLayoutData(DiaryEntryGameEntity.FormattedEntryData entry, DiaryEntryUserInterfaceObject entryUI)
		{
			// Must assign the entry UI to a page early so that it has a known layout transform upon the call.
			entryUI.Transform.SetParent(ActivePageTransform, false);
			entryUI.Transform.localEulerAngles = Vector3.zero;
			entryUI.Transform.anchoredPosition = Vector2.zero;

			var layoutMode = DiaryEntryUserInterfaceObject.LayoutModes.TextOnly;
			// An image with no text switches to ImageOnly; an image with text stays TextOnly.
			if (string.IsNullOrEmpty(entry.FormattedText) && !string.IsNullOrEmpty(entry.ImageTag))
			{
				layoutMode = DiaryEntryUserInterfaceObject.LayoutModes.ImageOnly;
			}

			entryUI.UpdateLayout(
				ActivePageTransform.rect.size.x, 
				true, 
				layoutMode,
				DiaryEntryUserInterfaceObject.ImageLayoutSizes.Half,
				false,
				Vector3.zero,
				entry.ImageHash,
				entry.ImageTag,
				entry.Underline,
				entry.BottomMargin,
				entry.LocationReferenceHash
			);

			entryUI.Transform.SetParent(null, false);

			return new EntryLayoutData(entry, entryUI);
		}

		/// <summary>
		/// Without entryData, the entry is measured, placed in the layout, and any entries moved by
		/// that placement are presented again by recursive calls that pass their existing data, so
		/// they are not measured or placed twice. The entity is then shown only if the active page
		/// is in the visible spread; otherwise it is queued for recycling.
		/// </summary>
		public void UpdateLayout(DiaryEntryGameEntity entry, EntryLayoutData entryData = null)
		{
			if (currentLayoutData == null)
			{
				currentLayoutData = new DiaryLayoutData();
			}

			var entryUI = entry.UserInterface;

			if (entryData == null)
			{
				entryData = GenerateEntryLayoutData(entry.EntryData, entryUI);

				using (var staleEntries = PooledList<EntryLayoutData>.GetFreeCollection())
				{
					currentLayoutData.LayoutDiaryEntry(entryData, staleEntries);
					foreach (var stale in staleEntries)
					{
						// Stale entries are matched to live entities by their EntryData reference;
						// ones with no live entity are skipped.
						var matchingEntity = GameEntityManager.GetEntitiesOfType<DiaryEntryGameEntity>().FirstOrDefault(x => x.EntryData == stale.DiaryEntry);
						if (matchingEntity != null)
						{
							UpdateLayout(matchingEntity, stale);
						}
					}
				}
			}

			ActivePageTransform = currentLayoutData.ActivePage.IsLeftHandPage ? leftCurrentPage : rightCurrentPage;

			bool displayEntryUI = !entryData.IsPageBreak;
			// With visible page 4, an entry placed on page 6 is not displayed and its entity is
			// queued.
			if (currentLayoutData.ActivePage.PageNumber != currentVisiblePage
				&& currentLayoutData.ActivePage.PageNumber != currentVisiblePage + 1
			) {
				displayEntryUI = false;
			}

			// Do page 'layout', i.e. present newly created entry.
			if (displayEntryUI)
			{
				PresentEntry(entryUI, entryData, null);
			}
			else
			{
				entry.transform.SetParent(null);
				entry.gameObject.Deactivate();
				entryRecycleQueue.Enqueue(entry);
			}

			// Cleared so later presentations of this entry by LayoutPage do not fade it in again.
			entryData.IsNew = false;
		}

		/// <summary>
		/// Rebuilds only the data, not the visible pages, and reads the field directly, so a layout
		/// must already exist.
		/// </summary>
		public void RebuildDiaryLayout()
		{
			currentLayoutData.Rebuild();
		}

		void IChildWorldControlParent.OnChildWorldControlMouseDown(MouseInputState inputState, ChildWorldControl child)
		{
			this.OnUserInterfaceObjectMouseButtonDown(inputState);
		}

		void IChildWorldControlParent.OnChildWorldControlMouseUp(MouseInputState inputState, ChildWorldControl child)
		{
			
		}

		void IChildWorldControlParent.OnChildWorldControlMouseOver(Vector3 mousePosition, Vector3 localPosition, ChildWorldControl child)
		{
		}

		public void Show()
		{
			diaryObjects.SetActive(true);
		}

		public void Hide()
		{
			diaryObjects.SetActive(false);
		}

		/// <summary>
		/// Curls the page back by curlTarget over 0.25 s, but only in the diary state, while the
		/// book is idle, not already curled that way, and not on the first spread.
		/// </summary>
		public void StartPreviousPageCurl()
		{
			if (!GameStateManager.IsGameStateActive<DiaryWorldGameState>())
			{
				return;
			}

			if (diaryMegaBook.IsBusy)
			{
				return;
			}

			if (diaryMegaBook.PageCurlTarget == -curlTarget)
			{
				return;
			}

			if (currentVisiblePage == 0)
			{
				return;
			}

			diaryMegaBook.SetPageCurlTargetValue(target: -curlTarget, duration: 0.25f);
		}
		
		/// <summary>
		/// Same as the backward curl, except it stops on the last spread.
		/// </summary>
		public void StartNextPageCurl()
		{
			if (!GameStateManager.IsGameStateActive<DiaryWorldGameState>())
			{
				return;
			}

			if (diaryMegaBook.IsBusy)
			{
				return;
			}

			if (diaryMegaBook.PageCurlTarget == curlTarget)
			{
				return;
			}

			if (currentVisiblePage >= Mathf.Max(0, currentLayoutData.Pages.Count - 2))
			{
				return;
			}

			diaryMegaBook.SetPageCurlTargetValue(target: curlTarget, duration: 0.25f);
		}

		public void OnNextPageCurlClicked(PointerEventData eventData)
		{
			if (!eventData.WasLeftClicked())
			{
				return;
			}

			if (TransitionManager.AreTransitionsRunning)
			{
				return;
			}

			if (!GameStateManager.IsGameStateActive<DiaryWorldGameState>())
			{
				return;
			}

			// Do not allow "over-turning".
			if (currentLayoutData != null && currentVisiblePage >= Mathf.Max(0, currentLayoutData.Pages.Count - 2))
			{
				return;
			}

			// The curl is reset before the busy check, so a curled page does not block the turn.
			diaryMegaBook.ResetPageCurl();
			
			if (diaryMegaBook.IsBusy)
			{
				return;
			}
			
			diaryMegaBook.NextPage(target: curlTarget);
		}

		public void OnPrevPageCurlClicked(PointerEventData eventData)
		{
			if (!eventData.WasLeftClicked())
			{
				return;
			}

			if (TransitionManager.AreTransitionsRunning)
			{
				return;
			}

			if (!GameStateManager.IsGameStateActive<DiaryWorldGameState>())
			{
				return;
			}

			if (currentVisiblePage == 0)
			{
				return;
			}

			diaryMegaBook.ResetPageCurl();

			if (diaryMegaBook.IsBusy)
			{
				return;
			}

			diaryMegaBook.PrevPage(target: -curlTarget);
		}

		/// <summary>
		/// Flattens the curl unless a real turn is running, passing max 0 when immediate and 0.125
		/// otherwise.
		/// </summary>
		public void StopPageCurl(bool immediate)
		{
			if (diaryMegaBook.IsBusy && !diaryMegaBook.IsPageCurled)
			{
				return;
			}

			diaryMegaBook.ResetPageCurl(max: immediate ? 0f : 0.125f);
		}

		/// <summary>
		/// Resets per-game state: the queue, shuffle bag, layout, visible spread and indicators.
		/// DeserialiseDiaryLayout also calls it before loading.
		/// </summary>
		private void OnGameEntityRecycle()
		{
			entryRecycleQueue.Clear();
			pageSplatShuffleBag.Reset();

			doneFirstTurnAnimations = false;
			currentLayoutData = null;
			currentVisiblePage = 0;
			ActivePageTransform = leftCurrentPage;

			nextPagesIndicator.gameObject.Deactivate();
			previousPagesIndicator.gameObject.Deactivate();
			TweenUtilities.NullTween(ref previousPageIndicatorTween);
			TweenUtilities.NullTween(ref nextPageIndicatorTween);
		}




		/// <summary>
		/// Curl amount used for the curl and click-turn targets; backward uses its negative.
		/// </summary>
		private float curlTarget = 0.02f;
		private float targetCoverEmission = 0.5f;
		private float entryFadeDelay;

		private Tween coverOverEmissionTween;
		private Tween coverNotOverEmissionTween;

		private float coverEmission;
		private bool isOverCover;

		/// <summary>
		/// Runs every update. While a glow tween runs, its value goes to every cover renderer. The
		/// cover glows towards 0.5 over 0.15 s only while hovered, stowed and not busy; otherwise
		/// it fades to 0.
		/// </summary>
		private void UpdateCoverEmission()
		{
			if (coverOverEmissionTween != null || coverNotOverEmissionTween != null)
			{
				foreach (var renderer in diaryCoverRenderers)
				{
					renderer.StartSettingMaterialProperties().Set("_Emission", coverEmission).Apply();
				}
			}

			if (isOverCover && IsDiaryInHole && !IsBusy)
			{
				TweenUtilities.NullTween(ref coverNotOverEmissionTween);

				if (coverEmission != targetCoverEmission && coverOverEmissionTween == null)
				{
					coverOverEmissionTween = DOTween.To(() => coverEmission, x => coverEmission = x, targetCoverEmission, 0.15f).SetEase(Ease.OutSine).OnComplete(() => coverOverEmissionTween = null);
				}
			}
			else
			{
				if (coverEmission != 0f)
				{
					TweenUtilities.NullTween(ref coverOverEmissionTween);

					if (coverNotOverEmissionTween == null)
					{
						coverNotOverEmissionTween = DOTween.To(() => coverEmission, x => coverEmission = x, 0f, 0.15f).SetEase(Ease.OutSine).OnComplete(() => coverNotOverEmissionTween = null);
					}
				}
			}
		}

		/// <summary>
		/// Only hovering the stowed diary proxy while not busy counts as being over the cover.
		/// </summary>
		void IChildWorldControlParent.OnChildWorldControlMouseEnter(ChildWorldControl child)
		{
			if (child != diaryProxyWorldControl || IsBusy)
			{
				isOverCover = false;
				return;
			}

			isOverCover = true;
		}

		void IChildWorldControlParent.OnChildWorldControlMouseExit(ChildWorldControl child)
		{
			if (child != diaryProxyWorldControl)
			{
				return;
			}
			isOverCover = false;
		}
    }
}
