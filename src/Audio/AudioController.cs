/*
 * Plays clips through a pool of AudioSourceController children. Play takes one found under this
 * object, or creates one, and moves it under the given transform or to the scene root, so it
 * leaves the pool while it plays. AudioSourceController moves itself back under this object once
 * its source stops.
 */
using UnityEngine;


namespace App.Game.Audio
{
	public class AudioController : MonoBehaviour
	{
		public void Play(AudioClip audioClip)
		{
			Play(audioClip, null);
		}

		public void Play(AudioClip audioClip, Transform transform)
		{
			// A null clip is ignored without taking a controller.
			if (audioClip != null)
			{
				AudioSourceController controller = FindOrCreateSourceController();
				
				if (transform == null)
				{
					// With no parent, the local values become world values, so the sound plays at
					// the origin.
					controller.GetComponent<Transform>().parent = null;
					controller.GetComponent<Transform>().localPosition = Vector3.zero;
					controller.GetComponent<Transform>().localRotation = Quaternion.identity;
					controller.GetComponent<Transform>().localScale = Vector3.one;
				}
				else
				{
					// Zeroing the local values after parenting puts the source on the given
					// transform so it follows it.
					controller.GetComponent<Transform>().parent = transform;
					controller.GetComponent<Transform>().localPosition = Vector3.zero;
					controller.GetComponent<Transform>().localRotation = Quaternion.identity;
					controller.GetComponent<Transform>().localScale = Vector3.one;
				}
				
				AudioSource source = controller.GetComponent<AudioSource>();
				source.clip = audioClip;
				source.Play();
			}
		}

		public AudioSourceController CreateSourceController()
		{
			GameObject gameObject = new GameObject();
			gameObject.name = "AudioSourceController";
			
			Transform transform = gameObject.GetComponent<Transform>();
			// New controllers start under this object so FindSourceController can find them; the
			// RequireComponent attribute makes AddComponent attach an AudioSource as well.
			transform.parent = GetComponent<Transform>();
			transform.localPosition = Vector3.zero;
			transform.localRotation = Quaternion.identity;
			transform.localScale = Vector3.one;
			
			AudioSourceController controller = gameObject.AddComponent<AudioSourceController>();
			return controller;
		}

		public AudioSourceController FindSourceController()
		{
			return GetComponentInChildren<AudioSourceController>();
		}

		public AudioSourceController FindOrCreateSourceController()
		{
			AudioSourceController controller = this.FindSourceController();
			
			if (controller == null)
			{
				controller = CreateSourceController();
			}
			
			return controller;
		}
	}
}
