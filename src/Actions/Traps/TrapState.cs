/*
 * Trap states: Unknown, Idle, then Snap, Trapped, Released and Done.
 */
namespace App.Game.Actions.Traps {
	public enum TrapState {
		Unknown,
		Idle,
		Snap,
		Trapped,
		Released,
		Done,
	}
}
