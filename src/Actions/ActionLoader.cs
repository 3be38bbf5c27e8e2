/*
 * Base behaviour that starts a Load coroutine when its mesh renderer becomes visible to a camera.
 * When the renderer becomes invisible, it stops that coroutine and calls Unload.
 */
using System.Collections;
using UnityEngine;

namespace App.Game.Actions
{
	public class ActionLoader: MonoBehaviour
	{
		protected MeshRenderer m_Renderer = null;

		#region Properties

		public bool IsVisible
		{
			get { return m_Renderer.isVisible; }
		}

		#endregion
		#region Methods

		protected virtual void Awake()
		{
			m_Renderer = GetComponent<MeshRenderer>();
		}

		protected virtual void OnBecameVisible()
		{
			// The coroutine is started by name so that StopCoroutine by name can stop it.
			StartCoroutine("Load");
		}

		protected virtual void OnBecameInvisible()
		{
			StopCoroutine("Load");
			Unload();
		}

		protected virtual IEnumerator Load()
		{
			yield break;
		}

		protected virtual void Unload()
		{}

		#endregion
	}
}
