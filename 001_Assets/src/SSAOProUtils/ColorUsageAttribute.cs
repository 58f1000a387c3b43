/*
 * Declares two attributes whose constructors take their arguments and store none of them, so the
 * markings can be applied without any values being kept here.
 */
namespace SSAOProUtils
{
	using System;
	using UnityEngine;

	// ColorUsageAttribute is sealed/private in Unity 5.6.1f2
	public class ColorUsageAttribute : PropertyAttribute
	{
		public ColorUsageAttribute(bool showAlpha)
		{
		}

		public ColorUsageAttribute(bool showAlpha, bool hdr, float minBrightness, float maxBrightness, float minExposureValue, float maxExposureValue)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public class HelpURLAttribute : Attribute
	{
		public HelpURLAttribute(string url)
		{
		}
	}
}
