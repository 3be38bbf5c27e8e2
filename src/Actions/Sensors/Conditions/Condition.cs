using UnityEngine;


namespace App.Game.Actions.Sensors.Conditions
{
  /// <summary>
  /// Base type of every sensor condition; SensorController collects them from its children, sorts
  /// them by Priority, highest first, and applies them until one returns true.
  /// </summary>
  public abstract class Condition : MonoBehaviour
  {
    [SerializeField]
    private int m_Priority;

    public int Priority
    {
      get { return m_Priority; }
      set { m_Priority = value; }
    }

    /// <summary>
    /// Returns true when the condition has acted on the sensor.
    /// </summary>
    public abstract bool Apply(SensorController sensor);
  }
}
