/*
 * Joins the TouchDispatcher while enabled and holds at most one touch at a time. A new touch is
 * taken only if none is held, it hits a box or sphere collider on or under this object, and the
 * delegate accepts it. Moves, ends and cancels are then forwarded for that touch alone, and an end
 * or cancel releases it.
 */
using System;
using System.Collections.Generic;
using CalterelTouch;
using UnityEngine;
using Touch = CalterelTouch.Touch;

namespace App.Game.Triggers {
	public class TouchTrigger : MonoBehaviour, ISingleTouchObserver {
		[NonSerialized]
		GameController m_GameController;

		[SerializeField]
		int _priority;

		[SerializeField]
		bool _swallowsTouches;

		public ITouchTriggerDelegate Delegate { get; set; }
		public GameController GameController { get { return m_GameController = m_GameController ?? GetComponentInParent<GameController>(); } }
		public bool IsTouching { get { return Touch != null; } }
		public int Priority { get { return _priority; } set { _priority = value; } }
		public bool SwallowTouches { get { return _swallowsTouches; } set { _swallowsTouches = value; } }
		public Touch Touch { get; protected set; }

		/// <summary>
		/// These are defaults for a new component; Unity applies serialized values after the
		/// constructor runs.
		/// </summary>
		public TouchTrigger() {
			_priority = 0;
			_swallowsTouches = true;
		}

		public bool OnTouchBegan(Touch touch) {
			if (Touch == null && HitTest(touch) && Delegate != null && Delegate.OnTouchBegan(this, touch)) {
				Touch = touch;
				return true;
			}

			return false;
		}

		public void OnTouchMoved(Touch touch) {
			if (Touch == touch && Delegate != null)
				Delegate.OnTouchMoved(this, touch);
		}

		public void OnTouchEnded(Touch touch) {
			if (Touch == touch) {
				if (Delegate != null)
					Delegate.OnTouchEnded(this, touch);
				Touch = null;
			}
		}

		public void OnTouchCancelled(Touch touch) {
			if (Touch == touch) {
				if (Delegate != null)
					Delegate.OnTouchCancelled(this, touch);
				Touch = null;
			}
		}

		/// <summary>
		/// Priority and SwallowTouches are read only here, so changing them later takes effect on
		/// the next enable.
		/// </summary>
		protected void OnEnable() {
			CalterelTouch.TouchDispatcher.Instance.Add(this, Priority, SwallowTouches);
		}

		protected void OnDisable() {
			CalterelTouch.TouchDispatcher.Instance.Remove(this);
		}

		public bool HitTest(Touch touch) {
			var camera = GameController.CameraController.GetComponent<Camera>();
			var boxHit = Game.HitTest(GetComponentInChildren<BoxCollider>(), camera, touch.Position);
			var sphereHit = Game.HitTest(GetComponentInChildren<SphereCollider>(), camera, touch.Position);
			// Uses the first BoxCollider and the first SphereCollider found on this object or its
			// children; a hit on either one counts.
			return (boxHit || sphereHit);
		}

		public bool IsPlayer(Collider collider) { return (collider.tag == "Player"); }
	}
}
