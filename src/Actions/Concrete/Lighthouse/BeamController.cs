using System.Collections;
using UnityEngine;

namespace App.Game.Actions.Concrete.Lighthouse
{
	public class BeamController: MonoBehaviour
	{
		public float m_Speed = 0.0f;

		public bool m_State = false;
		private bool m_PreviousState = false;
		private float m_Multiplier = 0.0f;

		public void Start()
		{
			m_Multiplier = 0f;
			m_State = false;
			foreach (var shape in GetComponentsInChildren<BeamShape>())
			{
				shape.ResetShape();
			}
		}

		public void Update()
		{
			bool doStop = false;
			bool doMove = false;
			// All work happens only on the frame that the state flips.
			if (m_State != m_PreviousState)
			{
				m_PreviousState = m_State;
				// A flip while fully faded puts every shape back at its base angle with zero
				// alpha.
				doStop = Mathf.Approximately(m_Multiplier, 0f);
				doMove = true;
			}
			foreach (var shape in GetComponentsInChildren<BeamShape>())
			{
				if (doStop)
				{
					shape.ResetShape();
				}
				else
				{
					shape.UpdateShape(m_Speed, m_Multiplier);
				}
			}
			if (doMove)
			{
				// Fade is started from its IEnumerator, which a stop by name does not reach.
				StopAllCoroutines();
				// Fades from the current multiplier to 1 or 0 over 0.25 s.
				StartCoroutine(Fade(m_Multiplier, m_State ? 1f : 0f, 0.25f));
			}
		}

		public void TurnOn()
		{
			m_State = true;
		}

		public void TurnOff()
		{
			m_State = false;
		}

		private IEnumerator Fade(float from, float to, float duration)
		{
			float elapsed = 0f;
			while (elapsed <= duration)
			{
				// A linear ramp; 0.125 s in, the multiplier sits halfway between from and to.
				m_Multiplier = Mathf.Lerp(from, to, Mathf.Clamp(elapsed / duration, 0f, 1f));
				elapsed += Time.deltaTime;
				yield return null;
			}
			// The last step may fall short of the duration, so the fade ends on its target.
			m_Multiplier = to;
		}
	}
}
