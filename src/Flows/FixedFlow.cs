/*
 * Plays the elements in Elements order from a queue that Rewind refills. Each Advance moves Next
 * into Current and dequeues the following element.
 */
using System.Collections.Generic;
using UnityEngine;

namespace App.Game.Flows {
	public class FixedFlow : Flow {
		protected Queue<FlowElement> Queue {
			get;
			set;
		}

		protected FlowElement Dequeue () {
			return Queue.Count > 0 ? Queue.Dequeue () : null;
		}

		// MARK: Flow

		public override bool Advance () {
			if (Next != null) {
				Current = Next;
				Next = Dequeue ();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Walks forward from the start until element is Current. If it is absent, the flow ends on
		/// the last element with Next null.
		/// </summary>
		public override bool Seek (FlowElement element) {
			Rewind ();
			while (Advance ()) {
				if (Current == element) {
					return true;
				}
			}
			return false;
		}

		public override void Rewind () {
			Queue = new Queue<FlowElement> (Elements.ToArray ());
			Current = null;
			Next = Dequeue ();
		}
	}
}
