// Replacement of the maker's touch library (CalterelTouch), written from its callers in src/: the
// dispatcher reads the finger from Input each frame and hands a beginning touch to its observers
// from the highest priority down until one that swallows takes it; moves and the end go to the
// observers that took it. Nothing is dispatched while it is disabled.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CalterelTouch
{
	/// <summary>
	/// One object follows a finger from its beginning to its end.
	/// </summary>
	public class Touch
	{
		public Vector2 Position { get; internal set; }
	}

	public interface ISingleTouchObserver
	{
		bool OnTouchBegan(Touch touch);
		void OnTouchMoved(Touch touch);
		void OnTouchEnded(Touch touch);
		void OnTouchCancelled(Touch touch);
	}

	public class TouchDispatcher : MonoBehaviour
	{
		private class Entry
		{
			public ISingleTouchObserver Observer;
			public int Priority;
			public bool Swallows;
		}

		[NonSerialized] private readonly List<Entry> m_Entries = new List<Entry>();
		[NonSerialized] private readonly List<ISingleTouchObserver> m_Takers = new List<ISingleTouchObserver>();
		[NonSerialized] private Touch m_Touch;

		public static TouchDispatcher Instance { get; private set; }

		/// <summary>
		/// Observers of equal priority keep the order they were added in.
		/// </summary>
		public void Add(ISingleTouchObserver observer, int priority, bool swallows)
		{
			Remove(observer);
			int index = m_Entries.FindIndex(e => e.Priority < priority);
			m_Entries.Insert(index < 0 ? m_Entries.Count : index, new Entry { Observer = observer, Priority = priority, Swallows = swallows });
		}

		public void Remove(ISingleTouchObserver observer)
		{
			m_Entries.RemoveAll(e => e.Observer == observer);
			m_Takers.Remove(observer);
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
			if (Input.GetMouseButtonDown(0))
			{
				m_Touch = new Touch { Position = Input.mousePosition };
				m_Takers.Clear();
				foreach (Entry entry in m_Entries.ToArray())
				{
					if (m_Entries.Contains(entry) && entry.Observer.OnTouchBegan(m_Touch))
					{
						m_Takers.Add(entry.Observer);
						if (entry.Swallows)
						{
							break;
						}
					}
				}
			}
			else if (m_Touch != null && Input.GetMouseButton(0))
			{
				if (m_Touch.Position != (Vector2)Input.mousePosition)
				{
					m_Touch.Position = Input.mousePosition;
					Array.ForEach(m_Takers.ToArray(), o => o.OnTouchMoved(m_Touch));
				}
			}
			else if (m_Touch != null)
			{
				Touch touch = m_Touch;
				m_Touch = null;
				touch.Position = Input.mousePosition;
				Array.ForEach(m_Takers.ToArray(), o => o.OnTouchEnded(touch));
			}
		}
	}
}
