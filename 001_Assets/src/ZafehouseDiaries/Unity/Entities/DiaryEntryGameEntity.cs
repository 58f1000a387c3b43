/*
 * Turns a diary Entry into display-ready data and holds it on a pooled game entity with a UI
 * object. FormattedEntryData is built by one of three constructors: an image-only block, a text
 * block tied to a location, or a block derived from an Entry. For the Entry case, the text is
 * formatted and an image tag and hash are chosen by GenerateImageHashAndTag. The entity exposes
 * the data through EntryData, whose setter fires OnDiaryEntryContentsChanged so listeners can
 * rebuild; recycling drops the data without firing that event.
 */
using Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Autoevents;
using Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive;
using Assets.Scripts.WorldData.Player.Diary;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Dalrolin.Linq;
using Dalrolin.Text;
using Dalrolin.Unity.Entities;
using UnityEngine.Events;

using Debugging = Dalrolin.Unity.Debugging;

namespace ZafehouseDiaries.Unity.Entities
{
    public class DiaryEntryGameEntity : GameEntityWithUI<DiaryEntryUserInterfaceObject>
    {
        /// <summary>
        /// All fields except BottomMargin and NeverOrphan are readonly and set once by a
        /// constructor; those two stay writable afterwards.
        /// </summary>
        public class FormattedEntryData
        {
            #region Static Members

            private static readonly char[] lineBreak = new char[] { '\n' };

            #endregion

            public readonly string FormattedText;
            public readonly ulong ImageHash;
            public readonly ulong LocationReferenceHash;

            public readonly string ImageTag;

            public readonly bool Underline;
            public readonly bool PageBreak;
            public readonly bool IsDilemmaIntro;

            public float BottomMargin;
            public bool NeverOrphan;

            private FormattedEntryData()
            {
            }

            public FormattedEntryData(ulong hash, string tag)
            {
                FormattedText = string.Empty;
                ImageHash = hash;
                ImageTag = tag;

                Underline = false;
                PageBreak = false;
                IsDilemmaIntro = false;
                LocationReferenceHash = 0;
            }

            /// <summary>
            /// Text-only block: image hash is 0 and tag empty, and locationHash is kept as the
            /// reference.
            /// </summary>
            public FormattedEntryData(string text, ulong locationHash)
            {
                FormattedText = text;
                ImageHash = 0;
                ImageTag = string.Empty;

                Underline = false;
                PageBreak = false;
                IsDilemmaIntro = false;

                LocationReferenceHash = locationHash;
            }

            /// <summary>
            /// An entry with null or empty Text yields empty FormattedText but can still get an
            /// image. Non-empty text goes through SingleToDoubleLineBreaks, then into the format's
            /// {0} placeholder when a format is given; e.g. format "&lt;b&gt;{0}&lt;/b&gt;" with
            /// text "Hi" gives "&lt;b&gt;Hi&lt;/b&gt;".
            /// </summary>
            public FormattedEntryData(Entry entry, string format, bool underline, bool pageBreak, bool dilemmaIntro)
            {
                Underline = underline;
                PageBreak = pageBreak;
                IsDilemmaIntro = dilemmaIntro;
                LocationReferenceHash = 0;

                if (string.IsNullOrEmpty(entry.Text) == false)
                {
                    string text = Formatting.SingleToDoubleLineBreaks(entry.Text);
                    FormattedText = string.IsNullOrEmpty(format) == true ? text : string.Format(format, text);
                }
                else
                {
                    FormattedText = string.Empty;
                }

                GenerateImageHashAndTag(entry, IsDilemmaIntro, out ImageHash, out ImageTag);
            }

            /// <summary>
            /// Tests the entry against a fixed list of cases in order; the first match sets tag and
            /// hash and returns, and if none match, hash stays 0 and tag empty. Order matters when
            /// an entry fits several cases: a RedemptionEntry with a non-empty Redeemed list uses
            /// its first Redeemed item even if it also carries cinematic data.
            /// </summary>
            private static void GenerateImageHashAndTag(Entry entry, bool dilemma, out
 ulong hash, out string tag)
            {
                hash = 0;
                tag = string.Empty;

                // Dilemma intros use the entry's own hash rather than an agent's, and a warning is
                // logged each time.
                if (dilemma == true)
                {
                    Debugging.Log($"[DIARY ENTRY] Made a dilemma document -- processing was not handled by diary itself.",
                        Debugging.MessageTypes.Warning);

                    tag = "DilemmaDocument";
                    hash = ((Dalrolin.Core.IHashable)entry).Hash;
                    return;
                }

                if (entry is RedemptionEntry redemptionEntry && redemptionEntry.Redeemed is not null && redemptionEntry.Redeemed.Count > 0)
                {
                    tag = "AgentPhoto";
                    hash = redemptionEntry.Redeemed[0].Hash;
                    return;
                }

                // Every shelf entry stops here, so later cases are never reached for it; with no
                // item the hash is 0 under the note tag.
                if (entry is ShelfDiscoverEntry shelfDiscover)
                {
                    tag = shelfDiscover.Item is not null ? "ShelfItemDiscoveryPhoto" : "NoteDiscoveryPhoto";
                    hash = shelfDiscover.Item is not null ? ((Dalrolin.Core.IHashable)shelfDiscover.Item).Hash : 0;
                    return;
                }

                CinematicData cinematicData = entry.TryGetCinematicData();
                // Only a single death picks a photo; with two deaths (Count == 2) this case is
                // skipped and the later cases are tried.
                if (cinematicData is not null && cinematicData.Deaths.Count == 1)
                {
                    var person = cinematicData.Deaths.FirstOrDefault().Agent;
                    tag = "AgentDeathPhoto";
                    hash = person.Hash;
                    return;
                }

                if (entry is InjuryUpdateEntry injuryUpdateEntry)
                {
                    // The Query is disposed by the using block; again only exactly one dead agent
                    // among the updates selects a photo.
                    using (Query<Assets.Scripts.WorldData.Agents.StatusData.InjuryUpdateResult> targets = injuryUpdateEntry.Updates.Where(x => x.Agent.Status.IsDead))
                    {
                        if (targets.Count == 1)
                        {
                            tag = "AgentDeathPhoto";
                            hash = targets[0].Agent.Hash;
                            return;
                        }
                    }
                }

                if (entry is ZombieTurnEntry turnEntry && turnEntry.Infected is not null)
                {
                    tag = "AgentDeathPhoto";
                    hash = turnEntry.Infected.Hash;
                    return;
                }

                // Post-event entries choose by event type: arriving agent, pivot survivor, or the
                // first agent of a prejudiced pair; other event types leave no image.
                if (entry is PostEventEntry eventEntry)
                {
                    if (eventEntry.AssociatedEvent is NewArrival arrival)
                    {
                        tag = "AgentPhoto";
                        hash = arrival.ArrivingAgent.Hash;
                        return;
                    }

                    if (eventEntry.AssociatedEvent is Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive.Infected infectedEvent)
                    {
                        tag = "AgentPhoto";
                        hash = infectedEvent.PivotSurvivor.Hash;
                        return;
                    }

                    if (eventEntry.AssociatedEvent is RedemptionEvent redemptionEvent)
                    {
                        if (redemptionEvent.PrejudicedPair != null && redemptionEvent.PrejudicedPair.First is not null)
                        {
                            Assets.Scripts.WorldData.Agents.AgentWorldData agent = redemptionEvent.PrejudicedPair.First;
                            
                            tag = "AgentPhoto";
                            hash = agent.Hash;
                            return;
                        }
                    }
                }
            }
        }

        private FormattedEntryData entryData;
        /// <summary>
        /// The setter raises the change event on every assignment, including null or the same
        /// instance.
        /// </summary>
        public FormattedEntryData EntryData
        {
            get { return entryData; }
            set
            {
                entryData = value;
                OnDiaryEntryContentsChanged.Invoke();
            }
        }

        /// <summary>
        /// Text and ImageTag return null, not empty, while no data is set, e.g. after recycling.
        /// </summary>
        public string Text
        {
            get { return entryData is null ? null : entryData.FormattedText; }
        }

        public string ImageTag
        {
            get { return entryData is null ? null : entryData.ImageTag; }
        }

        #region Events

        public UnityEvent OnDiaryEntryContentsChanged = new();

        #endregion

        /// <summary>
        /// Clears the field directly rather than through EntryData, so no change event fires during
        /// recycling.
        /// </summary>
        protected override void OnGameEntityRecycle()
        {
            base.OnGameEntityRecycle();
            entryData = null;
        }
    }
}
