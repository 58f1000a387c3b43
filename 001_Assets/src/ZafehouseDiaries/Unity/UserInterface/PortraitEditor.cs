/*
 * Lets the player pan and zoom a portrait by writing a Vector4 to the editing material's
 * _ScaleOffset property each frame while editing. xy is the offset and zw the scale. StartEditing
 * takes base values from PortraitDirector and the starting values, and registers Escape to cancel.
 * Update then applies mouse drags, keyboard panning and zoom. StartMovingPhoto and StopMovingPhoto
 * bracket a drag. StopEditing unregisters Escape, restores the material if cancelled, and reports
 * the result through OnEndEditing.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using Dalrolin.Unity;
using static Dalrolin.Unity.GameObjects;
using Dalrolin.Unity.UserInterface;

using DG.Tweening;

using ZafehouseDiaries.Unity.Cameras;
using ZafehouseDiaries.Unity.Directors;

namespace ZafehouseDiaries.Unity.UserInterface
{
	public class PortraitEditor : MonoBehaviourBase
	{
		[SerializeField]
		private Camera editingCamera;

		[SerializeField]
		private Material editingMaterial;
		
		[SerializeField]
		public UnityEvent OnStartEditing = new UnityEvent();
		
		[SerializeField]
		public PortraitEditingEvent OnEndEditing = new PortraitEditingEvent();

		private Vector4 originalEditParams;
		private Vector4 baseEditParams;
		private Vector4 currentEditParams;

		private Vector2 editMouseStartPosition;

		private Vector2 scalingFactors;

		private int scaleOffsetShaderId;

		public bool IsEditing { get; private set; }

		public bool IsMovingPhoto { get; private set; }

		private void Start()
		{
			this.scaleOffsetShaderId = Shader.PropertyToID ("_ScaleOffset");
		}
		
		private void Update()
		{
			if (!IsEditing)
			{
				return;
			}
			
			float mouseWheel = UserInterfaceObject.MouseWheel;
			Vector2 input = new Vector2 (Input.GetAxisRaw("Horizontal"), Input.GetAxisRaw("Vertical"));

			if (IsMovingPhoto)
			{
				Camera cam = CameraManager.WorldCamera;
				// The drag is measured in viewport units, so it does not depend on screen
				// resolution.
				Vector3 screenStart = cam.ScreenToViewportPoint (editMouseStartPosition);
				Vector3 screenCurrent = cam.ScreenToViewportPoint (Input.mousePosition);

				// Start minus current moves the offset against the drag, scaled by 4. For example,
				// dragging right across half the viewport subtracts 2 from x.
				Vector3 edit = (screenStart - screenCurrent) * 4.0f;
				edit.z = 0.0f;
				
				// Drag offsets always add to the values captured at the drag start, so a drag
				// never accumulates frame by frame.
				this.currentEditParams.x = this.originalEditParams.x + edit.x;
				this.currentEditParams.y = this.originalEditParams.y + edit.y;
			}
			else if (input.x != 0.0f || input.y != 0.0f)
			{
				// Unscaled time keeps panning at one unit per second even when Time.timeScale is
				// zero.
				float delta = Time.unscaledDeltaTime;

				this.currentEditParams.x -= input.x * delta;
				this.currentEditParams.y -= input.y * delta;
			}

			bool usingKeyboardToScale = false;
			float keyboardScaling = 0.0f;

			// GetKeyDown fires once per press, so each press adds one step rather than repeating
			// while held.
			if (Input.GetKeyDown (KeyCode.Equals) || Input.GetKeyDown (KeyCode.Plus) || Input.GetKeyDown (KeyCode.KeypadPlus))
			{
				usingKeyboardToScale = true;
				keyboardScaling = 0.1f;
			}
			else if (Input.GetKeyDown (KeyCode.Minus) || Input.GetKeyDown (KeyCode.Underscore) || Input.GetKeyDown (KeyCode.KeypadMinus))
			{
				usingKeyboardToScale = true;
				keyboardScaling = -0.1f;
			}

			if (usingKeyboardToScale)
			{
				// The step is proportional to the base scale. For example, a base zw of (1, 0.5)
				// with the plus key gives a step of (0.1, 0.05). Key input replaces the wheel for
				// that frame.
				this.scalingFactors = this.baseEditParams.zw () * keyboardScaling;	
			}
			else
			{
				this.scalingFactors = this.baseEditParams.zw () * mouseWheel;
			}

			Vector2 newScaleParams = new Vector2 ();
			newScaleParams.x = this.currentEditParams.z + this.scalingFactors.x;
			newScaleParams.y = this.currentEditParams.w + this.scalingFactors.y;

			// Each axis rejects a step that would make it negative, so zooming out stops just
			// above zero.
			this.currentEditParams.z = newScaleParams.x >= 0.0f ? newScaleParams.x : this.currentEditParams.z;
			this.currentEditParams.w = newScaleParams.y >= 0.0f ? newScaleParams.y : this.currentEditParams.w;

			this.editingMaterial.SetVector (this.scaleOffsetShaderId, this.currentEditParams);
		}

		public void StartMovingPhoto()
		{
			if (!this.IsEditing)
			{
				return;
			}
			
			this.editMouseStartPosition = Input.mousePosition;
			this.originalEditParams = this.currentEditParams;

			this.IsMovingPhoto = true;
		}

		public void StopMovingPhoto()
		{
			if (!this.IsEditing)
			{
				return;
			}

			this.originalEditParams = this.currentEditParams;
			this.IsMovingPhoto = false;
		}

		public void StartEditing(Texture2D texture, Vector4 editParams)
		{
			if (IsEditing)
			{
				return;
			}

			UserInterfaceManager.AddToKeyQueue (KeyCode.Escape, this.StopEditingInternal, false);

			this.IsEditing = true;

			// The base values are used for the zoom step and by ResetEditing.
			this.baseEditParams = PortraitDirector.GetBaseEditParametersForPortrait (texture, default(Vector2));

			originalEditParams = editParams;
			currentEditParams = originalEditParams;

			OnStartEditing.Invoke ();
		}

		private bool StopEditingInternal()
		{
			this.StopEditing (true);

			return true;
		}

		public void ResetEditing()
		{
			if (!this.IsEditing)
			{
				return;
			}

			// The base also becomes the snapshot, so a cancel after a reset restores the base
			// values.
			this.originalEditParams = this.baseEditParams;
			this.currentEditParams = this.originalEditParams;

			this.editingMaterial.SetVector (this.scaleOffsetShaderId, this.currentEditParams);
		}

		public void StopEditing(bool cancelled = false)
		{
			if (!this.IsEditing)
			{
				return;
			}

			UserInterfaceManager.RemoveFromKeyQueue (KeyCode.Escape, this.StopEditingInternal);

			this.IsEditing = false;
			this.IsMovingPhoto = false;

			if (cancelled)
			{
				// On cancel the material is restored to the values from the last drag start, drag
				// end or reset, not necessarily the ones passed to StartEditing.
				this.editingMaterial.SetVector (this.scaleOffsetShaderId, this.originalEditParams);
			}

			// The current values are passed even when cancelled, although the material was just
			// restored.
			OnEndEditing.Invoke (cancelled, this.currentEditParams);
		}
		
		/// <summary>
		/// Carries the cancelled flag and the final scale and offset values.
		/// </summary>
		public class PortraitEditingEvent : UnityEvent<bool, Vector4>{ }
	}
}
