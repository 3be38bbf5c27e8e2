/*
 * Continue condition for a Done trap. When a next element exists and is loaded, it advances the
 * flow and traps again after a touch has begun. When no next element exists, it idles once the
 * current element is neither colliding nor touching. It registers with the TouchDispatcher while
 * enabled, and OnTouchBegan only sets a flag for the next Apply call to consume, so advancing
 * happens in the trap's update rather than in the touch callback.
 */
using UnityEngine;


using App.Game.Flows;

using CalterelTouch;

namespace App.Game.Actions.Traps.Conditions
{
  public class IdleWhenLastElementNotTriggeredCondition : ContinueCondition, ISingleTouchObserver
  {
    private bool m_ShouldAdvanceFlow;
    private TrapController m_Trap;

    void Awake()
    {
      m_Trap = GetComponentInParent<TrapController>();
    }

    void OnEnable()
    {
      if (TouchDispatcher.Instance)
      {
        TouchDispatcher.Instance.Add(this, 1, true);
      }
    }

    void OnDisable()
    {
      if (TouchDispatcher.Instance)
      {
        TouchDispatcher.Instance.Remove(this);
      }
    }

    public override bool Apply(TrapController trap)
    {
      // Falls back to the trap passed in when Awake found no TrapController parent, so later
      // touches have a trap to check.
      if (m_Trap == null)
      {
        m_Trap = trap;
      }

      if (trap.State == TrapState.Done)
      {
        FlowElement current = trap.Flow.Current;
        FlowElement next = trap.Flow.Next;

        if (next != null)
        {
          if (next.IsLoaded)
          {
            // A null current element advances without waiting for a touch.
            if (current == null || m_ShouldAdvanceFlow)
            {
              m_ShouldAdvanceFlow = false;
              trap.Flow.Advance();
              trap.Trap();
              return true;
            }
          }
        }
        else
        {
          if (current == null || (!current.IsColliding && !current.IsTouching))
          {
            trap.Idle();
            return true;
          }
        }
      }

      return false;
    }

    public bool OnTouchBegan(Touch touch)
    {
      if (m_Trap != null && m_Trap.State == TrapState.Done &&
        m_Trap.Flow.Next != null && m_Trap.Flow.Next.IsLoaded)
      {
        // The flag stays set until Apply consumes it.
        m_ShouldAdvanceFlow = true;
        return true;
      }

      return false;
    }

    public void OnTouchMoved(Touch touch)
    {
    }

    public void OnTouchEnded(Touch touch)
    {
    }

    public void OnTouchCancelled(Touch touch)
    {
    }
  }
}
