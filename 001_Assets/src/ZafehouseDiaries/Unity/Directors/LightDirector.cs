/*
 * Drives scene lighting and camera effects for a time of day, for the main menu, for the
 * back-to-diary view and for each epilogue. Start records the inspector intensities of the sun,
 * fill and lamp lights as maxima, and the sun's starting yaw as the centre of its pan range.
 * SetTimeOfDayInternal scales every light from those maxima, so Start must run before any time of
 * day is set. Scene lights are collected lazily once and can be switched off and back on together.
 * Bloom and volumetric settings keep static state shared by all callers: the first bloom value
 * read becomes the "normal" intensity that resets return to.
 */
namespace ZafehouseDiaries.Unity.Directors
{
	using System.Collections.Generic;
	using DG.Tweening;
	using Kino;
	using Dalrolin;
	using Dalrolin.Linq;
	using Dalrolin.Unity;
	using Dalrolin.Unity.Entities;
	using Dalrolin.Unity.GameStates;
	using UnityEngine;
	using ZafehouseDiaries.Unity.Cameras;

	public class LightDirector : Singleton<LightDirector>
	{
		/// <summary>
		/// Wraps one scene light with its inspector shadow mode and a saved enabled flag. Restore
		/// without a prior Save sets enabled to false, the bool's default. Every method skips a
		/// destroyed or null light.
		/// </summary>
		class SceneLightData 
		{
			public Light BackingLight { get; private set; }
			public LightShadows DefaultShadows { get; private set; }
			bool lightState;
			public SceneLightData( Light light )
			{
				this.BackingLight = light;
				this.DefaultShadows = light.shadows;
			}
			public void Save()
			{
				if( this.BackingLight != null )
					this.lightState = this.BackingLight.enabled;
			}
			public void Restore()
			{
				if( this.BackingLight != null )
					this.BackingLight.enabled = this.lightState;
			}
			public void Disable()
			{
				if( this.BackingLight != null )
					this.BackingLight.enabled = false;
			}
		}

		/// <summary>
		/// Time of day as SetTimeOfDayInternal takes it: DayProgress runs from 0 at 6:00 to 1 at
		/// 18:00, and any negative value means night.
		/// </summary>
		public struct TimeOfDaySettings
		{
			public float DayProgress;
			public bool IsRaining;
		}

		[SerializeField] Sunshine volumeticLighting;
		[SerializeField] Light directionalLight;
		[SerializeField] Texture2D sunCookie;
		float mainLightMaxIntensity;
		[SerializeField] Light dayFillLight;
		float fillLightMaxIntensity;
		Vector3 sunPanRange;
		[SerializeField] GameObject volumetricLightBlockers;
		[SerializeField] Material lampEmissionMaterial;

		[SerializeField] List<Light> lampLights;
		/// <summary>
		/// Parallel to lampLights by index, filled once in Start; lampLights must keep the same
		/// count and order afterwards.
		/// </summary>
		List<float> lampLightMaxIntensities;

		[SerializeField] AnimationCurve sunPanCurve;

		/// <summary>
		/// Null until Initialise first runs; after that the set of lights is never refreshed.
		/// </summary>
		SceneLightData[] sceneLights = null;

		/// <summary>
		/// Zero means the camera's bloom has not been read yet; the first bloom call stores it, and
		/// a stored 0 is read again on the next call.
		/// </summary>
		static float normalBloomIntensity = 0;
		static Sequence bloomTween;

		TimeOfDaySettings lastSettings;

		Tween sunAngleTween;

		void Start()
		{
			this.mainLightMaxIntensity = this.directionalLight.intensity;
			this.fillLightMaxIntensity = this.dayFillLight.intensity;

			float startAngle = this.directionalLight.transform.localEulerAngles.y;

			// x and z bound the sun's yaw a quarter turn either side of its start; y keeps the
			// start and is not read by the lerp.
			this.sunPanRange = new Vector3( startAngle - 90, startAngle, startAngle + 90);

			this.lampLightMaxIntensities = this.lampLights.Select(x => x.intensity).ToList();

			Initialise();
			GameStateManager.OnGameStateActivation += GameStateManager_OnGameStateActivation;
			this.volumetricLightBlockers.Activate();
		}

		void GameStateManager_OnGameStateActivation( GameState gameState )
		{
			if( gameState is GameStates.MainMenuGameState )
			{
				ConfigureForMainMenu();
			}
		}

		static void Initialise()
		{
			// Runs once per instance, so lights created later are not part of the enable, disable
			// or shadow sweeps.
			if( Instance.sceneLights == null )
			{
				var lights = FindComponentsInRootOfType<Light>();

				Instance.sceneLights = lights.Select( x => new SceneLightData( x ) ).ToArray();
			}
		}

		public static void DisableAllSceneLights()
		{
			Initialise();
			// Calling this twice before EnableAllSceneLights overwrites the saved states with
			// false, so the restore leaves every light off.
			foreach( var x in Instance.sceneLights )
			{
				x.Save();
				x.Disable();
			}
		}

		public static void EnableAllSceneLights() 
		{
			Initialise();
			foreach( var x in Instance.sceneLights )
				x.Restore();
		}

		public static void SetVeryLowShadowMode(bool enabled)
		{
			Initialise();
			foreach( var x in Instance.sceneLights )
			{
				// Directional lights other than directionalLight are left as they are; every other
				// light type loses its shadows when enabled is true and gets its default shadows
				// back when it is false.
				if( x.BackingLight.type == LightType.Directional )
				{
					if( x.BackingLight == Instance.directionalLight )
					{
						//for day, we need it enabled but with no shadows.
						x.BackingLight.shadows = enabled?LightShadows.None:x.DefaultShadows;
						x.BackingLight.cookie = enabled?Instance.sunCookie:null;
					}
				}
				else
				{
					x.BackingLight.shadows = enabled ? LightShadows.None : x.DefaultShadows;
				}
			}
		}

		/// <summary>
		/// Multiplies the stored normal bloom and goes there and back, each leg taking half the
		/// duration. Example: normal 0.8, intensity 2, duration 1 ramps to 1.6 over 0.5s, then back
		/// to 0.8 over 0.5s. A call made while a ramp is still running is ignored.
		/// </summary>
		public static void RampBloomIntensityAndReset( float intensity, float duration)
		{
			if( bloomTween != null ) return;
			var bloom = WorldCamera.Instance.GetComponent<Bloom>();
			if( normalBloomIntensity == 0 )
			{
				normalBloomIntensity = bloom.intensity;
			}

			duration *= 0.5f;

			intensity *= normalBloomIntensity;
			
			bloomTween = DOTween.Sequence();
			bloomTween.Append( DOTween.To( () => bloom.intensity, x => bloom.intensity = x, intensity, duration ) );
			bloomTween.Append( DOTween.To( () => bloom.intensity, x => bloom.intensity = x, normalBloomIntensity, duration ) );
			// The ease applies to the sequence as a whole, not to each leg separately.
			bloomTween.SetEase( Ease.InOutSine );
			bloomTween.OnComplete( () => bloomTween = null );
		}

		/// <summary>
		/// Unlike the ramp, intensity here is an absolute value, not a multiple of the normal
		/// bloom.
		/// </summary>
		public static void SetBloomIntensity( float intensity )
		{
			TweenUtilities.NullTween( ref bloomTween );
			var bloom = WorldCamera.Instance.GetComponent<Bloom>();
			if( normalBloomIntensity == 0 )
			{
				normalBloomIntensity = bloom.intensity;
			}
			bloom.intensity = intensity;
		}

		public static void ResetBloomIntensity()
		{
			TweenUtilities.NullTween( ref bloomTween );
			var bloom = WorldCamera.Instance.GetComponent<Bloom>();
			if( normalBloomIntensity == 0 )
			{
				normalBloomIntensity = bloom.intensity;
			}
			bloom.intensity = normalBloomIntensity;
		}

		public static void EnableVolumetricLighting()
		{
			// When the option is off nothing is switched on, but ResetVolumetricLighting still
			// writes its scatter values.
			if(!GameOptionsManager.IsOptionEnabled("Graphics.GodRays"))
				return;

			Instance.volumeticLighting.gameObject.Activate();
			Instance.volumetricLightBlockers.gameObject.Activate();
			Instance.directionalLight.gameObject.Activate();
			WorldCamera.Instance.GetComponent<SunshineCamera>().Enable();
			WorldCamera.Instance.GetComponent<SunshinePostprocess>().Enable();
			
		}

		public static void DisableVolumetricLighting()
		{
			Instance.volumeticLighting.gameObject.Deactivate();
			Instance.volumetricLightBlockers.gameObject.Deactivate();
			Instance.directionalLight.gameObject.Deactivate();
			WorldCamera.Instance.GetComponent<SunshineCamera>().Disable();
			WorldCamera.Instance.GetComponent<SunshinePostprocess>().Disable();
		}

		public static void ResetVolumetricLighting()
		{
			EnableVolumetricLighting();
			Instance.volumeticLighting.ScatterIntensity = 0.5f;
			Instance.volumeticLighting.ScatterOvercastMovement = new Vector3( 0.4f, 0.4f );
		}

		public static void ConfigureCinematicVolumetricLighting()
		{
			Instance.volumeticLighting.ScatterIntensity = 1;
			Instance.volumeticLighting.ScatterOvercastMovement = new Vector3( 0.75f, 0.75f );
		}

		public static void ConfigureForEpilogue( Assets.Scripts.WorldData.Templates.Places.EndingEvents.EndingEventTemplate.EndingTypes endType )
		{
			// Any weather other than CLEAR counts as rain, which dims the sun and keeps the lamps
			// at full.
			bool raining = DomainGameEntity.CurrentModel.ActiveSector.Weather.Currentweather != Assets.Scripts.WorldData.Places.Data.WeatherData.Categories.CLEAR;
			switch( endType )
			{
			case Assets.Scripts.WorldData.Templates.Places.EndingEvents.EndingEventTemplate.EndingTypes.WIN:
				SetTimeOfDay( 12, 0, raining, true );
				ConfigureCinematicVolumetricLighting();
				LightDirector.SetBloomIntensity( 0.5f );
				break;
			case Assets.Scripts.WorldData.Templates.Places.EndingEvents.EndingEventTemplate.EndingTypes.LOSE:
				// Hour 0 falls outside 6 to 18, so this is night: sun and fill are off and the
				// lamps are at their maximum.
				SetTimeOfDay( 0, 0, raining, true );
				DisableVolumetricLighting();
				break;
			}
		}

		public static void ConfigureForBackToDiary()
		{
			SetTimeOfDay( 0, 0, false, true );

			// Runs on the next frame, after SetTimeOfDay, so it puts the lamps at full and sets
			// scatter to 0.5 over the values that call just set.
			Events.ScheduleActionForNextUpdateFrame(()=>{
				Instance.lampEmissionMaterial.SetFloat( "_Emission", 1.0f );
				Instance.lampLights.ForEachIndexed((light, i)=>{
					light.intensity = Instance.lampLightMaxIntensities[i];
				});
				LightDirector.ResetBloomIntensity();
				LightDirector.ResetVolumetricLighting();	
			});
		}

		public static void ConfigureForMainMenu()
		{
			// A game still in progress keeps its current lighting.
			if(ZafehouseDiaries.Unity.UserInterface.MainMenuManager.ActiveMenuConfiguration == ZafehouseDiaries.Unity.UserInterface.MainMenuManager.MenuConfigurations.GameInProgress) return;

			SetTimeOfDay( 12, 0, false, true);

			Events.ScheduleActionForNextUpdateFrame(()=>{
				Instance.lampEmissionMaterial.SetFloat( "_Emission", 1.0f );
				Instance.lampLights.ForEachIndexed((light, i)=>{
					light.intensity = Instance.lampLightMaxIntensities[i];
				});
				LightDirector.ResetBloomIntensity();
				LightDirector.ResetVolumetricLighting();
			});
		}

		public static void SetTimeOfDay( TimeOfDaySettings settings, bool immediate )
		{
			Instance.SetTimeOfDayInternal( settings.DayProgress, settings.IsRaining, immediate );
		}

		public static void SetTimeOfDay( int hour, int minute, bool isRaining, bool immediate )
		{
			// Hours before 6 or after 18 stay at -1, meaning night. Example: 9:30 gives h = 9.5,
			// then (9.5 - 6) / 12 ≈ 0.29. At 18:30 h is 18.5, which InverseLerp clamps to 1.
			float DayProgress = -1;
			if(hour >= 6 && hour <= 18)
			{
				float h = (float)hour + Mathf.InverseLerp(0, 60, (float)minute);
				DayProgress = Mathf.InverseLerp(6, 18, h);
			}
			Instance.SetTimeOfDayInternal( DayProgress, isRaining, immediate );
		}

		public static TimeOfDaySettings GetLastTimeOfDaySettings()
		{
			return Instance.lastSettings;
		}

		void SetTimeOfDayInternal( float dayProgress, bool IsRaining, bool immediate )
		{
			lastSettings.DayProgress = dayProgress;
			lastSettings.IsRaining = IsRaining;

			//NOTE: if dayProgress < 0, then instead, we enable the lamp lights and have them at max instensity. This is for when it's night.
			//I've made dayProgress be 0 at 6am, and 1 at 6pm
			float speed = immediate?0:0.9f;

			if(dayProgress < 0)
			{
				// Only the Light components are switched off; their GameObjects stay active.
				this.directionalLight.enabled = false;
				this.dayFillLight.enabled = false;
				this.lampEmissionMaterial.SetFloat("_Emission", 1);
				this.lampLights.ForEachIndexed((light, i)=>{
					light.DOIntensity(this.lampLightMaxIntensities[i], speed);
				});
				return;
			}//Otherwise we enable the directional lights
			
			//NOTE: This is so the progress goes from dark (0) to bright (1) to dark (0) again.
			//This looked nicer than having it start at full brightness at 6am and fluctuate until 12 and back down
			//NOTE: dayProgress is a normalised value (0-1) of time between 6am and 6pm
			float mainLightProgress = 0;
			// Folds progress into a triangle that peaks at noon. Example: 0.29 gives 0.58; 0.75
			// gives (1 - 0.75) / 0.5 = 0.5.
			if(dayProgress > 0.5f)//After midday
			{
				mainLightProgress = (1 - dayProgress) / 0.5f;
			}
			else//Before midday
			{
				mainLightProgress = (dayProgress / 0.5f);
			}

			// Rain cuts the sun, fill and scatter targets to a fifth of their clear-weather
			// values.
			this.directionalLight.DOIntensity(Mathf.Lerp(0, this.mainLightMaxIntensity, mainLightProgress * (IsRaining?0.2f:1)), speed);
			this.directionalLight.enabled = true;
			directionalLight.gameObject.Activate();
			this.dayFillLight.DOIntensity(Mathf.Lerp(0, this.fillLightMaxIntensity, mainLightProgress * (IsRaining?0.2f:1)), speed);
			this.dayFillLight.enabled = true;
			this.dayFillLight.gameObject.Activate();
			
			this.volumeticLighting.ScatterIntensity = Mathf.Lerp(0, 0.25f, mainLightProgress * (IsRaining?0.2f:1));

			// Lamps move opposite to the sun, and they stay at full while it rains. Example:
			// mainLightProgress 0.58 with no rain gives lampProgress 0.42, so emission is about
			// 0.48 and each lamp goes to about 0.57 of its max.
			float lampProgress = IsRaining?1:1-mainLightProgress;

			this.lampEmissionMaterial.SetFloat( "_Emission", Mathf.Lerp(0.1f, 1, lampProgress) );
			for( int i = 0 ; i < this.lampLights.Count ; ++i )
			{
				float max = this.lampLightMaxIntensities[i];
				this.lampLights[i].DOIntensity( Mathf.Lerp(max* 0.25f, max, lampProgress), speed);
			}

			this.dayFillLight.gameObject.Activate();

			// While an earlier rotation is still running, no new rotation starts, so the sun ends
			// at the angle that earlier call set.
			if( this.sunAngleTween == null )
			{
				Vector3 eulerAngles = this.directionalLight.transform.localEulerAngles;
				// The curve maps day progress to a point between the two pan limits.
				eulerAngles.y = Mathf.Lerp( this.sunPanRange.x, this.sunPanRange.z, this.sunPanCurve.Evaluate(dayProgress) );
				this.sunAngleTween = this.directionalLight.transform.DOLocalRotate( eulerAngles, speed ).SetEase(Ease.InOutSine).OnComplete( () => this.sunAngleTween = null );	
			}
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			this.lampEmissionMaterial.SetFloat( "_Emission", 1.0f ); //Make sure that the global lamp emission matches intended values (1.0)
		}
	}
}
