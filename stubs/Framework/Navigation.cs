// Replacement of the maker's app and navigation libraries (CalterelApp, CalterelNavigation),
// written from their callers in src/: a scene controller navigates to a named scene through a
// transition that runs out, unloads this scene, loads the named one through the engine stand-in
// and runs in, telling the scene controllers on each edge; a HomeButton runs its Action when
// tapped once shown.
using System;
using System.Collections;
using CalterelNavigation;
using CalterelTouch;
using UnityEngine;
using UnityEngine.SceneManagement;
using Touch = CalterelTouch.Touch;

namespace CalterelNavigation
{
	public class SceneController : MonoBehaviour
	{
		public virtual void OnSceneDidTransitionIn(SceneController sceneController, SceneTransition transition)
		{
		}

		public virtual void OnSceneDidTransitionOut(SceneController sceneController, SceneTransition transition)
		{
		}
	}

	/// <summary>
	/// Kept across the scene load; each half takes Duration seconds.
	/// </summary>
	public class SceneTransition : MonoBehaviour
	{
		public float Duration = 0.5f;

		public IEnumerator Run(SceneController from, string sceneName)
		{
			yield return new WaitForSeconds(Duration);
			from.OnSceneDidTransitionOut(from, this);
			SceneManager.LoadScene(sceneName);
			yield return new WaitForSeconds(Duration);
			foreach (SceneController to in FindObjectsOfType<SceneController>())
			{
				to.OnSceneDidTransitionIn(to, this);
			}
			Destroy(gameObject);
		}
	}
}

namespace CalterelApp
{
	public class BaseSceneController : SceneController
	{
		protected virtual void Awake()
		{
		}

		protected virtual void OnEnable()
		{
		}

		protected virtual void OnDisable()
		{
		}

		protected virtual void Start()
		{
		}

		public void NavigateToScene(string sceneName)
		{
			var go = new GameObject("SceneTransition");
			DontDestroyOnLoad(go);
			var transition = go.AddComponent<SceneTransition>();
			transition.StartCoroutine(transition.Run(this, sceneName));
		}
	}

	/// <summary>
	/// Hidden until Show; a tap that begins on its collider, seen through the main camera, runs
	/// Action when it ends.
	/// </summary>
	public class HomeButton : MonoBehaviour, ISingleTouchObserver
	{
		public Action Action { get; set; }

		public void Show()
		{
			GetComponent<MeshRenderer>().enabled = true;
		}

		public bool OnTouchBegan(Touch touch)
		{
			RaycastHit hit;
			return GetComponent<MeshRenderer>().enabled && Camera.main != null &&
				GetComponent<Collider>().Raycast(Camera.main.ScreenPointToRay(touch.Position), out hit, float.MaxValue);
		}

		public void OnTouchMoved(Touch touch)
		{
		}

		public void OnTouchEnded(Touch touch)
		{
			if (Action != null)
			{
				Action();
			}
		}

		public void OnTouchCancelled(Touch touch)
		{
		}

		private void Awake()
		{
			GetComponent<MeshRenderer>().enabled = false;
		}

		private void OnEnable()
		{
			if (TouchDispatcher.Instance)
			{
				TouchDispatcher.Instance.Add(this, 100, true);
			}
		}

		private void OnDisable()
		{
			if (TouchDispatcher.Instance)
			{
				TouchDispatcher.Instance.Remove(this);
			}
		}
	}
}
