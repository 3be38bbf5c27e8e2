/*
 * Animator delegate that, on each frame, plays every clip the animation's audio lists for the
 * current index from this object's transform; play and stop events are ignored.
 */
using UnityEngine;

using CalterelEngine;

namespace App.Game.Audio
{
	public class MeshAudioPlayer : MonoBehaviour, IMeshAnimatorDelegate
	{
		[System.NonSerialized()] private GameController m_GameController;
	
		public GameController GameController { get { return m_GameController = m_GameController ?? GetComponentInParent<GameController>(); } }

		public void OnMeshAnimatorPlay(MeshAnimator animator)
		{
		}

		public void OnMeshAnimatorFrame(MeshAnimator animator)
		{ 
			AudioClip[] clips = null; 
			
			if (animator.Animation != null && animator.Animation.Audio != null)
			{
				// Each clip moves its pooled controller out of the AudioController, so a frame
				// with several clips takes several sources at once.
				clips = animator.Animation.Audio.GetAudioClips(animator.CurrentIndex); 
			}
			
			if (clips != null)
			{
				foreach (AudioClip clip in clips)
				{
					GameController.AudioController.Play(clip, GetComponent<Transform>()); 
				}
			} 
		} 
		 
		public void OnMeshAnimatorStop(MeshAnimator animator)
		{
		}
	}
}
