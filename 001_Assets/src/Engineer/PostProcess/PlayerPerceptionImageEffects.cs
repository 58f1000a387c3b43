/*
 * Drives a camera's full-screen perception effects such as fog, vignette, blur, night vision,
 * bright shake, screen flash and radial blur. Static methods on the shared instance change effect
 * state, mostly by starting DOTween tweens that write into fields, and OnRenderImage reads those
 * fields every frame to chain shader passes. Each effect keeps a tween handle that a new call
 * kills or completes, and each OnComplete clears the handle, so null means idle. Sentinels mark
 * effects as off: -1 for screen flash and blur, and a radius of 2 for the vignette. Materials are
 * created in OnEnable and released in OnDisable, so material-touching calls need the component
 * enabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Dalrolin.Unity;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.Audio;

using DG.Tweening;
using UnityEngine.Events;

namespace Engineer.PostProcess
{
public class PlayerPerceptionImageEffects : Singleton<PlayerPerceptionImageEffects>
{
    /// <summary>
    /// Two random offsets refreshed by UpdateNoise every 0.035 s. Index 0 feeds the night vision
    /// noise and index 1 the fog noise, so the grain moves at a fixed rate rather than once per
    /// rendered frame.
    /// </summary>
    private Vector4[] Noise = new Vector4[2];

	[SerializeField]
	VignetteEffects vignette = new VignetteEffects();

	[SerializeField]
	ChromaticAberrationEffects aberration = new ChromaticAberrationEffects();

	[SerializeField]
	BrightShakeEffects brightShake = new BrightShakeEffects();

	[SerializeField]
	NightVisionEffects nightVision = new NightVisionEffects();

	[SerializeField]
	FogEffects fog = new FogEffects();

	[CacheComponent]
	Camera effectCamera;

	/// <summary>
	/// Looks up the Camera on this object only while the cached field is null, then reuses it for
	/// every later read.
	/// </summary>
	Camera EffectCamera
	{
		get
		{
			if(effectCamera == null)
			{
				effectCamera = GetComponent<Camera>();
			}
			return effectCamera;
		}
	}

	Shader vignetteShader;
	Material vignetteMaterial;
	/// <summary>
	/// Blink returns at once unless this inspector flag is on.
	/// </summary>
	[SerializeField]
	bool enableCinematicControls = false;
	Shader aberrationShader;
	Material aberrationMaterial;
	Shader brightShakeShader;
	Material brightShakeMaterial;
	Shader nightVisionShader;
	Material nightVisionMaterial;
	Shader fogShader;
	Material fogMaterial;
	Shader screenFlashShader;
	Material screenFlashMaterial;
	Material perceptionEffectsMaterial;
	Shader perceptionEffectsShader;

	#region Events

	void Start()
	{
		DomainGameEntity.OnPostDomainLoad.AddListener(OnDomainLoad);
		DomainGameEntity.OnPreDomainUnload.AddListener(OnPreDomainUnload);
	}

	void OnDomainLoad()
	{

	}

	void OnPreDomainUnload()
	{

	}

	/// <summary>
	/// Only flips the Enabled flag. While it is set, OnRenderImage runs pass 3 of the perception
	/// material with the camera aspect.
	/// </summary>
	public static bool ChromaticAberration
	{
		set { Instance.aberration.Enabled = value; }
		get { return Instance.aberration.Enabled; }
	}

	#endregion

	#region Sleep Disorder

	/// <summary>
	/// Set before FallAsleep starts and cleared at its very end, so TryDoSleepDisorder ignores
	/// calls made during a run.
	/// </summary>
	bool isSleepDisorderActive;

	IEnumerator sleepDisorderCoroutine;

	/// <summary>
	/// The coroutine handle is passed by ref, so the null that FallAsleep writes at its end clears
	/// the same field that IsSleepDisorderActive reads.
	/// </summary>
	void TryDoSleepDisorder()
	{
		if(!isSleepDisorderActive)
		{
			isSleepDisorderActive = true;
			RestartCoroutine(ref sleepDisorderCoroutine, FallAsleep());
		}
	}

	public static bool IsSleepDisorderActive
	{
		// Reports true while either the flag or the coroutine handle is still set.
		get { return Instance.isSleepDisorderActive || Instance.sleepDisorderCoroutine != null; }
	}

	GameObject screamObject;

	/// <summary>
	/// After a 0.25 s pause, tweens a local radius through seven 0.75 s steps (2, 1.5, 1.9, 1.25,
	/// 1.5, 0.5, 0.75, 0), 5.25 s in all with InOutSine over the whole sequence. Each frame it
	/// pushes that radius into the vignette while the global volume fades out, then plays a sound
	/// near the camera and reopens the vignette.
	/// </summary>
	IEnumerator FallAsleep()
	{
		// Created once and reused by later runs; HideInHierarchy keeps it out of the editor
		// hierarchy view.
		if(screamObject == null)
		{
			screamObject = new GameObject();
			screamObject.name = "Scream Object";
			screamObject.hideFlags = HideFlags.HideInHierarchy;
		}

		yield return new WaitForSeconds(0.25f);

		float vignette = 2;
		float t = 1;
		float pulseSpeed = 0.75f;

		Sequence fallAsleepTween = DOTween.Sequence();
		fallAsleepTween.Append(DOTween.To(() => vignette, x => vignette = x, 1.5f, pulseSpeed));
		fallAsleepTween.Append(DOTween.To(() => vignette, x => vignette = x, 1.9f, pulseSpeed));
		fallAsleepTween.Append(DOTween.To(() => vignette, x => vignette = x, 1.25f, pulseSpeed));
		fallAsleepTween.Append(DOTween.To(() => vignette, x => vignette = x, 1.5f, pulseSpeed));
		fallAsleepTween.Append(DOTween.To(() => vignette, x => vignette = x, 0.5f, pulseSpeed));
		fallAsleepTween.Append(DOTween.To(() => vignette, x => vignette = x, 0.75f, pulseSpeed));
		fallAsleepTween.Append(DOTween.To(() => vignette, x => vignette = x, 0.0f, pulseSpeed));
		fallAsleepTween.SetEase(Ease.InOutSine);

		while(fallAsleepTween.IsActive())
		{
			// Progress is scaled by 1.25, so the volume reaches zero at 80% of the sequence. At
			// 0.8 elapsed, t is 1 and Lerp(1, 0, 1) gives 0, and Mathf.Lerp clamps larger t so the
			// volume stays 0.
			t = (fallAsleepTween.ElapsedPercentage()) * 1.25f;

			SoundEmitter.GlobalVolume = Mathf.Lerp(1, 0, t);
			// SetVignetteDirect kills any running vignette tween each frame, so this sequence
			// alone controls the radius while it runs.
			SetVignetteDirect(vignette);

			yield return null;
		}

		SoundEmitter.GlobalVolume = 0;

		screamObject.transform.position = effectCamera.transform.position;
		// Keeps the random x and z direction at 3 to 4 units, then pins the height to 0.1 to 0.2
		// above the camera. The horizontal distance is therefore at most 4 units and shrinks when
		// the random direction was steep.
		Vector3 offset = UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(3f, 4f);
		offset.y = UnityEngine.Random.Range(0.1f, 0.2f);
		screamObject.transform.position += offset;
		// Volume goes back to 1 just before playing, so the scream is heard after the fade to
		// silence.
		SoundEmitter.GlobalVolume = 1;
		effectCamera.GetComponent<SoundEmitter>().PlayAttachedSound("Scream", 0, 0.3f, screamObject.transform);

		yield return new WaitForSeconds(0.45f);

		// Tweens the radius back to 2 over 0.4 s, and the vignette is disabled when that tween
		// completes.
		ResetVignette(0.4f);

		yield return new WaitForSeconds(0.05f);

		// These flags clear 0.05 s later, while the vignette reset still has about 0.35 s to run.
		isSleepDisorderActive = false;
		sleepDisorderCoroutine = null;
	}

	#endregion

	#region Bright Shake

	/// <summary>
	/// The inspector values are captured only on the first SetBrightShake, so later calls keep that
	/// original baseline rather than a previously set value.
	/// </summary>
	bool brightShakeStartingValuesSet;
	float brightShakeStartingLuminance;
	float brightShakeStartingThreshold;
	float brightShakeStartingOffset;
	int brightShakeStartingBlurIterations;
	float brightShakeStartingIntensity;

	public static void SetBrightShake(float luminance, float threshold, float offset, int blurIterations, float shakeIntensity)
	{
		if(!Instance.brightShakeStartingValuesSet)
		{
			Instance.brightShakeStartingValuesSet = true;
			Instance.brightShakeStartingLuminance = Instance.brightShake.AverageLuminance;
			Instance.brightShakeStartingThreshold = Instance.brightShake.Threshold;
			Instance.brightShakeStartingOffset = Instance.brightShake.Offset;
			Instance.brightShakeStartingBlurIterations = Instance.brightShake.BlurIterations;
			Instance.brightShakeStartingIntensity = Instance.brightShake.ShakeIntensity;
		}
		Instance.brightShake.Enabled = true;
		Instance.brightShake.AverageLuminance = luminance;
		Instance.brightShake.Threshold = threshold;
		Instance.brightShake.Offset = offset;
		Instance.brightShake.BlurIterations = blurIterations;
		Instance.brightShake.ShakeIntensity = shakeIntensity;
	}

	/// <summary>
	/// Restores the captured baseline. If SetBrightShake has never run, the starting fields still
	/// hold their defaults (0) and those are written.
	/// </summary>
	public static void ResetBrightShake()
	{
		Instance.brightShake.Enabled = false;
		Instance.brightShake.AverageLuminance = Instance.brightShakeStartingLuminance;
		Instance.brightShake.Threshold = Instance.brightShakeStartingThreshold;
		Instance.brightShake.Offset = Instance.brightShakeStartingOffset;
		Instance.brightShake.BlurIterations = Instance.brightShakeStartingBlurIterations;
		Instance.brightShake.ShakeIntensity = Instance.brightShakeStartingIntensity;
	}

	#endregion

	#region Night Vision

	/// <summary>
	/// Same first-call capture as bright shake: the inspector tint, clamp and noise intensity are
	/// saved once for ResetNightVision.
	/// </summary>
	bool nightVisionStartingValuesSet;
	Color nightVisionStartingColour;
	float nightVisionStartingNoiseIntensity;
	float nightVisionStartingClamp;

	public static void SetNightVision(Color tint, float noiseIntensity, float clamp)
	{
		if(!Instance.nightVisionStartingValuesSet)
		{
			Instance.nightVisionStartingValuesSet = true;
			Instance.nightVisionStartingColour = Instance.nightVision.Tint;
			Instance.nightVisionStartingClamp = Instance.nightVision.Clamp;
			Instance.nightVisionStartingNoiseIntensity = Instance.nightVision.Intensity;
		}
		Instance.nightVision.Enabled = true;
		Instance.nightVision.Tint = tint;
		Instance.nightVision.Clamp = clamp;
		Instance.nightVision.Intensity = noiseIntensity;
	}

	public static void ResetNightVision()
	{
		Instance.nightVision.Enabled = false;
		Instance.nightVision.Tint = Instance.nightVisionStartingColour;
		Instance.nightVision.Clamp = Instance.nightVisionStartingClamp;
		Instance.nightVision.Intensity = Instance.nightVisionStartingNoiseIntensity;
	}

	#endregion

	#region Complex Fog

	/// <summary>
	/// Baseline values that complex fog interpolates from and that ResetComplexFogEffect restores;
	/// the minimum distance starts at 0.
	/// </summary>
	float baseFogMinDistance;
	float baseFogDistanceScale = 64;
	float baseFogIntensity = 1.0f;
	Color baseFogColour = Color.black;

	/// <summary>
	/// A value of -1 means idle. OnRenderImage skips the flash pass while screenFlashIntensity is
	/// -1, and skips the blur pass while blurAmount is -1.
	/// </summary>
	float screenFlashIntensity = -1;
	float blurAmount = -1;
	Color screenFlashColour = Color.white;

	Tween perceptionFogTween;

	/// <summary>
	/// Does nothing while any fog tween runs, including one started by ApplyFogEffect or
	/// RemoveFogEffect, since all three share the handle. With time 0 the targets are written at
	/// once and no tween is stored. Otherwise each update lerps from the base values, not the
	/// current ones; for example, a distance scale going from 64 to 16 is 40 halfway through.
	/// </summary>
	public static void ApplyComplexFogEffect(Color colour, float distanceScale, float minDistance, float intensity, float time)
	{
		if(Instance.perceptionFogTween != null)
			return;

		Instance.fog.Enabled = true;
		Instance.fogTransitionValue = 0;

		if(time == 0)
		{
			Instance.fog.Tint = colour;
			Instance.fog.DistanceScale = distanceScale;
			Instance.fog.MinimumDistance = minDistance;
			Instance.fog.FogIntensity = intensity;
		}
		else
		{
			Instance.perceptionFogTween = DOTween.To(() => Instance.fogTransitionValue, x => Instance.fogTransitionValue = x, 1, time)
				.OnUpdate(() =>
				{
					Instance.fog.Tint = Color.Lerp(Instance.baseFogColour, colour, Instance.fogTransitionValue);
					Instance.fog.DistanceScale = Mathf.Lerp(Instance.baseFogDistanceScale, distanceScale, Instance.fogTransitionValue);
					Instance.fog.MinimumDistance = Mathf.Lerp(Instance.baseFogMinDistance, minDistance, Instance.fogTransitionValue);
					Instance.fog.FogIntensity = Mathf.Lerp(Instance.baseFogIntensity, intensity, Instance.fogTransitionValue);
				})
				.OnComplete(() =>
				{
					Instance.perceptionFogTween = null;
				});
		}
	}

	/// <summary>
	/// Kills any fog tween, then restores the baseline only if fog is enabled. After HideFogEffect
	/// has run, the fog parameters are left as they were.
	/// </summary>
	public static void ResetComplexFogEffect()
	{
		if(Instance.perceptionFogTween != null)
			Instance.perceptionFogTween.Kill();
		
		Instance.perceptionFogTween = null;

		if(!Instance.fog.Enabled)
			return;
		
		Instance.fog.Enabled = false;
		Instance.fog.Tint = Instance.baseFogColour;
		Instance.fog.DistanceScale = Instance.baseFogDistanceScale;
		Instance.fog.FogIntensity = Instance.baseFogIntensity;
		Instance.fog.MinimumDistance = Instance.baseFogMinDistance;
		Instance.fogTransitionValue = 0;
	}

	#endregion

	/// <summary>
	/// Blend progress from 0 to 1 for ApplyComplexFogEffect, written only by its tween and reset to
	/// 0 on apply and reset.
	/// </summary>
	float fogTransitionValue;

	#region General API

	Sequence screenFlashTween;
	bool isScreenFlashHidden;

	/// <summary>
	/// The Hide and Reveal methods only flip Enabled; parameters and any running tween stay
	/// untouched.
	/// </summary>
	public static void HideFogEffect()
	{
		Instance.fog.Enabled = false;
	}

	public static void RevealFogEffect()
	{
		Instance.fog.Enabled = true;
	}

	public static void HideVignetteEffect()
	{
		Instance.vignette.Enabled = false;
	}

	public static void RevealVignetteEffect()
	{
		Instance.vignette.Enabled = true;
	}

	/// <summary>
	/// Sets the tint at once and fades FogIntensity from 0 to 1. Unlike ApplyComplexFogEffect, it
	/// cancels a running fog tween instead of yielding to it.
	/// </summary>
	public static void ApplyFogEffect(Color colour, float transitionTime)
	{
		if(Instance.perceptionFogTween != null)
			Instance.perceptionFogTween.Kill();
		Instance.fog.Tint = colour;
		Instance.fog.FogIntensity = 0;
		Instance.fog.Enabled = true;
		Instance.perceptionFogTween = DOTween.To(() => Instance.fog.FogIntensity, x => Instance.fog.FogIntensity = x, 1, transitionTime)
			.OnComplete(() => { Instance.perceptionFogTween = null; });
	}

	/// <summary>
	/// Fades from the current intensity to 0 and disables fog only on completion. If another fog
	/// call kills this tween first, fog stays enabled.
	/// </summary>
	public static void RemoveFogEffect(float transitionTime)
	{
		if(Instance.perceptionFogTween != null)
			Instance.perceptionFogTween.Kill();
		Instance.perceptionFogTween = DOTween.To(() => Instance.fog.FogIntensity, x => Instance.fog.FogIntensity = x, 0, transitionTime)
			.OnComplete(() => { Instance.perceptionFogTween = null; Instance.fog.Enabled = false; });
	}

	/// <summary>
	/// Only suppresses drawing; the flash tween keeps running. TriggerScreenFlash and the flash's
	/// completion both clear this flag.
	/// </summary>
	public static void HideScreenFlash()
	{
		Instance.isScreenFlashHidden = true;
	}

	public static void RevealScreenFlash()
	{
		Instance.isScreenFlashHidden = false;
	}

	/// <summary>
	/// SetUpdate(true) runs the sequence on unscaled time, so the given scale applies to real time
	/// and ignores Time.timeScale. Has no effect when no flash is running.
	/// </summary>
	public static void SetCurrentScreenFlashTimeScale(float scale)
	{
		if(Instance.screenFlashTween == null)
			return;

		Instance.screenFlashTween.SetUpdate(true);
		Instance.screenFlashTween.timeScale = scale;
	}
	

	/// <summary>
	/// Ramps intensity from 0 to 1 over inSpeed, holds for duration, then falls to 0 over outSpeed;
	/// the defaults give 0.14 s in all. On completion the intensity returns to -1, so the render
	/// pass stops drawing.
	/// </summary>
	public static void TriggerScreenFlash(Color colour,  bool inversion = false, float inSpeed = 0.03f, float duration = 0.08f, float outSpeed = 0.03f)
	{
		if(Instance.screenFlashTween != null)
            Instance.screenFlashTween.Kill();

		Instance.isScreenFlashHidden = false;

        // Written straight to the material, so the inversion applies from the next rendered frame,
        // even over a flash that is still fading.
        Instance.screenFlashMaterial.SetFloat("_Invert", inversion ? 1 : 0);
        Instance.screenFlashColour = colour;
		Instance.screenFlashIntensity = 0;
        Instance.screenFlashTween = DOTween.Sequence();
		Instance.screenFlashTween.Append(DOTween.To(() => Instance.screenFlashIntensity, x => Instance.screenFlashIntensity = x, 1.0f, inSpeed));
		Instance.screenFlashTween.AppendInterval(duration);
		Instance.screenFlashTween.Append(DOTween.To(() => Instance.screenFlashIntensity, x => Instance.screenFlashIntensity = x, 0, outSpeed));
		Instance.screenFlashTween.OnComplete(() =>
		{
			Instance.screenFlashIntensity = -1;
			Instance.screenFlashTween = null;
			Instance.isScreenFlashHidden = false;
		});
	}

	public static bool IsScreenFlashing
	{
		get { return Instance.screenFlashTween != null; }
	}

	#endregion

	#region Colour Saturation

	ColorSuite colourSuite;
	Tween saturationTween;

	/// <summary>
	/// The ColorSuite is looked up on first use. Speed is the tween duration in seconds, and 0
	/// applies the value at once. Any earlier saturation tween is killed so two tweens never write
	/// the value together.
	/// </summary>
	public static void SetColourSaturation(float saturation, float speed = 1.0f)
	{
		if(Instance.colourSuite == null)
		{
			Instance.colourSuite = Instance.GetComponent<ColorSuite>();
		}

		if(Instance.saturationTween != null)
		{
			Instance.saturationTween.Kill();
			Instance.saturationTween = null;
		}

		if(speed == 0)
		{
			Instance.colourSuite.saturation = saturation;
		}
		else
		{
			Instance.saturationTween = DOTween.To(() => Instance.colourSuite.saturation, x => Instance.colourSuite.saturation = x, saturation, speed).OnComplete(() => { Instance.saturationTween = null; });

		}
	}

	#endregion

	#region Blurred Vision

	Tween blurTween;

	/// <summary>
	/// Uses Complete rather than Kill, so the previous tween jumps to its end value and runs its
	/// OnComplete before the new tween starts from there. When idle, the starting value is -1.
	/// </summary>
	public static void SetBlurredVision(float amount, float speed = 1.0f)
	{
		if(Instance.blurTween != null)
			Instance.blurTween.Complete();
		Instance.blurTween = DOTween.To(() => Instance.blurAmount, x => Instance.blurAmount = x, amount, speed).OnComplete(() => { Instance.blurTween = null; });
		Instance.blurTween.timeScale = 1;
	}

	/// <summary>
	/// Tweens to 0, then sets -1 on completion so the blur pass is skipped entirely instead of
	/// running with zero width.
	/// </summary>
	public static void ResetBlurredVision(float speed)
	{
		if(Instance.blurTween != null)
			Instance.blurTween.Complete();
		Instance.blurTween = DOTween.To(() => Instance.blurAmount, x => Instance.blurAmount = x, 0, speed).OnComplete(() => { Instance.blurTween = null; Instance.blurAmount = -1; });
		Instance.blurTween.timeScale = 1;
	}

	#endregion

	#region Vignette

	Sequence vignetteTween;

	/// <summary>
	/// Immediate and untweened. It kills any vignette tween so that tween cannot overwrite the
	/// radius; FallAsleep and Blink call this every frame.
	/// </summary>
	public static void SetVignetteDirect(float radius)
	{
		if(Instance.vignetteTween != null)
		{
			Instance.vignetteTween.Kill();
			Instance.vignetteTween = null;
		}
		Instance.vignette.Enabled = true;
		Instance.vignette.Radius = radius;
	}

	/// <summary>
	/// Tweens from the current radius to the target over time, using a one-step sequence so it
	/// shares the handle that ResetVignette and SetVignetteDirect kill.
	/// </summary>
	public static void SetVignette(float radius, float time)
	{
		if(Instance.vignetteTween != null)
			Instance.vignetteTween.Kill();
		Instance.vignette.Enabled = true;
		Instance.vignetteTween = DOTween.Sequence();
		Instance.vignetteTween.timeScale = 1;
		Instance.vignetteTween.Append(DOTween.To(() => Instance.vignette.Radius, x => Instance.vignette.Radius = x, radius, time));
		Instance.vignetteTween.OnComplete(() => { Instance.vignetteTween = null; });
	}

	/// <summary>
	/// Tweens the radius to 2, which OnRenderImage treats as off because it needs Radius below 2,
	/// and clears Enabled at the end. An optional delay is inserted before the tween.
	/// </summary>
	public static void ResetVignette(float time, float delay = 0)
	{
		if(Instance.vignetteTween != null)
			Instance.vignetteTween.Kill();
		Instance.vignetteTween = DOTween.Sequence();
		Instance.vignetteTween.timeScale = 1;
		if(delay > 0)
			Instance.vignetteTween.AppendInterval(delay);
		Instance.vignetteTween.Append(DOTween.To(() => Instance.vignette.Radius, x => Instance.vignette.Radius = x, 2, time));
        Instance.vignetteTween.OnComplete(() => { Instance.vignetteTween = null; Instance.vignette.Enabled = false; });
    }

	#endregion

	#region Bloom

	/// <summary>
	/// baseBloomLevel is captured the first time the bloom component is fetched, and multipliers
	/// are applied to it rather than to the current intensity. For example, with base 0.4,
	/// SetBloomAmount(2, t) targets 0.8 even if the intensity is 0.6 at that moment.
	/// </summary>
	SENaturalBloomAndDirtyLens bloomEffect;
	float baseBloomLevel;
	Tween bloomTween;

	/// <summary>
	/// Reading this also performs the lazy lookup, so it can fix the baseline before any
	/// SetBloomAmount call.
	/// </summary>
	public static float GetCurrentBloomIntensity
	{
		get
		{
			if(Instance.bloomEffect == null)
			{
				Instance.bloomEffect = Instance.EffectCamera.GetComponent<SENaturalBloomAndDirtyLens>();
				Instance.baseBloomLevel = Instance.bloomEffect.bloomIntensity;
			}
			return Instance.bloomEffect.bloomIntensity;
		}
	}

	public static void SetBloomAmount(float multiplier, float time)
	{
		if(Instance.bloomTween != null)
			Instance.bloomTween.Kill();

		if(Instance.bloomEffect == null)
		{
			Instance.bloomEffect = Instance.EffectCamera.GetComponent<SENaturalBloomAndDirtyLens>();
			Instance.baseBloomLevel = Instance.bloomEffect.bloomIntensity;
		}

		float finalLevel = Instance.baseBloomLevel * multiplier;
		Instance.bloomTween = DOTween.To(() => Instance.bloomEffect.bloomIntensity, x => Instance.bloomEffect.bloomIntensity = x, finalLevel, time).OnComplete(() => { Instance.bloomTween = null; });
	}

	public static void ResetBloomAmount(float time)
	{
		if(Instance.bloomTween != null)
			Instance.bloomTween.Kill();

		if(Instance.bloomEffect == null)
		{
			Instance.bloomEffect = Instance.EffectCamera.GetComponent<SENaturalBloomAndDirtyLens>();
			Instance.baseBloomLevel = Instance.bloomEffect.bloomIntensity;
		}
		Instance.bloomTween = DOTween.To(() => Instance.bloomEffect.bloomIntensity, x => Instance.bloomEffect.bloomIntensity = x, Instance.baseBloomLevel, time).OnComplete(() => { Instance.bloomTween = null; });
	}

	#endregion

	#region Bleach Bypass

	bool bleachBypassEnabled;

	/// <summary>
	/// The amount is stored on the material. ResetBleachBypass only clears the flag, so the last
	/// amount is still on the material the next time the pass is enabled.
	/// </summary>
	public static void SetBleachBypass(float amount)
	{
		Instance.perceptionEffectsMaterial.SetFloat("_BleachAmount", amount);
		Instance.bleachBypassEnabled = true;
	}

	public static void ResetBleachBypass() 
	{
		Instance.bleachBypassEnabled = false;
	}

	#endregion

	#region Radial Blur

	/// <summary>
	/// The target amount and zoom are kept so that, once the start tween finishes, the render pass
	/// can jitter around them.
	/// </summary>
	Sequence radialBlurTween;
	bool radialBlurEnabled;
	bool radialShakeEnabled;
	float radialBlurAmount;
	float radialBlurZoom = 1;
	float targetRadialBlurAmount;
	float targetRadialBlurZoom;
	bool stoppingRadialBlur;

	public static bool IsRadialBlurEnabled 
	{
		get { return Instance.radialShakeEnabled; }
	}

	/// <summary>
	/// Tweens amount and zoom together (Join) over time with InExpo, so most of the change lands
	/// near the end. The cameraShake flag is what IsRadialBlurEnabled reports.
	/// </summary>
	public static void StartRadialBlur(float strength, float zoom, float time, bool cameraShake)
	{
		if(Instance.radialBlurTween != null)
		{
			Instance.radialBlurTween.Kill();
		}
		Instance.radialBlurTween = DOTween.Sequence();
		Instance.stoppingRadialBlur = false;
		Instance.radialBlurEnabled = true;
		Instance.radialShakeEnabled = cameraShake;
		Instance.targetRadialBlurAmount = strength;
		Instance.targetRadialBlurZoom = zoom;
		Instance.radialBlurTween.Append(DOTween.To(() => Instance.radialBlurAmount, x => Instance.radialBlurAmount = x, strength, time));
		Instance.radialBlurTween.Join(DOTween.To(() => Instance.radialBlurZoom, x => Instance.radialBlurZoom = x, zoom, time));
		Instance.radialBlurTween.SetEase(Ease.InExpo);
		Instance.radialBlurTween.OnComplete(() => { Instance.radialBlurTween = null; });
	}

	/// <summary>
	/// Does nothing when the blur is not enabled. The flags clear only on completion, so the pass
	/// keeps drawing throughout the fade back to amount 0 and zoom 1.
	/// </summary>
	public static void StopRadialBlur(float time)
	{
		if(!Instance.radialBlurEnabled)
			return;

		if(Instance.radialBlurTween != null)
		{
			Instance.radialBlurTween.Kill();
		}
		Instance.stoppingRadialBlur = true;
		Instance.radialBlurTween = DOTween.Sequence();
		Instance.radialBlurTween.Append(DOTween.To(() => Instance.radialBlurAmount, x => Instance.radialBlurAmount = x, 0, time));
		Instance.radialBlurTween.Join(DOTween.To(() => Instance.radialBlurZoom, x => Instance.radialBlurZoom = x, 1, time));
		Instance.radialBlurTween.SetEase(Ease.InExpo);
		Instance.radialBlurTween.OnComplete(() => { Instance.radialBlurTween = null; Instance.radialBlurEnabled = false; Instance.radialShakeEnabled = false; });
	}

	#endregion

	#region Cinematic Control

	/// <summary>
	/// One blink at a time, and only with cinematic controls on. The value falls from 2 to 0 in
	/// 0.75 s, holds for 0.25 s, and is pushed to the vignette on every update. atPeak fires once,
	/// on the first update where the value is exactly 0, which happens at the end of the fall or
	/// during the hold; afterwards ResetVignette(0.75) reopens the view.
	/// </summary>
	public static void Blink(Action atPeak)
	{
		if(!Instance.enableCinematicControls)
			return;

		if(Instance.blinkTween != null)
			return;

		Instance.blinkValue = 2;
		Instance.blinkTween = DOTween.Sequence();
		Instance.blinkTween.Append(DOTween.To(() => Instance.blinkValue, x => Instance.blinkValue = x, 0, 0.75f));
		Instance.blinkTween.AppendInterval(0.25f);
		Instance.blinkTween.SetEase(Ease.InOutSine);
		// Local captured by the closure, so each blink gets its own once-only guard.
		bool didAction = false;
		Instance.blinkTween.OnUpdate(() => 
		{
			if(!didAction && Instance.blinkValue == 0 && atPeak != null)
			{
				didAction = true;
				atPeak();
			}
			SetVignetteDirect(Instance.blinkValue);
		});
		Instance.blinkTween.OnComplete(() => { Instance.blinkTween = null; ResetVignette(0.75f); }); 
	}

	float blinkValue;
	Sequence blinkTween;

	float explodeHeadValue;
	Sequence explodeHeadTween;

	/// <summary>
	/// Forward effect over 0.9 s at full shake; ReverseExplodeHead plays the backward effect over
	/// 0.4 s.
	/// </summary>
	public static void ExplodeHead()
	{
		DoExplodeHead(0.9f, 1.0f);
	}

	public static void ReverseExplodeHead()
	{
		DoExplodeHead(0.4f, 1.0f, true);
	}

	IEnumerator explodingHeadCoroutine;

	/// <summary>
	/// Plays the forward effect with half shake over 0.1 * speed seconds, waits for it, calls
	/// onPeak, then plays the reverse over 0.05 * speed seconds. Speed scales durations, so a
	/// larger value is slower; at speed 1 that is 0.1 s plus the 0.05 s hold, then 0.05 s back.
	/// </summary>
	IEnumerator ExplodingHeadTransition(Action onPeak, float speed)
	{
		Instance.EffectCamera.GetComponent<SoundEmitter>().PlayAttachedSound("FearMove", 0, 0.25f);
		DoExplodeHead(0.1f * speed, 0.5f);
		// If DoExplodeHead found a tween already running and started nothing, this loop waits on
		// that existing tween instead.
		while(explodeHeadTween != null && explodeHeadTween.IsActive())
		{
			yield return null;
		}
		if(onPeak != null)
			onPeak();
		DoExplodeHead(0.05f * speed, 0.5f, true);
		while(explodeHeadTween != null && explodeHeadTween.IsActive())
		{
			yield return null;
		}
		explodingHeadCoroutine = null;
	}

	public static bool IsHeadExploding
	{
		get { return Instance.explodingHeadCoroutine != null; }
	}

	/// <summary>
	/// Ignored while a transition coroutine is still running.
	/// </summary>
	public static void DoExplodingHeadTransition(Action onPeak = null, float speed = 1)
	{
		if(Instance.explodingHeadCoroutine != null)
			return;

		Instance.RestartCoroutine(ref Instance.explodingHeadCoroutine, Instance.ExplodingHeadTransition(onPeak, speed));
	}

	/// <summary>
	/// Drives bright shake from one value going 0 to 1, or 1 to 0 when reversed. Luminance and
	/// threshold have equal start and end, so only the offset (0 to -32) and the shake (0 to
	/// intensity) change. The forward run uses a linear ease plus a 0.05 s hold, while the reverse
	/// run keeps InExpo. It enables bright shake and disables it on completion, whatever
	/// SetBrightShake had set.
	/// </summary>
	static void DoExplodeHead(float time = 1, float intensity = 1, bool reverse = false)
	{
		if(Instance.explodeHeadTween != null)
			return;
		
		float startLuminance = 0.05f;
		float startThreshold = -32;
		float startOffset = 0;
		float startShake = 0;
		float endLuminance = 0.05f;
		float endThreshold = -32;
		float endOffset = -32;
		float endShake = intensity;

		Instance.explodeHeadValue = reverse ? 1 : 0;

		// Offset is set before the first tween update, so the first rendered frame already matches
		// the start point (-32 when reversed).
		Instance.brightShake.Offset = Mathf.Lerp(startOffset, endOffset, Instance.explodeHeadValue);
		Instance.brightShake.Enabled = true;

		Instance.explodeHeadTween = DOTween.Sequence();
		Instance.explodeHeadTween.Append(DOTween.To(() => Instance.explodeHeadValue, x => Instance.explodeHeadValue = x, reverse ? 0 : 1, time));
		Instance.explodeHeadTween.SetEase(Ease.InExpo);
		if(!reverse)
		{
			Instance.explodeHeadTween.SetEase(Ease.Linear);
			Instance.explodeHeadTween.AppendInterval(0.05f);
		}

		Instance.explodeHeadTween.OnUpdate(() =>
		{
			Instance.brightShake.AverageLuminance = Mathf.Lerp(startLuminance, endLuminance, Instance.explodeHeadValue);
			Instance.brightShake.Threshold = Mathf.Lerp(startThreshold, endThreshold, Instance.explodeHeadValue);
			Instance.brightShake.Offset = Mathf.Lerp(startOffset, endOffset, Instance.explodeHeadValue);
			Instance.brightShake.ShakeIntensity = Mathf.Lerp(startShake, endShake, Instance.explodeHeadValue);
		});
		Instance.explodeHeadTween.OnComplete(() => { Instance.explodeHeadTween = null; Instance.brightShake.Enabled = false; });
	}

	#endregion

	#region Events

	/// <summary>
	/// Stages run in this order: bleach, fog, aberration, blur, vignette, night vision, bright
	/// shake, flash and radial blur, each through the effect buffer. Later stages work on the
	/// output of earlier ones, so the flash covers the vignette and the radial blur smears
	/// everything above it.
	/// </summary>
	void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		using(var buffer = new EffectBuffer(source))
		{
			if(bleachBypassEnabled)
			{
				buffer.Blit(perceptionEffectsMaterial, 0);
			}
			if(fog.Enabled && fogMaterial != null)
			{
				// The inverse of projection times world-to-camera maps clip space back to world
				// space. It is passed along with the fog origin, which falls back to the camera
				// position when Origin is unassigned.
				var frustumCorners = EffectCamera.projectionMatrix * EffectCamera.worldToCameraMatrix;
				var inverseViewProject = frustumCorners.inverse;
				fogMaterial.SetMatrix("_InverseViewProject", inverseViewProject);
				Vector3 pos = fog.Origin != null ? fog.Origin.position : EffectCamera.transform.position;
				fogMaterial.SetVector("_Origin", pos);
				fogMaterial.SetFloat("_MinDistance", fog.MinimumDistance);
				fogMaterial.SetFloat("_DistanceScale", fog.DistanceScale);
				fogMaterial.SetColor("_Tint", fog.Tint);
				fogMaterial.SetTexture("_NoiseTex", fog.NoiseTexture);
				fogMaterial.SetFloat("_NoiseIntensity", fog.NoiseIntensity);
				fogMaterial.SetFloat("_FogIntensity", fog.FogIntensity);
				fogMaterial.SetVector("_Random", Noise[1]);

				buffer.Blit(fogMaterial, 0);
			}
			if(aberration.Enabled && aberrationMaterial != null)
			{			
				// Aspect and its reciprocal; a 16:9 view gives (1.778, 0.5625, 1, 0).
				Vector4 cameraAspect = new Vector4(EffectCamera.aspect, 1 / EffectCamera.aspect, 1, 0);
				perceptionEffectsMaterial.SetVector("_CameraAspect", cameraAspect);
				buffer.Blit(perceptionEffectsMaterial, 3);
			}
			// A separable blur at full resolution using pass 1 of the bright-shake material,
			// horizontal then vertical. _Direction turns blurAmount pixels into UV; for example, 3
			// on a 1920-wide target gives 0.0015625.
			if(blurAmount != -1 && brightShakeMaterial != null)
			{
				RenderTexture tempTex1 = RenderTexture.GetTemporary(source.width, source.height, 0, source.format);
				RenderTexture tempTex2 = RenderTexture.GetTemporary(tempTex1.width, tempTex1.height, 0, source.format);

				Graphics.Blit(buffer.ActiveBuffer, tempTex1);

				brightShakeMaterial.SetVector("_Direction", new Vector4(blurAmount / tempTex1.width, 0));
				Graphics.Blit(tempTex1, tempTex2, brightShakeMaterial, 1);
				// Marks the old contents as unneeded before the next blit overwrites them, so the
				// GPU need not preserve them.
				tempTex1.DiscardContents();

				brightShakeMaterial.SetVector("_Direction", new Vector4(0, blurAmount / tempTex1.height));
				Graphics.Blit(tempTex2, tempTex1, brightShakeMaterial, 1);

				buffer.Blit(tempTex1, null, 0);

				RenderTexture.ReleaseTemporary(tempTex1);
				RenderTexture.ReleaseTemporary(tempTex2);
			}
			// A radius of 2 or more skips the pass, which matches the value ResetVignette tweens
			// to.
			if(vignette.Enabled && vignette.Radius < 2 && vignetteMaterial != null)
			{
				vignetteMaterial.SetFloat("_Radius", vignette.Radius);
				vignetteMaterial.SetFloat("_Softness", vignette.Softness);
				vignetteMaterial.SetVector("_ScreenSize", new Vector4(source.width, source.height));

				buffer.Blit(vignetteMaterial, 0);
			}
			if(nightVision.Enabled && nightVisionMaterial != null)
			{
				// factor sets both the downscale and the number of blur iterations; 1 means full
				// resolution and one horizontal-plus-vertical pass.
				int factor = 1;
				RenderTexture tempTex1 = RenderTexture.GetTemporary(source.width / factor, source.height / factor, 0, source.format);
				RenderTexture tempTex2 = RenderTexture.GetTemporary(tempTex1.width, tempTex1.height, 0, source.format);

				nightVisionMaterial.SetColor("_Tint", nightVision.Tint);

				Graphics.Blit(buffer.ActiveBuffer, tempTex1, nightVisionMaterial, 0);

				for(int i = 0; i < factor; i++)
				{
					nightVisionMaterial.SetVector("_Direction", new Vector4(1.0f / tempTex1.width, 0));
					Graphics.Blit(tempTex1, tempTex2, nightVisionMaterial, 1);
					tempTex1.DiscardContents();

					nightVisionMaterial.SetVector("_Direction", new Vector4(0, 1.0f / tempTex1.height));
					Graphics.Blit(tempTex2, tempTex1, nightVisionMaterial, 1);
					tempTex2.DiscardContents();
				}

				nightVisionMaterial.SetTexture("_NoiseTex", nightVision.NoiseTexture);
				nightVisionMaterial.SetFloat("_Intensity", nightVision.Intensity);
				nightVisionMaterial.SetFloat("_Clamp", nightVision.Clamp);
				nightVisionMaterial.SetVector("_Random", Noise[0]);
				buffer.Blit(tempTex1, nightVisionMaterial, 2);

				RenderTexture.ReleaseTemporary(tempTex1);
				RenderTexture.ReleaseTemporary(tempTex2);
			}
			if(brightShake.Enabled && brightShakeMaterial != null)
			{
				// The bright pass runs at half resolution and is blurred BlurIterations times; 0
				// iterations composites the unblurred bright pass.
				int factor = 2;
				RenderTexture tempTex1 = RenderTexture.GetTemporary(source.width / factor, source.height / factor, 0, source.format);
				RenderTexture tempTex2 = RenderTexture.GetTemporary(tempTex1.width, tempTex1.height, 0, source.format);

				brightShakeMaterial.SetFloat("_AverageLuminance", brightShake.AverageLuminance);
				brightShakeMaterial.SetFloat("_Threshold", brightShake.Threshold);
				brightShakeMaterial.SetFloat("_Offset", brightShake.Offset);

				Graphics.Blit(buffer.ActiveBuffer, tempTex1, brightShakeMaterial, 0);

				for(int i = 0; i < brightShake.BlurIterations; i++)
				{
					brightShakeMaterial.SetVector("_Direction", new Vector4(1.0f / tempTex1.width, 0));
					Graphics.Blit(tempTex1, tempTex2, brightShakeMaterial, 1);
					tempTex1.DiscardContents();

					brightShakeMaterial.SetVector("_Direction", new Vector4(0, 1.0f / tempTex1.height));
					Graphics.Blit(tempTex2, tempTex1, brightShakeMaterial, 1);
					tempTex2.DiscardContents();
				}

				// New random values each frame in -0.5 to 0.5, scaled by ShakeIntensity; an
				// intensity of 1 gives offsets of up to ±0.5.
				Vector4 shakeAmount = new Vector4();
				shakeAmount.x = UnityEngine.Random.Range(-0.5f, 0.5f);
				shakeAmount.y = UnityEngine.Random.Range(-0.5f, 0.5f);
				shakeAmount.z = UnityEngine.Random.Range(-0.5f, 0.5f);
				shakeAmount.w = UnityEngine.Random.Range(-0.5f, 0.5f);
				brightShakeMaterial.SetVector("_ShakeVars", shakeAmount * brightShake.ShakeIntensity);
				buffer.Blit(tempTex1, brightShakeMaterial, 2);

				RenderTexture.ReleaseTemporary(tempTex1);
				RenderTexture.ReleaseTemporary(tempTex2);
			}
			if(!isScreenFlashHidden && screenFlashIntensity != -1 && screenFlashMaterial != null)
			{
				screenFlashMaterial.SetColor("_Color", screenFlashColour);
				screenFlashMaterial.SetFloat("_Intensity", screenFlashIntensity);

                buffer.Blit(screenFlashMaterial, 0);
			}
			if(radialBlurEnabled)
			{
				// Once the start tween finishes, the amount and zoom jitter every frame by ±0.025
				// and ±0.01 around their targets. During the start and stop tweens, the tweened
				// values are used as they are.
				if(radialBlurTween == null)
				{
					radialBlurAmount = targetRadialBlurAmount + UnityEngine.Random.Range(-0.025f, 0.025f);
					radialBlurZoom = targetRadialBlurZoom + UnityEngine.Random.Range(-0.01f, 0.01f);
				}
				perceptionEffectsMaterial.SetFloat("_RadialBlurAmount", radialBlurAmount);
				perceptionEffectsMaterial.SetFloat("_RadialBlurZoom", radialBlurZoom);
				buffer.Blit(perceptionEffectsMaterial, 4);
			}
		
			// Copies the buffer's active result to the camera output; the copy happens even when
			// no stage ran.
			Graphics.Blit(buffer.ActiveBuffer, destination);
		}
	}

	/// <summary>
	/// Shaders are found by name and fresh materials are created on every enable, paired with their
	/// release in OnDisable. The noise coroutine starts here too.
	/// </summary>
	protected override void OnEnable()
	{
		base.OnEnable();

		vignetteShader = Shader.Find("Hidden/Engineer/Vignette");
		vignetteMaterial = new Material(vignetteShader);

		aberrationShader = Shader.Find("Hidden/Engineer/Aberration");
		aberrationMaterial = new Material(aberrationShader);

		brightShakeShader = Shader.Find("Hidden/Engineer/BrightPass");
		brightShakeMaterial = new Material(brightShakeShader);

		nightVisionShader = Shader.Find("Hidden/Engineer/NightVision");
		nightVisionMaterial = new Material(nightVisionShader);

		fogShader = Shader.Find("Hidden/Engineer/Fog");
		fogMaterial = new Material(fogShader);

		screenFlashShader = Shader.Find("Hidden/Engineer/Screen Flash");
		screenFlashMaterial = new Material(screenFlashShader);

		perceptionEffectsShader = Shader.Find("Hidden/Engineer/Perception Effects Shader");
		perceptionEffectsMaterial = new Material(perceptionEffectsShader);

		StartCoroutine(UpdateNoise());
	}

	/// <summary>
	/// One WaitForSeconds is created and reused, so the endless loop does not allocate a new one
	/// each step.
	/// </summary>
	IEnumerator UpdateNoise()
	{
		WaitForSeconds wfs = new WaitForSeconds(0.035f);
		while(true)
		{
			Noise[0].x = UnityEngine.Random.Range(-0.5f, 0.5f);
			Noise[0].y = UnityEngine.Random.Range(-0.5f, 0.5f);
			Noise[1].x = UnityEngine.Random.Range(-0.5f, 0.5f);
			Noise[1].y = UnityEngine.Random.Range(-0.5f, 0.5f);
			yield return wfs;
		}
	}

	/// <summary>
	/// Releases all seven materials created in OnEnable; a later enable builds new ones.
	/// </summary>
	protected override void OnDisable()
	{
		base.OnDisable();

		SmartDestroy(vignetteMaterial);
		SmartDestroy(aberrationMaterial);
		SmartDestroy(nightVisionMaterial);
		SmartDestroy(brightShakeMaterial);
		SmartDestroy(fogMaterial);
		SmartDestroy(screenFlashMaterial);
		SmartDestroy(perceptionEffectsMaterial);
	}

	#endregion

	#region Effect Parameters

	/// <summary>
	/// A Radius of 2, the top of the inspector range, is treated by the render pass as off.
	/// </summary>
	[Serializable]
	public class VignetteEffects
	{
		[SerializeField]
		public bool Enabled = true;
		[SerializeField]
		[Range(0, 2)]
		public float Radius = 0.45f;
		[SerializeField]
		[Range(0, 1)]
		public float Softness = 0.75f;
	}

	[Serializable]
	public class ChromaticAberrationEffects
	{
		[SerializeField]
		public bool Enabled = true;
		[SerializeField]
		public float Aberration = 1f;
	}

	/// <summary>
	/// Offset and ShakeIntensity are the fields DoExplodeHead animates; BlurIterations sets the
	/// half-resolution blur loop count.
	/// </summary>
	[Serializable]
	public class BrightShakeEffects
	{
		[SerializeField]
		public bool Enabled = true;
		[SerializeField]
		public float AverageLuminance = 1;
		[SerializeField]
		public float Threshold = 1;
		[SerializeField]
		public float Offset = 1;
		[SerializeField]
		public int BlurIterations = 1;
		[SerializeField]
		public float ShakeIntensity = 1;
	}

	/// <summary>
	/// Intensity, Clamp and NoiseTexture feed the final night vision pass; the Tint is applied in
	/// the first pass, before the blur.
	/// </summary>
	[Serializable]
	public class NightVisionEffects
	{
		[SerializeField]
		public Texture2D NoiseTexture;
		[SerializeField]
		public bool Enabled = true;
		[SerializeField]
		public float Intensity = 0.5f;
		[SerializeField]
		public float Clamp = 3;
		[SerializeField]
		public Color Tint = Color.green;
	}

	/// <summary>
	/// FogIntensity is the 0 to 1 value that ApplyFogEffect and RemoveFogEffect fade. When Origin
	/// is unassigned, fog distance is measured from the camera.
	/// </summary>
	[Serializable]
	public class FogEffects
	{
		[SerializeField]
		public Texture2D NoiseTexture;
		[SerializeField]
		public bool Enabled = true;
		[SerializeField]
		public Transform Origin;
		[SerializeField]
		public float DistanceScale = 10;
		[SerializeField]
		[Range(-1, 1)]
		public float MinimumDistance = 0.25f;
		[SerializeField]
		[Range(-1, 1)]
		public float NoiseIntensity;
		[SerializeField]
		[Range(0, 1)]
		public float FogIntensity;
		[SerializeField]
		public Color Tint = Color.black;
	}

	#endregion
}
}
