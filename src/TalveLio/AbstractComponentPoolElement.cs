/*
 * Base for components handed out by a pool of type T. The untyped depool and repool calls are
 * routed to typed virtual methods that set and clear Pool. An element destroyed while a pool owns
 * it tells that pool to clean it up.
 */
using System;
using UnityEngine;

namespace TalveLio
{
	public abstract class AbstractComponentPoolElement<T>: MonoBehaviour, IComponentPoolElement where T: Component, IComponentPool
	{
		protected AbstractComponentPoolElement()
		{
		}

		void IComponentPoolElement.OnDepool(IComponentPool pool)
		{
			// If the pool is not a T, as yields null and Pool stays null.
			OnDepool(pool as T);
		}

		void IComponentPoolElement.OnRepool(IComponentPool pool)
		{
			OnRepool(pool as T);
		}

		[NonSerialized]
		private T m_Pool = null;
		public T Pool { get { return m_Pool; } protected set { m_Pool = value; } }

		[NonSerialized]
		private Transform m_Transform = null;
		public Transform Transform { get { m_Transform = m_Transform ?? GetComponent<Transform>(); return m_Transform; } }

		public virtual void OnDepool(T pool)
		{
			Pool = pool;
		}

		public virtual void OnRepool(T pool)
		{
			Pool = null;
		}

		public virtual void OnDestroy()
		{
			if (Pool != null)
			{
				Pool.Cleanup(this);
			}
		}
	}
}
