/*
 * Continue condition that returns a Done trap to Idle once none of its active child mesh animators
 * passes Game.ScreenTest against the camera. With no current element it idles at once, and it
 * returns true only when it has called Idle.
 */
using UnityEngine;


using App.Game.Flows;

namespace App.Game.Actions.Traps.Conditions
{
  public class IdleWhenCurrentElementNotVisibleCondition : ContinueCondition
  {
    public override bool Apply(TrapController trap)
    {
      if (trap.State == TrapState.Done)
      {
        FlowElement element = trap.Flow.Current;
        if (element == null)
        {
          trap.Idle();
          return true;
        }

        Camera camera = trap.CameraController.GetComponent<Camera>();
        // Passing false skips inactive objects, so only active animators can hold the trap in
        // Done; with none found the loop is empty and the trap idles.
        CalterelEngine.MeshAnimator[] animators = trap.GetComponentsInChildren<CalterelEngine.MeshAnimator>(false);
        foreach (CalterelEngine.MeshAnimator animator in animators)
        {
          if (Game.ScreenTest(camera, animator))
          {
            return false;
          }
        }
        trap.Idle();
        return true;
      }

      return false;
    }
  }
}
