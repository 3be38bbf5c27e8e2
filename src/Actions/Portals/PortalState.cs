/*
 * Portal states: Unknown, Idle, then matching Snap, Trapped, Released, Done runs for appear and
 * disappear.
 */
namespace App.Game.Actions.Portals {
	public enum PortalState {
		Unknown,
		Idle,
		AppearSnap,
		AppearTrapped,
		AppearReleased,
		AppearDone,
		DisappearSnap,
		DisappearTrapped,
		DisappearReleased,
		DisappearDone,
	}
}
