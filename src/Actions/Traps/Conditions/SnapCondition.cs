/*
 * Base type for the conditions the trap tries while Idle to decide whether to snap.
 */
using UnityEngine;


namespace App.Game.Actions.Traps.Conditions
{
  public abstract class SnapCondition : Condition
  {
  }
}
