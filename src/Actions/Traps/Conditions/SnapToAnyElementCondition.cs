/*
 * Snap condition for an Idle trap whose player may snap. It seeks the flow to the first loaded
 * element, in Elements order, that is colliding or touching, then snaps.
 */
using UnityEngine;


using App.Game.Flows;

namespace App.Game.Actions.Traps.Conditions
{
  public class SnapToAnyElementCondition : SnapCondition
  {
    public override bool Apply(TrapController trap)
    {
      if (trap.State == TrapState.Idle && trap.PlayerController.IsAllowedToSnap)
      {
        foreach (FlowElement element in trap.Flow.Elements)
        {
          if (element.IsLoaded)
          {
            if (element.IsColliding || element.IsTouching)
            {
              trap.Flow.Seek(element);
              trap.Snap();
              return true;
            }
          }
        }
      }

      return false;
    }
  }
}
