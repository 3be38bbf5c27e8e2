using UnityEngine;

namespace App.Game.Triggers {
	/// <summary>
	/// Told when the player first enters a PlayerTrigger, while it stays, and when it last leaves.
	/// </summary>
	public interface IPlayerTriggerDelegate {
		void OnPlayerEnter(PlayerTrigger trigger, Collider collider);
		void OnPlayerStay(PlayerTrigger trigger, Collider collider);
		void OnPlayerExit(PlayerTrigger trigger, Collider collider);
	}
}
