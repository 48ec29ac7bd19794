/*
 * Gives a colour with a new alpha, leaving the original unchanged.
 */
using UnityEngine;

namespace RalriLio.Util
{
	public static class ColorExtensions
	{
		public static Color WithA(this Color color, float alpha)
		{
			color.a = alpha;
			return color;
		}
	}
}
