/*
 * Player states: Idle and Move, then Drag, Snapping, Snapped, Trapped, Chomp and Trick.
 */
namespace App.Game.Players {
	public enum PlayerState {
		Idle,
		Move,
		Drag,
		Snapping,
		Snapped,
		Trapped,
		Chomp,
		Trick,
	}
}
