/*
 * Returns a renderer's bounds, but moves a zero-size box to the renderer's transform position so
 * its centre is still usable.
 */
using UnityEngine;

namespace TalveLio
{
	public static class RendererExtensions
	{
		public static Bounds GetBounds(this Renderer renderer)
		{
			Bounds result = renderer.bounds;
			if (result.size == Vector3.zero)
			{
				result.center = renderer.GetComponent<Transform>().position; 
			}
			return result;
		}
	}
}
