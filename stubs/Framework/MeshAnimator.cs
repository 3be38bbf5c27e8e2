// Replacement of the maker's mesh animation library (CalterelEngine), written from its callers in
// src/: a MeshAnimator plays a MeshAnimation frame by frame at its rate, loops or stops on the
// last frame, and tells its delegate of play, each frame and stop. An animation's frame meshes
// are loaded through the MeshLoader; the art itself is blank placeholder meshes.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CalterelEngine
{
	public interface IMeshAnimatorDelegate
	{
		void OnMeshAnimatorPlay(MeshAnimator animator);
		void OnMeshAnimatorFrame(MeshAnimator animator);
		void OnMeshAnimatorStop(MeshAnimator animator);
	}

	/// <summary>
	/// The clips a frame plays, by frame index.
	/// </summary>
	public class MeshAnimationAudio
	{
		public Dictionary<int, AudioClip[]> Clips = new Dictionary<int, AudioClip[]>();

		public AudioClip[] GetAudioClips(int index)
		{
			AudioClip[] clips;
			return Clips.TryGetValue(index, out clips) ? clips : null;
		}
	}

	public class MeshAnimation : ScriptableObject
	{
		public int FrameCount;
		public float FramesPerSecond = 24;
		public bool IsLooping;
		public Vector2 CropSize;
		public MeshAnimationAudio Audio;

		/// <summary>
		/// One mesh a frame while loaded, null while not.
		/// </summary>
		[NonSerialized] public Mesh[] Frames;

		public bool IsLoaded { get { return Frames != null; } }
	}

	/// <summary>
	/// Frames are numbered from 0, so a frame and its index are the same number.
	/// </summary>
	public class MeshAnimator : MonoBehaviour
	{
		[SerializeField] private MeshAnimation m_Animation;
		[NonSerialized] private IMeshAnimatorDelegate m_Delegate;
		[NonSerialized] private int m_Index;
		[NonSerialized] private float m_Elapsed;

		public MeshAnimation Animation
		{
			get { return m_Animation; }
			set
			{
				m_Animation = value;
				m_Index = Mathf.Clamp(m_Index, 0, LastIndex);
				ShowFrame();
			}
		}

		public IMeshAnimatorDelegate Delegate { get { return m_Delegate; } set { m_Delegate = value; } }
		public int CurrentIndex { get { return m_Index; } }
		public int CurrentFrame { get { return m_Index; } }
		public int LastIndex { get { return m_Animation != null ? Math.Max(m_Animation.FrameCount - 1, 0) : 0; } }
		public int LastFrame { get { return LastIndex; } }
		public bool IsPlaying { get; private set; }
		public bool IsComplete { get; private set; }
		public bool IsLoaded { get { return m_Animation != null && m_Animation.IsLoaded; } }

		/// <summary>
		/// The animation's crop box around this object, in world space.
		/// </summary>
		public Bounds Crop
		{
			get
			{
				Vector2 half = m_Animation != null ? m_Animation.CropSize * 0.5f : Vector2.zero;
				var crop = new Bounds(transform.TransformPoint(new Vector3(-half.x, -half.y, 0)), Vector3.zero);
				crop.Encapsulate(transform.TransformPoint(new Vector3(half.x, half.y, 0)));
				crop.Encapsulate(transform.TransformPoint(new Vector3(-half.x, half.y, 0)));
				crop.Encapsulate(transform.TransformPoint(new Vector3(half.x, -half.y, 0)));
				return crop;
			}
		}

		/// <summary>
		/// Plays on from the current frame, or from the first once complete; playing already is
		/// left alone.
		/// </summary>
		public void Play()
		{
			if (IsPlaying)
			{
				return;
			}
			if (IsComplete)
			{
				m_Index = 0;
			}
			IsPlaying = true;
			IsComplete = false;
			m_Elapsed = 0;
			ShowFrame();
			if (m_Delegate != null)
			{
				m_Delegate.OnMeshAnimatorPlay(this);
				m_Delegate.OnMeshAnimatorFrame(this);
			}
		}

		public void Stop()
		{
			if (IsPlaying)
			{
				IsPlaying = false;
				if (m_Delegate != null)
				{
					m_Delegate.OnMeshAnimatorStop(this);
				}
			}
		}

		public void Jump(int index)
		{
			m_Index = Mathf.Clamp(index, 0, LastIndex);
			IsComplete = false;
			m_Elapsed = 0;
			ShowFrame();
		}

		public Coroutine Load()
		{
			return Load(0);
		}

		/// <summary>
		/// Null when already loaded; otherwise a wait that ends once the loader has taken it.
		/// </summary>
		public Coroutine Load(int priority)
		{
			return MeshLoader.Instance.Load(this, priority);
		}

		public void Unload()
		{
			MeshLoader.Instance.Unload(this);
		}

		internal void ShowFrame()
		{
			MeshFilter filter = GetComponent<MeshFilter>();
			if (filter != null)
			{
				filter.sharedMesh = IsLoaded ? m_Animation.Frames[m_Index] : null;
			}
		}

		/// <summary>
		/// Steps one frame each 1/rate seconds; past the last frame it loops or completes.
		/// </summary>
		private void Update()
		{
			if (!IsPlaying || m_Animation == null)
			{
				return;
			}
			m_Elapsed += Time.deltaTime;
			float interval = 1f / m_Animation.FramesPerSecond;
			while (IsPlaying && m_Elapsed >= interval)
			{
				m_Elapsed -= interval;
				if (m_Index < LastIndex || m_Animation.IsLooping)
				{
					m_Index = m_Index < LastIndex ? m_Index + 1 : 0;
					ShowFrame();
					if (m_Delegate != null)
					{
						m_Delegate.OnMeshAnimatorFrame(this);
					}
				}
				else
				{
					IsComplete = true;
					Stop();
				}
			}
		}
	}
}
