using CalterelEngine;
using System;
using UnityEngine;

namespace App.Game.Cameras {
	/// <summary>
	/// Runs in edit mode too, so the first frame of the clip is shown while the scene is edited.
	/// </summary>
	[RequireComponent (typeof(Animation))]
	[ExecuteInEditMode ()]
	public class CameraTracking : MonoBehaviour {
		[NonSerialized]
		private GameController m_GameController;

		public GameController GameController {
			get {
				m_GameController = m_GameController ?? GetComponentInParent<GameController> ();
				return m_GameController;
			}
		}

		[SerializeField]
		private float _time;

		// Properties

		public float Time {
			get {
				return _time;
			}
			set {
				_time = value;
			}
		}

		// MonoBehaviour

		public void Awake () {
			var animation = GetComponent<Animation> ();
			if (animation == null) {
				return;
			}
			var clip = animation.clip;
			if (clip == null || clip.length == 0) {
				return;
			}
			// Sampling time zero at full weight poses the object at the clip's start before any
			// playback; the state is disabled again so the clip does not start playing.
			var state = animation [clip.name];
			state.enabled = true;
			state.weight = 1.0f;
			state.normalizedTime = 0.0f;
			animation.Sample ();
			state.enabled = false;
		}

		public void Update () {
		}
	}
}
