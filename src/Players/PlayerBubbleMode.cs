/*
 * Two bubble modes, Default and Rainbow, with Default as the zero value.
 */
namespace App.Game.Players {
	public enum PlayerBubbleMode {
		Default,
		Rainbow,
	}
}
