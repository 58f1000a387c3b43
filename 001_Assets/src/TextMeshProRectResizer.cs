/*
 * Each frame, grows this RectTransform to fit a TextMeshPro text on the axes that resizeMode
 * picks. Each axis takes the larger of the text's own rect and its mesh bounds, so the size never
 * drops below the source rect.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class TextMeshProRectResizer : Dalrolin.Unity.MonoBehaviourBase {
	public enum ResizeModes {
		Vertical,
		Horizontal,
		Both
	}

	[SerializeField] private ResizeModes resizeMode = ResizeModes.Both;

	private RectTransform cachedRectTransform;

	[SerializeField] private TextMeshProUGUI sourceTextMesh;
	private RectTransform sourceRectTransform;

	private RectTransform RectTransform {
		get {
			if (cachedRectTransform == null) {
				cachedRectTransform = GetComponent<RectTransform>();
			}
			return cachedRectTransform;
		}
	}
	
	private Bounds lastBounds;
	
	private void LateUpdate() {
		if (sourceTextMesh == null) {
			return;
		}

		if (sourceRectTransform == null) {
			sourceRectTransform = sourceTextMesh.GetComponent<RectTransform>();
		}

		Bounds meshBounds = sourceTextMesh.bounds;

		// Resizes only when the bounds size changes. lastBounds starts at zero size, so the first
		// non-empty text always triggers a resize.
		if (meshBounds.size != lastBounds.size) {
			Rect sourceRect = sourceRectTransform.rect;
			
			float newWidth = Mathf.Max(sourceRect.width, meshBounds.size.x);
			float newHeight = Mathf.Max(sourceRect.height, meshBounds.size.y);

			if (resizeMode == ResizeModes.Horizontal || resizeMode == ResizeModes.Both) {
				RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newWidth);
			}
			if (resizeMode == ResizeModes.Vertical || resizeMode == ResizeModes.Both) {
				RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newHeight);
			}

			lastBounds = meshBounds;
		}
	}
}
