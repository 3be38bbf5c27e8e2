/*
 * A sensor that restarts its child particle system each time the first flow element's hit
 * animation reaches frame 3, if a particle system exists.
 */
using App.Game.Actions.Sensors;
using UnityEngine;

namespace App.Game.Actions.Concrete.Seahorse
{
  public class SeahorseController : SensorController
  {
    private ParticleSystem m_ParticleSystem;

    public override void Awake()
    {
      base.Awake();

      m_ParticleSystem = this.GetComponentInChildren<ParticleSystem>();
    }

    public override void OnMeshAnimatorFrame(CalterelEngine.MeshAnimator animator)
    {
      base.OnMeshAnimatorFrame(animator);

      // Elements[0] must exist; the particle check lets seahorses without particles skip the
      // effect.
      if (animator == this.Flow.Elements[0].HitAnimator && animator.CurrentFrame == 3 && m_ParticleSystem)
      {
        m_ParticleSystem.Stop();
        m_ParticleSystem.Clear();
        m_ParticleSystem.Play();
      }
    }
  }
}
