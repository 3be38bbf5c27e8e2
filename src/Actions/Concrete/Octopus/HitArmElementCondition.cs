/*
 * Reports a hit for a sensor only when it is idle, the player may snap, and the flow's next
 * element is loaded and touching; the flow then advances before the sensor is hit.
 */
using App.Game.Actions.Sensors;
using App.Game.Actions.Sensors.Conditions;
using App.Game.Flows;

namespace App.Game.Actions.Concrete.Octopus
{
  public class HitArmElementCondition : HitCondition
  {
    public override bool Apply(SensorController sensor)
    {
      if (sensor.State == SensorState.Idle && sensor.PlayerController.IsAllowedToSnap)
      {
        FlowElement element = sensor.Flow.Next;

        if (element != null && element.IsLoaded && element.IsTouching)
        {
          sensor.Flow.Advance();
          sensor.Hit();
          return true;
        }
      }

      return false;
    }
  }
}
