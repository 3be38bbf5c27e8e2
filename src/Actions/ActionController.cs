/*
 * Generic base for action controllers whose state uses an enum type chosen by the caller. At Start
 * it becomes the delegate of each animator in its child MeshSet. It then passes every animator
 * frame on to any IMeshAnimatorDelegate on that animator's own object.
 */
using App.Game.Actions.Traps;
using CalterelEngine;
using UnityEngine;

namespace App.Game.Actions
{
	public class ActionController<StateEnum>: AbstractController, IMeshAnimatorDelegate where StateEnum: struct
	{
		public StateEnum State { get; protected set; }

		public virtual void OnMeshAnimatorPlay(MeshAnimator animator)
		{}

		public virtual void OnMeshAnimatorFrame(MeshAnimator animator)
		{
			var animatorDelegate = animator.GetComponent(typeof(IMeshAnimatorDelegate));
			if (animatorDelegate != null)
			{
				((IMeshAnimatorDelegate)animatorDelegate).OnMeshAnimatorFrame(animator);
			}
		}

		public virtual void OnMeshAnimatorStop(MeshAnimator animator)
		{}

		public virtual void Start()
		{
			GetComponentInChildren<MeshSet>().Each(element =>
			{
				if (element.Animator)
				{
					element.Animator.Delegate = this;
				}
			});
		}

		public virtual void Update()
		{}
	}
}
