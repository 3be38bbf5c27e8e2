/*
 * Plays the elements in a shuffled order, reshuffling on every Rewind and Seek.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace App.Game.Flows {
	public class RandomFlow : Flow {
		protected Queue<FlowElement> Queue {
			get;
			set;
		}

		protected FlowElement Dequeue () {
			return Queue.Count > 0 ? Queue.Dequeue () : null;
		}

		/// <summary>
		/// Shuffles a copy of Elements with Fisher–Yates: working from the end, each slot swaps
		/// with a random slot at or before it.
		/// </summary>
		protected List<FlowElement> GetRandomizedList () {
			var list = new List<FlowElement> (Elements.ToArray ());
			var random = new System.Random ();
			int limit = list.Count;
			int position = 0;
			while (limit > 1) {
				limit -= 1;
				position = random.Next (limit + 1);
				var temp = list [position];
				list [position] = list [limit];
				list [limit] = temp;
			}
			return list;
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
		/// The sought element becomes Current, and the other elements follow in shuffled order.
		/// </summary>
		public override bool Seek (FlowElement element) {
			if (element != null && Elements.Contains (element)) {
				var list = GetRandomizedList ();
				list.Remove (element);
				Queue = new Queue<FlowElement> (list.ToArray ());
				Current = element;
				Next = Dequeue ();
				return true;
			}
			return false;
		}

		/// <summary>
		/// The previous Current moves to the back so it does not come up again right away. With
		/// Current B and a shuffle of B, C, A, the order becomes C, A, B.
		/// </summary>
		public override void Rewind () {
			var list = GetRandomizedList ();
			if (Current != null) {
				if (list.Contains (Current)) {
					list.Remove (Current);
					list.Add (Current);
				}
			}
			Queue = new Queue<FlowElement> (list.ToArray ());
			Current = null;
			Next = Dequeue ();
		}
	}
}
