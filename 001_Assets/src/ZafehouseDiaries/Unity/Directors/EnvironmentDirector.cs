/*
 * Drives the scene's ambient environment (skybox, looping day, night and rain sounds, rain
 * particles and lightning flashes) from the loaded domain's clock and weather and from diary entry
 * cinematic effects. Listeners registered in Start route domain load and unload, watch
 * time-acceleration progress and end, and main-menu activation into UpdateEnvironment, the unload
 * reset and ConfigureForMainMenu. Three fields carry shared state: currentDayNightState stops a
 * transition from repeating, rainIntensity picks particle emission, rain volume and thunder
 * frequency, and a non-null rainCoroutine marks rain as running. While rain runs, a coroutine
 * periodically rolls for thunder, which plays a DOTween sequence flashing window glass emission
 * and the lightning lights.
 */
using Assets.Scripts.WorldData.Broadcast;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Timelogs;
using DG.Tweening;
using Dalrolin.Core;
using Dalrolin.Linq;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.GameStates;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ZafehouseDiaries.Unity.Cameras;
using ZafehouseDiaries.Unity.Entities;
using ZafehouseDiaries.Unity.UserInterface;
using Assets.Scripts.WorldData.Places.Data;

namespace ZafehouseDiaries.Unity.Directors
{
    public class EnvironmentDirector : Singleton<EnvironmentDirector>, IWorldListener, IDisposable
    {
        [SerializeField] private ParticleEmitter rainParticles;
        [SerializeField] private Material daySkybox;
        [SerializeField] private Material nightSkybox;
        [SerializeField] private List<Light> lightningLights;
        /// <summary>
        /// Parallel to lightningLights by index. Each light's intensity is captured in Start and
        /// used as that light's peak, because a flash resets intensity to 0.
        /// </summary>
        private List<float> lightningMaxIntensities;
        /// <summary>
        /// Colour of the first lightning light, used by the parameterless DoLightningEffect.
        /// </summary>
        private Color lightningBaseColour;
        [SerializeField] private List<MeshRenderer> windowGlass;
        [CacheComponent] private Dalrolin.Unity.Audio.SoundEmitter sfxEmitter;
        /// <summary>
        /// Non-null exactly while rain is running; StartRain and StopRain test it instead of
        /// keeping a separate flag.
        /// </summary>
        private IEnumerator rainCoroutine;
        /// <summary>
        /// The flash currently playing; it is set back to null when the flash completes.
        /// </summary>
        private Sequence lightningTween;
        /// <summary>
        /// Undefined after the menu reset or domain unload, so the next day or night transition is
        /// never skipped by the early-return guard.
        /// </summary>
        private DayNightStates currentDayNightState;

        private void Start()
        {
            //This is to inform of domain switched.
            DomainGameEntity.OnPostDomainLoad.AddListener(OnDomainLoad);
            DomainGameEntity.OnPreDomainUnload.AddListener(OnDomainUnload);

            //Configure the world on watch progress changed.
            WatchGameEntity.OnWatchTimeAccelerationProgressChanged.AddListener(OnWatchProgressChanged);
            WatchGameEntity.OnWatchEndTimeAcceleration.AddListener(OnWatchEnd);

            GameStateManager.OnGameStateActivation += GameStateManager_OnGameStateActivation;

            // Intensities must be read before the lights are deactivated. Start also assumes at
            // least one lightning light, since the base colour is read from index 0.
            lightningMaxIntensities = lightningLights.Select(x => x.intensity).ToList(true);
            lightningLights.ForEach(x => x.gameObject.Deactivate());
            lightningBaseColour = lightningLights[0].color;

            ConfigureForMainMenu();
        }

        private void GameStateManager_OnGameStateActivation(Dalrolin.Unity.GameStates.GameState gameState)
        {
            if (gameState is ZafehouseDiaries.GameStates.MainMenuGameState)
            {
                ConfigureForMainMenu();
            }
        }
      
        public static void FadeOutAllEnvironmentSounds(float duration)
        {
            var emit = Instance.sfxEmitter;
            emit.FadeOutSound("Night", duration);
            emit.FadeOutSound("Day", duration);
            emit.FadeOutSound("Rain", duration);
            emit.FadeOutSound("Thunder", duration);
        }

        private void ConfigureForMainMenu()
        {
            // When the menu is opened over a game in progress, the running scene keeps its sky,
            // sounds and rain.
            if (MainMenuManager.ActiveMenuConfiguration == MainMenuManager.MenuConfigurations.GameInProgress)
            {
                return;
            }

            FadeOutAllEnvironmentSounds(0.5f);

            WorldCamera.Instance.GetComponent<Skybox>().material = nightSkybox;
            // StopRain returns early when no rain coroutine exists, so the particles are also
            // deactivated separately on the next line.
            StopRain(true, true);
            rainParticles.gameObject.Deactivate();
            this.currentDayNightState = DayNightStates.Undefined;
            this.rainIntensity = CinematicData.CustomEffectTypes.CLEAR_WEATHER;
        }

        private void OnWatchProgressChanged(WatchGameEntity.WatchAccelerationData watchData)
        {
            // During acceleration only the lighting follows the clock on each tick. Skybox,
            // ambience and rain wait until acceleration ends.
            UpdateEnvironment(false, false);
        }

        private void OnWatchEnd(WatchGameEntity.WatchAccelerationData watchData)
        {
            // Only a finished acceleration applies the full day, night and weather state, with
            // gradual sound transitions.
            if (watchData.IsAccelerationFinished)
            {
                UpdateEnvironment(true, false);
            }
        }

        /// <summary>
        /// Effects are applied in list order, so later ones win: [RAIN, CLEAR_WEATHER] ends clear.
        /// rainIntensity is set before StartRain because StartRain reads it for emission and
        /// volume. Effect values other than these five are ignored.
        /// </summary>
        public static void ParseEnvironmentDiaryEntry(Entry entry)
        {
            var cineData = entry.TryGetCinematicData();
            if (cineData == null) return;
            if (cineData.CustomEffects.Count == 0) return;

            foreach (var action in cineData.CustomEffects)
            {
                switch (action)
                {
                    case CinematicData.CustomEffectTypes.CLEAR_WEATHER:
                        Instance.rainIntensity = action;
                        // Not immediate and with sounds, so the rain sound fades over 5 seconds.
                        Instance.StopRain(false, false);
                        break;
                    case CinematicData.CustomEffectTypes.STORM:
                    case CinematicData.CustomEffectTypes.RAIN:
                        Instance.rainIntensity = action;
                        Instance.StartRain();
                        break;
                    case CinematicData.CustomEffectTypes.SUNRISE:
                        // Diary-driven transitions use the gradual branch, a 10-second crossfade.
                        Instance.TransitionToDay(false, false);
                        break;
                    case CinematicData.CustomEffectTypes.SUNSET:
                        Instance.TransitionToNight(false, false);
                        break;
                }
            }
        }

        /// <summary>
        /// With setDayNightAndRain false, only LightDirector lighting is updated. immediate is
        /// passed on to make sound transitions instant. Nothing happens without a loaded domain.
        /// </summary>
        private void UpdateEnvironment(bool setDayNightAndRain, bool immediate)
        {
            if (!DomainGameEntity.IsDomainLoaded)
            {
                return;
            }

            var now = WatchGameEntity.CurrentTime;
            // The weather flag is true for every weather value except CLEAR.
            LightDirector.SetTimeOfDay(now.Hour, now.Minute, DomainGameEntity.CurrentModel.ActiveSector.Weather.Currentweather != WeatherData.Categories.CLEAR, immediate);

            if (setDayNightAndRain)
            {
                // DAY is checked first. If the sector time is in neither window, the current sky
                // and ambience are kept.
                if (DomainGameEntity.CurrentModel.ActiveSector.Time.IsInTimeWindow(TimeWindow.Flags.DAY))
                {
                    TransitionToDay(immediate);
                } else if (DomainGameEntity.CurrentModel.ActiveSector.Time.IsInTimeWindow(TimeWindow.Flags.NIGHT))
                {
                    TransitionToNight(immediate);
                }

                // Weather values other than these three leave the rain as it is.
                switch (DomainGameEntity.CurrentModel.ActiveSector.Weather.Currentweather)
                {
                    case WeatherData.Categories.RAIN:
                        rainIntensity = CinematicData.CustomEffectTypes.RAIN;
                        StartRain();
                        break;
                    case WeatherData.Categories.STORM:
                        rainIntensity = CinematicData.CustomEffectTypes.STORM;
                        StartRain();
                        break;
                    case WeatherData.Categories.CLEAR:
                        rainIntensity = CinematicData.CustomEffectTypes.CLEAR_WEATHER;
                        StopRain();
                        break;
                }

            }
        }

        private CinematicData.CustomEffectTypes rainIntensity = CinematicData.CustomEffectTypes.CLEAR_WEATHER;

        /// <summary>
        /// An early return when already night keeps the looping sound from restarting. noSounds
        /// skips audio but still swaps the skybox and records the state.
        /// </summary>
        private void TransitionToNight(bool immediate = false, bool noSounds = false)
        {
            if (this.currentDayNightState == DayNightStates.Night)
            {
                return;
            }

            if (immediate)
            {
                if (!noSounds)
                {
                    // Differs from the gradual branch only in 0f versus 10f, matching the Day
                    // fade-out duration below.
                    sfxEmitter.PlayAttachedSound("Night", 0f, 0.5f, WorldCamera.Instance.transform, true, 0f, 0f);
                    sfxEmitter.FadeOutSound("Day", 0f);
                }
            }
            else
            {
                if (!noSounds)
                {
                    sfxEmitter.PlayAttachedSound("Night", 0f, 0.5f, WorldCamera.Instance.transform, true, 10f, 0f);
                    sfxEmitter.FadeOutSound("Day", 10f);
                }
            }

            WorldCamera.Instance.GetComponent<Skybox>().material = nightSkybox;
            this.currentDayNightState = DayNightStates.Night;
        }

        /// <summary>
        /// Mirrors TransitionToNight with the day skybox and the sounds swapped.
        /// </summary>
        private void TransitionToDay(bool immediate = false, bool noSounds = false)
        {
            if (this.currentDayNightState == DayNightStates.Day)
            {
                return;
            }

            if (immediate)
            {
                if (!noSounds)
                {
                    sfxEmitter.PlayAttachedSound("Day", 0f, 0.5f, WorldCamera.Instance.transform, true, 0f, 0f);
                    sfxEmitter.FadeOutSound("Night", 0f);
                }
            }
            else
            {
                if (!noSounds)
                {
                    sfxEmitter.PlayAttachedSound("Day", 0f, 0.5f, WorldCamera.Instance.transform, true, 10f, 0f);
                    sfxEmitter.FadeOutSound("Night", 10f);
                }
            }

            WorldCamera.Instance.GetComponent<Skybox>().material = daySkybox;
            this.currentDayNightState = DayNightStates.Day;
        }

        private enum DayNightStates
        {
            Undefined,
            Day,
            Night
        }

        /// <summary>
        /// Emission is updated on every call, even while rain already runs, so going from RAIN to
        /// STORM raises it from 150 to 300 without a restart. The coroutine, sound and particle
        /// activation happen only on the first start. CLEAR_WEATHER leaves emission untouched.
        /// </summary>
        private void StartRain()
        {
            if (rainIntensity == CinematicData.CustomEffectTypes.RAIN)
            {
                rainParticles.minEmission = 150f;
                rainParticles.maxEmission = 150f;
            }
            else if (rainIntensity == CinematicData.CustomEffectTypes.STORM)
            {
                rainParticles.minEmission = 300f;
                rainParticles.maxEmission = 300f;
            }

            if (this.rainCoroutine != null)
            {
                return;
            }

            RestartCoroutine(ref rainCoroutine, DoRain());

            // Volume is 0.5 for RAIN and 1 for any other intensity, i.e. STORM. A later RAIN to
            // STORM switch keeps the first volume.
            sfxEmitter.PlayAttachedSound("Rain", 0f, rainIntensity == CinematicData.CustomEffectTypes.RAIN ? 0.5f : 1f, WorldCamera.Instance.transform, true, 5f, 0f);
            rainParticles.gameObject.Activate();
        }

        /// <summary>
        /// Does nothing when rain isn't running. Both branches hide the particles at once and
        /// differ only in sound: an immediate stop, or a 5-second fade.
        /// </summary>
        private void StopRain(bool immediate = false, bool noSounds = false)
        {
            if (this.rainCoroutine == null)
            {
                return;
            }

            StopAndNullCoroutine(ref this.rainCoroutine);

            if (immediate)
            {
                if (!noSounds)
                {
                    sfxEmitter.StopPlayingSound("Rain");
                }

                rainParticles.gameObject.Deactivate();
            }
            else
            {
                if (!noSounds)
                {
                    sfxEmitter.FadeOutSound("Rain", 5f);
                }

                rainParticles.gameObject.Deactivate();
            }
        }

        /// <summary>
        /// thunderChance starts at 1, so the first check is meant to thunder. After a strike it
        /// drops to 0 and then gains 0.1 under RAIN or 0.2 otherwise per 30–60 s wait, capped at 1.
        /// Under RAIN that takes 10 waits to reach 1 again, under STORM 5. rainIntensity is read on
        /// each loop, so changes take effect live.
        /// </summary>
        private IEnumerator DoRain()
        {
            var thunderChance = 1f;
            while (true)
            {
                if (Rng.Value <= thunderChance)
                {
                    DoThunderEffect();
                    thunderChance = 0f;
                }

                thunderChance = Mathf.Min(1f, thunderChance + (rainIntensity == CinematicData.CustomEffectTypes.RAIN ? 0.1f : 0.2f));
                yield return new WaitForSeconds(Rng.Range(30f, 60f));
            }
        }

        public static void DoLightningEffect()
        {
            DoLightningEffect(Instance.lightningBaseColour, 0f);
        }

        /// <summary>
        /// Builds one parent sequence (an optional delay, then every window and light sequence
        /// joined in parallel). A window flash lasts 3.9 s (three 0.3 s steps to 0.7, 0.3 and 0.8,
        /// then a 3 s fade). A light waits 0.35 s, steps through half, a tenth and the full stored
        /// intensity, then fades over 2 s: 3.25 s in all.
        /// </summary>
        public static void DoLightningEffect(Color lightColour, float delay)
        {
            // A call made while a flash is still playing hands the old sequence to NullTween
            // before starting a fresh one.
            TweenUtilities.NullTween(ref Instance.lightningTween);
            Instance.lightningTween = DOTween.Sequence();

            if (delay > 0f)
            {
                Instance.lightningTween.AppendInterval(delay);
            }
            
            for (int wi = 0; wi < Instance.windowGlass.Count; wi++)
            {
                var glass = Instance.windowGlass[wi];

                // The tweens change only this captured local. The material is rewritten with it
                // here and on every update, because the tween itself never touches the glass.
                var e = 0f;

                Dalrolin.Unity.Rendering.StartSettingMaterialProperties(glass)
                    .Set("_EmissionColor", lightColour)
                    .Emission(e)
                    .Apply();

                var emissionSeq = DOTween.Sequence();
                emissionSeq.Append(DOTween.To(() => e, x => e = x, 0.7f, 0.3f));
                emissionSeq.Append(DOTween.To(() => e, x => e = x, 0.3f, 0.3f));
                emissionSeq.Append(DOTween.To(() => e, x => e = x, 0.8f, 0.3f));
                emissionSeq.Append(DOTween.To(() => e, x => e = x, 0f, 3f));
                emissionSeq.SetEase(Ease.InOutBounce);

                emissionSeq.OnUpdate(() =>
                {
                    Dalrolin.Unity.Rendering.StartSettingMaterialProperties(glass)
                        .Set("_EmissionColor", lightColour)
                        .Emission(e)
                        .Apply();
                });

                Instance.lightningTween.Join(emissionSeq);
            }

            for (int li = 0; li < Instance.lightningLights.Count; li++)
            {
                var light = Instance.lightningLights[li];
                // The same index is valid here because the list was built from lightningLights in
                // Start.
                var maxIntensity = Instance.lightningMaxIntensities[li];

                light.intensity = 0f;
                light.color = lightColour;
                // A light is active only for its flash; its sequence deactivates it again on
                // completion, as Start left it.
                light.gameObject.Activate();

                var seq = DOTween.Sequence();
                seq.AppendInterval(0.35f);
                seq.Append(light.DOIntensity(maxIntensity * 0.5f, 0.3f));
                seq.Append(light.DOIntensity(maxIntensity * 0.1f, 0.3f));
                seq.Append(light.DOIntensity(maxIntensity * 1f, 0.3f));
                seq.Append(light.DOIntensity(maxIntensity * 0f, 2f));

                Instance.lightningTween.SetEase(Ease.InOutBounce);

                seq.OnComplete(() =>
                {
                    light.gameObject.Deactivate();
                });

                Instance.lightningTween.Join(seq);
            }

            // Clearing the field lets the next flash start from nothing.
            Instance.lightningTween.OnComplete(() =>
            {
                Instance.lightningTween = null;
            });
        }

        /// <summary>
        /// Each thunder roll pairs a flash in the base colour with no delay with the thunder sound
        /// at full volume.
        /// </summary>
        private void DoThunderEffect()
        {
            DoLightningEffect();
            sfxEmitter.PlayAttachedSound("Thunder", 0f, 1f, WorldCamera.Instance.transform, false, 0f, 0f);
        }

        private void OnDomainLoad()
        {
            // A newly loaded domain sets sky, ambience and rain at once, with no fades.
            UpdateEnvironment(true, true);
        }

        /// <summary>
        /// The order matters. Rain stops silently, the night skybox is set without sound, and only
        /// then is the state reset to Undefined so the next load runs its transition. Remaining
        /// sounds fade over 0.1 s.
        /// </summary>
        private void OnDomainUnload()
        {
            StopRain(true, true);
            TransitionToNight(true, true);
            currentDayNightState = DayNightStates.Undefined;
            rainIntensity = CinematicData.CustomEffectTypes.CLEAR_WEATHER;
            FadeOutAllEnvironmentSounds(0.1f);
        }

        /// <summary>
        /// Has an empty body.
        /// </summary>
        void IDisposable.Dispose()
        {
        }
    }
}
