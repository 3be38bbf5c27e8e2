/*
 * Restarts two confetti particle systems when the trap's Flow/Element1/Hit animation reaches frame
 * 56, then lets the base trap handle the frame as usual.
 */
using App.Game.Actions.Traps;
using CalterelEngine;
using UnityEngine;

namespace App.Game.Actions.Concrete.Party
{
  public class PartyController : TrapController
  {
    private MeshAnimator m_Animator;
    private ParticleSystem m_ParticleSystem;
    private ParticleSystem m_ParticleSystem1;

    public override void Awake()
    {
      base.Awake();

      // The child paths are fixed, so Awake throws if Flow/Element1/Hit, Confetti or Confetti1 is
      // absent.
      m_Animator = this.GetComponent<Transform>().Find("Flow/Element1/Hit").GetComponent<MeshAnimator>();
      m_ParticleSystem = this.GetComponent<Transform>().Find("Confetti").GetComponent<ParticleSystem>();
      m_ParticleSystem1 = this.GetComponent<Transform>().Find("Confetti1").GetComponent<ParticleSystem>();
    }

    public override void OnMeshAnimatorFrame(MeshAnimator animator)
    {
      if (animator == m_Animator && animator.CurrentFrame == 56)
      {
        // Stopping and clearing before Play makes each pass start a fresh burst instead of adding
        // to particles still alive.
        m_ParticleSystem.Stop();
        m_ParticleSystem1.Stop();

        m_ParticleSystem.Clear();
        m_ParticleSystem1.Clear();

        m_ParticleSystem.Play();
        m_ParticleSystem1.Play();
      }

      base.OnMeshAnimatorFrame(animator);
    }
  }
}
