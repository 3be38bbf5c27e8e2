/*
 * Pooled audio source. Awake sets a half 3D blend and turns off play on awake, and once the source
 * stops, Update clears its clip and moves it back under the AudioController so a later Play can
 * reuse it.
 */
using System;
using UnityEngine;

namespace App.Game.Audio
{
	[RequireComponent(typeof(AudioSource))]
	public class AudioSourceController : MonoBehaviour
	{
		[NonSerialized()] private GameController m_GameController;

		public GameController GameController { get { return m_GameController = m_GameController ?? GetComponentInParent<GameController>(); } }
		public AudioController AudioController { get { return this.GameController.AudioController; } }

		public void Awake()
		{
			AudioSource source = this.GetComponent<AudioSource>();
			// 0 is fully 2D and 1 fully 3D, so 0.5 mixes both equally.
			source.spatialBlend = 0.5f;
			source.playOnAwake = false;
			// Found while still under the AudioController, as Play may unparent the source.
			m_GameController = this.GameController;
		}

    public void Update()
    {
			AudioSource source = this.GetComponent<AudioSource>();
			
			if (!source.isPlaying)
			{
				GetComponent<AudioSource>().clip = null;
				GetComponent<Transform>().parent = AudioController.GetComponent<Transform>();
				GetComponent<Transform>().position = Vector3.zero;
			}
    }
	}
}
