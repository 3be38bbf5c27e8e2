using UnityEngine;


namespace App.Game.Actions.Traps.Conditions
{
  /// <summary>
  /// Base type of every trap condition; TrapController collects them from its children, sorts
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
    /// Returns true when the condition has acted on the trap.
    /// </summary>
    public abstract bool Apply(TrapController trap);
  }
}
