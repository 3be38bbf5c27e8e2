/*
 * Bobs and rocks a wrapped object. Each LateUpdate advances a phase by m_Speed radians, raises the
 * Wrap's DisplayPosition by sine times m_Amplitude, and sets the z rotation to cosine times
 * m_Rotation degrees. Rebuilding from DisplayPosition every frame keeps the offset from piling up.
 * With the Reset speed of 0.02, one cycle takes about 314 frames.
 */
using CalterelEngine;
using UnityEngine;

namespace App.Game.Environment {
	public class BoatController : MonoBehaviour {
		[SerializeField]
		private float m_Amplitude;

		[SerializeField]
		private float m_Rotation;

		[SerializeField]
		private float m_Speed;

		[System.NonSerialized]
		private float m_Radians;

		[System.NonSerialized]
		private Transform m_Transform;

		[System.NonSerialized]
		private Wrap m_Wrap;

		public void Reset () {
			m_Amplitude = 0.1f;
			m_Rotation = 3.0f;
			m_Speed = 0.02f;
		}

		// MonoBehaviour
		public void Start () {
			m_Radians = 0.0f;
			m_Transform = GetComponent<Transform> ();
			m_Wrap = GetComponent<Wrap> ();
		}

		public void LateUpdate () {
			m_Radians += m_Speed;
			Vector3 position = m_Wrap.DisplayPosition;
			position.y += Mathf.Sin (m_Radians) * m_Amplitude;
			m_Transform.localPosition = position;
			Vector3 euler = m_Transform.localEulerAngles;
			euler.z = Mathf.Cos (m_Radians) * m_Rotation;
			m_Transform.localEulerAngles = euler;
		}
	}
}
