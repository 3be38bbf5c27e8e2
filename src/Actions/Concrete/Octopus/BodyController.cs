/*
 * Octopus body trap. When idle it hides every arm under its parent, and it makes them appear when
 * the current flow step's hit animation reaches frame 116.
 */
using App.Game.Actions.Traps;
using CalterelEngine;
using UnityEngine;

namespace App.Game.Actions.Concrete.Octopus
{
	public class BodyController: TrapController
	{
		public override void Idle()
		{
			base.Idle();
			foreach (var arm in GetComponent<Transform>().parent.GetComponentsInChildren<ArmController>())
			{
				arm.Hide();
			}
		}

		public override void OnMeshAnimatorFrame(MeshAnimator animator)
		{
			if (Flow.Current != null && animator == Flow.Current.HitAnimator && animator.CurrentFrame == 116)
			{
				foreach (var arm in GetComponent<Transform>().parent.GetComponentsInChildren<ArmController>())
				{
					arm.Appear();
				}
			}
			base.OnMeshAnimatorFrame(animator);
		}
	}
}
