// Replacement of the maker's mesh set (CalterelEngine), written from its callers in src/: the
// MeshSetElements under a MeshSet, keyed by their path under it such as "Element1/Hit"; one is
// shown at a time.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CalterelEngine
{
	public class MeshSetElement : MonoBehaviour
	{
		public MeshAnimator Animator { get { return GetComponent<MeshAnimator>(); } }
	}

	public class MeshSet : MonoBehaviour
	{
		[NonSerialized] private Dictionary<string, MeshSetElement> m_Elements;

		private Dictionary<string, MeshSetElement> Elements
		{
			get
			{
				if (m_Elements == null)
				{
					m_Elements = new Dictionary<string, MeshSetElement>();
					foreach (MeshSetElement element in GetComponentsInChildren<MeshSetElement>(true))
					{
						string key = element.name;
						for (Transform t = element.transform.parent; t != transform; t = t.parent)
						{
							key = t.name + "/" + key;
						}
						m_Elements[key] = element;
					}
				}
				return m_Elements;
			}
		}

		public MeshSetElement Find(string key)
		{
			MeshSetElement element;
			return Elements.TryGetValue(key, out element) ? element : null;
		}

		public MeshAnimator FindAnimator(string key)
		{
			MeshSetElement element = Find(key);
			return element != null ? element.Animator : null;
		}

		public void Each(Action<MeshSetElement> action)
		{
			foreach (MeshSetElement element in Elements.Values)
			{
				action(element);
			}
		}

		public void Activate(string key, Action<MeshSetElement> callback)
		{
			Activate(Find(key), callback);
		}

		/// <summary>
		/// Shows the element and hides, stops and rewinds the rest; a null element hides them all.
		/// </summary>
		public void Activate(MeshSetElement element, Action<MeshSetElement> callback)
		{
			foreach (MeshSetElement other in Elements.Values)
			{
				if (other != element)
				{
					Hide(other);
				}
			}
			if (element != null)
			{
				element.GetComponent<MeshRenderer>().enabled = true;
				if (callback != null)
				{
					callback(element);
				}
			}
		}

		/// <summary>
		/// Hides, stops and rewinds every element whose key starts with the given one; "" stops
		/// them all.
		/// </summary>
		public void Stop(string key)
		{
			foreach (KeyValuePair<string, MeshSetElement> pair in Elements)
			{
				if (pair.Key.StartsWith(key, StringComparison.Ordinal))
				{
					Hide(pair.Value);
				}
			}
		}

		private static void Hide(MeshSetElement element)
		{
			element.GetComponent<MeshRenderer>().enabled = false;
			if (element.Animator != null)
			{
				// Rewound as well, so a controller's next Play starts from the first frame instead
				// of where this stop cut it short.
				element.Animator.Stop();
				element.Animator.Jump(0);
			}
		}
	}
}
