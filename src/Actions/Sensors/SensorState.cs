/*
 * Sensor states: Unknown, Appear, Idle, Hit and Done, plus Hidden.
 */
namespace App.Game.Actions.Sensors {
    public enum SensorState {
        Unknown,
        Appear,
        Idle,
        Hit,
        Done,
        Hidden,
    }
}
