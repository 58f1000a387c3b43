/*
 * Returns a colour whose red, green and blue are each random between min and max, clamped to 0–1
 * and put in order.
 */
using System;
using UnityEngine;

public static class ColourUtilities {
	public static Color Random(float a = 1.0f, float min = 0.0f, float max = 1.0f) {
		float r = Mathf.Clamp01(min);
		float s = Mathf.Clamp01(max);

		if (r > s || s < r) {
			GeneralUtilities.Swap(ref r, ref s);
		}

		return new Color(UnityEngine.Random.Range(r, s), UnityEngine.Random.Range(r, s), UnityEngine.Random.Range(r, s), a);
	}
}
