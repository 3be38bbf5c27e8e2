/*
 * Base type for the conditions the trap collects as release conditions.
 */
using UnityEngine;


namespace App.Game.Actions.Traps.Conditions
{
  public abstract class ReleaseCondition : Condition
  {
  }
}
