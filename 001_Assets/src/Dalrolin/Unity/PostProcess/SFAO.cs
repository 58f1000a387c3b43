/*
 * Applies screen-space ambient occlusion to a camera's image. Each frame, OnRenderImage calls
 * Initialise, which lazily finds the shader, creates the material and pushes the current settings
 * through UpdateAOSettings. It then runs four passes of that material in order: a
 * reduced-resolution depth buffer, an occlusion buffer, an optional two-step blur, and a blend of
 * the occlusion with the source image. Temporary render textures are taken and released within one
 * frame, while the material, shader and camera are cached across frames and dropped in OnDisable.
 */
namespace Dalrolin.Unity.PostProcess
{
	using System;
	using UnityEngine;

	[ExecuteInEditMode]
	[RequireComponent(typeof(Camera))]
	public class SFAO
		:
		MonoBehaviourBase
	{
		/// AO shader.
		Shader aoShader;

		/// AO material.
		Material aoMaterial;

		/// AO camera.
		Camera aoCamera;

		public enum Buffers
		{
			None = 0, HalfDepth = 1, Occlusion = 2
		}
		public Buffers showBuffer;


		[SerializeField, Range(4, 98)]
		int samples = 16;

		[SerializeField, Range(0.0f, 8.0f)]
		float radius = 0.1f;

		[SerializeField, Range(0.0f, 2.0f)]
		float bias = 0.01f;

		[SerializeField, Range(0.0f, 8.0f)]
		float fallOff = 0.2f;

		[SerializeField, Range(0.0f, 8.0f)]
		float intensity = 1.0f;

		[SerializeField, Range(0.0f, 4.0f)]
		float projectionScale = 1.0f;

		[SerializeField, Range(0.0f, 1.0f)]
		float lightInfluence = 0.5f;


		[SerializeField, Range(1, 8)]
		int depthDownsample = 4;


		[SerializeField]
		bool bilateralBlur = true;

		[SerializeField, Range(1, 6)]
		int blurRadius = 4;

		[SerializeField, Range(1, 8)]
		int blurScale = 1;

		[SerializeField, Range(1.0f, 64.0f)]
		float blurSharpness = 8.0f;


		[SerializeField]
		bool downsample = true;


		[SerializeField]
		bool coloured = true;


		int shaderID_Direction;
		int shaderID_InverseViewProject;
		int shaderID_HalfResDepthTexture;
		int shaderID_OcclusionBuffer;


		/// <summary>
		/// Read by UpdateAOSettings at index samples - 1 and sent to the shader as _SpiralTurns, so
		/// 16 samples uses the 16th entry. ConfigureOcclusion stores samples as given, and the
		/// Range attribute limits only inspector edits.
		/// </summary>
		float[] rotations = {
			1.0f, 1.0f, 2.0f, 3.0f, 2.0f, 5.0f, 2.0f, 3.0f, 2.0f,
			3.0f, 3.0f, 5.0f, 5.0f, 3.0f, 4.0f, 7.0f, 5.0f, 5.0f,
			7.0f, 9.0f, 8.0f, 5.0f, 5.0f, 7.0f, 7.0f, 7.0f, 8.0f,
			5.0f, 8.0f, 11.0f, 12.0f, 7.0f, 10.0f, 13.0f, 8.0f,
			11.0f, 8.0f, 7.0f, 14.0f, 11.0f, 11.0f, 13.0f, 12.0f,
			13.0f, 19.0f, 17.0f, 13.0f, 11.0f, 18.0f, 19.0f, 11.0f,
			11.0f, 14.0f, 17.0f, 21.0f, 15.0f, 16.0f, 17.0f, 18.0f,
			13.0f, 17.0f, 11.0f, 17.0f, 19.0f, 18.0f, 25.0f, 18.0f,
			19.0f, 19.0f, 29.0f, 21.0f, 19.0f, 27.0f, 31.0f, 29.0f,
			21.0f, 18.0f, 17.0f, 29.0f, 31.0f, 31.0f, 23.0f, 18.0f,
			25.0f, 26.0f, 25.0f, 23.0f, 19.0f, 34.0f, 19.0f, 27.0f,
			21.0f, 25.0f, 39.0f, 29.0f, 17.0f, 21.0f, 27.0f
		};


		/// <summary>
		/// Reused each blur step to avoid allocating a new vector, and rewritten for each direction
		/// before it is sent.
		/// </summary>
		Vector2 directions = Vector2.zero;


		/// <summary>
		/// Initialise this instance.
		/// </summary>
		bool Initialise()
		{
			// Property IDs are cached in the same branch as the shader lookup, so they are filled
			// again whenever OnDisable clears the shader.
			if (aoShader == null)
			{
				aoShader = Shader.Find("Hidden/SFAO");

				shaderID_Direction = Shader.PropertyToID("_Direction");
				shaderID_InverseViewProject = Shader.PropertyToID("_InverseViewProject");
				shaderID_HalfResDepthTexture = Shader.PropertyToID("_HalfResDepthTexture");
				shaderID_OcclusionBuffer = Shader.PropertyToID("_OcclusionBuffer");
			}

			if (aoCamera == null)
			{
				aoCamera = GetComponent<Camera>();
			}

			// The material is built only once the shader has been found. DontSaveInEditor keeps
			// this runtime-created material from being written into the scene.
			if (aoMaterial == null && aoShader != null)
			{
				aoMaterial = new Material(aoShader);
				aoMaterial.hideFlags = HideFlags.DontSaveInEditor;
			}

			// Runs on every call, including every frame from OnRenderImage, so changes to the
			// serialized fields take effect without calling ConfigureOcclusion.
			UpdateAOSettings();

			// False when the shader lookup fails, and OnRenderImage then copies the image through
			// unchanged.
			return aoShader != null;
		}

		/// <summary>
		/// Start
		/// </summary>
		void Start()
		{
			Initialise();
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			// Clearing the shader makes the next Initialise look it up, re-cache the IDs and build
			// a new material after re-enabling.
			aoShader = null;

			if (aoMaterial != null)
			{
				DestroyImmediate(aoMaterial);
			}

			aoMaterial = null;
			aoCamera = null;
		}

		/// <summary>
		/// Render
		/// </summary>
		[ImageEffectOpaque]
		void OnRenderImage(RenderTexture source, RenderTexture destination)
		{
			// ImageEffectOpaque runs this effect after opaque geometry and before transparent
			// objects are drawn.
			if (!Initialise())
			{
				Graphics.Blit(source, destination);
				return;
			}


			// Inverting view-projection maps clip-space positions back to world space for the
			// shader.
			var projectionToWorldMatrix = Matrix4x4.Inverse(aoCamera.projectionMatrix * aoCamera.worldToCameraMatrix);
			aoMaterial.SetMatrix(shaderID_InverseViewProject, projectionToWorldMatrix);


			// Variable boundaries
			var halfResDepthTextureWidth = source.width / depthDownsample;
			// Integer division truncates, so a 1920x1080 source with depthDownsample 4 gives
			// 480x270.
			var halfResDepthTextureHeight = source.height / depthDownsample;

			var occlusionBufferWidth = downsample ? source.width / 2 : source.width;
			// With downsample on, the same source gives a 960x540 occlusion buffer, and
			// UpdateAOSettings enables UPSAMPLE_ON to match.
			var occlusionBufferHeight = downsample ? source.height / 2 : source.height;


			var halfResDepthTexture = RenderTexture.GetTemporary(halfResDepthTextureWidth, halfResDepthTextureHeight, 0,
				RenderTextureFormat.RFloat, RenderTextureReadWrite.Linear);
			halfResDepthTexture.filterMode = FilterMode.Bilinear;
			{
				Graphics.Blit(null, halfResDepthTexture, aoMaterial, 0); // HalfResDepth
				// Bound before pass 1 so the occlusion pass can sample this reduced depth.
				aoMaterial.SetTexture(shaderID_HalfResDepthTexture, halfResDepthTexture);
			}

			var occlusionBuffer = RenderTexture.GetTemporary(occlusionBufferWidth, occlusionBufferHeight, 0,
					RenderTextureFormat.RGHalf, RenderTextureReadWrite.Linear);
			occlusionBuffer.filterMode = FilterMode.Bilinear;
			{
				Graphics.Blit(source, occlusionBuffer, aoMaterial, 1); // AO
			}

			// Separable Bilateral Blur
			if (bilateralBlur)
			{
				var temp = RenderTexture.GetTemporary(occlusionBufferWidth, occlusionBufferHeight, 0,
					RenderTextureFormat.RGHalf, RenderTextureReadWrite.Linear);
				temp.filterMode = FilterMode.Bilinear;
				{
					// Blit Horizontal
					directions.x = 1.0f / (float)occlusionBufferWidth;
					// One texel step along x, so 1/960 for a 960-wide buffer.
					directions.y = 0.0f / (float)occlusionBufferWidth;

					aoMaterial.SetVector(shaderID_Direction, directions);

					Graphics.Blit(occlusionBuffer, temp, aoMaterial, 2);

					// Blit Vertical
					directions.x = 0.0f / (float)occlusionBufferHeight;
					directions.y = 1.0f / (float)occlusionBufferHeight;

					aoMaterial.SetVector(shaderID_Direction, directions);

					// The vertical step writes back into occlusionBuffer, so the blurred result
					// ends up where the unblurred path leaves it for the blend pass.
					Graphics.Blit(temp, occlusionBuffer, aoMaterial, 2);

					RenderTexture.ReleaseTemporary(temp);
				}
			}

			aoMaterial.SetTexture(shaderID_OcclusionBuffer, occlusionBuffer);

			// Blend output
			Graphics.Blit(source, destination, aoMaterial, 3);

			// Released only after pass 3, which reads the occlusion buffer bound above.
			RenderTexture.ReleaseTemporary(occlusionBuffer);

			RenderTexture.ReleaseTemporary(halfResDepthTexture);
		}


		/// <summary>
		/// Configures AO.
		/// </summary>
		public void ConfigureOcclusion(int samples, int depthDownsample, bool blur, bool downsample, int blurRadius, int blurScale, float blurSharpness)
		{
			this.samples = samples;
			this.depthDownsample = depthDownsample;
			this.bilateralBlur = blur;
			this.downsample = downsample;
			this.blurRadius = blurRadius;
			this.blurScale = blurScale;
			this.blurSharpness = blurSharpness;

			UpdateAOSettings();
		}

		/// <summary>
		/// Updates the AO settings.
		/// </summary>
		void UpdateAOSettings()
		{
			// Until Initialise has created the material and found the camera, settings stay only
			// in the fields. Initialise applies them later.
			if (aoMaterial == null)
				return;

			if (aoCamera == null)
				return;

			// Config

			aoMaterial.SetInt("_Samples", samples);
			aoMaterial.SetFloat("_SpiralTurns", rotations[samples - 1]);
			aoMaterial.SetFloat("_Radius", radius);
			aoMaterial.SetFloat("_Bias", bias);
			aoMaterial.SetFloat("_FallOff", fallOff);

			aoMaterial.SetFloat("_Intensity", intensity);
			aoMaterial.SetFloat("_LightInfluence", lightInfluence);

			aoMaterial.SetFloat("_ProjectionScale", projectionScale);
			aoMaterial.SetInt("_BlurRadius", blurRadius);
			aoMaterial.SetInt("_BlurScale", blurScale);
			aoMaterial.SetFloat("_BlurSharpness", blurSharpness);

			// Only the Occlusion choice sets a keyword here. HalfDepth and None both leave
			// DEBUG_OCCLUSION_ON disabled.
			if (showBuffer == Buffers.Occlusion)
			{
				aoMaterial.EnableKeyword("DEBUG_OCCLUSION_ON");
			}
			else
			{
				aoMaterial.DisableKeyword("DEBUG_OCCLUSION_ON");
			}

			if (downsample)
			{
				aoMaterial.EnableKeyword("UPSAMPLE_ON");
			}
			else
			{
				aoMaterial.DisableKeyword("UPSAMPLE_ON");
			}

			// Coloured occlusion is enabled only when the camera also renders in HDR, so turning
			// coloured on has no effect on a non-HDR camera.
			if (coloured && aoCamera.hdr)
			{
				aoMaterial.EnableKeyword("COLOURS_ON");
			}
			else
			{
				aoMaterial.DisableKeyword("COLOURS_ON");
			}


		}

		/// <summary>
		/// Raises the validate event.
		/// </summary>
		void OnValidate()
		{
			// Runs after inspector edits. If the material does not exist yet, nothing is applied
			// until the next Initialise.
			UpdateAOSettings();
		}
	}
}
