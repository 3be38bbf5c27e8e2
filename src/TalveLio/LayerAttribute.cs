/*
 * Property attribute with a public Layer field and no other behaviour.
 */
using UnityEngine;

namespace TalveLio
{
	public class LayerAttribute: PropertyAttribute
	{
		public int Layer;

		public LayerAttribute()
		{
		}
	}
}
