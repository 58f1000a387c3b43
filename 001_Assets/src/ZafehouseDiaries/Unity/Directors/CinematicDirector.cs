using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Broadcast;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Places.Data.TownEvents.Events;
using Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using DG.Tweening;
using Dalrolin.Core;
using Dalrolin.Linq;
using Dalrolin.Unity;
using Dalrolin.Unity.Audio;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.GameStates;
using TMPro;
using UnityEngine;
using ZafehouseDiaries.GameStates;
using ZafehouseDiaries.Unity.Cameras;
using ZafehouseDiaries.Unity.Cinematics;
using ZafehouseDiaries.Unity.Entities;

namespace ZafehouseDiaries.Unity.Directors
{
    /// <summary>
    /// Stings, music and the spotlight that go with the game's set pieces, the sources the
    /// cinematics read their input from, and the shared steps the combat cinematics are built of
    /// (<see cref="Tools"/>). It plays the scene's cinematics (one of each type, on objects under
    /// this one): a breach or a defence in the diary, a dilemma of the town's events and a shelf
    /// item found are each played once the watch's clock reaches the time they happened at. The
    /// clock waits while they play, in the cinematic game state over the view they interrupt; a
    /// newcomer at the door in the same step is shown first.
    /// </summary>
    public class CinematicDirector : Singleton<CinematicDirector>, IWorldListener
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

        /// <summary>
        /// A source waiting for the watch's clock to reach the time it happened at, and the type of
        /// the cinematic that plays it.
        /// </summary>
        private class PendingCinematic
        {
            public readonly CinematicBase.CinematicTypes Type;
            public readonly ICinematicSource Source;
            public readonly DateTime Time;

            public PendingCinematic(CinematicBase.CinematicTypes type, ICinematicSource source, DateTime time)
            {
                Type = type;
                Source = source;
                Time = time;
            }
        }

        [CacheComponent]
        private SoundEmitter sfxEmitter;

        /// <summary>
        /// In the order the model made them, which is the order of their times.
        /// </summary>
        private readonly Queue<PendingCinematic> pendingCinematics = new Queue<PendingCinematic>();

        private CinematicBase runningCinematic;

        private IEnumerator cinematicCoroutine;

        /// <summary>
        /// When the last newcomer came to the door; their own director shows them once the clock
        /// reaches it.
        /// </summary>
        private DateTime newArrivalTime = DateTime.MaxValue;

        /// <summary>
        /// A zombie marker on the cinematic map; Tools makes and removes the copies.
        /// </summary>
        [SerializeField]
        private GameObject zombieMarkerPrefab;

        /// <summary>
        /// The breach or defence title over the cinematic map, hidden until a title is shown.
        /// </summary>
        [SerializeField]
        private CanvasGroup titleGroup;

        [SerializeField]
        private TMP_Text titleText;

        /// <summary>
        /// Lights the order grid while the player chooses; off until asked for.
        /// </summary>
        [SerializeField]
        private Light spotlight;

        private void Start()
        {
            WatchGameEntity.OnWatchTimeAccelerationProgressChanged.AddListener(OnWatchProgressChanged);

            DomainGameEntity.OnPostDomainLoad.AddListener(OnDomainLoad);
            DomainGameEntity.OnPreDomainUnload.AddListener(OnDomainUnload);
        }

        private void OnDomainLoad()
        {
            DomainGameEntity.CurrentModel.Player.Diary.Listeners.Subscribe(this, OnDiaryEntry);
            DomainGameEntity.CurrentModel.Player.CurrentSector.Events.Listeners.Subscribe(this, OnTownEvent);
        }

        private void OnDomainUnload()
        {
            pendingCinematics.Clear();

            DomainGameEntity.CurrentModel.Player.Diary.UnsubscribeListener(this);
            DomainGameEntity.CurrentModel.Player.CurrentSector.Events.UnsubscribeListener(this);
        }

        /// <summary>
        /// Breaches and defences are replayed from their entries; a shelf item found is turned to
        /// on the shelf, when the shelf holds an object for it.
        /// </summary>
        private void OnDiaryEntry(Entry entry)
        {
            switch (entry)
            {
                case MissionBreachEntry _:
                    pendingCinematics.Enqueue(new PendingCinematic(CinematicBase.CinematicTypes.Breach, new EntryCinematic(entry), entry.Timestamp));
                    break;
                case ZombieDefenseEntry _:
                    pendingCinematics.Enqueue(new PendingCinematic(CinematicBase.CinematicTypes.Defend, new EntryCinematic(entry), entry.Timestamp));
                    break;
                case ShelfDiscoverEntry discovery:
                    var shelfItem = GameEntityManager.GetEntitiesOfType<ShelfItemGameEntity>().FirstOrDefault(x => x.ShelfItem != null && x.ShelfItem == discovery.Item);
                    if (shelfItem != null)
                    {
                        pendingCinematics.Enqueue(new PendingCinematic(CinematicBase.CinematicTypes.ShelfItem, new ShelfItemCinematic(shelfItem), entry.Timestamp));
                    }
                    break;
            }
        }

        /// <summary>
        /// The model waits for every interactive event. A dilemma waits for the player's choice in
        /// its cinematic; a notice has no choice, so it runs once the model's phases are done, and
        /// the phases go on. New arrivals have a director of their own; only their time is kept.
        /// </summary>
        private void OnTownEvent(InteractiveEvent townEvent)
        {
            if (townEvent is NewArrival)
            {
                newArrivalTime = TimeManager.GameWorldTime;
                return;
            }

            var dilemma = townEvent as ChoiceEvent;
            if (dilemma == null)
            {
                Events.ScheduleActionForNextUpdateFrame(() => townEvent.Execute());
                return;
            }

            pendingCinematics.Enqueue(new PendingCinematic(CinematicBase.CinematicTypes.Dilemma, new EventCinematic(dilemma), TimeManager.GameWorldTime));
        }

        /// <summary>
        /// A newcomer the clock has reached takes the screen in this step (their director hears the
        /// clock too), so the cinematics due wait until the answer lets the clock run on to its
        /// next minute.
        /// </summary>
        private void OnWatchProgressChanged(WatchGameEntity.WatchAccelerationData watchData)
        {
            if (cinematicCoroutine != null || pendingCinematics.Count == 0 || pendingCinematics.Peek().Time > watchData.Time
                || (newArrivalTime <= watchData.Time && NewArrivalDirector.IsNewArrivalPending))
            {
                return;
            }

            WatchGameEntity.PauseTimeAcceleration();
            RestartCoroutine(ref cinematicCoroutine, PlayCinematics(watchData.Time));
        }

        /// <summary>
        /// Plays, one after another, every cinematic whose time the clock has reached, then returns
        /// to the game state they interrupted and lets the clock run on.
        /// </summary>
        private IEnumerator PlayCinematics(DateTime time)
        {
            GameStateManager.SetGameState<CinematicGameState>(true);

            while (pendingCinematics.Count > 0 && pendingCinematics.Peek().Time <= time)
            {
                var pending = pendingCinematics.Dequeue();
                runningCinematic = GetComponentsInChildren<CinematicBase>(true).FirstOrDefault(x => x.CinematicType == pending.Type);
                runningCinematic.CinematicSource = pending.Source;
                runningCinematic.InitialiseCinematic();
                runningCinematic.gameObject.Activate();

                // A cinematic may turn the desk camera (the shelf discovery does); it is put back.
                var cameraTransform = WorldCamera.Instance.transform;
                var cameraPosition = cameraTransform.position;
                var cameraRotation = cameraTransform.rotation;

                yield return runningCinematic.RunCinematic();

                cameraTransform.position = cameraPosition;
                cameraTransform.rotation = cameraRotation;
                PutAwayRunningCinematic();
            }

            cinematicCoroutine = null;
            EndCinematics();
        }

        private void PutAwayRunningCinematic()
        {
            runningCinematic.gameObject.Deactivate();
            runningCinematic.CinematicSource = null;
            runningCinematic = null;
        }

        private void EndCinematics()
        {
            GameStateManager.BackUpGameState();
            WatchGameEntity.ResumeTimeAcceleration();
        }

        /// <summary>
        /// Stops the cinematic playing, if it allows it (a dilemma waits for its choice); the
        /// others due play on the clock's next minute.
        /// </summary>
        public static bool CancelCinematic()
        {
            var instance = Instance;
            if (instance.runningCinematic == null || !instance.runningCinematic.CancelCinematic())
            {
                return false;
            }

            instance.StopAndNullCoroutine(ref instance.cinematicCoroutine);
            instance.PutAwayRunningCinematic();
            instance.EndCinematics();
            return true;
        }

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

        /// <summary>
        /// The steps the combat cinematics are built of, played on the location map of the
        /// cinematic: survivor tokens and photos, zombie markers, blood and the sounds of the
        /// fight. Each step returns at once; the Are... properties tell when its animation is over.
        /// </summary>
        public static class Tools
        {
            private const float WeaponSoundLength = 0.4f;
            private const float PhotoFlashLength = 1.1f;

            private static readonly HashSet<Tween> tokenTweens = new HashSet<Tween>();
            private static readonly HashSet<Tween> zombieTweens = new HashSet<Tween>();
            private static readonly Dictionary<Partition, List<GameObject>> zombieMarkers = new Dictionary<Partition, List<GameObject>>();
            private static readonly HashSet<Partition> bloodMarkedPartitions = new HashSet<Partition>();
            private static readonly Dictionary<AgentTokenGameEntity, float> tokenAlphas = new Dictionary<AgentTokenGameEntity, float>();
            private static float weaponSoundsEndTime;
            private static float photosAnimatingEndTime;

            public static bool AreTokensMoving => tokenTweens.Count > 0;
            public static bool AreZombiesMoving => zombieTweens.Count > 0;
            public static bool AreWeaponSoundsPlaying => Time.time < weaponSoundsEndTime;
            public static bool ArePhotosAnimating => Time.time < photosAnimatingEndTime;

            /// <summary>
            /// Shows the location's floor plan on the cinematic map, clean: no markers and no
            /// blood from an earlier cinematic.
            /// </summary>
            public static void ConfigureLocationMap(Location location)
            {
                foreach (var markers in zombieMarkers.Values)
                {
                    markers.ForEach(Destroy);
                }
                zombieMarkers.Clear();
                bloodMarkedPartitions.Clear();

                var entity = MapGameEntity.WorldDataToEntity(location);
                entity.UserInterface.SetVisibilityState(LocationWorldControl.VisibilityStates.LocationMap, true);
                entity.UserInterface.ShowInternals();
                foreach (var partition in entity.Partitions)
                {
                    partition.UserInterface.HideBlood(true);
                }

                MapCamera.ZoomOnLocation(entity.UserInterface, CinematicMapCamera.Instance.GetComponent<Camera>(), 0.1f, false, false);
            }

            /// <summary>
            /// Only the photos of the survivors taking part stay on show.
            /// </summary>
            public static void ConfigureAgentPhotos(ICollection<AgentWorldData> survivors)
            {
                photosAnimatingEndTime = 0f;
                foreach (var photo in GameEntityManager.GetEntitiesOfType<PhotoGameEntity>())
                {
                    if (photo.IsSurvivorPhoto)
                    {
                        photo.gameObject.SetActive(survivors.Contains(photo.WorldData));
                    }
                }
            }

            /// <summary>
            /// The survivors' tokens are placed on the map, hidden until faded in.
            /// </summary>
            public static void ConfigureAgentTokens(ICollection<AgentWorldData> survivors)
            {
                foreach (var tween in tokenTweens)
                {
                    tween.Kill();
                }
                tokenTweens.Clear();

                foreach (var survivor in survivors)
                {
                    var token = FindToken(survivor);
                    if (token != null)
                    {
                        token.gameObject.SetActive(true);
                        SetTokenColour(token, Color.white, 0f);
                    }
                }
            }

            /// <summary>
            /// Names each token's weapon on its label; an unarmed survivor's label is cleared.
            /// </summary>
            public static void UpdateAgentTokenIcons(Dictionary<AgentWorldData, ArtifactWorldData> weapons)
            {
                foreach (var pair in weapons)
                {
                    var token = FindToken(pair.Key);
                    var label = token != null ? token.UserInterface.GetComponentInChildren<TMP_Text>() : null;
                    if (label != null)
                    {
                        label.text = pair.Value != null ? pair.Value.Template.Name : string.Empty;
                    }
                }
            }

            public static Tween ShowBreachTitle(string address)
            {
                return ShowTitle("Breach\n" + address);
            }

            public static Tween ShowDefendTitle(string address)
            {
                return ShowTitle("Defence\n" + address);
            }

            /// <summary>
            /// The title fades in, holds and fades out over three seconds.
            /// </summary>
            private static Tween ShowTitle(string text)
            {
                var group = Instance.titleGroup;
                Instance.titleText.text = text;
                group.alpha = 0f;
                group.gameObject.SetActive(true);

                return DOTween.Sequence()
                    .Append(group.DOFade(1f, 0.5f))
                    .AppendInterval(2f)
                    .Append(group.DOFade(0f, 0.5f))
                    .OnComplete(() => group.gameObject.SetActive(false));
            }

            /// <summary>
            /// Moves the token into the room. Survivors sharing the room stand in a ring around its
            /// centre, each in the place its position in <paramref name="roomMates"/> gives it.
            /// </summary>
            public static void MoveAgentTokenToPartition(AgentWorldData agent, Partition partition, HashSet<AgentWorldData> roomMates, float time = 1f)
            {
                var token = FindToken(agent);
                var room = FindPartition(partition);
                if (token == null || room == null)
                {
                    return;
                }

                var target = room.UserInterface.transform.position;
                var index = 0;
                foreach (var mate in roomMates)
                {
                    if (mate == agent)
                    {
                        break;
                    }
                    index++;
                }
                var places = Mathf.Max(1, roomMates.Count + (roomMates.Contains(agent) ? 0 : 1));
                if (places > 1)
                {
                    var angle = index * Mathf.PI * 2f / places;
                    target += new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * 0.1f;
                }

                Track(tokenTweens, token.transform.DOMove(target, time).SetEase(Ease.InOutSine));
            }

            public static void FadeInAgentToken(AgentWorldData agent, float duration = 1f)
            {
                FadeToken(agent, 1f, duration);
            }

            public static void FadeOutAgentToken(AgentWorldData agent, float time = 1f)
            {
                FadeToken(agent, 0f, time);
            }

            /// <summary>
            /// Fades from the token's present opacity.
            /// </summary>
            private static void FadeToken(AgentWorldData agent, float alpha, float time)
            {
                var token = FindToken(agent);
                if (token == null)
                {
                    return;
                }

                Track(tokenTweens, DOTween.To(() => GetTokenAlpha(token), x => SetTokenColour(token, Color.white, x), alpha, time));
            }

            /// <summary>
            /// The token takes the colour and turns back to white over the duration.
            /// </summary>
            public static void FlashAgentToken(AgentWorldData agent, Color colour, float duration)
            {
                var token = FindToken(agent);
                if (token == null)
                {
                    return;
                }

                var progress = 0f;
                Track(tokenTweens, DOTween.To(() => progress, x =>
                {
                    progress = x;
                    SetTokenColour(token, Color.Lerp(colour, Color.white, x), GetTokenAlpha(token));
                }, 1f, duration));
            }

            public static void SurvivorInjured(AgentWorldData agent)
            {
                FlashPhoto(agent, Color.red);
            }

            public static void SurvivorDies(AgentWorldData agent)
            {
                FlashPhoto(agent, Color.black);
            }

            public static void SurvivorFlees(AgentWorldData agent)
            {
                FlashPhoto(agent, Color.grey);
            }

            private static void FlashPhoto(AgentWorldData agent, Color colour)
            {
                var photo = GameEntityManager.GetEntitiesOfType<PhotoGameEntity>().FirstOrDefault(x => x.WorldData == agent && x.IsSurvivorPhoto);
                if (photo == null)
                {
                    return;
                }

                photo.UserInterface.FlashPhoto(colour);
                photosAnimatingEndTime = Mathf.Max(photosAnimatingEndTime, Time.time + PhotoFlashLength);
            }

            /// <summary>
            /// Zombie markers appear in the room, up to the count, wherever the room has none yet.
            /// </summary>
            public static void RevealZombiesInPartition(Partition partition, int count)
            {
                var markers = GetMarkers(partition);
                var room = FindPartition(partition);
                while (room != null && markers.Count < count)
                {
                    markers.Add(CreateMarker(room.UserInterface.transform.position + RandomOffset()));
                }
            }

            /// <summary>
            /// Markers come in through the door and spread out in the room.
            /// </summary>
            public static void MoveZombiesIntoPartition(ExternalEntrance door, Partition partition, int count, float time)
            {
                var room = FindPartition(partition);
                var portal = room != null ? MapGameEntity.WorldDataToEntity(door.Entrances.Location).Portals.FirstOrDefault(x => x.EntranceWorldData == door) : null;
                if (room == null)
                {
                    return;
                }

                var from = portal != null ? portal.UserInterface.transform.position : room.UserInterface.transform.position;
                var markers = GetMarkers(partition);
                for (int i = 0; i < count; i++)
                {
                    var marker = CreateMarker(from);
                    markers.Add(marker);
                    Track(zombieTweens, marker.transform.DOMove(room.UserInterface.transform.position + RandomOffset(), time).SetEase(Ease.OutSine));
                }
            }

            /// <summary>
            /// Each room ends up with as many markers as the allocation gives it: missing ones
            /// walk in from rooms with too many, or appear when none are left over.
            /// </summary>
            public static void UpdateZombieAllocations(Dictionary<Partition, float> allocations)
            {
                var spare = new List<GameObject>();
                foreach (var pair in allocations)
                {
                    var markers = GetMarkers(pair.Key);
                    while (markers.Count > (int)pair.Value)
                    {
                        spare.Add(markers[markers.Count - 1]);
                        markers.RemoveAt(markers.Count - 1);
                    }
                }

                foreach (var pair in allocations)
                {
                    var markers = GetMarkers(pair.Key);
                    var room = FindPartition(pair.Key);
                    while (room != null && markers.Count < (int)pair.Value)
                    {
                        var target = room.UserInterface.transform.position + RandomOffset();
                        GameObject marker;
                        if (spare.Count > 0)
                        {
                            marker = spare[spare.Count - 1];
                            spare.RemoveAt(spare.Count - 1);
                            Track(zombieTweens, marker.transform.DOMove(target, 1f).SetEase(Ease.InOutSine));
                        }
                        else
                        {
                            marker = CreateMarker(target);
                        }
                        markers.Add(marker);
                    }
                }

                spare.ForEach(Destroy);
            }

            /// <summary>
            /// Up to the count of the room's markers shrink away over the duration.
            /// </summary>
            public static void KillZombiesInPartition(Partition partition, int count, float duration)
            {
                var markers = GetMarkers(partition);
                for (int i = 0; i < count && markers.Count > 0; i++)
                {
                    var marker = markers[markers.Count - 1];
                    markers.RemoveAt(markers.Count - 1);
                    Track(zombieTweens, marker.transform.DOScale(0f, duration).OnComplete(() => Destroy(marker)));
                }
            }

            /// <summary>
            /// A room is marked once, unless <paramref name="markAgain"/> is set.
            /// </summary>
            public static void MarkPartitionWithBlood(Partition partition, bool immediate = false, bool markAgain = false)
            {
                MarkPartition(partition, 1f, immediate, markAgain);
            }

            /// <summary>
            /// A lighter mark than for a death.
            /// </summary>
            public static void MarkPartitionWithInjuryBlood(Partition partition, bool immediate = false, bool markAgain = false)
            {
                MarkPartition(partition, 0.5f, immediate, markAgain);
            }

            private static void MarkPartition(Partition partition, float intensity, bool immediate, bool markAgain)
            {
                var room = FindPartition(partition);
                if (room == null || (!bloodMarkedPartitions.Add(partition) && !markAgain))
                {
                    return;
                }
                room.UserInterface.ShowBlood(immediate, intensity);
            }

            public static void PlayGlassBreakSound()
            {
                Instance.sfxEmitter.PlaySound("GlassBreak");
            }

            public static void PlayShakeWoodSound()
            {
                Instance.sfxEmitter.PlaySound("ShakeWood");
            }

            public static void PlayZombieSound()
            {
                Instance.sfxEmitter.PlaySound("Zombie");
            }

            public static void PlayZombieHitSound(float delay = 0f)
            {
                Instance.sfxEmitter.PlaySound("ZombieHit", delay, 1f);
            }

            /// <summary>
            /// Plays the sounds of the weapon <paramref name="type"/> <paramref name="count"/> times, one after another; a
            /// survivor without a weapon, or one dying, is heard fighting bare-handed.
            /// </summary>
            public static void PlayCombatSoundsForAgent(AgentWorldData agent, ArtifactWorldData type, int count)
            {
                var sounds = type != null && type.Template.WeaponSounds.Count > 0
                    ? type.Template.WeaponSounds.Select(x => x.ToString()).ToList()
                    : new List<string> { "Melee" };

                var start = Mathf.Max(Time.time, weaponSoundsEndTime);
                for (int i = 0; i < count; i++)
                {
                    Instance.sfxEmitter.PlaySound(sounds[Rng.Range(0, sounds.Count)], start - Time.time + i * WeaponSoundLength, 1f);
                }
                weaponSoundsEndTime = start + count * WeaponSoundLength;
            }

            private static AgentTokenGameEntity FindToken(AgentWorldData agent)
            {
                return GameEntityManager.GetEntitiesOfType<AgentTokenGameEntity>().FirstOrDefault(x => x.WorldData == agent && x.IsMapToken);
            }

            private static PartitionGameEntity FindPartition(Partition partition)
            {
                var location = partition?.Hierarchy.Parent as Location;
                return location != null ? MapGameEntity.WorldDataToEntity(location).WorldDataToEntity(partition) : null;
            }

            private static List<GameObject> GetMarkers(Partition partition)
            {
                List<GameObject> markers;
                if (!zombieMarkers.TryGetValue(partition, out markers))
                {
                    markers = new List<GameObject>();
                    zombieMarkers.Add(partition, markers);
                }
                return markers;
            }

            private static GameObject CreateMarker(Vector3 position)
            {
                var marker = Instantiate(Instance.zombieMarkerPrefab);
                marker.transform.position = position;
                marker.SetActive(true);
                return marker;
            }

            private static Vector3 RandomOffset()
            {
                return new Vector3(Rng.Range(-0.1f, 0.1f), 0f, Rng.Range(-0.1f, 0.1f));
            }

            /// <summary>
            /// The colour of every renderer of the token, through property blocks so the shared
            /// materials stay as they are.
            /// </summary>
            private static void SetTokenColour(AgentTokenGameEntity token, Color colour, float alpha)
            {
                tokenAlphas[token] = alpha;
                foreach (var renderer in token.UserInterface.GetComponentsInChildren<Renderer>(true))
                {
                    renderer.StartSettingMaterialProperties().Colour(colour.WithAlpha(alpha)).Apply();
                }
            }

            /// <summary>
            /// A token never faded is fully shown.
            /// </summary>
            private static float GetTokenAlpha(AgentTokenGameEntity token)
            {
                float alpha;
                return tokenAlphas.TryGetValue(token, out alpha) ? alpha : 1f;
            }

            /// <summary>
            /// The tween counts until it is killed: once complete, or with its marker destroyed
            /// (a spare one, or the map cleared); its own completion callback is kept.
            /// </summary>
            private static void Track(HashSet<Tween> running, Tween tween)
            {
                running.Add(tween);
                tween.OnKill(() => running.Remove(tween));
            }
        }
    }
}
