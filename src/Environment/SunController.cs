/*
 * Spins the sun by 0.025 degrees per Update and pulses its scale by up to ±0.0005 around the scale
 * read in Awake. The pulse phase gains 5 degrees per call, so one pulse lasts 72 calls.
 */
using UnityEngine;

namespace App.Game.Environment
{
	public class SunController : MonoBehaviour {
		private float m_PulseAmplitude;
		private float m_PulseRadians;
		private Vector3 m_PulseScale;
		private float m_PulseSpeed;
		private float m_SpinSpeed;
		private Transform m_Transform;

		// MonoBehaviour

		public void Awake () {
			m_Transform = GetComponent<Transform> ();
			m_PulseAmplitude = 0.0005f;
			m_PulseScale = m_Transform.localScale;
			m_PulseSpeed = 5.0f;
			m_SpinSpeed = 0.025f;
		}

		public void Update () {
			Vector3 euler = m_Transform.localEulerAngles;
			euler.z += m_SpinSpeed;
			m_Transform.localEulerAngles = euler;
			m_PulseRadians += m_PulseSpeed * Mathf.Deg2Rad;
			m_Transform.localScale = m_PulseScale + Vector3.one * Mathf.Sin (m_PulseRadians) * m_PulseAmplitude;
		}
	}
}
