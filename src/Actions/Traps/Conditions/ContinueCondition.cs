using UnityEngine;


namespace App.Game.Actions.Traps.Conditions
{
  /// <summary>
  /// Base type for conditions that decide when a Done trap moves on; TrapController collects
  /// these from its children.
  /// </summary>
  public abstract class ContinueCondition : Condition
  {
  }
}
