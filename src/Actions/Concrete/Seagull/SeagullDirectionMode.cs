/*
 * Lists three seagull direction modes: Toggle, Left and Right.
 */
namespace App.Game.Actions.Concrete.Seagull {
    public enum SeagullDirectionMode {
        Toggle,
        Left,
        Right,
    }
}
