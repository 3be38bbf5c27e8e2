/*
 * Restarts the Blow particle system whenever the trap's Flow/Element2/Hit animation reaches frame
 * 42, then passes the frame on to the base trap.
 */
using App.Game.Actions.Traps;
using CalterelEngine;
using UnityEngine;

namespace App.Game.Actions.Concrete.Whale
{
  public class WhaleController : TrapController
  {
    private MeshAnimator m_Animator;
    private ParticleSystem m_ParticleSystem;

    public override void Awake()
    {
      base.Awake();

      m_Animator = this.GetComponent<Transform>().Find("Flow/Element2/Hit").GetComponent<MeshAnimator>();
      m_ParticleSystem = this.GetComponent<Transform>().Find("Blow").GetComponent<ParticleSystem>();
    }

    public override void OnMeshAnimatorFrame(MeshAnimator animator)
    {
      if (animator == m_Animator && animator.CurrentFrame == 42)
      {
        // Stopping and clearing first makes each pass start a new burst rather than extend one
        // that is still playing.
        m_ParticleSystem.Stop();
        m_ParticleSystem.Clear();
        m_ParticleSystem.Play();
      }

      base.OnMeshAnimatorFrame(animator);
    }
  }
}
