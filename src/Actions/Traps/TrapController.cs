/*
 * Drives a trap through Idle, Snap, Trapped, Released and Done over a Flow of elements, moving the
 * camera and player and playing mesh animations. Awake gathers condition components from the
 * children. Update tries snap conditions while Idle and continue conditions while Done, and hit
 * animator frames try release conditions while Trapped. Start wires the flow's touch triggers to
 * this controller and enters Idle.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

using CalterelEngine;

using App.Game.Actions.Traps.Conditions;
using App.Game.Flows;
using App.Game.Players;
using App.Game.Triggers;

namespace App.Game.Actions.Traps
{
	public class TrapController : ActionController<TrapState>, ITouchTriggerDelegate
	{
		public Flow Flow { get; private set; }
		public MeshAnimator IdleAnimator { get; private set; }
		public ActionLoader Loader { get; set; }
		public MeshSet MeshSet { get; private set; }
		public MeshAnimator PosterAnimator { get; private set; }

		internal ContinueCondition[] ContinueConditions { get; set; }
		internal ReleaseCondition[] ReleaseConditions { get; set; }
		internal SnapCondition[] SnapConditions { get; set; }

		/// <summary>
		/// Tries conditions in array order and stops at the first that returns true.
		/// </summary>
		protected virtual bool ApplyConditions(Condition[] conditions)
		{
			foreach (Condition condition in conditions)
			{
				if (condition.Apply(this))
				{
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Gathers matching conditions from this object and its active children, highest Priority
		/// first; for example, priorities 1, 5, 3 become 5, 3, 1. List.Sort is unstable, so equal
		/// priorities have no fixed order.
		/// </summary>
		protected virtual T[] FindConditions<T>() where T : Condition
		{
			List<T> conditions = new List<T>(GetComponentsInChildren<T>());
			conditions.Sort((T condition, T other) =>
			{
				return condition.Priority.CompareTo(other.Priority) * -1;
			});
			return conditions.ToArray();
		}

		protected virtual bool ShouldApplySnapConditions
		{
			get
			{
				return Loader && Loader.IsVisible;
			}
		}

		public virtual void Idle() // hypnotize, paralyze, brainwash, coma, stupefy
		{
		  State = TrapState.Idle;
			PlayIdleAnimation();
			Flow.RewindUnlessNextExists();
		}

		/// <summary>
		/// Throws without a current element. ActionSnap is reset with Trap as its callback, and its
		/// CameraComplete and PlayerComplete go to the camera and player snaps, so Trap is reached
		/// through ActionSnap rather than called here.
		/// </summary>
		public virtual void Snap() // grab, hook, snatch, trap, bag (slang)
		{
		  if (Flow.Current == null)
		  {
		    throw new InvalidOperationException("Cannot call TrapController.Snap() when Flow.Current is null");
		  }

		  State = TrapState.Snap;

			ActionSnap action = GetComponent<ActionSnap>();
			action.Reset(() => { Trap(); });

			CameraController.Snap(Flow.Current.CameraBlocking, action.CameraComplete);
			PlayerController.Snap(Flow.Current.PlayerBlocking, action.PlayerComplete);
		}

		public virtual void Trap() // grab, hook, snatch, trap, capture
		{
		  if (Flow.Current == null)
		  {
		    throw new InvalidOperationException("Cannot call TrapController.Trap() when Flow.Current is null");
		  }

		  State = TrapState.Trapped;
			CameraController.Trap(Flow.Current.CameraBlocking);
			PlayerController.Trap(Flow.Current.PlayerBlocking);
			PlayHitAnimation();
		}

		/// <summary>
		/// Reached from release conditions, which check for a current element first; the hit
		/// animation keeps playing, and its completion calls Done.
		/// </summary>
		public virtual void Release() // release, discharge, emit, free
		{
			State = TrapState.Released;
		  CameraController.Release(Flow.Current.CameraBlocking);
		  PlayerController.Release(Flow.Current.PlayerBlocking);
		}

		public virtual void Done() // done, complete, finish
		{
		  if (Flow.Current == null)
		  {
		    throw new InvalidOperationException("Cannot call TrapController.Done() when Flow.Current is null");
		  }

		  State = TrapState.Done;
			PlayDoneAnimation();
		}

		private void PlayIdleAnimation()
		{
			if (MeshSet == null)
			{
				return;
			}
			
			// Looks up "Idle" first and falls back to "Poster" when Idle is missing or unloaded.
			MeshSetElement element = MeshSet.Find("Idle");
			
			if (element == null || element.Animator == null || !element.Animator.IsLoaded)
			{
				element = MeshSet.Find("Poster");
			}
			
			MeshSet.Activate(element, (MeshSetElement e) =>
			{
				// Play starts only when the animator is not already playing, so re-entering Idle
				// does not restart it.
				if (e.Animator && !e.Animator.IsPlaying)
				{
					e.Animator.Play();
				}
			});
		}
		
		private void PlayHitAnimation()
		{
			if (MeshSet == null)
			{
				return;
			}
			
			if (Flow.Current == null || Flow.Current.HitAnimator == null)
			{
				return;
			}
			
			// A disabled animator is only logged; activation by HitKey still goes ahead.
			if (!Flow.Current.HitAnimator.enabled)
			{
				Debug.Log(string.Format("{0}: Hit animator is disabled", name));
			}
			
			MeshSet.Activate(Flow.Current.HitKey, (MeshSetElement element) =>
			{
				if (element.Animator && !element.Animator.IsPlaying)
				{
					element.Animator.Play();
				}
			});
		}

		private void PlayDoneAnimation()
		{
			if (MeshSet == null)
			{
				return;
			}

			if (Flow.Current == null || Flow.Current.DoneAnimator == null)
			{
				return;
			}

			if (!Flow.Current.DoneAnimator.enabled)
			{
				Debug.Log(string.Format("{0}: Done animator is disabled", name));
			}

			MeshSet.Activate(Flow.Current.DoneKey, (MeshSetElement element) =>
			{
				if (element.Animator && !element.Animator.IsPlaying)
				{
					element.Animator.Play();
				}
			});
		}

		/// <summary>
		/// Forwards a frame to the base class only from the animator matching the state: the idle
		/// animator while Idle, the current hit animator while Trapped or Released, and the current
		/// done animator while Done.
		/// </summary>
		public override void OnMeshAnimatorFrame(MeshAnimator animator)
		{
			if (State == TrapState.Idle && IdleAnimator == animator)
			{
				base.OnMeshAnimatorFrame(animator);
			}

			if (Flow.Current != null)
			{
				if (State == TrapState.Trapped || State == TrapState.Released)
				{
					if (Flow.Current.HitAnimator == animator)
					{
						base.OnMeshAnimatorFrame(animator);
					}
				}

				if (State == TrapState.Done && Flow.Current.DoneAnimator == animator)
				{
					base.OnMeshAnimatorFrame(animator);
				}
			}

			if (State == TrapState.Trapped && Flow.Current != null && Flow.Current.HitAnimator == animator)
			{
				ApplyConditions(ReleaseConditions);
			}
		}

		/// <summary>
		/// The stopping frame is handled first, so a release condition can move Trapped to Released
		/// before this check; Done runs only if the hit animator completed rather than being
		/// stopped early.
		/// </summary>
		public override void OnMeshAnimatorStop(MeshAnimator animator)
		{
			OnMeshAnimatorFrame(animator);

			if (State == TrapState.Trapped || State == TrapState.Released)
			{
				if (Flow.Current != null && Flow.Current.HitAnimator == animator && animator.IsComplete)
				{
					Done();
				}
			}
		}
		
		/// <summary>
		/// Accepts a touch in two cases: an Idle trap whose loaded next element owns the trigger
		/// while snapping is allowed, or a Done trap whose current element owns it while the player
		/// is Trapped.
		/// </summary>
		public bool OnTouchBegan(TouchTrigger trigger, CalterelTouch.Touch touch)
		{
			if (State == TrapState.Idle && Flow.Next != null && Flow.Next.IsLoaded &&
				PlayerController.IsAllowedToSnap && trigger.GetComponentInParent<FlowElement>() == Flow.Next)
			{
				return true;
			}
			
			if (State == TrapState.Done && Flow.Current != null &&
				PlayerController.State == PlayerState.Trapped && trigger.GetComponentInParent<FlowElement>() == Flow.Current)
			{
				return true;
			}

			return false;
		}
		
		public void OnTouchMoved(TouchTrigger trigger, CalterelTouch.Touch touch)
		{
		}

		public void OnTouchEnded(TouchTrigger trigger, CalterelTouch.Touch touch)
		{
		}

		public void OnTouchCancelled(TouchTrigger trigger, CalterelTouch.Touch touch)
		{
		}

		public virtual void Awake()
		{
			Flow = GetComponentInChildren<Flow>();
			MeshSet = Flow.GetComponent<MeshSet>();
			IdleAnimator = MeshSet.FindAnimator("Idle");
			PosterAnimator = MeshSet.FindAnimator("Poster");
			Loader = GetComponentInChildren<TrapLoader>();
			ContinueConditions = FindConditions<ContinueCondition>();
			ReleaseConditions = FindConditions<ReleaseCondition>();
			SnapConditions = FindConditions<SnapCondition>();
		}

		/// <summary>
		/// Adds ActionSnap when absent, because Snap fetches it without a check. Passing true also
		/// wires the triggers on inactive children before Idle is entered.
		/// </summary>
		public override void Start()
		{
			base.Start();

			if (GetComponent<ActionSnap>() == null)
			{
				gameObject.AddComponent<ActionSnap>();
			}

			foreach (TouchTrigger trigger in Flow.GetComponentsInChildren<TouchTrigger>(true))
			{
				trigger.Delegate = this;
			}

			Idle();
		}

		/// <summary>
		/// The second if reads State afresh, so it sees any change made by the snap conditions this
		/// frame.
		/// </summary>
		public override void Update()
		{
			base.Update();

			if (State == TrapState.Idle && PlayerController.IsAllowedToSnap && ShouldApplySnapConditions)
			{
				ApplyConditions(SnapConditions);
			}
			
			if (State == TrapState.Done)
			{
				ApplyConditions(ContinueConditions);
			}
		}
	}
}
