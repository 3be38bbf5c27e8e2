// Stand-in for the engine's particle, audio and legacy animation types (UnityEngine): particles
// emitted at the system's position while playing and aging out, audio that plays for its clip's
// length, and Animation clips whose position curves move the transform as they play.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public struct Particle
		{
			public Vector3 position;
			public float remainingLifetime;
			public Color startColor;
		}

		public float emissionRate = 10f;
		public float startLifetime = 5f;
		public Color startColor = new Color(1, 1, 1, 1);
		[NonSerialized] readonly List<Particle> m_Particles = new List<Particle>();
		[NonSerialized] float m_Pending;

		public bool isPlaying { get; private set; }
		public int particleCount { get { return m_Particles.Count; } }

		public void Play() { isPlaying = true; }

		/// <summary>
		/// Stops emitting; particles already out live on until they age out.
		/// </summary>
		public void Stop() { isPlaying = false; }

		public void Clear() { m_Particles.Clear(); }

		public void Emit(int count)
		{
			for (int i = 0; i < count; i++)
			{
				m_Particles.Add(new Particle { position = transform.position, remainingLifetime = startLifetime, startColor = startColor });
			}
		}

		public int GetParticles(Particle[] particles)
		{
			int count = Math.Min(particles.Length, m_Particles.Count);
			m_Particles.CopyTo(0, particles, 0, count);
			return count;
		}

		public void SetParticles(Particle[] particles, int size)
		{
			m_Particles.Clear();
			m_Particles.AddRange(new ArraySegment<Particle>(particles, 0, size));
		}

		internal void Tick(float deltaTime)
		{
			for (int i = m_Particles.Count - 1; i >= 0; i--)
			{
				Particle p = m_Particles[i];
				p.remainingLifetime -= deltaTime;
				if (p.remainingLifetime <= 0)
				{
					m_Particles.RemoveAt(i);
				}
				else
				{
					m_Particles[i] = p;
				}
			}
			if (isPlaying)
			{
				m_Pending += emissionRate * deltaTime;
				int count = (int)m_Pending;
				m_Pending -= count;
				Emit(count);
			}
		}
	}

	public class AudioClip : Object
	{
		public float length { get; private set; }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, length = (float)lengthSamples / frequency };
		}
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float spatialBlend;
		public bool playOnAwake = true;
		[NonSerialized] bool m_Playing;
		[NonSerialized] double m_StartTime;

		/// <summary>
		/// True from Play until the clip's length has passed.
		/// </summary>
		public bool isPlaying { get { return m_Playing && clip != null && Host.TimeNow - m_StartTime < clip.length; } }

		public void Play()
		{
			m_Playing = true;
			m_StartTime = Host.TimeNow;
		}
	}

	public struct Keyframe
	{
		public float time, value;

		public Keyframe(float time, float value) { this.time = time; this.value = value; }
	}

	/// <summary>
	/// Linear between its keys, held flat before the first and after the last.
	/// </summary>
	public class AnimationCurve
	{
		public Keyframe[] keys;

		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
		}

		public float Evaluate(float time)
		{
			if (time <= keys[0].time)
			{
				return keys[0].value;
			}
			for (int i = 1; i < keys.Length; i++)
			{
				if (time <= keys[i].time)
				{
					Keyframe a = keys[i - 1], b = keys[i];
					return a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time);
				}
			}
			return keys[keys.Length - 1].value;
		}
	}

	/// <summary>
	/// Holds curves for the animated object's own localPosition.x, .y and .z.
	/// </summary>
	public class AnimationClip : Object
	{
		internal readonly Dictionary<int, AnimationCurve> m_Curves = new Dictionary<int, AnimationCurve>();

		public float length { get; private set; }

		public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
		{
			m_Curves["xyz".IndexOf(propertyName[propertyName.Length - 1])] = curve;
			length = Math.Max(length, curve.keys[curve.keys.Length - 1].time);
		}
	}

	public class AnimationState
	{
		internal AnimationClip m_Clip;

		public bool enabled { get; set; }
		public float weight { get; set; }
		public float time { get; set; }
		public string name { get { return m_Clip.name; } }
		public float length { get { return m_Clip.length; } }
		public float normalizedTime { get { return time / length; } set { time = value * length; } }
	}

	/// <summary>
	/// An enabled state plays: its time runs on each frame and it is sampled onto the transform
	/// until its end, where it is sampled a last time and stops.
	/// </summary>
	public class Animation : Behaviour
	{
		public bool playAutomatically = true;
		[NonSerialized] readonly Dictionary<string, AnimationState> m_States = new Dictionary<string, AnimationState>();
		AnimationClip m_Clip;

		public AnimationClip clip
		{
			get { return m_Clip; }
			set
			{
				m_Clip = value;
				if (value != null && !m_States.ContainsKey(value.name))
				{
					m_States[value.name] = new AnimationState { m_Clip = value, weight = 1 };
				}
			}
		}

		public AnimationState this[string name] { get { return m_States[name]; } }

		public bool Play()
		{
			if (m_Clip == null)
			{
				return false;
			}
			this[m_Clip.name].enabled = true;
			return true;
		}

		public void Rewind()
		{
			foreach (AnimationState state in m_States.Values)
			{
				state.time = 0;
			}
		}

		public void Sample()
		{
			foreach (AnimationState state in m_States.Values)
			{
				if (state.enabled && state.weight > 0)
				{
					Vector3 position = transform.localPosition;
					foreach (KeyValuePair<int, AnimationCurve> curve in state.m_Clip.m_Curves)
					{
						position[curve.Key] = curve.Value.Evaluate(state.time);
					}
					transform.localPosition = position;
				}
			}
		}

		internal void Tick(float deltaTime)
		{
			foreach (AnimationState state in m_States.Values)
			{
				if (state.enabled)
				{
					state.time = Math.Min(state.time + deltaTime, state.length);
				}
			}
			Sample();
			foreach (AnimationState state in m_States.Values)
			{
				if (state.enabled && state.time >= state.length)
				{
					state.enabled = false;
					state.time = 0;
				}
			}
		}
	}
}
