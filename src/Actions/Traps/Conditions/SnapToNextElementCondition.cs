/*
 * Snap condition that lets an Idle trap snap only to the flow's next element: when that element is
 * loaded and colliding or touching, the flow advances onto it before Snap.
 */
using UnityEngine;


using App.Game.Flows;

namespace App.Game.Actions.Traps.Conditions
{
  public class SnapToNextElementCondition : SnapCondition
  {
    public override bool Apply(TrapController trap)
    {
      if (trap.State == TrapState.Idle && trap.PlayerController.IsAllowedToSnap)
      {
        FlowElement element = trap.Flow.Next;
        if (element != null && element.IsLoaded)
        {
          if (element.IsColliding || element.IsTouching)
          {
            trap.Flow.Advance();
            trap.Snap();
            return true;
          }
        }
      }

      return false;
    }
  }
}
