/*
 * Makes an object bob up and down and sway about z around its Wrap display position. The motion
 * eases in while an attached sensor or trap is idle or done, and eases out in any other state.
 * Start picks a random phase and gathers the sibling components. LateUpdate then advances the
 * phase and writes the local position and rotation every frame.
 */
using App.Game.Actions.Sensors;
using App.Game.Actions.Traps;
using UnityEngine;

namespace App.Game.Actions
{
	public class ActionBob: MonoBehaviour
	{
		[System.NonSerialized]
		private SensorController m_SensorController = null;
		[System.NonSerialized]
		private TrapController m_TrapController = null;

		[SerializeField]
		private float m_Amplitude = 0f;
		[System.NonSerialized]
		private float m_Multiplier = 0f;
		[System.NonSerialized]
		private float m_MultiplierEasing = 0f;
		[System.NonSerialized]
		private float m_MultiplierTarget = 0f;
		[SerializeField]
		private float m_Rotation = 0f;
		[SerializeField]
		private float m_Speed = 0f;

		[System.NonSerialized]
		private float m_Radians = 0;
		[System.NonSerialized]
		private Transform m_Transform = null;
		[System.NonSerialized]
		private Wrap m_Wrap = null;

		/// <summary>
		/// These are the editor defaults: 0.1 units of height, 3 degrees of sway, and 0.02 radians
		/// of phase per frame.
		/// </summary>
		public void Reset()
		{
			m_Amplitude = 0.1f;
			m_Rotation = 3f;
			m_Speed = 0.02f;
		}

		public void Start()
		{
			m_Radians = Random.value * 360f * Mathf.Deg2Rad;
			m_SensorController = GetComponent<SensorController>();
			m_TrapController = GetComponent<TrapController>();
			m_Transform = GetComponent<Transform>();
			m_Wrap = GetComponent<Wrap>();
		}

		public void LateUpdate()
		{
			if (m_SensorController)
			{
				switch (m_SensorController.State)
				{
					case SensorState.Idle:
					case SensorState.Done:
					{
						m_MultiplierEasing = 0.01f;
						m_MultiplierTarget = 1f;
						break;
					}
					default:
					{
						m_MultiplierEasing = 0.1f;
						m_MultiplierTarget = 0f;
						break;
					}
				}
			}
			// This runs after the sensor check, so when both components exist the trap's state
			// wins.
			if (m_TrapController)
			{
				switch (m_TrapController.State)
				{
					case TrapState.Idle:
					case TrapState.Done:
					{
						m_MultiplierEasing = 0.01f;
						m_MultiplierTarget = 1f;
						break;
					}
					default:
					{
						m_MultiplierEasing = 0.1f;
						m_MultiplierTarget = 0f;
						break;
					}
				}
			}
			// Moves a fixed fraction of the remaining gap each frame; from 0 toward 1 at 0.01 the
			// first frame gives 0.01, and from 1 toward 0 at 0.1 it gives 0.9. With neither sensor
			// nor trap the easing stays 0, so the object rests at its display position.
			m_Multiplier += (m_MultiplierTarget - m_Multiplier) * m_MultiplierEasing;
			// Once the motion has nearly died out, the phase returns to zero, so each new start
			// begins from the same pose.
			if (m_MultiplierTarget == 0f && m_Multiplier < 0.01f)
			{
				m_Radians = 0f;
			}
			else
			{
				m_Radians += m_Speed;
				// Keeps the phase within 0 to 2π.
				m_Radians %= Mathf.PI*2f;
			}
			Vector3 position = m_Wrap.DisplayPosition;
			position.y += Mathf.Sin(m_Radians) * m_Amplitude * m_Multiplier;
			m_Transform.localPosition = position;
			Vector3 eulerAngles = m_Transform.localEulerAngles;
			eulerAngles.z = Mathf.Cos(m_Radians) * m_Rotation * m_Multiplier;
			m_Transform.localEulerAngles = eulerAngles;
		}
	}
}
