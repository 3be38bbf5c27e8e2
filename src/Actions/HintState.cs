/*
 * Two hint states, Hide and Show, with Hide as the zero value.
 */
namespace App.Game.Actions {
    public enum HintState {
        Hide,
        Show,
    }
}
