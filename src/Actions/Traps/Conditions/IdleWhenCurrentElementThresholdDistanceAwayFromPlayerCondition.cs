/*
 * Continue condition that idles a Done trap once the current element is neither colliding nor
 * touching and its hit sphere is at least ThresholdDistance from the player. With no current
 * element it idles at once.
 */
using UnityEngine;

using System;

using App.Game.Flows;
using App.Game.Players;

namespace App.Game.Actions.Traps.Conditions
{
  public class IdleWhenCurrentElementThresholdDistanceAwayFromPlayerCondition : ContinueCondition
  {
    [NonSerialized()] private GameController m_GameController;

    public float ThresholdDistance;

    /// <summary>
    /// Caches the first GameController found up the hierarchy; the lookup repeats on each access
    /// while nothing is cached.
    /// </summary>
    public GameController GameController { get { return m_GameController = m_GameController ?? GetComponentInParent<GameController>(); } }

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

        SphereCollider collider = element.transform.Find("Hit/Sphere").GetComponent<SphereCollider>();
        // TransformPoint applies the collider object's position, rotation and scale to center,
        // giving the sphere's world-space centre.
        Vector3 position = collider.transform.TransformPoint(collider.center);

        PlayerController player = this.GameController.PlayerController;
        Vector3 playerPosition = player.transform.position;

        float distance = (position - playerPosition).magnitude;

        if (element == null || (!element.IsColliding && !element.IsTouching && distance >= ThresholdDistance))
        {
          trap.Idle();
          return true;
        }
      }

      return false;
    }
  }
}
