/*
 * One step of a flow. Start caches the camera, player and trigger components found under it and
 * finds the Done and Hit mesh animators inside the parent MeshSet by path. The properties return
 * false, -1 or null when a part is missing. Load and Unload manage the data of those two
 * animators, and callers that arrive while a load is running share that single load.
 */
using App.Game.Cameras;
using App.Game.Players;
using App.Game.Triggers;
using CalterelEngine;
using System.Collections;
using UnityEngine;

namespace App.Game.Flows {
	public class FlowElement : MonoBehaviour {
		private CameraBlocking m_CameraBlocking;
		private CameraTracking m_CameraTracking;
		private MeshAnimator m_DoneAnimator;
		private string m_DoneKey;
		private MeshAnimator m_HitAnimator;
		private string m_HitKey;
		private MeshSet m_MeshSet;
		private PlayerBlocking m_PlayerBlocking;
		private PlayerTrigger m_PlayerTrigger;
		private TouchTrigger m_TouchTrigger;

		// MonoBehaviour

		private void Start () {
			m_CameraBlocking = GetComponentInChildren<CameraBlocking> ();
			m_CameraTracking = GetComponentInChildren<CameraTracking> ();
			m_MeshSet = GetComponentInParent<MeshSet> ();
			m_PlayerBlocking = GetComponentInChildren<PlayerBlocking> ();
			m_PlayerTrigger = GetComponentInChildren<PlayerTrigger> ();
			m_TouchTrigger = GetComponentInChildren<TouchTrigger> ();
			// The key is the path from the MeshSet down to this element, ending in Done; Find
			// resolves it relative to the MeshSet.
			m_DoneKey = FindMeshSetKey ("Done");
			var doneTransform = m_MeshSet.GetComponent<Transform> ().Find (m_DoneKey);
			m_DoneAnimator = doneTransform ? doneTransform.GetComponent<MeshAnimator> () : null;
			m_HitKey = FindMeshSetKey ("Hit");
			var hitTransform = m_MeshSet.GetComponent<Transform> ().Find (m_HitKey);
			m_HitAnimator = hitTransform ? hitTransform.GetComponent<MeshAnimator> () : null;
		}

		public CameraBlocking CameraBlocking {
			get {
				return m_CameraBlocking;
			}
		}

		public CameraTracking CameraTracking {
			get {
				return m_CameraTracking;
			}
		}

		public MeshAnimator DoneAnimator {
			get {
				return m_DoneAnimator;
			}
		}

		public string DoneKey {
			get {
				return m_DoneKey;
			}
		}

		public MeshAnimator HitAnimator {
			get {
				return m_HitAnimator;
			}
		}

		public string HitKey {
			get {
				return m_HitKey;
			}
		}

		public bool IsColliding {
			get {
				return m_PlayerTrigger != null ? m_PlayerTrigger.IsColliding : false;
			}
		}

		public bool IsTouching {
			get {
				return m_TouchTrigger != null ? m_TouchTrigger.IsTouching : false;
			}
		}

		public PlayerBlocking PlayerBlocking {
			get {
				return m_PlayerBlocking;
			}
		}

		public int ExitFrame {
			get {
				// Returns -1 when no PlayerBlocking is found under the element.
				return m_PlayerBlocking ? m_PlayerBlocking.ExitFrame : -1;
			}
		}

		/// <summary>
		/// For example, an element Fish under Scene under the MeshSet gives Scene/Fish/Done. If the
		/// element itself carries the MeshSet, the key is just the name.
		/// </summary>
		protected string FindMeshSetKey (string name) {
			var meshSetTransform = m_MeshSet.GetComponent<Transform> ();
			var transform = GetComponent<Transform> ();
			string key = name;
			while (transform != null && transform != meshSetTransform) {
				key = transform.name + "/" + key;
				transform = transform.parent;
			}
			return key;
		}

		#region Loading

		/// <summary>
		/// Loads the hit animator and then the done animator, both with the same priority, and
		/// clears IsLoading after both.
		/// </summary>
		internal IEnumerator LoadCoroutine (int priority) {
			IsLoading = true;
			if (HitAnimator) {
				yield return HitAnimator.Load (priority);
			}
			if (DoneAnimator) {
				yield return DoneAnimator.Load (priority);
			}
			IsLoading = false;
		}

		/// <summary>
		/// Lets any number of callers wait on the same load by checking IsLoading once per frame.
		/// </summary>
		internal IEnumerator WaitCoroutine () {
			while (IsLoading) {
				yield return null;
			}
		}

		/// <summary>
		/// An element that lacks one of the animators counts as loaded for that animator.
		/// </summary>
		public bool IsLoaded {
			get {
				if (DoneAnimator && !DoneAnimator.IsLoaded) {
					return false;
				}
				if (HitAnimator && !HitAnimator.IsLoaded) {
					return false;
				}
				return true;
			}
		}

		public bool IsLoading {
			get;
			internal set;
		}

		public Coroutine Load () {
			return Load (0);
		}

		/// <summary>
		/// Returns null when already loaded. Otherwise it starts LoadCoroutine only if no load is
		/// running, and returns a new wait coroutine, so a second call during loading waits on the
		/// first load. IsLoading is set before StartCoroutine so the guard holds at once.
		/// </summary>
		public Coroutine Load (int priority) {
			if (IsLoaded) {
				return null;
			}
			if (!IsLoading) {
				IsLoading = true;
				StartCoroutine (LoadCoroutine (priority));
			}
			return StartCoroutine (WaitCoroutine ());
		}

		public void Unload () {
			if (DoneAnimator) {
				DoneAnimator.Unload ();
			}
			if (HitAnimator) {
				HitAnimator.Unload ();
			}
		}

		#endregion
	}
}
