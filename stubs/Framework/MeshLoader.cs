// Replacement of the maker's mesh loader (CalterelEngine), written from its callers in src/: it
// loads the frames of one queued animation a frame, highest priority first, and after an unload
// calls OnUnloadUnusedAssets and waits for what it returns before the next one.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CalterelEngine
{
	public delegate YieldInstruction UnloadUnusedAssetsHandler();

	public class MeshLoader : MonoBehaviour
	{
		private class Request
		{
			public MeshAnimator Animator;
			public int Priority;
			public int Order;
		}

		[NonSerialized] private readonly List<Request> m_Requests = new List<Request>();
		[NonSerialized] private int m_Order;
		[NonSerialized] private bool m_UnloadPending;
		[NonSerialized] private bool m_Unloading;

		public static MeshLoader Instance { get; private set; }

		public UnloadUnusedAssetsHandler OnUnloadUnusedAssets { get; set; }

		public Coroutine Load(MeshAnimator animator, int priority)
		{
			if (animator.IsLoaded)
			{
				return null;
			}
			if (!m_Requests.Exists(r => r.Animator == animator))
			{
				m_Requests.Add(new Request { Animator = animator, Priority = priority, Order = m_Order++ });
			}
			return StartCoroutine(Wait(animator));
		}

		private IEnumerator Wait(MeshAnimator animator)
		{
			while (m_Requests.Exists(r => r.Animator == animator))
			{
				yield return null;
			}
		}

		/// <summary>
		/// Drops the frames at once; the assets are freed by the unused-assets pass that follows.
		/// </summary>
		public void Unload(MeshAnimator animator)
		{
			m_Requests.RemoveAll(r => r.Animator == animator);
			if (animator.IsLoaded)
			{
				animator.Animation.Frames = null;
				animator.ShowFrame();
				m_UnloadPending = true;
			}
		}

		private IEnumerator UnloadUnusedAssets()
		{
			m_Unloading = true;
			m_UnloadPending = false;
			if (OnUnloadUnusedAssets != null)
			{
				yield return OnUnloadUnusedAssets();
			}
			m_Unloading = false;
		}

		private void Awake()
		{
			Instance = this;
		}

		private void OnDestroy()
		{
			if (Instance == this)
			{
				Instance = null;
			}
		}

		private void Update()
		{
			if (m_UnloadPending && !m_Unloading)
			{
				StartCoroutine(UnloadUnusedAssets());
			}
			if (m_Requests.Count == 0 || m_Unloading)
			{
				return;
			}
			Request next = m_Requests[0];
			foreach (Request request in m_Requests)
			{
				if (request.Priority > next.Priority || (request.Priority == next.Priority && request.Order < next.Order))
				{
					next = request;
				}
			}
			m_Requests.Remove(next);
			MeshAnimation animation = next.Animator.Animation;
			if (animation != null && !animation.IsLoaded)
			{
				animation.Frames = new Mesh[Math.Max(animation.FrameCount, 1)];
				for (int i = 0; i < animation.Frames.Length; i++)
				{
					animation.Frames[i] = new Mesh { name = animation.name + "/" + i };
				}
				next.Animator.ShowFrame();
			}
		}
	}
}
