/*
 * Shows scripted tutorial pop-ups over the game and records which ones have been seen. Each nested
 * Tutorial subclass supplies a title, body text, a highlight region and a docking side, and can
 * queue or trigger follow-up tutorials through its pre- and post-activation hooks. TriggerTutorial
 * starts a coroutine that runs the pre hook, shows the message, waits until no message is visible,
 * then runs the post hook. Tutorials queued meanwhile are swapped in place by
 * HideTutorialMessageInternal on each click instead of closing the overlay. Flags such as whether
 * tutorials are enabled are stored as JSON in the user game-state data and written out after each
 * change.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Managers;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Templates.Scenarios;
using DG.Tweening;
using Dalrolin.Core;
using Dalrolin.Linq;
using Dalrolin.Serialisation;
using Dalrolin.Unity;
using Dalrolin.Unity.Audio;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.UserInterface;
using TMPro;
using UnityEngine;
using ZafehouseDiaries.GameStates;
using ZafehouseDiaries.Unity.Entities;
using ZafehouseDiaries.Unity.UserInterface;
using Debug = Dalrolin.Unity.Debugging;

namespace ZafehouseDiaries.Unity.Directors
{
    /// <summary>
    /// A singleton component that owns the tutorial overlay, the queue of pending tutorials and the
    /// in-memory set of tutorial names already shown; most public entry points are static and reach
    /// the scene object through Instance.
    /// </summary>
    public class TutorialDirector : Singleton<TutorialDirector>
    {
        #region Tutorial Classes

        /// <summary>
        /// JSON shape of the persisted tutorial settings, read in LoadTutorialData and written in
        /// SaveTutorialData under the "CompletedTutorials" key; it holds the four flags only, so
        /// the completedTutorials name set stays in memory.
        /// </summary>
        private class TutorialDataWrapper
        {
            public bool PlayedTutorial;

            public bool ShowedNightLifeInfo;

            public bool ShowedNoSurvivorsInfo;

            /// <summary>
            /// Restored into the static IsTutorialEnabled property; Disabled blocks every
            /// non-forced trigger and queue call.
            /// </summary>
            public TutorialEnableStates TutorialEnabled;

            /// <summary>
            /// Argument order is enabled state, played flag, night-life flag, no-survivors flag;
            /// SaveTutorialData passes them in that order.
            /// </summary>
            public TutorialDataWrapper(TutorialEnableStates tutorialEnabled, bool playedTutorial, bool nightLife, bool noSurvivors)
            {
                PlayedTutorial = playedTutorial;
                TutorialEnabled = tutorialEnabled;
                ShowedNightLifeInfo = nightLife;
                ShowedNoSurvivorsInfo = noSurvivors;
            }
        }

        /// <summary>
        /// Unset is the value given in Start; only Disabled suppresses tutorials, so Unset behaves
        /// like Enabled.
        /// </summary>
        public enum TutorialEnableStates
        {
            Unset,
            Enabled,
            Disabled
        }

        /// <summary>
        /// Side of the highlighted region on which the message box is placed; PositionMessage
        /// offsets and pivots the box by this value, and Centre ignores the region entirely.
        /// </summary>
        public enum MessageDockPositions
        {
            Centre,
            Left,
            Right,
            Bottom,
            Top
        }

        /// <summary>
        /// Base for every tutorial step; TriggerTutorial and QueueTutorial create instances with
        /// new(), so each subclass needs a parameterless constructor, and its class name is the key
        /// that stops it from showing twice.
        /// </summary>
        public abstract class Tutorial
        {
            /// <summary>
            /// Zero-second delay passed to Events.ScheduleActionAfterSeconds by tutorials that
            /// chain straight into the next one.
            /// </summary>
            public const float DefaultTutorialDelay = 0f;

            /// <summary>
            /// Fills the message and highlight for the step; a zero worldPosition or a zero size
            /// makes the overlay centre the box and draw no highlight region.
            /// </summary>
            public abstract void ConfigureTutorial(out string title, out string text, out Vector3 worldPosition, out Vector2 size,
                                                   out MessageDockPositions dockPosition);

            /// <summary>
            /// When true, worldPosition is projected through the world camera's
            /// WorldToViewportPoint; size is used unchanged in both cases, so it is always read as
            /// a 0-1 viewport fraction.
            /// </summary>
            public virtual bool TransformWorldAndSizeValues { get { return true; } }

            /// <summary>
            /// When true and this tutorial is swapped in from the queue, the highlight region is
            /// not faded out and back in, even if the region values differ from the previous
            /// step's.
            /// </summary>
            public virtual bool ForcePreviousRegionUse { get { return false; } }

            /// <summary>
            /// Uses the type's short Name, so two tutorial classes sharing a short name would count
            /// as the same tutorial in completedTutorials.
            /// </summary>
            public static string GetTutorialName<TTutorial>()
            {
                return typeof(TTutorial).Name;
            }

            /// <summary>
            /// Runs before the step's message is configured when started by TriggerTutorial, and
            /// after ConfigureTutorial when the step comes from the queue; steps use it to queue
            /// their follow-ups.
            /// </summary>
            public virtual void PreTutorialActivation()
            {

            }

            /// <summary>
            /// For a triggered tutorial this runs only once no message is visible, after any queued
            /// steps have been dismissed; for a queued step it runs on the click that dismisses it,
            /// while the overlay is still visible.
            /// </summary>
            public virtual void PostTutorialActivation()
            {

            }
        }

        /// <summary>
        /// First step of the scripted chain: a centred welcome message that leads into the diary
        /// step.
        /// </summary>
        public class IntroTutorial : Tutorial
        {
            public override void ConfigureTutorial(out string title, out string text, out Vector3 worldPosition, out Vector2 size,
                                                   out MessageDockPositions dockPosition)
            {
                title = "Welcome to Zafehouse Diaries 2!";
                text = "In this scenario, you'll need to find a flare gun, fortify a building on the map, then call for help.\n\nAs you progress through the game, you'll see handy windows like this that will explain important concepts. For more information, refer to the game's manual.\n\nRemember: if you're not sure what you need to do, check out the objectives notepad in the bottom left.";

                // Zero position and size make ShowTutorialMessageInternal centre the box with no
                // highlight region.
                worldPosition = Vector3.zero;
                size = Vector2.zero;
                dockPosition = MessageDockPositions.Centre;
            }

            /// <summary>
            /// Runs from TutorialRunner after the overlay is hidden, so the diary step can be
            /// triggered directly rather than waiting on IsTutorialMessageVisible.
            /// </summary>
            public override void PostTutorialActivation()
            {
                Events.ScheduleActionAfterSeconds(() => TriggerTutorial<DiaryOnDeskTutorial>(), DefaultTutorialDelay);
            }
        }

        /// <summary>
        /// Highlights the diary and then leads into the survivor token steps.
        /// </summary>
        public class DiaryOnDeskTutorial : Tutorial
        {
            public override bool TransformWorldAndSizeValues { get { return false; } }

            public override void ConfigureTutorial(out string title, out string text, out Vector3 worldPosition, out Vector2 size,
                                                   out MessageDockPositions dockPosition)
            {
                title = "The diary";
                text = "The actions of your survivors, the results of those actions, events in town and other happenings will be noted in the diary. You can read it at any time by left-clicking it.";

                // Values are viewport fractions because TransformWorldAndSizeValues is false; a y
                // of 1.02 puts the region centre just above the top edge, and docking at Bottom
                // draws the box below it.
                worldPosition = new Vector2(0.5f, 1.02f);
                size = new Vector2(0.34f, 0.27f);

                dockPosition = MessageDockPositions.Bottom;
            }

            /// <summary>
            /// Same pattern as the intro: fired after this message has closed, with the zero-second
            /// delay.
            /// </summary>
            public override void PostTutorialActivation()
            {
                Events.ScheduleActionAfterSeconds(() => TriggerTutorial<SurvivorTokensTutorial0>(), DefaultTutorialDelay);
            }
        }

        /// <summary>
        /// First of two token steps; both point at the centre of the survivor tokens on the map.
        /// </summary>
        public class SurvivorTokensTutorial0 : Tutorial
        {
            public override void ConfigureTutorial(out string title, out string text, out Vector3 worldPosition, out Vector2 size,
                                                   out MessageDockPositions dockPosition)
            {
                // Collects the token entities whose user interface is the world token control, so
                // only tokens drawn on the map count.
                var list = GameEntityManager.GetEntitiesOfType<AgentTokenGameEntity>().Where(x => x.UserInterface is AgentTokenWorldControl).ToList(true);
                var position = Vector3.zero;
                foreach (var item in list)
                {
                    position += item.transform.position;
                }
                // Averages the token positions, which needs at least one matching token; for
                // tokens at x = 1, 2 and 6 the highlight centre is x = 3, later projected to the
                // viewport because TransformWorldAndSizeValues is true here.
                position /= list.Count;

                title = "Survivor tokens (1/2)";
                text = "Your survivors are represented on the map by tokens - a die, coin, button, bottlecap and a nut.\n\n" +
                       "You can move survivors around the town by dragging and dropping their token over a location.\n\n" +
                       "It's possible to move multiple survivors at once by lassoing them. You can do this by holding the left mouse button down and selecting the surivors you want to move.";

                worldPosition = position;
                // Size is not projected, so this 0.08 by 0.12 box is a fixed fraction of the
                // screen around the projected centre.
                size = new Vector2(0.08f, 0.12f);
                dockPosition = MessageDockPositions.Top;
            }

            /// <summary>
            /// Queuing before the message shows means the first click swaps straight to part two
            /// instead of closing the overlay.
            /// </summary>
            public override void PreTutorialActivation()
            {
                QueueTutorial<SurvivorTokensTutorial1>();
            }
        }

        /// <summary>
        /// Second token step, reached only from the queue filled by SurvivorTokensTutorial0; it
        /// repeats the same averaging and so needs at least one map token too.
        /// </summary>
        public class SurvivorTokensTutorial1 : Tutorial
        {
            public override void ConfigureTutorial(out string title, out string text, out Vector3 worldPosition, out Vector2 size,
                                                   out MessageDockPositions dockPosition)
            {
                var list = GameEntityManager.GetEntitiesOfType<AgentTokenGameEntity>().Where(x => x.UserInterface is AgentTokenWorldControl).ToList(true);
                var position = Vector3.zero;
                foreach (var item in list)
                {
                    position += item.transform.position;
                }
                position /= list.Count;

                title = "Survivor tokens (2/2)";
                text = "Try moving your survivors now by dragging and dropping them one at time, or lassoing multiple tokens and dropping them onto a location.\n\n" +
                       "If you're not sure where to go, possible flare locations are identified on the map with question marks.\n\n" +
                       "Question marks are used in all scenarios to point out important locations and objectives.";

                worldPosition = position;
                size = new Vector2(0.08f, 0.12f);
                dockPosition = MessageDockPositions.Top;
            }
        }

        /// <summary>
        /// First of two steps on the survivor photo strip, given in viewport fractions near the
        /// bottom of the screen.
        /// </summary>
        public class SurvivorPhotosTutorial0 : Tutorial
        {
            public override bool TransformWorldAndSizeValues { get { return false; } }

            public override void ConfigureTutorial(out string title, out string text, out Vector3 worldPosition, out Vector2 size,
                                                   out MessageDockPositions dockPosition)
            {
                title = "Survivor photos (1/2)";
                text = "After breaching or defending a location, you should check if your survivors were injured.\n\n" +
                       "Each survivor is represented by a photograph, with their matching map token in the top right corner.\n\n" +
                       "The more seriously injured a survivor is, the more bloodied their photo will become.";

                // Centre at y 0.11 with a height of 0.25, docked Top: PositionMessage lifts the
                // box to 0.11 + 0.125 + 0.025 = 0.26 of the screen height.
                worldPosition = new Vector2(0.5f, 0.11f);
                size = new Vector2(0.55f, 0.25f);
                dockPosition = MessageDockPositions.Top;
            }

            /// <summary>
            /// Fills the queue so the same highlight stays up for part two; the region values
            /// match, so only the box fades during the swap.
            /// </summary>
            public override void PreTutorialActivation()
            {
                QueueTutorial<SurvivorPhotosTutorial1>();
            }
        }

        /// <summary>
        /// Second photo step, shown from the queue with the same region as part one.
        /// </summary>
        public class SurvivorPhotosTutorial1 : Tutorial
        {
            public override bool TransformWorldAndSizeValues { get { return false; } }

            public override void ConfigureTutorial(out string title, out string text, out Vector3 worldPosition, out Vector2 size,
                                                   out MessageDockPositions dockPosition)
            {
                title = "Survivor photos (2/2)";
                text = "When a survivor has a weapon equipped, its icon will appear in the bottom left corner of the photo.\n\n" +
                       "When a survivor has a positive or negative status effect, an up and/or down arrow will appear in the bottom right corner of the photo.\n\n" +
                       "You can hover over the weapon and status effect icons for information or, if you need a more detailed overview of a survivor, you can left-click their photo or press the spacebar to bring up their dossier.";

                worldPosition = new Vector2(0.5f, 0.11f);
                size = new Vector2(0.55f, 0.25f);
                dockPosition = MessageDockPositions.Top;
            }

            /// <summary>
            /// As a queued step this runs on the dismissing click while the overlay is still fading
            /// out, so the next trigger waits for IsTutorialMessageVisible to go false instead of
            /// firing at once.
            /// </summary>
            public override void PostTutorialActivation()
            {
                Events.ScheduleActionWhen(() => TriggerTutorial<AssignOrderTutorial>(), () => !IsTutorialMessageVisible);
            }
        }

        /// <summary>
        /// Opens a four-part walkthrough of the location clipboard; parts two to four come from the
        /// queue.
        /// </summary>
        public class LocationClipboardTutorial0 : Tutorial
        {
            public override bool TransformWorldAndSizeValues { get { return false; } }

            /// <summary>
            /// Queue order is display order: each click dequeues one entry, so these show as parts
            /// 2, 3 and 4.
            /// </summary>
            public override void PreTutorialActivation()
            {
                QueueTutorial<LocationClipboardTutorial1>();
                QueueTutorial<LocationClipboardTutorial2>();
                QueueTutorial<LocationClipboardTutorial3>();
            }

            public override void ConfigureTutorial(out string title, out string text, out Vector3 worldPosition, out Vector2 size,
                                                   out MessageDockPositions dockPosition)
            {
                title = "Location clipboard (1/4)";
                text = "The location clipboard provides information on the currently selected location. You can select other locations by left-clicking them on the map.\n\n" +
                       "The clipboard also allows you to assign orders to survivors, view the location floorplan, equip survivors and view available supplies.";

                // The clipboard's region on the right of the screen in viewport fractions; docking
                // Right places the box past its right edge, and PositionMessage flips it to Left
                // if clamping would move it.
                worldPosition = new Vector2(0.78f, 0.59f);
                size = new Vector2(0.33f, 0.7f);
                dockPosition = MessageDockPositions.Right;
            }
        }

        /// <summary>
        /// Clipboard summary card near the top of the clipboard, shown from the queue.
        /// </summary>
        public class LocationClipboardTutorial1 : Tutorial
        {
            public override bool TransformWorldAndSizeValues { get { return false; } }

            public override void ConfigureTutorial(out string title, out string text, out Vector3 worldPosition, out Vector2 size,
                                                   out MessageDockPositions dockPosition)
            {
                title = "Location clipboard (2/4)";
                text = "The location summary shows what improvements and defenses the location has, how searched it is, how much waste is present and what furniture is available for barricading.";

                worldPosition = new Vector2(0.8f, 0.82f);
                size = new Vector2(0.33f, 0.26f);
                dockPosition = MessageDockPositions.Bottom;
            }
        }

        /// <summary>
        /// Orders area of the clipboard, shown from the queue.
        /// </summary>
        public class LocationClipboardTutorial2 : Tutorial
        {
            public override bool TransformWorldAndSizeValues { get { return false; } }

            public override void ConfigureTutorial(out string title, out string text, out Vector3 worldPosition, out Vector2 size,
                                                   out MessageDockPositions dockPosition)
            {
                title = "Location clipboard (3/4)";
                text = "All orders available to your survivors at the current location will be shown in this area. You can hover the cursor over each order for more details about it or left-click the order to assign or unassign survivors.\n\n" +
                       "These details include a list showing how skilled each survivor is at the order and if they are available for assignment. If the order is unavailable, an explanation will be displayed.\n\n" +
                       "You must have at least one survivor at a location in order to perform orders there.";

                worldPosition = new Vector2(0.78f, 0.49f);
                size = new Vector2(0.33f, 0.41f);
                dockPosition = MessageDockPositions.Right;
            }
        }

        /// <summary>
        /// Floorplan and supplies buttons, shown from the queue as the last clipboard part.
        /// </summary>
        public class LocationClipboardTutorial3 : Tutorial
        {
            public override bool TransformWorldAndSizeValues { get { return false; } }

            public override void ConfigureTutorial(out string title, out string text, out Vector3 worldPosition, out Vector2 size,
                                                   out MessageDockPositions dockPosition)
            {
                title = "Location clipboard (4/4)";
                text = "Finally, you can view the floorplan of a location, which shows the room layout and the last known positions and numbers of zombies.\n\n" +
                       "You can also see what items are at the location by left-clicking 'Supplies'. This will also allow you to change what items your survivors have equipped.";

                worldPosition = new Vector2(0.791f, 0.26f);
                size = new Vector2(0.3f, 0.1f);
                dockPosition = MessageDockPositions.Top;
            }
        }

        /// <summary>
        /// Highlights the watch in the lower right; MissionTabsTutorial1 triggers it once the
        /// overlay has closed.
        /// </summary>
        public class WatchTutorial : Tutorial
        {
            public override bool TransformWorldAndSizeValues { get { return false; } }

            public override void ConfigureTutorial(out string title, out string text, out Vector3 worldPosition, out Vector2 size,
                                                   out MessageDockPositions dockPosition)
            {
                title = "The watch";
                text = "The watch shows the current time and date. Once you have finished with missions and orders, you can left-click the watch or press the tab key to advance time by one hour.\n\n" +
                       "In some circumstances, such as when all survivors are moving, the watch will automatically advance multiple hours when activated. You can stop this process by pressing escape or tab and it will halt by itself if something happens.\n\n" +
                       "You can force time to pass quickly by right-clicking the watch.";

                worldPosition = new Vector2(0.9f, 0.1f);
                size = new Vector2(0.11f, 0.3f);

                dockPosition = MessageDockPositions.Left;
            }
        }

        /// <summary>
        /// Opens the dossier walkthrough; its three queued follow-ups show on successive clicks,
        /// and the relationship pages come afterwards as a separate trigger.
        /// </summary>
        public class AgentDossierTutorial0 : Tutorial
        {
            public override bool TransformWorldAndSizeValues { get { return false; } }

            /// <summary>
            /// Parts one to three are queued here; AgentDossierTutorial3's post hook then starts
            /// AgentDossierTutorial4 as a new run.
            /// </summary>
            public override void PreTutorialActivation()
            {
                QueueTutorial<AgentDossierTutorial1>();
                QueueTutorial<AgentDossierTutorial2>();
                QueueTutorial<AgentDossierTutorial3>();
            }

            public override void ConfigureTutorial(out string title, out string text, out Vector3 worldPosition, out Vector2 size,
                                                   out MessageDockPositions dockPosition)
            {
                title = "Survivor dossier";
                text = "The dossier screen provides detailed information about your survivors including equipped items, skills, relationships and status effects.\n\n" +
                       "You can read their biography and spread rumours to improve relations among other survivors.\n\n" +
                       "To view other survivors, left-click their photo or use the arrow keys or mouse wheel to cycle.";

                worldPosition = new Vector2(0.71f, 0.79f);
                size = new Vector2(0.58f, 0.31f);
                dockPosition = MessageDockPositions.Bottom;
            }
        }

        public class AgentDossierTutorial1 : Tutorial
        {
            public override bool TransformWorldAndSizeValues { get { return false; } }

            public override void ConfigureTutorial(out string title, out string text, out Vector3 worldPosition, out Vector2 size,
                                                   out MessageDockPositions dockPosition)
            {
                title = "Survivor dossier - items";
                text = "Survivors can have a weapon and protection gear equipped, which they will take with them wherever they go.\n\n" +
                       "Weapons allow survivors to fight more effectively. Survivors with ranged weapons can kill zombies faster, but use ammunition and make a lot of noise.\n\n" +
                       "All protection gear provides a small bonus against all injuries, as well as a larger bonus for up to 3 specific areas.\n\n" +
                       "You can change a survivor's equipment using the supplies list, mission planner or directly from the dossier here (as long as the survivor is at a location).";

                // Equipment area of the dossier in viewport fractions, docked below.
                worldPosition = new Vector2(0.77f, 0.61f);
                size = new Vector2(0.34f, 0.16f);
                dockPosition = MessageDockPositions.Bottom;
            }
        }

        public class AgentDossierTutorial2 : Tutorial
        {
            public override bool TransformWorldAndSizeValues { get { return false; } }

            public override void ConfigureTutorial(out string title, out string text, out Vector3 worldPosition, out Vector2 size,
                                                   out MessageDockPositions dockPosition)
            {
                title = "Survivor dossier - skills";
                text = "Each survivor has an array of skills, showing what orders and tasks they are best at performing. Skill proficiency is closely tied to a survivor's occupation.\n\n" +
                       "Depending on status effects, such as buffs, debuffs and injuries, these skills may increase or decrease during a game.";

                worldPosition = new Vector2(0.68f, 0.36f);
                size = new Vector2(0.19f, 0.46f);
                dockPosition = MessageDockPositions.Left;
            }
        }

        public class AgentDossierTutorial3 : Tutorial
        {
            public override bool TransformWorldAndSizeValues { get { return false; } }

            public override void ConfigureTutorial(out string title, out string text, out Vector3 worldPosition, out Vector2 size,
                                                   out MessageDockPositions dockPosition)
            {
                title = "Survivor dossier - status effects";
                text = "Over time, your survivors will accumulate buffs, debuffs and injuries that affect their skills and relationships.\n\n" +
                       "All such effects will be shown here and you can hover the cursor over each one for more detailed information.";

                worldPosition = new Vector2(0.89f, 0.27f);
                size = new Vector2(0.19f, 0.58f);
                dockPosition = MessageDockPositions.Left;
            }

            /// <summary>
            /// Runs on the click that dismisses this queued step, before the fade-out completes, so
            /// the trigger is held until no message is visible; otherwise
            /// ShowTutorialMessageInternal would ignore it while the overlay is up.
            /// </summary>
            public override void PostTutorialActivation()
            {
                Events.ScheduleActionWhen(() => TriggerTutorial<AgentDossierTutorial4>(), () => !IsTutorialMessageVisible);
            }
        }

        /// <summary>
        /// Starts the two relationship pages, which share one highlight region.
        /// </summary>
        public class AgentDossierTutorial4 : Tutorial
        {
            public override bool TransformWorldAndSizeValues { get { return false; } }

            public override void PreTutorialActivation()
            {
                QueueTutorial<AgentDossierTutorial5>();
            }

            public override void ConfigureTutorial(out string title, out string text, out Vector3 worldPosition, out Vector2 size,
                                                   out MessageDockPositions dockPosition)
            {
                title = "Survivor dossier - relationships (1/2)";
                text = "The ability for your survivors to work together well is based on their relationships and prejudices with one another.\n\n" +
                       "A green line between survivors denotes a positive relationship, while yellow is neutral and red is negative.\n\n" +
                       "A solid line represents no prejudices. A line with arrows shows a prejudice, with the direction signifying who is prejudiced against who.\n\n" +
                       "If the line is made up of crosses, then the survivors are prejudiced against each other.";

                // Identical region values to AgentDossierTutorial5, so the swap between them fades
                // only the box and leaves the highlight in place.
                worldPosition = new Vector2(0.29f, 0.51f);
                size = new Vector2(0.58f, 1.06f);
                dockPosition = MessageDockPositions.Right;
            }
        }

        public class AgentDossierTutorial5 : Tutorial
        {
            public override bool TransformWorldAndSizeValues { get { return false; } }

            public override void ConfigureTutorial(out string title, out string text, out Vector3 worldPosition, out Vector2 size,
                                                   out MessageDockPositions dockPosition)
            {
                title = "Survivor dossier - relationships (2/2)";
                text = "Relationships are not static; they can fluctuate over the course of a game. Survivors who don't get along will work poorly together, so it's best to keep such survivors separated, if possible.\n\n" +
                       "You can also use rumours to try and improve relationships, however, you can only spread one rumour every 24 hours.\n\n" +
                       "To spread a rumour, left-click the 'Spread rumour' button in the top left corner of the dossier screen, opposite the survivor biography.";

                worldPosition = new Vector2(0.29f, 0.51f);
                size = new Vector2(0.58f, 1.06f);
                dockPosition = MessageDockPositions.Right;
            }
        }

        /// <summary>
        /// Points at the survivors heading to a newly chosen location and queues a second page
        /// about configuring missions.
        /// </summary>
        public class MissionSelectTutorial : Tutorial
        {
            public override void PreTutorialActivation()
            {
                QueueTutorial<MissionSelectTutorialExtra>();
            }

            public override void ConfigureTutorial(out string title, out string text, out Vector3 worldPosition, out Vector2 size,
                                                   out MessageDockPositions dockPosition)
            {
                title = "Missions (1/2)";
                text = "The survivors placed on this location will start moving towards it. Once they arrive, they will either investigate or breach the location.\n\n" +
                       "Investigating (binoculars icon) is low risk and allows survivors to gather information about the location, such as layout and zombie numbers.\n\n" +
                       "Breaching (axe icon) is high risk, but gaining entry successfully will allow survivors to search the location or fortify it.";

                // Picks the selected mission with the most assigned survivors; if there is none
                // the message is centred with no highlight.
                var mission = MissionSelectTooltip.SelectedMissions.OrderByDescending(x => x.Assigned.Count).FirstOrDefault(true);
                if (mission != null)
                {
                    // Only map tokens whose world data is assigned to that mission count towards
                    // the highlight centre.
                    var entities =
                        GameEntityManager.GetEntitiesOfType<AgentTokenGameEntity>().
                            Where(x => x.UserInterface is AgentTokenWorldControl && mission.Assigned.Contains(x.WorldData)).ToList(true);

                    var position = Vector3.zero;
                    foreach (var item in entities)
                    {
                        position += item.transform.position;
                    }
                    // Averages the matching token positions, which needs at least one assigned
                    // token on the map; the result is projected through the world camera because
                    // TransformWorldAndSizeValues keeps its default of true.
                    position /= entities.Count;
                    worldPosition = position;
                }
                else
                {
                    // A zero position sends the message to the centre path in
                    // ShowTutorialMessageInternal and in the queued swap.
                    worldPosition = Vector3.zero;
                }

                size = new Vector2(0.16f, 0.22f);
                dockPosition = MessageDockPositions.Top;
            }
        }

        /// <summary>
        /// Second mission page, queued by MissionSelectTutorial and computing its region the same
        /// way.
        /// </summary>
        public class MissionSelectTutorialExtra : Tutorial
        {
            /// <summary>
            /// Keeps the highlight from fading during the swap from part one; the swap callback
            /// still writes this step's own region rectangle to the material.
            /// </summary>
            public override bool ForcePreviousRegionUse { get { return true; } }

            public override void ConfigureTutorial(out string title, out string text, out Vector3 worldPosition, out Vector2 size,
                                                   out MessageDockPositions dockPosition)
            {
                title = "Missions (2/2)";
                text = "If you want to move items between locations, or change other advanced mission options, click the Configure button (cog icon) instead.\n\n" +
                       "You can also configure a mission by clicking its tab along the left side of the location clipboard.\n\n" +
                       "The more difficult scenarios require you to move items around, <b>so don't forget about this!</b>";

                // Same mission choice and averaging as part one, so both pages normally resolve to
                // the same region.
                var mission = MissionSelectTooltip.SelectedMissions.OrderByDescending(x => x.Assigned.Count).FirstOrDefault(true);
                if (mission != null)
                {
                    var entities =
                        GameEntityManager.GetEntitiesOfType<AgentTokenGameEntity>().
                            Where(x => x.UserInterface is AgentTokenWorldControl && mission.Assigned.Contains(x.WorldData)).ToList(true);

                    var position = Vector3.zero;
                    foreach (var item in entities)
                    {
                        position += item.transform.position;
                    }
                    position /= entities.Count;
                    worldPosition = position;
                }
                else
                {
                    worldPosition = Vector3.zero;
                }

                size = new Vector2(0.16f, 0.22f);
                dockPosition = MessageDockPositions.Top;
            }
        }

        /// <summary>
        /// Points at the mission tab control and queues the second tab page.
        /// </summary>
        public class MissionTabsTutorial0 : Tutorial
        {
            public override void ConfigureTutorial(out string title, out string text, out Vector3 worldPosition, out Vector2 size,
                                                   out MessageDockPositions dockPosition)
            {
                title = "Missions - quick tabs (1/2)";
                text = "Queued missions will be shown as tabs down the left-hand side of the location clipboard.\n\n" +
                       "You can quickly change the type of mission by clicking the breach/investigate icons (axe and binoculars respectively).\n\n" +
                       "Left-click the X symbol to cancel the mission, or the cog symbol to open the mission planner.";

                // Uses the world position of the MissionTabWorldControl that is found, projected
                // to the viewport because TransformWorldAndSizeValues is true for this step.
                worldPosition = MonoBehaviourBase.FindComponentInRootOfType<MissionTabWorldControl>().transform.position;
                size = new Vector2(0.1f, 0.15f);
                dockPosition = MessageDockPositions.Bottom;
            }

            public override void PreTutorialActivation()
            {
                QueueTutorial<MissionTabsTutorial1>();
            }
        }

        public class MissionTabsTutorial1 : Tutorial
        {
            public override void ConfigureTutorial(out string title, out string text, out Vector3 worldPosition, out Vector2 size,
                                                   out MessageDockPositions dockPosition)
            {
                title = "Missions - quick tabs (2/2)";
                text = "The mission planner allows you to change the mission type, equip your survivors and determine what other items they will take with them and assign breaching rooms.\n\n" +
                       "Mission tabs will also show warnings when your survivors have no ammunition for their weapons or are overburdened, affecting their travel speed.";

                worldPosition = MonoBehaviourBase.FindComponentInRootOfType<MissionTabWorldControl>().transform.position;
                size = new Vector2(0.1f, 0.15f);
                dockPosition = MessageDockPositions.Bottom;
            }

            /// <summary>
            /// Held until the overlay has fully closed, because this queued step's post hook runs
            /// while the message is still visible.
            /// </summary>
            public override void PostTutorialActivation()
            {
                Events.ScheduleActionWhen(() => TriggerTutorial<WatchTutorial>(), () => !IsTutorialMessageVisible);
            }
        }

        /// <summary>
        /// Order detail view, given as a fixed viewport region over the clipboard; part two is
        /// queued.
        /// </summary>
        public class OrderDetailTutorial0 : Tutorial
        {
            public override bool TransformWorldAndSizeValues { get { return false; } }

            public override void ConfigureTutorial(out string title, out string text, out Vector3 worldPosition, out Vector2 size,
                                                   out MessageDockPositions dockPosition)
            {
                title = "Orders (1/2)";
                text = "The order detail view allows you to assign and unassign survivors from orders such as barricading, searching and spotting. Most orders have options you can configure, such as what type of item to search for or which direction to spot in.\n\n" +
                       "You don't have to configure each order, however, it can be useful sometimes to give survivors specific instructions to maximise their odds of survival.\n\n" +
                       "To assign or unassign a survivor, left-click on the assignment box containing their name and skill rating, or use the 'None' and 'All' buttons to add and remove all survivors at the location.";

                worldPosition = new Vector2(0.78f, 0.49f);
                size = new Vector2(0.33f, 0.41f);
                dockPosition = MessageDockPositions.Right;
            }

            public override void PreTutorialActivation()
            {
                QueueTutorial<OrderDetailTutorial1>();
            }
        }

        public class OrderDetailTutorial1 : Tutorial
        {
            public override bool TransformWorldAndSizeValues { get { return false; } }

            public override void ConfigureTutorial(out string title, out string text, out Vector3 worldPosition, out Vector2 size,
                                                   out MessageDockPositions dockPosition)
            {
                title = "Orders (2/2)";
                text = "Keep an eye on the relationship icon, which will appear in the top right corner of the highlighted area when you have two or more survivors assigned.\n\n" +
                       "Survivors working on the same order who don't get along will perform worse than those that do.\n\n" +
                       "Once you're done assign orders, you can left-click the watch or press tab to advance time one hour. Any results will be reported in the diary and shown to you automatically.";

                // Narrower region near the top of the order panel, where the relationship icon
                // appears.
                worldPosition = new Vector2(0.791f, 0.63f);
                size = new Vector2(0.3f, 0.12f);
                dockPosition = MessageDockPositions.Right;
            }
        }

        /// <summary>
        /// Shelf view in three parts; the calendar and envelope pages are queued in display order.
        /// </summary>
        public class ShelfTutorial0 : Tutorial
        {
            public override bool TransformWorldAndSizeValues { get { return false; } }

            public override void ConfigureTutorial(out string title, out string text, out Vector3 worldPosition, out Vector2 size,
                                                   out MessageDockPositions dockPosition)
            {
                title = "Shelf (1/3)";
                text = "The shelf view provides access to the calendar, as well as critical items and notes your survivors have collected so far.\n\n" +
                       "Undiscovered items will appear grey and translucent, while discovered items will be coloured and solid. At any point in time, you can hover the cursor over an item for a brief description of its purpose.";

                worldPosition = new Vector2(0.5f, 0.6f);
                size = new Vector2(0.9f, 0.425f);
                dockPosition = MessageDockPositions.Top;
            }

            public override void PreTutorialActivation()
            {
                QueueTutorial<ShelfTutorial1>();
                QueueTutorial<ShelfTutorial2>();
            }
        }

        public class ShelfTutorial1 : Tutorial
        {
            public override bool TransformWorldAndSizeValues { get { return false; } }

            public override void ConfigureTutorial(out string title, out string text, out Vector3 worldPosition, out Vector2 size,
                                                   out MessageDockPositions dockPosition)
            {
                title = "Shelf (2/3)";
                text = "The calendar allows you to keep track of the current day. It will also sometimes contain information regarding important dates.";

                worldPosition = new Vector2(0.22f, 0.57f);
                size = new Vector2(0.2f, 0.3f);
                dockPosition = MessageDockPositions.Right;
            }
        }

        public class ShelfTutorial2 : Tutorial
        {
            public override bool TransformWorldAndSizeValues { get { return false; } }

            public override void ConfigureTutorial(out string title, out string text, out Vector3 worldPosition, out Vector2 size,
                                                   out MessageDockPositions dockPosition)
            {
                title = "Shelf (3/3)";
                text = "The envelope shows the number of currently unread notes (if any) and allows you to view all notes your survivors have found. To view these notes, simply left-click the envelope.\n\n" +
                       "Notes are sometimes updated. If this happens, they will show as unread, so be sure to periodically check the envelope.";

                worldPosition = new Vector2(0.765f, 0.5f);
                size = new Vector2(0.2f, 0.2f);
                dockPosition = MessageDockPositions.Left;
            }
        }

        /// <summary>
        /// Centred introduction to the mission planner; the other four pages are queued so each
        /// click advances one page.
        /// </summary>
        public class MissionPlannerTutorial0 : Tutorial
        {
            public override void ConfigureTutorial(out string title, out string text, out Vector3 worldPosition, out Vector2 size,
                                                   out MessageDockPositions dockPosition)
            {
                title = "Mission planner (1/5)";
                text = "The mission planner allows you greater control over how survivors investigate and breach locations, including equipping weapons and protection gear, setting cargo and assigning breach rooms.";

                // Zero position and size give a centred message with no highlight, the same as the
                // other centred steps.
                worldPosition = Vector2.zero;
                size = Vector2.zero;
                dockPosition = MessageDockPositions.Centre;
            }

            /// <summary>
            /// Display order on successive clicks is 1, 2, 3, then 4.
            /// </summary>
            public override void PreTutorialActivation()
            {
                QueueTutorial<MissionPlannerTutorial1>();
                QueueTutorial<MissionPlannerTutorial2>();
                QueueTutorial<MissionPlannerTutorial3>();
                QueueTutorial<MissionPlannerTutorial4>();
            }
        }

        public class MissionPlannerTutorial1 : Tutorial
        {
            public override bool TransformWorldAndSizeValues { get { return false; } }

            public override void ConfigureTutorial(out string title, out string text, out Vector3 worldPosition, out Vector2 size,
                                                   out MessageDockPositions dockPosition)
            {
                title = "Mission planner (2/5)";
                text = "Much like orders, you can directly assign and unassign survivors from missions by left-clicking their assignment box.\n\n" +
                       "You can also equip weapons and protection gear and see how well the currently assigned survivors get along via the relationship icon.";

                worldPosition = new Vector2(0.29f, 0.35f);
                size = new Vector2(0.32f, 0.55f);
                dockPosition = MessageDockPositions.Right;
            }
        }

        public class MissionPlannerTutorial2 : Tutorial
        {
            public override bool TransformWorldAndSizeValues { get { return false; } }

            public override void ConfigureTutorial(out string title, out string text, out Vector3 worldPosition, out Vector2 size,
                                                   out MessageDockPositions dockPosition)
            {
                title = "Mission planner (3/5)";
                text = "The supplies list is divided into two columns. The left side shows what items are currently at the location, while the right side shows what items the survivors will take with them to the new location.\n\n" +
                       "This includes ammunition for ranged weapons and tools that can help with investigating (for example, binoculars) or breaching (sledgehammer).\n\n" +
                       "To move an item between the location and the mission cargo (or back), left-click it. To move a stack of items, right-click the item to bring up a slider to split it.\n\n" +
                       "You can also move entire stacks of items by middle-clicking or shift-clicking the stack, or whole categories of items by middle-clicking or shift-clicking the category title.";

                worldPosition = new Vector2(0.68f, 0.35f);
                size = new Vector2(0.45f, 0.55f);
                dockPosition = MessageDockPositions.Left;
            }
        }

        public class MissionPlannerTutorial3 : Tutorial
        {
            public override bool TransformWorldAndSizeValues { get { return false; } }

            public override void ConfigureTutorial(out string title, out string text, out Vector3 worldPosition, out Vector2 size,
                                                   out MessageDockPositions dockPosition)
            {
                title = "Mission planner (4/5)";
                text = "The map allows you to set the risk level of the mission and determine the investigation direction or breaching rooms.\n\n" +
                       "The risk level will force survivors to take more or less risks when performing the mission. For example, a low risk breach means survivors will likely retreat if there's a chance someone will die or be injured.\n\n" +
                       "You can also expand the map by clicking the area above the risk setting. Here, you can set the investigation direction to get more information about the rooms on that particular side, or assign breaching rooms, to maximise the chances of your survivors entering the location.\n\n" +
                       "The fewer zombies in a breach room, the easier it will be for your survivors to make their initial entry, improving their odds of clearing the entire location.";

                worldPosition = new Vector2(0.8f, 0.82f);
                size = new Vector2(0.55f, 0.37f);
                dockPosition = MessageDockPositions.Bottom;
            }
        }

        /// <summary>
        /// Last planner page; its pre hook flashes the mission-type controls registered through
        /// RegisterBioControl and RegisterCrowbarControl.
        /// </summary>
        public class MissionPlannerTutorial4 : Tutorial
        {
            public override bool TransformWorldAndSizeValues { get { return false; } }

            /// <summary>
            /// From the queue this runs inside the swap callback, after the old box has faded out;
            /// with no selected mission nothing flashes.
            /// </summary>
            public override void PreTutorialActivation()
            {
                var mission = MissionPlanningWorldControl.SelectedMission;
                if (mission == null)
                {
                    return;
                }

                // For a breach mission the crowbar controls flash first and the binocular controls
                // follow; for any other mission the order is reversed, matching the text that the
                // current type is on the left.
                if (mission.Template.Flag == OrderTemplate.Flags.BREACH)
                {
                    foreach (var control in Instance.crowbarControls)
                    {
                        if (control.gameObject.activeSelf)
                            control.Flash(0.6f, 1f, 2);
                    }

                    // The second flash is scheduled 2.1 seconds later and skipped if the overlay
                    // has been closed by then.
                    Events.ScheduleActionAfterSeconds(() =>
                                                      {
                                                          if (!IsTutorialMessageVisible)
                                                          {
                                                              return;
                                                          }
                                                          foreach (var control in Instance.binoControls)
                                                          {
                                                              if (control.gameObject.activeSelf)
                                                                  control.Flash(0.6f, 1f, 2);
                                                          }
                                                      }, 2.1f);
                }
                else
                {
                    // Non-breach missions start with the binocular controls.
                    foreach (var control in Instance.binoControls)
                    {
                        if (control.gameObject.activeSelf)
                            control.Flash(0.6f, 1f, 2);
                    }

                    Events.ScheduleActionAfterSeconds(() =>
                                                      {
                                                          if (!IsTutorialMessageVisible)
                                                          {
                                                              return;
                                                          }
                                                          foreach (var control in Instance.crowbarControls)
                                                          {
                                                              if (control.gameObject.activeSelf)
                                                                  control.Flash(0.6f, 1f, 2);
                                                          }
                                                      }, 2.1f);
                }
            }

            public override void ConfigureTutorial(out string title, out string text, out Vector3 worldPosition, out Vector2 size,
                                                   out MessageDockPositions dockPosition)
            {
                title = "Mission planner (5/5)";
                text = "You can change the type of mission by clicking on the binoculars (investigate) or crowbar (breach) at the top of the mission planner.\n\n" +
                       "The object representing the current mission type is on the left, while the alternate type is on the right.";

                worldPosition = new Vector2(0.27f, 0.76f);
                size = new Vector2(0.55f, 0.52f);
                dockPosition = MessageDockPositions.Bottom;
            }
        }

        /// <summary>
        /// Centred warning about skipping the tutorial scenario; its post hook sets the played flag
        /// so it is recorded.
        /// </summary>
        public class TutorialScenarioWarning : Tutorial
        {
            public override void ConfigureTutorial(out string title, out string text, out Vector3 worldPosition, out Vector2 size,
                                                   out MessageDockPositions dockPosition)
            {
                title = "Tutorial warning";
                text = "It appears you haven't played the tutorial scenario, Safe as Houses.\n\n" +
                       "This scenario explains many of the gameplay systems and mechanics of Zafehouse Diaries 2.\n\n" +
                       "If this is your first time playing the game, it is highly recommended you play Safe as Houses before trying another scenario.";

                worldPosition = Vector3.zero;
                size = Vector2.zero;
                dockPosition = MessageDockPositions.Centre;
            }

            /// <summary>
            /// Sets HasPlayedTutorial and saves; this only runs after the overlay has closed, since
            /// the step is not queued.
            /// </summary>
            public override void PostTutorialActivation()
            {
                MarkTutorialAsPlayed();
            }
        }

        /// <summary>
        /// Centred note about an endless scenario; dismissing it records that it has been seen.
        /// </summary>
        public class NightLifeScenarioWarning : Tutorial
        {
            public override void ConfigureTutorial(out string title, out string text, out Vector3 worldPosition, out Vector2 size,
                                                   out MessageDockPositions dockPosition)
            {
                title = "About endless scenarios";
                text = "Night Life is an endless scenario! There is no win condition and the game will only end once all survivors are lost.\n\n" +
                       "However, you can still receive a completion star by doing the following: <#eee6aa>Last 7 days without a survivor dying</color>.\n\n" +
                       "Once you achieve this goal, you can continue playing or abandon the scenario. In either case, you will still receive the star.";

                worldPosition = Vector3.zero;
                size = Vector2.zero;
                dockPosition = MessageDockPositions.Centre;
            }

            /// <summary>
            /// Persists ShowedNightLifeInfo through SaveTutorialData.
            /// </summary>
            public override void PostTutorialActivation()
            {
                MarkNightLifeInfoSeen();
            }
        }

        /// <summary>
        /// Same message pattern for the other endless scenario, recorded in its own flag.
        /// </summary>
        public class NoSurvivorsScenarioWarning : Tutorial
        {
            public override void ConfigureTutorial(out string title, out string text, out Vector3 worldPosition, out Vector2 size,
                                                   out MessageDockPositions dockPosition)
            {
                title = "About endless scenarios";
                text = "No Survivors is an endless scenario! There is no win condition and the game will only end once all survivors are lost.\n\n" +
                       "However, you can still receive a completion star by doing the following: <#eee6aa>Last 7 days without a survivor dying</color>.\n\n" +
                       "Once you achieve this goal, you can continue playing or abandon the scenario. In either case, you will still receive the star.";

                worldPosition = Vector3.zero;
                size = Vector2.zero;
                dockPosition = MessageDockPositions.Centre;
            }

            /// <summary>
            /// Persists ShowedNoSurvivorsInfo through SaveTutorialData.
            /// </summary>
            public override void PostTutorialActivation()
            {
                MarkNoSurvivorsInfoSeen();
            }
        }

        /// <summary>
        /// Centred notice with no hooks, so nothing is recorded beyond the completed-name entry
        /// when it is triggered without forceLock.
        /// </summary>
        public class WinStarTutorial : Tutorial
        {
            public override void ConfigureTutorial(out string title, out string text, out Vector3 worldPosition, out Vector2 size,
                                                   out MessageDockPositions dockPosition)
            {
                title = "Completion star - awarded!";
                text = "Congratulations! You've managed to survive 7 days without losing a survivor in an endless scenario.\n\n" +
                       "You have been awarded a completion star for your efforts.\n\n" +
                       "You can continue playing or abandon the game. In either case, you will still receive the star.";

                worldPosition = Vector3.zero;
                size = Vector2.zero;
                dockPosition = MessageDockPositions.Centre;
            }
        }

        /// <summary>
        /// Centred notice with no hooks, the failure counterpart to WinStarTutorial.
        /// </summary>
        public class NoStarTutorial : Tutorial
        {
            public override void ConfigureTutorial(out string title, out string text, out Vector3 worldPosition, out Vector2 size,
                                                   out MessageDockPositions dockPosition)
            {
                title = "Completion star - failed!";
                text = "You have lost a survivor before the 7-day mark, which means you are no longer eligible for a completion star for this scenario.\n\n" +
                       "You may continue playing, however, you won't receive a star when you lose or abandon the game.";

                worldPosition = Vector3.zero;
                size = Vector2.zero;
                dockPosition = MessageDockPositions.Centre;
            }
        }

        /// <summary>
        /// Map region in viewport fractions with the box docked to its right.
        /// </summary>
        public class MapAnnotationTutorial : Tutorial
        {
            public override bool TransformWorldAndSizeValues { get { return false; } }

            public override void ConfigureTutorial(out string title, out string text, out Vector3 worldPosition, out Vector2 size,
                                                   out MessageDockPositions dockPosition)
            {
                title = "Map annotations";
                text = "It can sometimes be useful to mark or otherwise annotate locations, perhaps to remind you that they're secure, or contain a cache of supplies.\n\n" +
                       "To annotate a location, right-click its icon on the map. A context menu will appear, allowing you to write (or edit) a short note, or leave a mark such as a circle or cross.\n\n" +
                       "This menu will let you clear marks and notes as well, if for whatever reason they stop being useful.";

                worldPosition = new Vector2(0.335f, 0.55f);
                size = new Vector2(0.52f, 0.78f);
                dockPosition = MessageDockPositions.Right;
            }
        }

        /// <summary>
        /// Shares the clipboard orders region; SurvivorPhotosTutorial1 triggers it after the photo
        /// pages close.
        /// </summary>
        public class AssignOrderTutorial : Tutorial
        {
            public override bool TransformWorldAndSizeValues { get { return false; } }

            public override void ConfigureTutorial(out string title, out string text, out Vector3 worldPosition, out Vector2 size,
                                                   out MessageDockPositions dockPosition)
            {
                title = "Assigning orders";
                text = "Once you've checked on your survivors after a successful breach, it's time to give them something productive to do.\n\n" +
                       "Orders aren't carried out immediately; like breaching or investigating, you'll need to advance time via the watch to see results.\n\n" +
                       "More supplies are always useful, so left-click the Search order (the magnifying glass icon) and get a few survivors looking around.";

                worldPosition = new Vector2(0.78f, 0.49f);
                size = new Vector2(0.33f, 0.41f);
                dockPosition = MessageDockPositions.Right;
            }
        }

        /// <summary>
        /// Centred message with no highlight and no follow-up.
        /// </summary>
        public class GoAndFortifyTutorial : Tutorial
        {
            public override void ConfigureTutorial(out string title, out string text, out Vector3 worldPosition, out Vector2 size,
                                                   out MessageDockPositions dockPosition)
            {
                title = "Doing well... so far";
                text = "Now that you have the flare gun, you'll want to get back to the rescue location and fortify it. It should be annotated on the map by a circle.\n\n" +
                       "Once you arrive, get your survivors onto the Barricade order (wooden fence icon) and keep them there until the location is fortified!\n\n" +
                       "Remember, you can see how barricaded a location is via the status bar on the location summary card at the top of the clipboard.";

                worldPosition = Vector3.zero;
                size = Vector2.zero;
                dockPosition = MessageDockPositions.Centre;
            }
        }

        /// <summary>
        /// Highlights the orders area of the clipboard, the same region as AssignOrderTutorial.
        /// </summary>
        public class GoAndWinGameTutorial : Tutorial
        {
            public override bool TransformWorldAndSizeValues { get { return false; } }

            public override void ConfigureTutorial(out string title, out string text, out Vector3 worldPosition, out Vector2 size, out MessageDockPositions dockPosition)
            {
                title = "Almost there!";
                text = "With the rescue location fortified and flare gun in hand, you can now signal for help and leave the town. This will complete the tutorial scenario.\n\n" +
                       "To leave, left-click the Exit Town order (the map with an arrow icon). All survivors at the location will be automatically assigned.\n\n" +
                       "Then all you have to do is end the turn by clicking the watch!";

                worldPosition = new Vector2(0.78f, 0.49f);
                size = new Vector2(0.33f, 0.41f);
                dockPosition = MessageDockPositions.Right;
            }
        }

        #endregion

        /// <summary>
        /// Filled by the component cache attribute rather than the inspector; plays the
        /// notification sound when a tutorial run starts.
        /// </summary>
        [MonoBehaviourBase.CacheComponent]
        private SoundEmitter sfxEmitter = null;

        [SerializeField]
        private Camera worldCam = null;

        [SerializeField]
        private Camera uiCam = null;

        [SerializeField] private Canvas tutorialCanvas = null;

        [SerializeField]
        private Material tutorialBackgroundMaterial = null;

        [SerializeField]
        private CanvasGroup tutorialBackground = null;

        [SerializeField]
        private CanvasGroup tutorialMessageBox = null;

        [SerializeField]
        private TextMeshProUGUI messageTitle = null;

        [SerializeField]
        private TextMeshProUGUI messageText = null;

        /// <summary>
        /// Padding added to the measured text width in Configure; the result is still capped at
        /// maxWidth.
        /// </summary>
        [SerializeField]
        private float minWidth = 0;

        /// <summary>
        /// Padding added to the measured body text height in Configure.
        /// </summary>
        [SerializeField]
        private float minHeight = 0;

        /// <summary>
        /// Captured from the message box's own width the first time Configure runs and reused as
        /// the upper bound afterwards.
        /// </summary>
        private float maxWidth = 0;

        /// <summary>
        /// True from the moment a message is shown until the final fade-out completes; it stays
        /// true across queued swaps, and TutorialRunner and the scheduled triggers poll it.
        /// </summary>
        public static bool IsTutorialMessageVisible { get; private set; }

        /// <summary>
        /// Persisted flag, set by MarkTutorialAsPlayed.
        /// </summary>
        public static bool HasPlayedTutorial { get; private set; }

        /// <summary>
        /// Persisted; starts as Unset in Start and is replaced by the saved value when the startup
        /// state ends.
        /// </summary>
        public static TutorialEnableStates IsTutorialEnabled { get; private set; }

        public static bool ShowedNightLifeInfo { get; private set; }

        public static bool ShowedNoSurvivorsInfo { get; private set; }

        /// <summary>
        /// Non-null while a fade or swap is running; Update and HideTutorialMessageInternal ignore
        /// clicks until its completion callback sets it back to null.
        /// </summary>
        private Sequence tooltipTween;
        /// <summary>
        /// Ordinal set of short type names already triggered or queued; Add returning false is what
        /// blocks a repeat, and it is not part of the saved wrapper.
        /// </summary>
        private HashSet<string> completedTutorials = new HashSet<string>(StringComparer.Ordinal);
        /// <summary>
        /// Controls flashed by MissionPlannerTutorial4; the list has no duplicate check, so a
        /// control registered twice is flashed twice.
        /// </summary>
        private List<WorldControl> crowbarControls = new List<WorldControl>();
        private List<WorldControl> binoControls = new List<WorldControl>();

        /// <summary>
        /// Tutorials waiting to be swapped in when the current message is dismissed; nothing reads
        /// it until a click reaches HideTutorialMessageInternal.
        /// </summary>
        private Queue<Tutorial> tutorialQueue = new Queue<Tutorial>();
        /// <summary>
        /// Scenario labels in which non-forced tutorials may run; Start adds only the tutorial
        /// scenario, so non-forced calls do nothing in any other scenario.
        /// </summary>
        private HashSet<ScenarioTemplate.Labels> tutorialEnabledScenarios = new HashSet<ScenarioTemplate.Labels>(EnumComparer<ScenarioTemplate.Labels>.Comparer);

        /// <summary>
        /// Registers the first scenario label and hooks game-state changes; saved settings are read
        /// later, when the startup state ends.
        /// </summary>
        private void Start()
        {
            // First mission
            tutorialEnabledScenarios.Add(ScenarioTemplate.Labels.SAFE_AS_HOUSES);

            // Reset before anything is loaded, so until then tutorials are allowed rather than
            // blocked.
            IsTutorialEnabled = TutorialEnableStates.Unset;
            GameStateManager.OnGameStateDeactivation += GameStateManager_OnGameStateDeactivation;
        }

        /// <summary>
        /// Runs for every deactivated state but acts only when the startup state ends: it loads the
        /// saved flags, then clears the shown-name set and saves again.
        /// </summary>
        private void GameStateManager_OnGameStateDeactivation(GameState gameState)
        {
            if (gameState is StartupGameState)
            {
                LoadTutorialData();
                ResetAllTutorials();
            }
        }

        /// <summary>
        /// Dismisses the visible message on a left or right mouse press.
        /// </summary>
        private void Update()
        {
            if (!IsTutorialMessageVisible)
            {
                return;
            }

            if (Input.GetMouseButtonDown((int)UnityInput.Mouse.MouseButtons.LeftButton) ||
                Input.GetMouseButtonDown((int)UnityInput.Mouse.MouseButtons.RightButton))
            {
                // A press during any fade or queued swap is ignored rather than buffered, so the
                // player has to click again once the tween has finished.
                if (tooltipTween != null)
                {
                    return;
                }
                // Presses while a screen transition runs are ignored as well.
                if (TransitionManager.AreTransitionsRunning)
                {
                    return;
                }
                HideTutorialMessageInternal();
            }
        }

        #region Registering tutorial components

        /// <summary>
        /// Called by the binocular controls; entries are added to binoControls.
        /// </summary>
        public static void RegisterBioControl(WorldControl control)
        {
            Instance.binoControls.Add(control);
        }

        public static void RegisterCrowbarControl(WorldControl control)
        {
            Instance.crowbarControls.Add(control);
        }

        #endregion

        #region Resetting tutorials

        /// <summary>
        /// Clears every shown-name entry so each tutorial can be triggered again, then saves the
        /// flags.
        /// </summary>
        public static void ResetAllTutorials()
        {
            Instance.completedTutorials.Clear();
            Instance.SaveTutorialData();
        }

        /// <summary>
        /// Clears one tutorial's entry by its short type name, allowing that tutorial to show
        /// again.
        /// </summary>
        public static void ResetTutorial<TTutorial>() where TTutorial : Tutorial
        {
            Instance.completedTutorials.Remove(Tutorial.GetTutorialName<TTutorial>());
            Instance.SaveTutorialData();
        }

        #endregion

        /// <summary>
        /// Coroutine started by TriggerTutorial that drives one tutorial from its pre hook to its
        /// post hook.
        /// </summary>
        private System.Collections.IEnumerator TutorialRunner(Tutorial tutorial)
        {
            // Runs before the message is shown, so any tutorials it queues are waiting when the
            // first click arrives.
            tutorial.PreTutorialActivation();

            // The message is configured and shown one frame after the pre hook.
            yield return null;

            sfxEmitter.PlayAttachedSound("TutorialNotification", 0f, 0.75f, worldCam.transform);

            string title, text;
            Vector3 v;
            Vector2 s;
            MessageDockPositions p;
            // Reads the step's content after the pre hook, the reverse of the order used for
            // queued steps.
            tutorial.ConfigureTutorial(out title, out text, out v, out s, out p);

            // If another message is already visible, ShowTutorialMessageInternal returns without
            // showing this one, and the loop below waits on the message that is up.
            ShowTutorialMessage(v, s, title, text, p, tutorial.TransformWorldAndSizeValues);

            // One wait object is reused, so the visibility check repeats every 0.05 seconds
            // without allocating.
            var wfs = new WaitForSeconds(0.05f);

            // Stays true through every queued swap, so this loop ends only after the last queued
            // step is dismissed and the fade-out has finished.
            while (IsTutorialMessageVisible)
            {
                yield return wfs;
            }

            // Runs after the overlay has closed, so a post hook here can trigger the next tutorial
            // directly.
            tutorial.PostTutorialActivation();
        }

        /// <summary>
        /// Queues a tutorial to be run when another one is no longer being shown.
        /// </summary>
        /// <typeparam name="TTutorial">The type of tutorial to configure to show.</typeparam>
        public static void QueueTutorial<TTutorial>() where TTutorial : Tutorial, new()
        {
            // Applies the same gates as a non-forced TriggerTutorial; a call that fails any gate
            // is dropped rather than deferred.
            if (IsTutorialEnabled == TutorialEnableStates.Disabled)
            {
                return;
            }

            // Without a loaded domain there is no active scenario to check.
            if (!DomainGameEntity.IsDomainLoaded)
            {
                return;
            }

            // Only scenarios listed in tutorialEnabledScenarios accept queued tutorials.
            if (!Instance.tutorialEnabledScenarios.Contains(DomainGameEntity.CurrentModel.ActiveSector.Scenario.GetTemplate().Label))
            {
                return;
            }

            // The name is recorded when the step is queued, so it counts as shown even if the
            // queue is never drained.
            if (!Instance.completedTutorials.Add(Tutorial.GetTutorialName<TTutorial>()))
            {
                return;
            }

            var tutorial = new TTutorial();
            // Waits in the queue until HideTutorialMessageInternal dequeues it on a click.
            Instance.tutorialQueue.Enqueue(tutorial);
        }

        /// <summary>
        /// Configures and shows a tutorial with the information on its belonging tutorial class.
        /// </summary>
        /// <typeparam name="TTutorial">The type of tutorial to configure to show when triggered.</typeparam>
        /// <param name="force">Optional boolean value to ignore <see cref="IsTutorialEnabled"/> status.</param>
        public static void TriggerTutorial<TTutorial>(bool forceLock = false) where TTutorial : Tutorial, new()
        {
            // forceLock skips every gate, including scenario, domain and completed checks. A forced
            // tutorial is not added to completedTutorials and can show again.
            if (!forceLock)
            {
                if (IsTutorialEnabled == TutorialEnableStates.Disabled)
                {
                    return;
                }
                if (!DomainGameEntity.IsDomainLoaded)
                {
                    return;
                }
                if (!Instance.tutorialEnabledScenarios.Contains(DomainGameEntity.CurrentModel.ActiveSector.Scenario.GetTemplate().Label))
                {
                    return;
                }
                if (!Instance.completedTutorials.Add(Tutorial.GetTutorialName<TTutorial>()))
                {
                    return;
                }
            }

            // Called with 0.5 seconds each time a tutorial starts.
            UserInterfaceManager.DelayKeyOverrideProcessing(0.5f);
            var tutorial = new TTutorial();
            Debug.Log("[TUTORIAL] Triggered tutorial named '" + Tutorial.GetTutorialName<TTutorial>() + "'.");
            // The coroutine runs on the singleton, so it stops if that object is disabled or
            // destroyed.
            Instance.StartCoroutine(Instance.TutorialRunner(tutorial));
            // Saves the four flags on every trigger; the shown-name set is not part of what is
            // written.
            Instance.SaveTutorialData();
        }

        /// <summary>
        /// Restores the persisted flags from the "CompletedTutorials" entry of the user game-state
        /// data.
        /// </summary>
        private void LoadTutorialData()
        {
            var data = DomainGameEntity.GetUserGameStateData("CompletedTutorials");
            // With no saved entry, the flags keep their current values, so IsTutorialEnabled stays
            // Unset on a first run.
            if (string.IsNullOrEmpty(data))
            {
                return;
            }
            try
            {
                // The four flags are copied only after deserialisation succeeds, so they are never
                // partly updated from a bad entry.
                var dw = JSONFormatter.Deserialise<TutorialDataWrapper>(data);
                HasPlayedTutorial = dw.PlayedTutorial;
                IsTutorialEnabled = dw.TutorialEnabled;
                ShowedNoSurvivorsInfo = dw.ShowedNoSurvivorsInfo;
                ShowedNightLifeInfo = dw.ShowedNightLifeInfo;
            }
            catch
            {
                // On failure the flags keep whatever values they had before, and the warning is
                // logged.
                Debug.LogAlways("[TUTORIAL] Tutorial data could not be deserialised. Tutorials will be reset.", Debug.MessageTypes.Warning);
            }
        }

        /// <summary>
        /// Serialises the flags into the user game-state entry and then writes out all user
        /// game-state data through DataManager.
        /// </summary>
        private void SaveTutorialData()
        {
            try
            {
                var dw = new TutorialDataWrapper(IsTutorialEnabled, HasPlayedTutorial, ShowedNightLifeInfo, ShowedNoSurvivorsInfo);
                // The entry is replaced in memory first, so the following write includes the new
                // JSON.
                DomainGameEntity.SetUserGameStateData("CompletedTutorials", JSONFormatter.Serialise(dw, true));

                // Any exception from serialising or writing is caught and logged as a warning, so
                // callers carry on.
                DataManager.Instance.SaveMiscUserData(DomainGameEntity.GetAllUserGameStateData(), true, true);
            }
            catch
            {
                Debug.LogAlways("[TUTORIAL] Tutorial data could not be serialised.", Debug.MessageTypes.Warning);
            }
        }

        /// <summary>
        /// Sizes the message box to its text: it widens to the maximum, measures, then shrinks to
        /// fit.
        /// </summary>
        private void Configure(string title, string text)
        {
            var rt = tutorialMessageBox.GetComponent<RectTransform>();
            // The first call records the box's designed width as the upper bound for all later
            // messages.
            if (maxWidth <= 0)
            {
                maxWidth = rt.rect.width;
            }
            // Resetting to the maximum width first makes the text wrap at the widest allowed box
            // before it is measured.
            rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, maxWidth);

            messageTitle.text = title;
            // Every body ends with the highlighted click prompt, which is measured with the rest
            // of the text.
            messageText.text = text + "\n\n<#eee6aa>Click to continue.</color>";
            messageTitle.ForceMeshUpdate();
            messageText.ForceMeshUpdate();
            var height = minHeight + messageText.bounds.size.y;
            // With maxWidth 600, minWidth 40, a title 300 wide and text 500 wide, the width is
            // min(600, 40 + 500) = 540; with text 580 wide it is capped at 600.
            var newWidth = Mathf.Min(maxWidth, minWidth + Mathf.Max(messageTitle.bounds.size.x, messageText.bounds.size.x));

            // When the width hits the cap, the box is already at maxWidth from the earlier reset,
            // and the text height is read again at that width.
            if (newWidth >= maxWidth)
            {
                messageText.ForceMeshUpdate();
                height = minHeight + messageText.bounds.size.y;
            }
            rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newWidth);
            rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        }

        /// <summary>
        /// Places the message box beside a highlight region given in 0-1 viewport fractions, clamps
        /// it inside the canvas and, on the first attempt, moves it to the opposite side when
        /// clamping moved it along its docking axis.
        /// </summary>
        public void PositionMessage(Vector2 pos, Vector2 highlightSize, MessageDockPositions dockPosition, bool isRetry = false)
        {
            var rt = tutorialMessageBox.GetComponent<RectTransform>();

            var screenRt = tutorialCanvas.GetComponent<RectTransform>().rect;

            // aP starts at the region centre and is pushed half the region size plus a 0.025
            // margin towards the docking side; Centre adds no offset.
            var aP = pos;
            const float q = 0.5f;

            const float xOff = 0.025f, yOff = 0.025f;
            // For Top with centre y 0.11 and height 0.25, the anchor rises to 0.11 + 0.125 + 0.025
            // = 0.26.
            switch (dockPosition)
            {
                case MessageDockPositions.Top:
                    aP.y += highlightSize.y * q + yOff;
                    break;
                case MessageDockPositions.Right:
                    aP.x += highlightSize.x * q + xOff;
                    break;
                case MessageDockPositions.Bottom:
                    aP.y -= highlightSize.y * q + yOff;
                    break;
                case MessageDockPositions.Left:
                    aP.x -= highlightSize.x * q + xOff;
                    break;
            }

            // Maps 0-1 fractions to canvas units around the centre; on a 1920 by 1080 canvas, x
            // 0.5 becomes 0 and y 0.26 becomes -540 + 0.26 * 1080 = -259.2.
            aP.x = Mathf.Lerp(-screenRt.width * 0.5f, screenRt.width * 0.5f, aP.x);
            aP.y = Mathf.Lerp(-screenRt.height * 0.5f, screenRt.height * 0.5f, aP.y);

            // The pivot sets which edge of the box touches the anchor point; every anchor is at
            // the canvas centre, so anchoredPosition is measured from the middle of the canvas.
            switch (dockPosition)
            {
                case MessageDockPositions.Centre:
                    rt.pivot = new Vector2(0.5f, 0.5f);
                    rt.anchorMin = new Vector2(0.5f, 0.5f);
                    rt.anchorMax = new Vector2(0.5f, 0.5f);
                    break;
                case MessageDockPositions.Top:
                    // A pivot y of -0.1 puts the box's bottom edge a tenth of its height above the
                    // point, and Bottom's 1.1 puts its top edge the same distance below; Left and
                    // Right use 1.05 and -0.05 to leave 5% of the width beside the point.
                    rt.pivot = new Vector2(0.5f, -0.1f);
                    rt.anchorMin = new Vector2(0.5f, 0.5f);
                    rt.anchorMax = new Vector2(0.5f, 0.5f);
                    break;
                case MessageDockPositions.Bottom:
                    rt.pivot = new Vector2(0.5f, 1.1f);
                    rt.anchorMin = new Vector2(0.5f, 0.5f);
                    rt.anchorMax = new Vector2(0.5f, 0.5f);
                    break;
                case MessageDockPositions.Left:
                    rt.pivot = new Vector2(1.05f, 0.5f);
                    rt.anchorMin = new Vector2(0.5f, 0.5f);
                    rt.anchorMax = new Vector2(0.5f, 0.5f);
                    break;
                case MessageDockPositions.Right:
                    rt.pivot = new Vector2(-0.05f, 0.5f);
                    rt.anchorMin = new Vector2(0.5f, 0.5f);
                    rt.anchorMax = new Vector2(0.5f, 0.5f);
                    break;
            }



            // The rect is read after the pivot is set, so its min and max are the box edges
            // measured from the new pivot.
            var itemRect = rt.rect;
            rt.anchoredPosition = aP;
            var itemRectLocalPosition = rt.localPosition;
            // Limits for the box's local position that keep its edges within the canvas rect,
            // treating both rects as sharing the canvas's local space.
            var minPos = (Vector3)(screenRt.min - itemRect.min);
            var maxPos = (Vector3)(screenRt.max - itemRect.max);

            // The unclamped position is kept so the code can tell whether clamping moved the box.
            var dirtyEstimatedLocalPosition = itemRectLocalPosition;
            itemRectLocalPosition.x = Mathf.Clamp(itemRectLocalPosition.x, minPos.x, maxPos.x);
            itemRectLocalPosition.y = Mathf.Clamp(itemRectLocalPosition.y, minPos.y, maxPos.y);

            // Only the first attempt may flip, and the recursive call passes isRetry as true, so
            // there is at most one retry; the retried position is clamped and applied whether or
            // not it fits.
            if (!isRetry)
            {
                var oldPos = dockPosition;
                // Top and Bottom flip only when clamping changed y, and Left and Right only when
                // it changed x; Centre never flips.
                if (dirtyEstimatedLocalPosition.y != itemRectLocalPosition.y && dockPosition == MessageDockPositions.Top)
                {
                    dockPosition = MessageDockPositions.Bottom;
                }
                else if (dirtyEstimatedLocalPosition.y != itemRectLocalPosition.y &&
                         dockPosition == MessageDockPositions.Bottom)
                {
                    dockPosition = MessageDockPositions.Top;
                }
                else if (dirtyEstimatedLocalPosition.x != itemRectLocalPosition.x &&
                         dockPosition == MessageDockPositions.Left)
                {
                    dockPosition = MessageDockPositions.Right;
                }
                else if (dirtyEstimatedLocalPosition.x != itemRectLocalPosition.x &&
                         dockPosition == MessageDockPositions.Right)
                {
                    dockPosition = MessageDockPositions.Left;
                }
                if (dockPosition != oldPos)
                {
                    // Recomputes from the original region with the opposite side, then returns so
                    // the clamped first attempt is not applied.
                    PositionMessage(pos, highlightSize, dockPosition, true);
                    return;
                }
            }

            // Applies the clamped position, which overrides the anchoredPosition set above.
            rt.localPosition = itemRectLocalPosition;
        }

        /// <summary>
        /// Shows a tutorial message in a custom-configured UI window.
        /// </summary>
        /// <param name="title">The title text for the tutorial message.</param>
        /// <param name="text">The body text for the tutorial message.</param>
        public static void ShowTutorialMessage(string title, string text)
        {
            // Shows a centred message with no highlight and skips every gate and the shown-name
            // set; like any show, it is ignored while another message is visible.
            Instance.ShowTutorialMessageInternal(Vector3.zero, Vector2.zero, title, text, MessageDockPositions.Centre, false);
        }

        /// <summary>
        /// Shows a tutorial message in a custom-configured UI window.
        /// </summary>
        /// <param name="worldPosition">The world-space point at which to highlight.</param>
        /// <param name="size">The size of the highlight area for the tutorial message.</param>
        /// <param name="title">The title text for the tutorial message.</param>
        /// <param name="text">The body text for the tutorial message.</param>
        /// <param name="dockPosition">The positioning relative to the highlighted position of the tutorial window.</param>
        /// <param name="transformValues">Determines if the supplied <paramref name="worldPosition"/> should be relative
        /// to the world camera and size transformation via the <see cref="Camera.WorldToViewportPoint"/> function. If
        /// <see langword="false"/>, neither <paramref name="worldPosition"/> nor <paramref name="size"/> will be
        /// transformed for the highlight position or size and it is expected that <c>0-1</c> vectors will be supplied.</param>
        public static void ShowTutorialMessage(Vector3 worldPosition, Vector2 size, string title, string text,
                                               MessageDockPositions dockPosition, bool transformValues)
        {
            Instance.ShowTutorialMessageInternal(worldPosition, size, title, text, dockPosition, transformValues);
        }

        /// <summary>
        /// Called by TutorialScenarioWarning after it closes; sets the flag and saves at once.
        /// </summary>
        public static void MarkTutorialAsPlayed()
        {
            HasPlayedTutorial = true;
            Instance.SaveTutorialData();
        }

        public static void MarkNightLifeInfoSeen()
        {
            ShowedNightLifeInfo = true;
            Instance.SaveTutorialData();
        }

        public static void MarkNoSurvivorsInfoSeen()
        {
            ShowedNoSurvivorsInfo = true;
            Instance.SaveTutorialData();
        }

        /// <summary>
        /// A true value stores Enabled and a false value stores Disabled; Unset cannot be set
        /// through here.
        /// </summary>
        public static void SetTutorialState(bool enabled)
        {
            IsTutorialEnabled = enabled ? TutorialEnableStates.Enabled : TutorialEnableStates.Disabled;
            Instance.SaveTutorialData();
        }

        /// <summary>
        /// The queued tutorial currently on screen; its post hook runs, and it is cleared, on the
        /// click that dismisses it.
        /// </summary>
        private Tutorial inPlaceTutorial = null;

        /// <summary>
        /// Raw region values of the message on screen, before projection; queued swaps compare
        /// against them to decide whether the highlight fades.
        /// </summary>
        private Vector4 lastRegionParameters;

        /// <summary>
        /// Opens the overlay for one message: it fades in the background, sizes and places the box,
        /// and sets the shader's highlight rectangle.
        /// </summary>
        private void ShowTutorialMessageInternal(Vector3 worldPosition, Vector2 size, string title, string text,
                                                 MessageDockPositions dockPosition, bool transformValues)
        {
            // A second show while one is visible is dropped, not queued; chained steps go through
            // QueueTutorial or wait on IsTutorialMessageVisible.
            if (IsTutorialMessageVisible)
            {
                return;
            }

            TweenUtilities.NullTween(ref tooltipTween);

            // Marked visible before the fade starts, so Update and TutorialRunner treat the
            // message as up from this point.
            IsTutorialMessageVisible = true;

            tooltipTween = DOTween.Sequence();

            // The highlight is fully on from the start; only the background group fades from 0 to
            // 1.
            tutorialBackgroundMaterial.SetFloat("_RegionAlpha", 1f);
            tutorialBackground.alpha = 0f;

            GameObjects.Activate(tutorialCanvas.gameObject);

            Configure(title, text);
            // The key handler stays registered through queued swaps and is removed only when the
            // last message closes.
            UserInterfaceManager.AddToKeyQueue(TryHideTutorialMessage);

            // Clicks are ignored until this 0.2-second fade completes and clears tooltipTween.
            tooltipTween.Append(tutorialBackground.DOFade(1f, 0.2f)).SetEase(Ease.InQuad).
                         OnComplete(() => tooltipTween = null);
            // Stored before any projection, matching the raw values the queued swap compares
            // against.
            lastRegionParameters = new Vector4(worldPosition.x, worldPosition.y, size.x, size.y);

            // A highlight is drawn only when both position and size are non-zero; either being
            // zero gives a centred box and no region.
            if (worldPosition != Vector3.zero && size != Vector2.zero)
            {
                // Only the position is projected; size stays as given and is passed to the shader
                // as a viewport fraction.
                var position = transformValues ? worldCam.WorldToViewportPoint(worldPosition) : worldPosition;
                PositionMessage(position, size, dockPosition, false);

                tutorialBackgroundMaterial.SetVector("_RegionRect", new Vector4(position.x, position.y, size.x, size.y));
            }
            else
            {
                // The retry flag is true, so a centred box is clamped but never flipped.
                PositionMessage(new Vector2(0.5f, 0.5f), Vector2.zero, MessageDockPositions.Centre, true);
                // A rectangle of all -1 values is what the material receives when there is no
                // highlight region.
                tutorialBackgroundMaterial.SetVector("_RegionRect", -Vector4.one);
            }
        }

        /// <summary>
        /// Handles a dismissing click: it swaps in the next queued tutorial with a crossfade, or,
        /// when the queue is empty, fades the overlay out and clears the visible flag.
        /// </summary>
        private void HideTutorialMessageInternal()
        {
            if (!IsTutorialMessageVisible)
            {
                return;
            }

            // Ignored while any fade or swap is still running.
            if (tooltipTween != null)
            {
                return;
            }

            // The step being dismissed, if it came from the queue, runs its post hook now, while
            // IsTutorialMessageVisible is still true.
            if (inPlaceTutorial != null)
            {
                inPlaceTutorial.PostTutorialActivation();
                inPlaceTutorial = null;
            }

            TweenUtilities.NullTween(ref tooltipTween);
            tooltipTween = DOTween.Sequence();

            // With entries waiting, the overlay stays open and only the content is replaced.
            if (tutorialQueue.Count > 0)
            {
                inPlaceTutorial = tutorialQueue.Dequeue();
                string title, text;
                Vector3 worldPosition;
                Vector2 size;
                MessageDockPositions dockPos;
                // The next step's content is read here, before its pre hook runs in the swap
                // callback.
                inPlaceTutorial.ConfigureTutorial(out title, out text, out worldPosition, out size, out dockPos);

                var newRegionParameters = new Vector4(worldPosition.x, worldPosition.y, size.x, size.y);

                // The highlight fades only when the raw region changes; for example, the two
                // relationship pages share (0.29, 0.51, 0.58, 1.06) and keep theirs on screen.
                var updateBool = lastRegionParameters != newRegionParameters;
                if (inPlaceTutorial.ForcePreviousRegionUse)
                {
                    updateBool = false;
                }
                // The box fades out over 0.2 seconds, joined by the region alpha fading to 0 when
                // the region changes.
                tooltipTween.Append(tutorialMessageBox.DOFade(0f, 0.2f).SetEase(Ease.InQuad));
                if (updateBool)
                {
                    tooltipTween.Join(tutorialBackgroundMaterial.DOFloat(0f, "_RegionAlpha", 0.2f).
                                                                 SetEase(Ease.InOutQuad));
                }

                // Runs between the fade-out and the fade-in, so the text, size and position change
                // while the box is invisible.
                tooltipTween.AppendCallback(() =>
                                            {
                                                // The pre hook runs here, so tutorials it queues
                                                // join the end of the queue, and the flashes in
                                                // MissionPlannerTutorial4 start once the old box has
                                                // faded.
                                                inPlaceTutorial.PreTutorialActivation();

                                                Configure(title, text);
                                                lastRegionParameters = newRegionParameters;

                                                // Same rule as the first show: both values must be
                                                // non-zero to get a positioned box and highlight.
                                                if (worldPosition != Vector3.zero && size != Vector2.zero)
                                                {
                                                    var position = inPlaceTutorial.TransformWorldAndSizeValues
                                                                       ? worldCam.WorldToViewportPoint(worldPosition)
                                                                       : worldPosition;
                                                    PositionMessage(position, size, dockPos, false);

                                                    tutorialBackgroundMaterial.SetVector("_RegionRect",
                                                                                         new Vector4(position.x,
                                                                                                     position.y, size.x,
                                                                                                     size.y));
                                                }
                                                else
                                                {
                                                    PositionMessage(new Vector2(0.5f, 0.5f), Vector2.zero,
                                                                    MessageDockPositions.Centre, true);
                                                    tutorialBackgroundMaterial.SetVector("_RegionRect", -Vector4.one);
                                                }
                                            });

                // The new content fades in over 0.2 seconds, and the region alpha comes back up if
                // it was faded out.
                tooltipTween.Append(tutorialMessageBox.DOFade(1f, 0.2f).SetEase(Ease.InQuad));
                if (updateBool)
                {
                    tooltipTween.Join(tutorialBackgroundMaterial.DOFloat(1f, "_RegionAlpha", 0.2f).
                                                                 SetEase(Ease.InOutQuad));
                }

                // Clearing the tween on completion is what lets the next click through.
                tooltipTween.OnComplete(() => tooltipTween = null);
                return;
            }

            // Reached only when nothing is queued; the key handler registered in
            // ShowTutorialMessageInternal is removed here.
            UserInterfaceManager.RemoveFromKeyQueue(TryHideTutorialMessage);

            // The visible flag is cleared and the canvas turned off only after the 0.2-second
            // fade, so waiting post hooks and TutorialRunner resume after the overlay is gone.
            tooltipTween.Append(tutorialBackground.DOFade(0f, 0.2f)).SetEase(Ease.InQuad).
                         OnComplete(() =>
                                    {
                                        IsTutorialMessageVisible = false;
                                        GameObjects.Deactivate(tutorialCanvas.gameObject);
                                        tooltipTween = null;
                                    });
            UserInterfaceManager.DelayKeyOverrideProcessing(0.5f);
        }

        /// <summary>
        /// Registered with and removed from the key queue; it returns false without side effects.
        /// </summary>
        private bool TryHideTutorialMessage()
        {
            return false;
        }
    }
}
