/*
 * Counts overlaps by colliders tagged Player, as reported by child PlayerTriggerAdaptor
 * components, and tells its delegate only when that count leaves zero or returns to it; stay
 * events pass through on every report.
 */
using UnityEngine;
using System;

namespace App.Game.Triggers {
	public class PlayerTrigger : MonoBehaviour {
		public IPlayerTriggerDelegate Delegate { get; set; }
		public bool IsColliding { get { return IsCollidingCount > 0; } }
		/// <summary>
		/// Counting lets several adaptors or player colliders overlap at once: two entries take the
		/// count to 1 then 2, but OnPlayerEnter fires once, and OnPlayerExit waits until the count
		/// is back at 0.
		/// </summary>
		public int IsCollidingCount { get; protected set; }

		public void Awake() {
			IsCollidingCount = 0;
		}

		public void Start() {
			if (GetComponent<BoxCollider>())
				GetComponent<BoxCollider>().isTrigger = true;
			if (GetComponent<SphereCollider>())
				GetComponent<SphereCollider>().isTrigger = true;
		}

		public void OnAdaptorEnter(PlayerTriggerAdaptor adaptor, Collider collider) {
			if (IsPlayer(collider)) {
				var before = IsColliding;
				IsCollidingCount++;
				var after = IsColliding;
				// The count changes even with no delegate set, so a delegate assigned later still
				// sees correct transitions.
				if (!before && after && Delegate != null)
					Delegate.OnPlayerEnter(this, collider);
			}
		}

		public void OnAdaptorStay(PlayerTriggerAdaptor adaptor, Collider collider) {
			if (IsPlayer(collider) && Delegate != null)
				Delegate.OnPlayerStay(this, collider);
		}

		public void OnAdaptorExit(PlayerTriggerAdaptor adaptor, Collider collider) {
			if (IsPlayer(collider)) {
				var before = IsColliding;
				IsCollidingCount--;
				var after = IsColliding;
				if (before && !after && Delegate != null)
					Delegate.OnPlayerExit(this, collider);
			}
		}



		// ###################################################################
		// Helpers
		// #################################################################

		public bool IsPlayer(Collider collider) { return (collider.tag == "Player"); }
	}
}
