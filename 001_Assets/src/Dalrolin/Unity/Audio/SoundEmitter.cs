/*
 * Plays named sound effects by picking a clip for the name, then running one global coroutine per
 * play that drives a pooled AudioSource frame by frame until it stops. Public methods such as
 * stop, pause, squelch and fade do not touch the AudioSource; they set flags on the
 * PlayingSoundData entry stored under the sound's name, and the coroutine reads those flags on its
 * next frame. Sound definitions come from serialized SoundEffect entries, which Initialise turns
 * into name lookups and shuffle bags before any play. AudioSources, PlayingSoundData objects, the
 * short-sound cap, global volume and the time provider are static, so every emitter shares them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Dalrolin.Collections.Generic;
using Dalrolin.Linq;
using Dalrolin.Reflection;
using Dalrolin.Unity;
using UnityEngine;
using UnityEngine.Events;

namespace Dalrolin.Unity.Audio
{
    /// <summary>
    /// Each emitter tracks plays by name, so at most one PlayingSoundData entry exists per name; a
    /// second play of the same name replaces the entry while the earlier coroutine keeps running
    /// with its own copy.
    /// </summary>
    public class SoundEmitter : MonoBehaviourBase
    {
        /// <summary>
        /// Cap on distinct names in globalPlayingSounds, which holds only non-looping clips of five
        /// seconds or less, counted across all emitters.
        /// </summary>
        private const int maximumPlayingShortSounds = 16;

        /// <summary>
        /// Raised when a play's coroutine finishes normally, with the sound's name and the
        /// transform of the pooled AudioSource that played it.
        /// </summary>
        public class SoundEvent : UnityEvent<string, Transform>
        {
        }

        /// <summary>
        /// One named entry edited in the inspector; when it has several clips, Play draws one
        /// through a shuffle bag built from this array.
        /// </summary>
        [Serializable]
        public class SoundEffect
        {
            [SerializeField]
            private string name;

            [SerializeField]
            private AudioClip[] sounds;

            public string Name { get { return name; } }

            public AudioClip[] Sounds { get { return sounds; } }


            /// <summary>
            /// Used by AddSoundEffectToEmitter to replace an entry with a longer clip array, since
            /// the serialized fields have no setters.
            /// </summary>
            public SoundEffect(string name, AudioClip[] clips)
            {
                this.name = name;
                this.sounds = clips;
            }
        }

        /// <summary>
        /// Per-play control block shared between the public control methods, which write its flags,
        /// and SoundEffectPlayer, which reads them each frame. Instances are pooled in a static
        /// stack.
        /// </summary>
        private class PlayingSoundData
        {
            private SoundStates soundState;

            /// <summary>
            /// None means the volume is held steady; FadingIn and FadingOut make the coroutine
            /// interpolate from StartVolume to TargetVolume over Duration.
            /// </summary>
            public enum SoundStates
            {
                None,
                FadingIn,
                FadingOut
            }
            
            /// <summary>
            /// Squelch forces the output volume to 0 while the sound keeps playing, Pause pauses
            /// the AudioSource, and Stop makes the coroutine leave its loop on the next frame.
            /// </summary>
            public bool Squelch;
            public bool Pause;
            public bool Stop;
            public float Duration;
            public float Elapsed;
            public float StartVolume;
            public float TargetVolume;

            /// <summary>
            /// Shared by all emitters; Release pushes objects here and Create pops them, so a
            /// released object can come back from a later Create.
            /// </summary>
            private static Stack<PlayingSoundData> availablePlayingSoundData = new Stack<PlayingSoundData>();


            public PlayingSoundData()
            {
            }

            /// <summary>
            /// Pooled objects come back already reset by Release; fresh ones keep the field
            /// defaults of a new object.
            /// </summary>
            public static PlayingSoundData Create()
            {
                if (availablePlayingSoundData.Count == 0)
                {
                    return new PlayingSoundData();
                }

                return availablePlayingSoundData.Pop();
            }

            public static void Release(PlayingSoundData data)
            {
                data.Reset();
                availablePlayingSoundData.Push(data);
            }

            /// <summary>
            /// Any assignment, even to the same value, sets HasStateChanged; the coroutine uses
            /// that flag to restart a fade-out from the current volume when FadeOutSound is called
            /// mid-play.
            /// </summary>
            public PlayingSoundData.SoundStates SoundState
            {
                get { return this.soundState; }
                set
                {
                    this.soundState = value;
                    this.HasStateChanged = true;
                }
            }

            public bool HasStateChanged { get; set; }

            /// <summary>
            /// SoundState is assigned through the property, which raises HasStateChanged, so the
            /// flag must be cleared after it; swapping these two lines would leave reused data
            /// looking like it has a pending state change.
            /// </summary>
            public void Reset()
            {
                this.SoundState = SoundStates.None;
                this.HasStateChanged = false;
                this.Duration = -1;
                this.Elapsed = -1;
                this.StartVolume = -1;
                this.TargetVolume = -1;
                this.Squelch = false;
                this.Pause = false;
                this.Stop = false;
            }
        }

        /// <summary>
        /// When false, Play refuses to start and the coroutine ends the sound as soon as the object
        /// it follows is inactive; when true, the activity check is skipped.
        /// </summary>
        [SerializeField]
        [Tooltip("Global sound emitters will play sounds even if their game object isn't active.")]
        private bool globalPlayer;
        /// <summary>
        /// When false, the coroutine forces dopplerLevel to 0 after the modifiers are first
        /// applied.
        /// </summary>
        public bool DopplerEffect;
        

        /// <summary>
        /// Determines whether or not we'll use Unity's internal timer, which increments with Time.timeScale, or the current/virtual <see cref="ITimeProvider"/> instance.
        /// </summary>
        [SerializeField]
        private bool useUnityTime = true;

        /// <summary>
        /// When set, Play looks up sounds and shuffle bags on this other emitter instead, while the
        /// play itself is still tracked, positioned and run by this emitter.
        /// </summary>
        [SerializeField]
        private SoundEmitter sharedSoundsObject;

        [SerializeField]
        private SoundEffect[] attachedSoundEffects;

        public SoundEvent OnSoundEnd = new SoundEvent();

        /// <summary>
        /// Both dictionaries are null until Initialise runs, so lookups made before Awake return
        /// false instead of finding sounds.
        /// </summary>
        private Dictionary<string, SoundEmitter.SoundEffect> soundEffects;
        private Dictionary<string, ShuffleBag<AudioClip>> soundEffectShuffleBag;

        /// <summary>
        /// Names this emitter treats as playing; the coroutine removes a name when it ends, and the
        /// stop methods remove names at once even though the AudioSource keeps going until the next
        /// frame.
        /// </summary>
        private HashSet<string> playingSounds = new HashSet<string>(StringComparer.Ordinal);
        /// <summary>
        /// Replaced wholesale by AdjustSpeedOfAllSounds and emptied by ClearSpeedAdjustments.
        /// </summary>
        private Dictionary<string, float> newSoundSpeeds = new Dictionary<string, float>(StringComparer.Ordinal);

        /// <summary>
        /// Names whose next play starts at a random position in the clip, set by
        /// MarkSoundAsRandomStartTime.
        /// </summary>
        private HashSet<string> randomStartTimeSounds = new HashSet<string>(StringComparer.Ordinal);

        /// <summary>
        /// Holds only the newest play's data for each name; SoundEffectPlayer compares against this
        /// entry before removing anything, so an older play ending cannot clear a newer one's
        /// records.
        /// </summary>
        private Dictionary<string, PlayingSoundData> playingSoundData = new Dictionary<string, PlayingSoundData>(StringComparer.Ordinal);
        /// <summary>
        /// Callbacks waiting for a playing sound to reach a clip time, kept per name and fired by
        /// the coroutine.
        /// </summary>
        private Dictionary<string, List<TimeActionData>> soundTimeActions = new Dictionary<string, List<TimeActionData>>(StringComparer.Ordinal);

        /// <summary>
        /// Empty list used when a play passes no modifiers, so the coroutine can loop over
        /// modifiers without null checks.
        /// </summary>
        private List<SoundEffectModifier> noModifiers = new List<SoundEffectModifier>();

        /// <summary>
        /// Set by SquelchAllSounds(true) and cleared by UnsquelchAllSounds; a play starting while
        /// it is set begins at volume 0.
        /// </summary>
        private bool squelchingAllNewSounds;

        /// <summary>
        /// AudioSources shared by all emitters; finished plays push their source here and new plays
        /// pop from it, skipping entries that have been destroyed.
        /// </summary>
        private static Stack<AudioSource> soundObjectPool = new Stack<AudioSource>(32);

        /// <summary>
        /// Scratch list reused by AddSoundEffectToEmitter to build a longer clip array without
        /// allocating a new list each time.
        /// </summary>
        private static List<AudioClip> sharedClipList = new List<AudioClip>();

        /// <summary>
        /// Clamped to 0..1 on set; each frame a playing sound's volume is capped at this value
        /// before being multiplied by the provider's value.
        /// </summary>
        public static float GlobalVolume
        {
            get
            {
                return soundEmitterGlobalVolume;
            }             
            set
            {
                soundEmitterGlobalVolume = Mathf.Clamp01(value);
            }
        }
        /// <summary>
        /// Passing null restores a provider that always returns 1, so the coroutine can call the
        /// provider without a null check.
        /// </summary>
        public static void SetGlobalVolumeProvider(Func<float> provider)
        {
            globalVolumeProvider = provider;
            if (globalVolumeProvider == null)
            {
                globalVolumeProvider = () =>
                {
                    return 1f;
                };
            }
        }

        private static Func<float> globalVolumeProvider = () =>
        {
            return 1f;
        };

        private static float soundEmitterGlobalVolume = 1f;

        private static ITimeProvider timeProvider;
        /// <summary>
        /// Static, so it applies to every emitter that does not use Unity time; Initialise fills it
        /// with TimeManager.Instance when nothing was set.
        /// </summary>
        public static void SetTimeProvider(ITimeProvider provider)
        {
            timeProvider = provider;
        }

        
        /// <summary>
        /// If true, will not play any sound effects when told to do so. Useful if you want to force a sound effect to stop on all clients.
        /// </summary>
        public bool IgnorePlayCommands
        { get; set; }


        public SoundEmitter SharedSoundEmitter
        {
            get { return this.sharedSoundsObject; }
            set { this.sharedSoundsObject = value; }
        }

        /// <summary>
        /// Names of short non-looping sounds playing on any emitter; being a set, several plays of
        /// the same name count once toward maximumPlayingShortSounds.
        /// </summary>
        private static HashSet<string> globalPlayingSounds = new HashSet<string>(StringComparer.Ordinal);

        public bool IsPlaying
        {
            get { return this.playingSounds.Count > 0; }
        }

        public bool IsSpecificSoundPlaying(string name)
        {
            return this.playingSounds.Contains(name);
        }

        /// <summary>
        /// False when the name has no play data, as well as when it is fading in or holding steady.
        /// </summary>
        public bool IsSpecificSoundFadingOut(string name)
        {
            PlayingSoundData d;
            if (this.playingSoundData.TryGetValue(name, out d) == false)
            {
                return false;
            }

            return d.SoundState == PlayingSoundData.SoundStates.FadingOut;
        }

        /// <summary>
        /// Does nothing to the AudioSource directly; the coroutine sees Stop on its next frame and
        /// then releases the source.
        /// </summary>
        public void StopPlayingSound(string name)
        {
            this.TrySetSoundData(name, soundData =>
            {
                soundData.Stop = true;
            });
            this.playingSounds.Remove(name);
        }

        /// <summary>
        /// Marks every tracked play, including ones whose name was already removed from
        /// playingSounds.
        /// </summary>
        public void StopPlayingAllSounds()
        {
            if (this.playingSounds.Count == 0)
            {
                return;
            }

            foreach (var soundData in this.playingSoundData.Values)
            {
                soundData.Stop = true;
            }

            this.playingSounds.Clear();
        }

        /// <summary>
        /// Only the names left after removing the exceptions get Stop set; the set is then rebuilt
        /// from the exception list, which also adds exception names that were not playing before.
        /// </summary>
        public void StopPlayingAllSounds(params string[] except)
        {
            if (this.playingSounds.Count == 0)
            {
                return;
            }

            foreach (var name in this.playingSounds.Except(except).Consume())
            {
                this.TrySetSoundData(name, soundData =>
                {
                    soundData.Stop = true;
                });
            }

            this.playingSounds.Clear();
            this.playingSounds.UnionWith(except);
        }

        /// <summary>
        /// Builds a new map giving every playing name except the exceptions the same speed; with no
        /// sounds playing, the current map is left as it is.
        /// </summary>
        public void AdjustSpeedOfAllSounds(float speed, params string[] except)
        {
            if (this.playingSounds.Count == 0)
            {
                return;
            }

            if (except != null && except.Length > 0)
            {
                this.newSoundSpeeds = this.playingSounds.Except(except)
                                                        .ToDictionary(x => x, x => speed);
            }
            else
            {
                this.newSoundSpeeds = this.playingSounds.ToDictionary(x => x, x => speed);
            }
        }

        public void ClearSpeedAdjustments()
        {
            this.newSoundSpeeds.Clear();
        }


        /// <summary>
        /// Time is a position in the clip in seconds, compared with AudioSource.time rather than
        /// with elapsed time.
        /// </summary>
        private struct TimeActionData
        {
            public float Time;
            public Action Callback;
        }

        /// <summary>
        /// Registers only for a name that is playing now, with a non-null callback and a time of 0
        /// or more; anything else is silently ignored. The coroutine fires the callback once the
        /// source reaches the time.
        /// </summary>
        public void OnPlayingSoundReachesTime(string name, float time, Action callback)
        {
            if (playingSounds.Contains(name) == false)
            {
                return;
            }

            if (callback == null)
            {
                return;
            }

            if (time < 0f)
            {
                return;
            }

            List<TimeActionData> actions;
            if (this.soundTimeActions.TryGetValue(name, out actions) == false)
            {
                actions = new List<TimeActionData>();
                this.soundTimeActions.Add(name, actions);
            }

            var data = new TimeActionData
            {
                Time = time,
                Callback = callback
            };

            actions.Add(data);
        }

        /// <summary>
        /// Returns false and does nothing when the name has no current play, so the control methods
        /// below are no-ops for sounds that are not playing.
        /// </summary>
        private bool TrySetSoundData(string name, Action<PlayingSoundData> action)
        {
            PlayingSoundData soundData;
            if (this.playingSoundData.TryGetValue(name, out soundData) == false)
            {
                return false;
            }

            action.Invoke(soundData);

            return true;
        }

        public void PauseSound(string name)
        {
            this.TrySetSoundData(name, soundData =>
            {
                soundData.Pause = true;
            });
        }

        public void UnpauseSound(string name)
        {
            this.TrySetSoundData(name, soundData =>
            {
                soundData.Pause = false;
            });
        }

        /// <summary>
        /// squelchNewSounds decides whether plays started after this call also begin muted; already
        /// playing sounds are muted either way.
        /// </summary>
        public void SquelchAllSounds(bool squelchNewSounds = false)
        {
            this.squelchingAllNewSounds = squelchNewSounds;

            foreach (var soundData in this.playingSoundData.Values)
            {
                soundData.Squelch = true;
            }
        }

        public void UnsquelchAllSounds()
        {
            foreach (var soundData in this.playingSoundData.Values)
            {
                soundData.Squelch = false;
            }

            this.squelchingAllNewSounds = false;
        }

        public void SquelchSound(string name)
        {
            this.TrySetSoundData(name, soundData =>
            {
                soundData.Squelch = true;
            });
        }

        public void UnsquelchSound(string name)
        {
            this.TrySetSoundData(name, soundData =>
            {
                soundData.Squelch = false;
            });
        }

        /// <summary>
        /// Setting SoundState raises HasStateChanged, so the coroutine restarts the fade from the
        /// current volume towards 0 over duration seconds and ends the play when it completes.
        /// </summary>
        public void FadeOutSound(string name, float duration = 1f)
        {
            this.TrySetSoundData(name, soundData =>
            {
                soundData.SoundState = PlayingSoundData.SoundStates.FadingOut;
                soundData.Duration = duration;
            });
        }

        /// <summary>
        /// Only read when a play begins, so changing it does not move a sound that is already
        /// playing.
        /// </summary>
        public void MarkSoundAsRandomStartTime(string name, bool enabled = true)
        {
            if (enabled)
            {
                this.randomStartTimeSounds.Add(name);
                return;
            }

            this.randomStartTimeSounds.Remove(name);
        }

        protected override void OnBehaviourAwake()
        {
            Initialise();
        }

        private bool initialised;

        /// <summary>
        /// Guarded by a flag so the public add/remove methods and Play can call it before Awake
        /// without rebuilding the dictionaries.
        /// </summary>
        private void Initialise()
        {
            if (this.initialised)
            {
                return;
            }            

            // Compares every ordered pair, ignoring case, so each duplicate pair is logged twice;
            // names differing only by case stay separate keys because the dictionaries below use
            // ordinal comparison.
            foreach (var s1 in this.attachedSoundEffects)
            {
                foreach (var s2 in this.attachedSoundEffects)
                {
                    if (ReferenceEquals(s1, s2) == false && string.Equals(s1.Name, s2.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        Debugging.Log("[SOUND EMITTER] Duplicate sound names found! " + s1.Name, Debugging.MessageTypes.Warning);
                    }
                }
            }

            this.soundEffects = this.attachedSoundEffects
                                    .ToQuery()
                                    .ToDictionary(x => x.Name,
                                                  x => x,
                                                  StringComparer.Ordinal);
            this.soundEffectShuffleBag = this.attachedSoundEffects
                                             .ToQuery()
                                             .ToDictionary(x => x.Name,
                                                          x => new ShuffleBag<AudioClip>(x.Sounds),
                                                          StringComparer.Ordinal);

            //Default to the time manager.
            if (timeProvider == null)
            {
                SetTimeProvider(TimeManager.Instance);
            }

            this.initialised = true;
        }

        /// <summary>
        /// Temporarily adds a sound effect to this emitter.
        /// </summary>
        public void AddSoundEffectToEmitter(string name, AudioClip clip)
        {
            // Called first so adding before Awake works on the serialized set instead of a null
            // dictionary.
            this.Initialise();

            SoundEffect se;
            // For an existing name, the clip array is rebuilt one longer and the same clip is
            // added to the existing bag, so both stay in step. Play reads from sharedSoundsObject
            // when one is set, so clips added here are not used in that case.
            if (this.soundEffects.TryGetValue(name, out se) == true)
            {
                sharedClipList.Clear();
                sharedClipList.AddRange(se.Sounds);
                sharedClipList.Add(clip);
                se = new SoundEffect(name, sharedClipList.ToArray());
                this.soundEffects[name] = se;
                this.soundEffectShuffleBag[name].Add(clip);
            }
            else
            {
                se = new SoundEffect(name, new[] { clip });
                this.soundEffects.Add(name, se);
                this.soundEffectShuffleBag.Add(name, new ShuffleBag<AudioClip>(se.Sounds));
            }            
        }

        public void RemoveSoundEffectFromEmitter(string name)
        {
            this.Initialise();
            this.soundEffects.Remove(name);
            this.soundEffectShuffleBag.Remove(name);
        }

        public bool DoesSoundExistOnEmitter(string name)
        {
            if (this.soundEffects == null)
            {
                return false;
            }
            return this.soundEffects.ContainsKey(name);
        }

        public float LengthOfLastPlaySound
        { get; private set; }

        /// <summary>
        /// Checks run in order: ignore flag, destroyed emitter, empty name, missing definitions,
        /// inactive object, unknown name, empty clip list, null clip, then the short-sound cap; any
        /// failure returns without starting a coroutine.
        /// </summary>
        private void Play(string name, float delay, float volume, Transform parentTransform = null, bool loop = false, float fadeInDuration = 0f, List<SoundEffectModifier> modifiers = null, bool attachedSound = false, float fadeAfterSeconds = 0f)
        {
            if (this.IgnorePlayCommands)
            {
                return;
            }

            // Unity's overloaded equality makes a destroyed component compare equal to null, so
            // this catches calls on destroyed emitters.
            if (this == null || this.gameObject == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(name))
            {
                Debugging.Log("[SOUND EMITTER] Tried to play sound effect with null or empty name.", Debugging.MessageTypes.Warning);
                return;
            }

            var soundEmitter = this;
            this.Initialise();

            if (this.sharedSoundsObject != null)
            {
                soundEmitter = this.sharedSoundsObject;
            }

            if (soundEmitter.soundEffects == null)
            {
                return;
            }

            // The activity check uses this emitter's object even when sounds come from
            // sharedSoundsObject.
            if (!globalPlayer)
            {
                if (gameObject.activeInHierarchy == false || gameObject.activeSelf == false)
                {
	                return;
                }
            }

            SoundEffect soundEffect;

            if (soundEmitter.soundEffects.TryGetValue(name, out soundEffect) == false)
            {
                Debugging.Log("[SOUND EMITTER] Sound effect \"" + name + "\" does not exist on this emitter!", Debugging.MessageTypes.Warning);
                return;
            }

            if (soundEffect.Sounds == null || soundEffect.Sounds.Length == 0)
            {
                return;
            }

            AudioClip sound;

            ShuffleBag<AudioClip> shuffle = null;

            // A single clip skips the bag; with several, the bag supplies one, or the first clip
            // is used when the name has no bag.
            if (soundEffect.Sounds.Length > 1)
            {
                if (soundEmitter.soundEffectShuffleBag.TryGetValue(name, out shuffle) == false)
                {
                    sound = soundEffect.Sounds[0];
                }
                else
                {
                    sound = shuffle.Pop();
                }
            }
            else
            {
                sound = soundEffect.Sounds[0];
            }

            if (sound == null)
            {
                Debugging.Log(String.Format("[SOUND EMITTER] Sound effect '{0}' on emitter '{1}' has no valid audio clips assigned!", name, this.gameObject.name), Debugging.MessageTypes.Warning);
                return;
            }

            // Only non-looping clips of 5 seconds or less are capped; for example a 3 s one-shot
            // counts, while a 3 s looped clip or an 8 s one-shot does not.
            bool onFixedColldown = loop == false && sound.length <= 5;

            // Set before the cap check, so it holds the drawn clip's length even when the cap
            // stops the play.
            this.LengthOfLastPlaySound = sound.length;

            if (onFixedColldown)
            {
                if (globalPlayingSounds.Count >= maximumPlayingShortSounds)
                {
                    // The drawn clip was not played, so Rewind is called on the bag before giving
                    // up.
                    if (shuffle != null)
                    {
                        shuffle.Rewind();
                    }
                    Debugging.Log(String.Format("[SOUND EMITTER] Maximum short sounds count reached. Effect '{0}' was not played.", name), Debugging.MessageTypes.Default);
                    return;
                }
            }
                

            // Clears Stop on any existing entry for this name before the new play starts; the new
            // coroutine installs its own entry later.
            this.TrySetSoundData(name, soundData =>
            {
                soundData.Stop = false;
            });
            this.playingSounds.Add(name);

            if (onFixedColldown)
            {
                globalPlayingSounds.Add(name);
            }

            //Make sure sound effects always play.
            Events.StartGlobalCoroutine(this.SoundEffectPlayer(name, sound, delay, volume, modifiers, parentTransform, loop, fadeInDuration, attachedSound, fadeAfterSeconds));
        }

        /// <summary>
        /// Records one instance per modifier type in the static map, which the coroutine uses to
        /// clean every known effect off reused sources, and returns a separate fresh instance for
        /// the caller.
        /// </summary>
        private T GetSoundEffectModifier<T>()
            where T : SoundEffectModifier, new()
        {
            Type type = typeof(T);
            if (allModifierTypes.ContainsKey(type) == false)
            {
                allModifierTypes.Add(type, new T());
            }

            return new T();
        }
        private static Dictionary<Type, SoundEffectModifier> allModifierTypes = new Dictionary<Type, SoundEffectModifier>(ReflectionUtilities.TypeComparer.Comparer);

        #region Types of Sounds
        /// <summary>
        /// Applied to a play's AudioSource on its first frame and again every frame, so changing a
        /// modifier's fields during play takes effect on the next frame.
        /// </summary>
        public abstract class SoundEffectModifier
        {
            public abstract void AddSoundModifierToAudioSource(AudioSource source);

            public abstract void CleanUpEffectOnSoundSource(AudioSource source);
        }

        /// <summary>
        /// For effects that are components: the subclass finds or adds the component and this class
        /// enables it; cleanup finds it by type, disables it and resets it through
        /// SetDefaultsOnModifier.
        /// </summary>
        public abstract class SoundEffectModifier<T>
            : SoundEffectModifier
            where T : Behaviour
        {
            protected abstract Behaviour AddEffectToSoundSource(AudioSource source);

            public override void AddSoundModifierToAudioSource(AudioSource source)
            {
                this.AddEffectToSoundSource(source).enabled = true;
            }

            /// <summary>
            /// Sealed so cleanup always works by component type and not through any state a
            /// modifier holds, since it is called on the instances kept in allModifierTypes.
            /// </summary>
            public sealed override void CleanUpEffectOnSoundSource(AudioSource source)
            {
                var component = source.GetComponent<T>();
                if (component != null)
                {
                    component.enabled = false;
                    this.SetDefaultsOnModifier(component);
                }
            }

            protected virtual void SetDefaultsOnModifier(T modifer)
            { }
        }

        public class LowPassSoundEffectModifier
            : SoundEffectModifier<AudioLowPassFilter>
        {
            private AudioLowPassFilter lowPass;

            public float CutOff = 5000f;
            public float Resonance = 1f;

            /// <summary>
            /// Caches the filter found or added on the first source it is used with; later calls
            /// reuse that filter and only push CutOff and Resonance to it.
            /// </summary>
            protected override Behaviour AddEffectToSoundSource(AudioSource source)
            {
                if (this.lowPass == null)
                {
                    this.lowPass = source.GetComponent<AudioLowPassFilter>();
                    if (this.lowPass == null)
                    {
                        this.lowPass = source.gameObject.AddComponent<AudioLowPassFilter>();
                    }
                }
                this.lowPass.cutoffFrequency = this.CutOff;
                this.lowPass.lowpassResonaceQ = this.Resonance;

                return this.lowPass;
            }

            /// <summary>
            /// Restores the same defaults as the CutOff and Resonance field initialisers, so a
            /// pooled source's disabled filter matches a fresh one.
            /// </summary>
            protected override void SetDefaultsOnModifier(AudioLowPassFilter modifer)
            {
                if (modifer != null)
                {
                    modifer.cutoffFrequency = 5000f;
                    modifer.lowpassResonaceQ = 1f;
                }
            }
        }

        public class BasicSoundEffectModifier
            : SoundEffectModifier
        {
            public AudioRolloffMode RollOffMode;

            public float Pitch = 1;
            public float Doppler = 1;
            
            public override void AddSoundModifierToAudioSource(AudioSource source)
            {
                source.pitch = this.Pitch;
                source.dopplerLevel = this.Doppler;
                source.rolloffMode = this.RollOffMode;
            }

            /// <summary>
            /// Resets the three properties this modifier sets to 1, 1 and Logarithmic, so a reused
            /// source does not keep an earlier play's pitch, doppler or rolloff.
            /// </summary>
            public override void CleanUpEffectOnSoundSource(AudioSource source)
            {
                source.pitch = 1f;
                source.dopplerLevel = 1f;
                source.rolloffMode = AudioRolloffMode.Logarithmic;
            }
        }
        #endregion

        /// <summary>
        /// Checks this emitter's own sounds, not sharedSoundsObject's, and returns false before
        /// Initialise has run.
        /// </summary>
        public bool CanPlaySound(string name)
        {
            if (this.soundEffects == null)
            {
                return false;
            }

            return this.soundEffects.ContainsKey(name);
        }

        public void PlaySound(string name)
        {
            this.Play(name, 0, 1f);
        }

        public void PlaySound(string name, float delay)
        {
            this.Play(name, delay, 1f);
        }

        public void PlaySound(string name, float delay, float volume)
        {
            this.Play(name, delay, volume);
        }

        public void PlaySound(string name, float delay, float volume, Transform parentTransform, bool loop)
        {
            this.Play(name, delay, volume, parentTransform, loop);
        }

        /// <summary>
        /// The only public overload that attaches the source to parentTransform and can schedule a
        /// fade-out; fadeInDuration is used for both the fade-in and that fade-out.
        /// </summary>
        public void PlayAttachedSound(string name, float delay, float volume, Transform parentTransform = null, bool loop = false, float fadeInDuration = 0f, float fadeAfterSeconds = 0f)
        {
            this.Play(name, delay, volume, parentTransform, loop, fadeInDuration, null, true, fadeAfterSeconds);
        }

        public void PlaySound(string name, float delay, float volume, Transform parentTransform, bool loop, float fadeInDuration)
        {
            this.Play(name, delay, volume, parentTransform, loop, fadeInDuration);
        }

        public void PlaySound(string name, float delay, float volume, float fadeInDuration = 0)
        {
            this.Play(name, delay, volume, null, false, fadeInDuration);
        }

        /// <summary>
        /// The out modifier is the instance the play uses each frame, so the caller can change its
        /// fields while the sound plays.
        /// </summary>
        public void PlaySound<M1>(string name, float delay, float volume, out M1 modifier, bool loop = false, float fadeInDuration = 0f, Transform parentTransform = null, bool attached = false)
            where M1 : SoundEffectModifier, new()
        {
            modifier = this.GetSoundEffectModifier<M1>();
            var m = new List<SoundEffectModifier>
            {
                modifier
            };

            this.Play(name, delay, volume, parentTransform, loop, fadeInDuration, m, attached);
        }

        /// <summary>
        /// Owns one play from start to finish: waits for the delay, prepares a pooled AudioSource,
        /// runs a per-frame loop until the play ends, then clears records and returns the source to
        /// the pool. It runs as a global coroutine, so it continues even if this emitter's own
        /// coroutines stop.
        /// </summary>
        private IEnumerator SoundEffectPlayer(string name, AudioClip sound, float delay, float volume, List<SoundEffectModifier> modifiers, Transform parentTransform, bool loop, float fadeInDuration, bool attachedSound, float fadeAfterSeconds)
        {
            if (delay > 0)
            {
                // The clock is chosen on each call, so switching useUnityTime mid-wait changes
                // which clock the wait uses.
                Func<float> getTime = () => useUnityTime ? Time.time : timeProvider.GetTime();
                float targetTime = getTime() + delay;
                while (targetTime > getTime())
                {
                    yield return null;
                }
            }

            if (modifiers == null)
            {
                modifiers = this.noModifiers;
            }

            AudioSource soundSource = null;
            // Destroyed sources compare equal to null, so the loop discards them until a live one
            // is found or the pool is empty.
            while (soundObjectPool.Count > 0 && soundSource == null)
            {
                soundSource = soundObjectPool.Pop();
            }
            if (soundSource != null)
            {
                soundSource.enabled = true;
                soundSource.Stop();
                soundSource.time = 0;
                soundSource.loop = false;
            }
            else
            {
                // Hidden from the hierarchy; it is never destroyed here but is pushed into the
                // pool when the play ends.
                soundSource = new GameObject { name = "Sound emitter", hideFlags = HideFlags.HideInHierarchy }.AddComponent<AudioSource>();
            }

            var parentTransform2 = this.transform;
            if (parentTransform != null)
            {
                parentTransform2 = parentTransform;
            }

            // Detached first so a source reused from an attached play does not stay parented to
            // another object.
            soundSource.transform.parent = null;
            soundSource.transform.position = parentTransform2.position;
            soundSource.clip = sound;            
            soundSource.gameObject.SetActive(true);

            // Every modifier type ever requested is cleaned off first, because a pooled source can
            // still hold effects from its previous play.
            allModifierTypes.ForEach((x, y) =>
                y.CleanUpEffectOnSoundSource(soundSource)
            );
            modifiers.ForEach(x =>
                x.AddSoundModifierToAudioSource(soundSource)
            );

            soundSource.dopplerLevel = DopplerEffect ? soundSource.dopplerLevel : 0f;
            soundSource.velocityUpdateMode = AudioVelocityUpdateMode.Dynamic;
            soundSource.loop = loop;

            // Removing before Add replaces any older play of the same name without a duplicate-key
            // exception; the older coroutine keeps its own reference.
            var soundData = PlayingSoundData.Create();
            this.playingSoundData.Remove(name);
            this.playingSoundData.Add(name, soundData);

            // Fade-in starts at volume 0. HasStateChanged is cleared because setting SoundState
            // raised it and the loop would otherwise treat it as a new change.
            if (fadeInDuration > 0)
            {
                soundSource.volume = 0;
                soundData.SoundState = PlayingSoundData.SoundStates.FadingIn;
                soundData.HasStateChanged = false;
                soundData.Duration = fadeInDuration;
                soundData.Elapsed = 0f;
                soundData.StartVolume = 0;
                soundData.TargetVolume = volume;
            }
            else
            {
                soundSource.volume = Mathf.Clamp01(volume);
            }

            if (this.randomStartTimeSounds.Contains(name))
            {
                // Any position from 0 to the clip's length.
                soundSource.time = UnityEngine.Random.Range(0f, sound.length);
            }

            bool isPaused = false;
            var player = parentTransform2.gameObject;
            var soundTransform = soundSource.transform;

            // The fade's working volume before squelch and global limits; for a non-fading play it
            // stays at the clamped requested volume.
            float volumeAdjustment = soundSource.volume;

            // Attached sounds are parented and ride along with the target; others are
            // re-positioned to the target each frame.
            if (attachedSound)
            {
                soundTransform.parent = parentTransform2;
                soundTransform.localPosition = Vector3.zero;
            }

            if (soundData.Squelch || this.squelchingAllNewSounds)
            {
                soundSource.volume = 0f;
            }

            soundSource.Play();

            List<TimeActionData> actions;
            // Reuses the name's callback list so callbacks registered for this name are checked by
            // this play.
            if (this.soundTimeActions.TryGetValue(name, out actions) == false)
            {
                actions = new List<TimeActionData>();
                this.soundTimeActions.Add(name, actions);
            }

            var canFadeOut = fadeAfterSeconds > 0f;

            // The loop ends on Stop, a destroyed target, an inactive target for a non-global
            // emitter, a finished non-looping clip, or a completed fade-out.
            while (soundData.Stop == false && player != null)
            {
                if (this.globalPlayer == false && (player.activeSelf == false || player.activeInHierarchy == false))
                {
                    break;
                }

                // On quit the coroutine exits without the cleanup below, so the source is not
                // pooled and OnSoundEnd is not raised.
                if (Events.IsGameQuitting)
                {
                    if (IsNullOrDestroyed(soundSource) == false)
                    {
                        volumeAdjustment = 0f;
                        soundSource.volume = 0f;
                        soundSource.Stop();
                    }
                    yield break;
                }

                // A requested pause only pauses a source that is still playing; a resume only
                // restarts one that is not, so a clip that ended while paused is handled by the
                // finished check below.
                bool pause = soundData.Pause;
                if (isPaused == false && pause == true)
                {
                    if (soundSource.isPlaying == true)
                    {
                        isPaused = true;
                        soundSource.Pause();
                    }
                }
                else if (isPaused == true && pause == false && soundSource.isPlaying == false)
                {
                    isPaused = false;
                    soundSource.Play();
                }

                if (isPaused == false)
                {
                    // A looping source found stopped is restarted from 0; a non-looping one ends
                    // the play.
                    if (soundSource.isPlaying == false)
                    {
                        if (loop == true)
                        {
                            soundSource.time = 0;
                            soundSource.Play();
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                float deltaTime = this.useUnityTime ? Time.deltaTime : timeProvider.GetDeltaTime();

                // Counts down in frame time; for example with fadeAfterSeconds 3 and
                // fadeInDuration 0.5, after about 3 s the state becomes FadingOut and the sound
                // fades to 0 over 0.5 s before the play ends.
                if (canFadeOut && fadeAfterSeconds > 0f)
                {
                    fadeAfterSeconds -= deltaTime;
                    if (fadeAfterSeconds <= 0f)
                    {
                        canFadeOut = false;
                        soundData.SoundState = PlayingSoundData.SoundStates.FadingOut;
                        soundData.Duration = fadeInDuration;
                    }
                }

                if (isPaused == false)
                {
                    if (soundData.SoundState == PlayingSoundData.SoundStates.FadingIn || soundData.SoundState == PlayingSoundData.SoundStates.FadingOut)
                    {
                        // Only a fade-out needs set-up here: it starts from the current working
                        // volume and targets 0. A fade-in was set up when the play started.
                        if (soundData.HasStateChanged)
                        {
                            soundData.HasStateChanged = false;

                            switch (soundData.SoundState)
                            {
                                case PlayingSoundData.SoundStates.FadingOut:
                                    soundData.Elapsed = 0f;
                                    soundData.StartVolume = volumeAdjustment;
                                    soundData.TargetVolume = 0f;
                                    break;
                            }
                        }

                        soundData.Elapsed += deltaTime;

                        // For example, fading out from 0.8 over 2 s, after 1 s linear is 0.5 and
                        // the working volume is 0.4.
                        float linear = Mathf.Clamp01(soundData.Elapsed / soundData.Duration);
                        volumeAdjustment = Mathf.Lerp(soundData.StartVolume, soundData.TargetVolume, linear);

                        // A finished fade-out ends the play; a finished fade-in returns to None
                        // and holds its target volume.
                        if (linear >= 1f)
                        {
                            if (soundData.SoundState == PlayingSoundData.SoundStates.FadingOut)
                            {
                                break;
                            }
                            else
                            {
                                soundData.SoundState = PlayingSoundData.SoundStates.None;
                            }
                        }
                    }
                }

                // The time provider's pause only applies when Unity time is not in use; resuming
                // is blocked while the sound's own Pause flag is set.
                if (this.useUnityTime == false && timeProvider != null)
                {
                    if (timeProvider.Paused == true && isPaused == false)
                    {
                        soundSource.Pause();
                        isPaused = true;
                    }
                    else if (timeProvider.Paused == false && isPaused == true && pause == false)
                    {
                        soundSource.Play();
                        isPaused = false;
                    }
                }

                if (actions.Count > 0)
                {
                    // Walks backwards so RemoveAt does not skip the next entry; each callback
                    // fires once, on the first frame the source's time reaches it.
                    for (int i = actions.Count - 1; i >= 0; i--)
                    {
                        var actionData = actions[i];
                        if (soundSource.time >= actionData.Time)
                        {
                            actionData.Callback();
                            actions.RemoveAt(i);
                        }
                    }
                }

                // For example, working volume 0.8, GlobalVolume 0.5 and a provider returning 0.9
                // give min(0.8, 0.5) × 0.9 = 0.45; squelch overrides all of this with 0.
                soundSource.volume = soundData.Squelch ? 0f : Mathf.Min(volumeAdjustment, soundEmitterGlobalVolume) * globalVolumeProvider();

                // Reapplied every frame, so modifiers that write AudioSource properties override
                // any change made to those properties elsewhere.
                for (int i = 0; i < modifiers.Count; i++)
                {
                    modifiers[i].AddSoundModifierToAudioSource(soundSource);
                }

                if (attachedSound == false)
                {
                    soundTransform.position = parentTransform2.position;
                }
                yield return null;
            }

            PlayingSoundData currentData;
            // Only the newest play of a name removes the name's entries; an older play replaced by
            // a newer one leaves them alone.
            bool isCurrent = this.playingSoundData.TryGetValue(name, out currentData) && currentData == soundData;
            if (isCurrent)
            {
                globalPlayingSounds.Remove(name);
                this.playingSounds.Remove(name);
                this.playingSoundData.Remove(name);
            }

            // Released even when not current, because this object belongs only to this coroutine
            // once a newer play has replaced its entry.
            PlayingSoundData.Release(soundData);

            if (isCurrent)
            {
                // Clears pending callbacks only for the current play, so an older play ending does
                // not drop callbacks registered for the newer one.
                actions.Clear();
            }

            soundSource.Stop();

            // Raised while the source is still active and positioned where the sound ended, before
            // it is reset and pooled.
            this.OnSoundEnd.Invoke(name, soundSource.transform);

            // Puts the source back to an unparented, clipless, inactive state with pitch 1 before
            // pooling, so a later play starts from known settings.
            soundSource.enabled = false;
            soundSource.transform.parent = null;
            soundSource.clip = null;
            soundSource.gameObject.SetActive(false);

            soundSource.pitch = 1;

            soundObjectPool.Push(soundSource);
        }
    }
}
