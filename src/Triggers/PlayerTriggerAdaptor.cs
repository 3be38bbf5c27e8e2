/*
 * Passes Unity trigger enter, stay and exit events from its own collider to the PlayerTrigger on
 * itself or its nearest parent, found once in Awake; when there is none, the events are dropped.
 */
using UnityEngine;

namespace App.Game.Triggers {
	public class PlayerTriggerAdaptor : MonoBehaviour {
		public PlayerTrigger PlayerTrigger { get; set; }

		public void Awake() {
			PlayerTrigger = GetComponentInParent<App.Game.Triggers.PlayerTrigger>();
		}

		public void OnTriggerEnter(Collider collider) {
			if (PlayerTrigger != null)
				PlayerTrigger.OnAdaptorEnter(this, collider);
		}

		public void OnTriggerStay(Collider collider) {
			if (PlayerTrigger != null)
				PlayerTrigger.OnAdaptorStay(this, collider);
		}

		public void OnTriggerExit(Collider collider) {
			if (PlayerTrigger != null)
				PlayerTrigger.OnAdaptorExit(this, collider);
		}
	}
}
