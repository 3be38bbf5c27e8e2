/*
 * Loads a trap's assets as a coroutine. It loads the idle animator and refreshes an Idle trap,
 * then loads flow elements: all of them for a ConcurrentFlow or a flow with
 * IdleWhenLastElementNotTriggeredCondition, otherwise one Next element at a time while the
 * inherited renderer stays visible.
 */
using UnityEngine;

using System.Collections;

using App.Game.Flows;

namespace App.Game.Actions.Traps
{
	public class TrapLoader : ActionLoader
	{
		protected Flow m_Flow;
		protected TrapController m_Trap;

		protected override void Awake()
		{
			base.Awake();

			m_Trap = GetComponentInParent<TrapController>();
			m_Flow = m_Trap.GetComponentInChildren<Flow>();
		}

		protected override IEnumerator Load()
		{
			yield return null;
			
			if (m_Trap.IdleAnimator && !m_Trap.IdleAnimator.IsLoaded)
			{
				yield return m_Trap.IdleAnimator.Load();
			}

			// Re-idling lets PlayIdleAnimation pick the now-loaded Idle element over the Poster
			// fallback.
			if (m_Trap.State == TrapState.Idle)
			{
				m_Trap.Idle();
			}

			if (m_Flow is ConcurrentFlow || m_Flow.GetComponent<Conditions.IdleWhenLastElementNotTriggeredCondition>())
			{
				foreach (FlowElement element in m_Flow.Elements)
				{
					if (!element.IsLoaded)
					{
						yield return element.Load();
					}
				}
			}
			else
			{
				while (m_Renderer.isVisible)
				{
					if (m_Flow.Next && !m_Flow.Next.IsLoaded)
					{
						yield return m_Flow.Next.Load();
					}
					else
					{
						yield return null;
					}
				}
			}
		}

		protected override void Unload()
		{
			if (m_Trap.IdleAnimator)
			{
				m_Trap.IdleAnimator.Unload();
			}

			// Re-idling after unloading switches an Idle trap back to the Poster element.
			if (m_Trap.State == TrapState.Idle)
			{
				m_Trap.Idle();
			}

			foreach (FlowElement element in m_Flow.Elements)
			{
				element.Unload();
			}
		}
	}
}
