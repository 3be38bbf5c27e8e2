/*
 * Release condition that releases a Trapped trap only on the flow's last element, where Next is
 * null. It fires at the hit animator's ExitFrame or, when ExitFrame is negative, once the
 * animation is complete; earlier elements are never released here.
 */
using UnityEngine;


using App.Game.Flows;

namespace App.Game.Actions.Traps.Conditions
{
  public class ReleaseOnLastElementCondition : ReleaseCondition
  {
    public override bool Apply(TrapController trap)
    {
      FlowElement currentElement = trap.Flow.Current;
      FlowElement nextElement = trap.Flow.Next;
		
      if (trap.State == TrapState.Trapped && 
          currentElement != null && nextElement == null) {
		  
        if (currentElement.HitAnimator.CurrentFrame == currentElement.ExitFrame) {
          trap.Release();
          return true;
        }
        else if (currentElement.HitAnimator.IsComplete && 
                 currentElement.ExitFrame < 0) {
          trap.Release();
          return true;
        }
      }

      return false;
    }
  }
}
