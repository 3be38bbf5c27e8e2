/*
 * Loads and releases the assets of an octopus built from several arm sensors and one body trap
 * that share a parent transform. Awake gathers the arms, the body and the flow under the body, and
 * Start registers this loader on each of them. Load runs as a coroutine and awaits each unloaded
 * animator and flow element one after another: the body first, then each arm, then the body's
 * flow. Unload returns the body to idle and unloads every MeshAnimator under the parent.
 */
using System.Collections;
using App.Game.Actions.Sensors;
using App.Game.Actions.Traps;
using App.Game.Flows;
using CalterelEngine;
using UnityEngine;

namespace App.Game.Actions.Concrete.Octopus
{
  public class OctopusLoader : ActionLoader
  {
    protected SensorController[] m_Arms;
    protected TrapController m_Body;
    protected Flow m_Flow;

    protected override void Awake()
    {
      base.Awake();

      // The search starts at the parent, so it finds every ArmController beside this loader, not
      // only its own children.
      m_Arms = this.GetComponent<Transform>().parent.GetComponentsInChildren<ArmController>();
      m_Body = this.GetComponent<Transform>().parent.GetComponentInChildren<BodyController>();
      m_Flow = m_Body.GetComponentInChildren<Flow>();
    }

    protected virtual void Start()
    {
      foreach (SensorController arm in m_Arms)
      {
        arm.Loader = this;
      }

      m_Body.Loader = this;
    }

    protected override IEnumerator Load()
    {
      // Give Awake() a chance to run so the controllers can update their
      // states. 
      yield return null;

      if (m_Body.IdleAnimator && !m_Body.IdleAnimator.IsLoaded)
      {
        yield return m_Body.IdleAnimator.Load();
      }

      if (m_Body.State == TrapState.Idle)
      {
        m_Body.Idle();
      }

      foreach (SensorController sensor in m_Arms)
      {
        if (sensor.AppearAnimator && !sensor.AppearAnimator.IsLoaded)
        {
          yield return sensor.AppearAnimator.Load();
        }

        if (sensor.IdleAnimator && !sensor.IdleAnimator.IsLoaded)
        {
          yield return sensor.IdleAnimator.Load();
        }

        foreach (FlowElement element in sensor.Flow.Elements)
        {
          if (!element.IsLoaded)
          {
            yield return element.Load();
          }
        }
      }

      foreach (FlowElement element in m_Flow.Elements)
      {
        if (!element.IsLoaded)
        {
          yield return element.Load();
        }
      }
    }

    protected override void Unload()
    {
      if (m_Body.IdleAnimator)
      {
        m_Body.IdleAnimator.Unload();
      }

      m_Body.Idle();

      // This covers the animators of the arms and flow elements too, because the search spans the
      // whole parent hierarchy.
      foreach (MeshAnimator animator in this.GetComponent<Transform>().parent.GetComponentsInChildren<MeshAnimator>())
      {
        animator.Unload();
      }
    }
  }
}
