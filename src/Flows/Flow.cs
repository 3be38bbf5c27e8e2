/*
 * Base class for element sequences. Awake gathers every child FlowElement, including inactive
 * ones, sorts them by name and calls Rewind, so Current and Next are ready before first use.
 */
using CalterelEngine;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace App.Game.Flows {
	public abstract class Flow : MonoBehaviour {
		public abstract bool Advance ();

		/// <summary>
		/// Starts over only when nothing is queued, leaving a pending Next untouched.
		/// </summary>
		public virtual void RewindUnlessNextExists () {
			if (Next == null) {
				Rewind ();
			}
		}

		public abstract bool Seek (FlowElement element);

		public abstract void Rewind ();

		// Awake -> OnEnable

		public virtual void Awake () {
            Elements = new List<FlowElement> (GetComponentsInChildren<FlowElement> (true));
            Elements.Sort ((FlowElement element, FlowElement other) => element.name.CompareTo (other.name));
			Rewind ();
		}

		public List<FlowElement> Elements {
			get;
			set;
		}

		public FlowElement Current {
			get;
			set;
		}

		public FlowElement Next {
			get;
			set;
		}
	}
}
