/*
 * Two rotation modes, SameSide and OtherSide, with SameSide as zero.
 */
namespace App.Game.Players {
	public enum PlayerRotationMode {
		SameSide,
		OtherSide,
	}
}
