using UnityEngine;

using System.Collections.Generic;

using CalterelEngine;

using App.Game.Actions.Sensors.Conditions;
using App.Game.Flows;
using App.Game.Triggers;

namespace App.Game.Actions.Sensors
{
	/// <summary>
	/// The twin of TrapController for actions that react to the player without trapping it:
	/// Hidden, Appear, Idle, Hit and Done.
	/// </summary>
	public class SensorController : ActionController<SensorState>, ITouchTriggerDelegate
	{
		public MeshAnimator AppearAnimator { get; private set; }
		public Flow Flow { get; private set; }
		public MeshAnimator IdleAnimator { get; private set; }
		public ActionLoader Loader { get; set; }
		public MeshSet MeshSet { get; private set; }

		internal ContinueCondition[] ContinueConditions { get; set; }
		internal HitCondition[] HitConditions { get; set; }

		/// <summary>
		/// Conditions run in priority order; the first that returns true stops the rest for this
		/// call.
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

		protected virtual T[] FindConditions<T>() where T : Condition
		{
			List<T> conditions = new List<T>(GetComponentsInChildren<T>());
			// Sorted by descending Priority, so higher priorities run first.
			conditions.Sort((T condition, T other) => condition.Priority.CompareTo(other.Priority) * -1);
			return conditions.ToArray();
		}

		protected virtual bool ShouldApplyHitConditions
		{
			get { return Loader && Loader.IsVisible; }
		}

		public virtual void Hide()
		{
			State = SensorState.Hidden;
			if (MeshSet != null)
			{
				MeshSet.Activate((MeshSetElement)null, null);
			}
		}

		/// <summary>
		/// Plays "Appear"; the sensor goes Idle when it completes.
		/// </summary>
		public virtual void Appear()
		{
			State = SensorState.Appear;
			PlayAnimation("Appear");
		}

		public virtual void Idle()
		{
			State = SensorState.Idle;
			PlayAnimation("Idle");
			// As for traps, a flow with a next element keeps its place.
			Flow.RewindUnlessNextExists();
		}

		/// <summary>
		/// Plays the current element's hit; the sensor is Done when it completes.
		/// </summary>
		public virtual void Hit()
		{
			State = SensorState.Hit;
			PlayHitAnimation();
		}

		public virtual void Done()
		{
			State = SensorState.Done;
			if (Flow.Current != null)
			{
				PlayAnimation(Flow.Current.DoneKey);
			}
		}

		protected void PlayHitAnimation()
		{
			if (Flow.Current != null)
			{
				PlayAnimation(Flow.Current.HitKey);
			}
		}

		private void PlayAnimation(string key)
		{
			if (MeshSet == null)
			{
				return;
			}

			MeshSet.Activate(key, (MeshSetElement element) =>
			{
				if (element.Animator && !element.Animator.IsPlaying)
				{
					element.Animator.Play();
				}
			});
		}

		public override void OnMeshAnimatorFrame(MeshAnimator animator)
		{
			// As in TrapController, frames are forwarded only from the animator that matches the
			// state: idle while Idle, hit while Hit, done while Done.
			if (State == SensorState.Idle && IdleAnimator == animator)
			{
				base.OnMeshAnimatorFrame(animator);
			}

			if (Flow.Current != null)
			{
				if ((State == SensorState.Hit && Flow.Current.HitAnimator == animator) ||
					(State == SensorState.Done && Flow.Current.DoneAnimator == animator))
				{
					base.OnMeshAnimatorFrame(animator);
				}
			}
		}

		public override void OnMeshAnimatorStop(MeshAnimator animator)
		{
			// Only a completed animation moves the state on; a stop before completion leaves it.
			if (!animator.IsComplete)
			{
				return;
			}

			if (State == SensorState.Appear && AppearAnimator == animator)
			{
				Idle();
			}
			else if (State == SensorState.Hit && Flow.Current != null && Flow.Current.HitAnimator == animator)
			{
				Done();
			}
		}

		public bool OnTouchBegan(TouchTrigger trigger, CalterelTouch.Touch touch)
		{
			// Touches are claimed only for the loaded next element while Idle.
			return State == SensorState.Idle && Flow.Next != null && Flow.Next.IsLoaded &&
				trigger.GetComponentInParent<FlowElement>() == Flow.Next;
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
			AppearAnimator = MeshSet.FindAnimator("Appear");
			IdleAnimator = MeshSet.FindAnimator("Idle");
			Loader = GetComponentInChildren<ActionLoader>();
			ContinueConditions = FindConditions<ContinueCondition>();
			HitConditions = FindConditions<HitCondition>();
		}

		public override void Start()
		{
			base.Start();

			foreach (TouchTrigger trigger in Flow.GetComponentsInChildren<TouchTrigger>(true))
			{
				trigger.Delegate = this;
			}

			Idle();
		}

		public override void Update()
		{
			base.Update();

			// Hits are tried only while Idle and the loader reports the sensor visible.
			if (State == SensorState.Idle && ShouldApplyHitConditions)
			{
				ApplyConditions(HitConditions);
			}

			if (State == SensorState.Done)
			{
				ApplyConditions(ContinueConditions);
			}
		}
	}
}
