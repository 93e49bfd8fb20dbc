/*
 * Color helpers that compare or replace only the RGB channels, so alpha is kept.
 */
using VALLARIA;
using UnityEngine;

static class Extension
{
	public static bool IsEqualToNonAlpha(this Color me,Color other)
    {
		return me.r == other.r && me.g == other.g && me.b == other.b;
    }

	public static Color SetColorNonAlpha(this Color me, Color other)
    {
		other.a = me.a;
		return other;
    }
}
