/*
 * Crossfades two ambient loops, one for above water and one for below, by the camera's height
 * relative to the water surface. Both loops are scaled by a gain that the fade coroutines ease
 * between 0 and 1. The gain starts at 0, so both loops stay silent until FadeIn runs.
 */
using CalterelEasing;
using System;
using System.Collections;
using UnityEngine;

namespace App.Game.Music
{
    public class MusicController : MonoBehaviour
    {
        [NonSerialized] private AudioSource m_Above;
        [NonSerialized] private AudioSource m_Below;
        [NonSerialized] private Transform m_CameraTransform;
        [NonSerialized] private float m_Gain;
        [NonSerialized] private GameController m_GameController;

        public AudioSource Above
        {
            get {  m_Above = m_Above ?? GetComponent<Transform>().Find("AmbientAboveWater").GetComponent<AudioSource>(); return m_Above;}
        }

        public AudioSource Below
        {
            get { m_Below = m_Below ?? GetComponent<Transform>().Find("AmbientBelowWater").GetComponent<AudioSource>(); return m_Below; }
        }

        public Transform CameraTransform
        {
            // Requires a parent GameController whose CameraController is found among its children.
            get { m_CameraTransform = m_CameraTransform ?? GameController.CameraController.GetComponent<Transform>(); return m_CameraTransform; }
        }

        public GameController GameController
        {
            get { m_GameController = m_GameController ?? GetComponentInParent<GameController>(); return m_GameController; }
        }

        public IEnumerator Fade(float initial, float target, float duration)
        {
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                // The clamp makes the final step land exactly on target even when elapsed
                // overshoots duration; with a duration of 0 the loop never runs and the gain is
                // left unchanged.
                m_Gain = Cubic.EaseInOut(initial, target, Mathf.Clamp(elapsed / duration, 0f, 1f));
                yield return null;
            }
        }
        public IEnumerator FadeIn()
        {
            yield return StartCoroutine(Fade(0, 1f, 1f));
        }

        public IEnumerator FadeOut()
        {
            yield return StartCoroutine(Fade(1f, 0f, 1f));
        }

        public void LateUpdate()
        {
            Vector3 cameraPosition = CameraTransform.position;

            float bandBottom = Game.WaterSurfaceInMeters - 1f;
            float bandTop = Game.WaterSurfaceInMeters;

            AudioSource above = Above;
            AudioSource below = Below;

            // Within the one-metre band below the surface the two volumes crossfade linearly: with
            // the surface at 0 and the camera at -0.25 the fraction is 0.75, so above gets 0.75
            // and below 0.25 before the gain is applied.
            above.volume = Mathf.Clamp((cameraPosition.y - bandBottom) / (bandTop - bandBottom), 0f, 1f);
            above.volume *= m_Gain;
            below.volume = 1f - Mathf.Clamp((cameraPosition.y - bandBottom) / (bandTop - bandBottom), 0f, 1f);
            below.volume *= m_Gain;
        }
    }
}
