/*
 * Octopus arm sensor that starts hidden. When hit, it snaps the player toward the arm's ice cream.
 * It then waits until the player is close and facing that point, makes the player chomp, and plays
 * the hit animation a third of a second later.
 */
using System.Collections;
using App.Game.Actions.Sensors;
using App.Game.Players;
using UnityEngine;

namespace App.Game.Actions.Concrete.Octopus
{
	public class ArmController: SensorController
	{
		private Transform m_IceCreamTransform = null;
		private Transform m_PlayerTransform = null;
		private Vector3 m_SnapPosition = Vector3.zero;

		public override void Start()
		{
			base.Start();
			Hide();
			m_IceCreamTransform = GetComponentInChildren<SphereCollider>().GetComponent<Transform>();
			m_PlayerTransform = PlayerController.GetComponent<Transform>();
		}

		public override void Hit()
		{
			State = SensorState.Hit;
			// The target sits 0.1 units from the ice cream toward the player, at the player's
			// depth, so the player stops just short of it.
			m_SnapPosition = m_IceCreamTransform.position + (m_PlayerTransform.position - m_IceCreamTransform.position).normalized * 0.1f;
			m_SnapPosition.z = m_PlayerTransform.position.z;
			PlayerController.Snap(m_SnapPosition, () => {});
			StartCoroutine(WaitUntilSnapped());
		}

		private IEnumerator WaitUntilSnapped()
		{
			while (true)
			{
				// This is checked every frame. If the state leaves Hit, the loop keeps waiting
				// without acting.
				if (State == SensorState.Hit && PlayerController.State != PlayerState.Chomp && PlayerController.IsFacingPoint(m_SnapPosition))
				{
					if ((m_SnapPosition - m_PlayerTransform.position).magnitude < 0.075f)
					{
						PlayerController.Chomp();
						yield return new WaitForSeconds(0.33333333f);
						PlayHitAnimation();
						yield break;
					}
				}
				yield return null;
			}
		}
	}
}
