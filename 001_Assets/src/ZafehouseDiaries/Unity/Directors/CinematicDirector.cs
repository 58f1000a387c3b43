using Assets.Scripts.WorldData.Places.Data.TownEvents.Events;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Dalrolin.Unity;
using Dalrolin.Unity.Audio;
using UnityEngine;

namespace ZafehouseDiaries.Unity.Directors
{
    /// <summary>
    /// Stings, music and the spotlight that go with the game's set pieces, the sources the
    /// cinematics read their input from, and the shared steps the combat cinematics are built of
    /// (<see cref="Tools"/>).
    /// </summary>
    public class CinematicDirector : Singleton<CinematicDirector>
    {
        /// <summary>
        /// What a cinematic is played from: a diary entry, an event, a shelf item.
        /// </summary>
        public interface ICinematicSource
        {
        }

        /// <summary>
        /// A cinematic replaying a diary entry, such as a breach or a defence.
        /// </summary>
        public class EntryCinematic : ICinematicSource
        {
            public EntryCinematic(Entry entry)
            {
                Entry = entry;
            }

            public Entry Entry { get; private set; }
        }

        /// <summary>
        /// A cinematic presenting a town event, such as a dilemma.
        /// </summary>
        public class EventCinematic : ICinematicSource
        {
            public EventCinematic(InteractiveEvent townEvent)
            {
                Event = townEvent;
            }

            public InteractiveEvent Event { get; private set; }
        }

        /// <summary>
        /// A cinematic turning to a shelf item that has just been found.
        /// </summary>
        public class ShelfItemCinematic : ICinematicSource
        {
            public ShelfItemCinematic(ZafehouseDiaries.Unity.Entities.ShelfItemGameEntity shelfItem)
            {
                ShelfItem = shelfItem;
            }

            public ZafehouseDiaries.Unity.Entities.ShelfItemGameEntity ShelfItem { get; private set; }
        }

        [CacheComponent]
        private SoundEmitter sfxEmitter;

        /// <summary>
        /// Lights the order grid while the player chooses; off until asked for.
        /// </summary>
        [SerializeField]
        private Light spotlight;

        public static void PlayIntroSting()
        {
            Instance.sfxEmitter.PlaySound("IntroSting");
        }

        public static void PlayItemFoundSting()
        {
            Instance.sfxEmitter.PlaySound("ItemFoundSting");
        }

        public static void PlaySpotlightOnSound()
        {
            Instance.sfxEmitter.PlaySound("SpotlightOn");
        }

        public static void PlaySpotlightOffSound()
        {
            Instance.sfxEmitter.PlaySound("SpotlightOff");
        }

        public static void EnableSpotlight()
        {
            Instance.spotlight.enabled = true;
        }

        public static void DisableSpotlight()
        {
            Instance.spotlight.enabled = false;
        }

        /// <summary>
        /// Either ending's music replaces the other, so only one plays.
        /// </summary>
        public static void PlayWinMusic()
        {
            Instance.sfxEmitter.StopPlayingSound("LoseMusic");
            Instance.sfxEmitter.PlaySound("WinMusic");
        }

        public static void PlayLoseMusic()
        {
            Instance.sfxEmitter.StopPlayingSound("WinMusic");
            Instance.sfxEmitter.PlaySound("LoseMusic");
        }

        /// <summary>
        /// Sets the cinematic view up from the data at once, without a cinematic game state: the
        /// cinematic map shows the data's focal location. Data without a cinematic, or without a
        /// focal location, leaves the view as it is.
        /// </summary>
        public static void ParseStatelessCinematicImmediate(ICinematicData data)
        {
            if (data == null || !data.HasCinematic())
            {
                return;
            }

            var cinematic = data.TryGetCinematicData();
            if (cinematic?.FocalLocation != null)
            {
                Tools.ConfigureLocationMap(cinematic.FocalLocation);
            }
        }
    }
}
