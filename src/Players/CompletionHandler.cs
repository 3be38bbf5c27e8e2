/*
 * Declares a parameterless void delegate type for completion callbacks.
 */
namespace App.Game.Players {
	public delegate void CompletionHandler();
}
