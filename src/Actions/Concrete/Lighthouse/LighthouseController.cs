/*
 * Trap controller for the lighthouse. At Awake it finds two hit animators by their child paths. It
 * turns the child beam on or off when those animators reach particular frames. While idle, it
 * shows the current flow step's done animation.
 */
using App.Game.Actions.Traps;
using CalterelEngine;
using UnityEngine;

namespace App.Game.Actions.Concrete.Lighthouse
{
	public class LighthouseController: TrapController
	{
		private MeshAnimator m_TurnOnHitAnimator = null;
		private MeshAnimator m_TurnOffHitAnimator = null;

		public override void Awake()
		{
			base.Awake();
			// Both paths must exist and carry a MeshAnimator, or Awake throws.
			m_TurnOnHitAnimator = GetComponent<Transform>().Find("Flow/Element1/Hit").GetComponent<MeshAnimator>();
			m_TurnOffHitAnimator = GetComponent<Transform>().Find("Flow/Element2/Hit").GetComponent<MeshAnimator>();
		}

		public override void Idle()
		{
			if (IdleAnimator && Flow.Current)
			{
				IdleAnimator.Animation = Flow.Current.DoneAnimator.Animation;
			}
			base.Idle();
		}

		public override void OnMeshAnimatorFrame(MeshAnimator animator)
		{
			if (animator == m_TurnOnHitAnimator && animator.CurrentFrame == 61)
			{
				GetComponentInChildren<BeamController>().TurnOn();
			}
			if (animator == m_TurnOffHitAnimator && animator.CurrentFrame == 36)
			{
				GetComponentInChildren<BeamController>().TurnOff();
			}
			// Base handling still runs for every frame, including the two acted on above.
			base.OnMeshAnimatorFrame(animator);
		}
	}
}
