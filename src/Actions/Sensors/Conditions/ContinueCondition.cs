using UnityEngine;


namespace App.Game.Actions.Sensors.Conditions
{
  /// <summary>
  /// Base type for conditions that decide when a Done sensor moves on.
  /// </summary>
  public abstract class ContinueCondition : Condition
  {
  }
}
