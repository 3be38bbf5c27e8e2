using UnityEngine;


namespace App.Game.Actions.Sensors.Conditions
{
  /// <summary>
  /// Base type for conditions that decide when an Idle sensor is hit.
  /// </summary>
  public abstract class HitCondition : Condition
  {
  }
}
