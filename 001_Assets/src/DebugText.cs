/*
 * Keeps a frame-rate readout and a second, left-hand text whose contents can be set from anywhere
 * and cleared after a delay. Update averages the per-frame rate over each interval, writes it
 * alongside the game version, and counts down any pending hide. A separate method places the two
 * texts at the bottom-right and bottom-left corners of the render camera's view.
 */
using UnityEngine;
using System.Collections;

public class DebugText : Dalrolin.Unity.Singleton<DebugText> {
	public float updateInterval = 0.5F;
	/// <summary>
	/// Game time at which the left text is cleared; -1 means no hide is pending.
	/// </summary>
	float hideTimer = -1;

	float accum = 0; // FPS accumulated over the interval
    int frames = 0; // Frames drawn over the interval
    float timeleft; // Left time for current interval
	
	TMPro.TextMeshPro textMesh;
	[SerializeField] TMPro.TextMeshPro leftTextMesh;
	[SerializeField] Camera renderCamera;

	/// <summary>
	/// A hideAfter of 0 clears any pending hide so the text stays. Otherwise, at Time.time 10 with
	/// hideAfter 3, the first Update at or after 13 empties the text.
	/// </summary>
	public static void SetLeftText(string text, float hideAfter = 0) {
		Instance.leftTextMesh.text = text;
		if(hideAfter != 0) {
			Instance.hideTimer = Time.time + hideAfter;
			return;
		}
		Instance.hideTimer = -1;
	}

	void Start() {
		Destroy(this);
		Destroy(leftTextMesh);
		return;
	}

	IEnumerator UpdateTextPosition() {
		WaitForSeconds wfs = new WaitForSeconds(0.5f);
		while(true) {
			DoUpdateTextPosition();
			yield return wfs;
		}
	}

	void DoUpdateTextPosition() {
		GetComponent<TMPro.TextContainer>().anchorPosition = TMPro.TextContainerAnchors.BottomRight;

		// Viewport coordinates just inside the bottom-right corner, with the current local z used
		// as the distance from the camera.
		Vector3 p = renderCamera.ViewportToWorldPoint(new Vector3(0.995f, 0.005f, transform.localPosition.z));
		transform.position = p;

		var i18n = leftTextMesh.GetComponent<TMPro.TextContainer>();
		i18n.anchorPosition = TMPro.TextContainerAnchors.BottomLeft;
		p = renderCamera.ViewportToWorldPoint(new Vector3(0.005f, 0.005f, i18n.transform.localPosition.z));
		i18n.transform.position = p;
	}
	
	void Update() {
		timeleft -= Time.deltaTime;
		// Adds this frame's rate scaled by timeScale, so the average reads in game time. At 60 fps
		// each frame adds about 60, so 30 frames give about 1800, and 1800 / 30 gives 60.
		accum += Time.timeScale/Time.deltaTime;
		++frames;

		// Interval ended - update GUI text and start new interval
		if( timeleft <= 0.0 ) {
			float fps = accum/frames;
			if(textMesh.renderer.enabled) textMesh.text = string.Format("{0:F1} fps\n{1}", fps, Game.Version);
			timeleft = updateInterval;
			accum = 0.0F;
			frames = 0;
		}

		// The -1 check keeps a text with no timer from being cleared.
		if( hideTimer != -1 && Time.time >= hideTimer ) {
			leftTextMesh.text = "";
			hideTimer = -1;
		}
		
		//Developer shortcut: Shift+D will hide the fps text
		//Useful for screenshots
		if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.D)) textMesh.renderer.enabled = false;
	}
}
