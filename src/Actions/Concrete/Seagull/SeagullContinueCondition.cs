/*
 * Decides when a Done seagull sensor goes back to idle. After Element1 it waits until no flow
 * element collides or is touched. After Element2 it waits until every animator has been off screen
 * on two calls in a row.
 */
using App.Game.Actions.Sensors;
using App.Game.Actions.Sensors.Conditions;
using App.Game.Flows;
using CalterelEngine;
using UnityEngine;

namespace App.Game.Actions.Concrete.Seagull
{
  public class SeagullContinueCondition : ContinueCondition
  {
    /// <summary>
    /// Counts consecutive calls with every animator off screen; it resets to 0 whenever one is seen
    /// or the sensor is idled.
    /// </summary>
    private int numberOfFramesOffScreen;

    public override bool Apply(SensorController sensor)
    {
      if (sensor.State != SensorState.Done || sensor.Flow.Current == null)
      {
        return false;
      }

      if (sensor.Flow.Current.name == "Element1")
      {
        foreach (FlowElement element in sensor.Flow.Elements)
        {
          if (element.IsColliding || element.IsTouching)
          {
            return false;
          }
        }

        sensor.Idle();
        return true;
      }
      else if (sensor.Flow.Current.name == "Element2")
      {
        Camera camera = sensor.CameraController.GetComponent<Camera>();
        MeshAnimator[] animators = sensor.GetComponentsInChildren<MeshAnimator>(true);

        foreach (MeshAnimator animator in animators)
        {
          if (Game.ScreenTest(camera, animator))
          {
            this.numberOfFramesOffScreen = 0;
            return false;  
          }
        }

        this.numberOfFramesOffScreen += 1;

        // Needs a second call in a row off screen: the first call makes the count 1, and the
        // second makes it 2, which passes.
        if (this.numberOfFramesOffScreen > 1)
        {
          this.numberOfFramesOffScreen = 0;
          sensor.Idle();
          return true;
        }
      }

      return false;
    }
  }
}
