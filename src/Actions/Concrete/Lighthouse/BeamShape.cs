/*
 * Drives one beam mesh. Awake records its starting rotation and material colour. ResetShape
 * returns the beam to that rotation, fully transparent. UpdateShape turns the beam about y and
 * pulses its alpha.
 */
using UnityEngine;

namespace App.Game.Actions.Concrete.Lighthouse
{
	[RequireComponent(typeof(MeshRenderer))]
	public class BeamShape: MonoBehaviour
	{
		private Color m_BaseColor;
		private Vector3 m_BaseEulerAngles;
		private Material m_Material;
		private Transform m_Transform;

		public void Awake()
		{
			m_Transform = GetComponent<Transform>();
			// The .material property gives this renderer its own material instance, so colour
			// changes affect only this beam.
			m_Material = m_Transform.GetComponent<MeshRenderer>().material;
			m_BaseColor = m_Material.GetColor("_Color");
			m_BaseEulerAngles = m_Transform.localEulerAngles;
		}

		public void ResetShape()
		{
			Vector3 eulerAngles = m_BaseEulerAngles;
			m_Transform.localEulerAngles = eulerAngles;
			Color color = m_BaseColor;
			color.a = 0f;
			m_Material.SetColor("_Color", color);
		}

		public void UpdateShape(float speed, float alpha)
		{
			Vector3 eulerAngles = m_Transform.localEulerAngles;
			eulerAngles.y += speed;
			m_Transform.localEulerAngles = eulerAngles;
			Color color = m_Material.GetColor("_Color");
			// Alpha follows the beam's angle, since (sin + 1) × 0.75 spans 0 to 1.5 times the base
			// alpha before scaling by alpha; at 90 degrees with alpha 1 it is 1.5 × base.
			color.a = m_BaseColor.a * (Mathf.Sin(Mathf.Deg2Rad * eulerAngles.y) + 1f) * 0.75f * alpha;
			m_Material.SetColor("_Color", color);
		}
	}
}
