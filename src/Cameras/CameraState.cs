/*
 * Camera states: Idle, Player or Other, with Idle as the zero value.
 */
namespace App.Game.Cameras {
	public enum CameraState {
		Idle,
		Player,
		Other,
	}
}
