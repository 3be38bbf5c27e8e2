/*
 * Drifts a wrapped cloud right by 0.5 pixels (0.005 m) on each Update call.
 */
using System;
using UnityEngine;

namespace App.Game.Environment {
	public class CloudController : MonoBehaviour {
		[NonSerialized]
		private GameController m_GameController;

		public GameController GameController {
			get {
				m_GameController = m_GameController ?? GetComponentInParent<GameController> ();
				return m_GameController;
			}
		}

		private Wrap m_Wrap;

		// MonoBehaviour

		public void Awake () {
			m_Wrap = GetComponent<Wrap> ();
		}

		public void Update () {
			float velocity = Game.PixelsToMeters (0.5f);
			Vector3 position = m_Wrap.Position + velocity * Vector3.right;
			bool isWrapping = false;
			// Once x passes the world width, it is moved back by 61.44 m and the WrapController
			// repositions the wrap at once.
			if (position.x > Game.WidthInMeters) {
				isWrapping = true;
				position.x -= Game.WidthInMeters;
			}
			m_Wrap.Position = position;
			if (isWrapping) {
				GameController.WrapController.WrapImmediate (m_Wrap);
			}
		}
	}
}
