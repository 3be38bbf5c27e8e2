/*
 * Release condition that releases a Trapped trap at every current element. It fires when the hit
 * animator reaches the element's ExitFrame or, if ExitFrame is negative, when the hit animation
 * completes.
 */
using UnityEngine;


using App.Game.Flows;

namespace App.Game.Actions.Traps.Conditions
{
	public class ReleaseOnEveryElementCondition : ReleaseCondition
	{
	  public override bool Apply(TrapController trap)
	  {
    		FlowElement element = trap.Flow.Current;
		
		if (trap.State == TrapState.Trapped && element != null) {
		  
		  if (element.HitAnimator.CurrentFrame == element.ExitFrame) {
		    trap.Release();
		    return true;
		  }
		  else if (element.HitAnimator.IsComplete && element.ExitFrame < 0) {
		    trap.Release();
		    return true;
		  }
		}

		return false;
	  }
	}
}
