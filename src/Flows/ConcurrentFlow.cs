/*
 * A flow with no order: Advance never moves and always clears Next, Seek makes any contained
 * element Current, and Rewind clears both Current and Next.
 */
using System;
using UnityEngine;

namespace App.Game.Flows {
	public class ConcurrentFlow : Flow {

		// MARK: Flow

		public override bool Advance () {
			Next = null;
			return false;
		}

		public override bool Seek (FlowElement element) {
			if (element != null && Elements.Contains (element)) {
				Current = element;
				Next = null;
				return true;
			}
			return false;
		}

		public override void Rewind () {
			Current = null;
			Next = null;
		}
	}
}
