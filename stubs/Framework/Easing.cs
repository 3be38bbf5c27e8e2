// Replacement of the maker's easing library (CalterelEasing), written from its caller in src/.
namespace CalterelEasing
{
	public static class Cubic
	{
		/// <summary>
		/// Cubic ease in the first half and out in the second, from "from" at t 0 to "to" at t 1.
		/// </summary>
		public static float EaseInOut(float from, float to, float t)
		{
			float u = t < 0.5f ? 4 * t * t * t : 1 - (2 - 2 * t) * (2 - 2 * t) * (2 - 2 * t) / 2;
			return from + (to - from) * u;
		}
	}
}
