/*
 * A seagull sensor that can face either way and, when hit on its second element, turns into a
 * flying copy. At frame 48 of the Element2 hit animation it marks itself Done, stops its meshes
 * and clones the Element2 done animator into a FlyingSeagullController. Idle flips its facing once
 * the flow has no next element. A submarine trap can hide it, and later rewind its flow and show
 * it again.
 */
using App.Game.Actions.Sensors;
using CalterelEngine;
using UnityEngine;

namespace App.Game.Actions.Concrete.Seagull
{
  public class SeagullController : SensorController
  {
    [System.NonSerialized]
    public bool BelongsToSubmarine;
    [SerializeField]
    public bool ShouldChangeDirection;

    private MeshAnimator m_DoneAnimator2;
    private MeshAnimator m_HitAnimator2;
    
    public void BeginSubmarine()
    {
      this.Hide();
    }

    public void EndSubmarine()
    {
      this.Flow.Rewind();

      this.Appear();
    }

    public override void Idle()
    {
      // A null Next means the flow has run out, so the seagull turns round before idling.
      if (this.Flow.Next == null)
      {
        this.ChangeDirection();
      }

      base.Idle();
    }

    public override void Awake()
    {
      base.Awake();

      m_DoneAnimator2 = this.MeshSet.FindAnimator("Element2/Done");
      m_HitAnimator2 = this.MeshSet.FindAnimator("Element2/Hit");
    }

    public override void OnMeshAnimatorFrame(MeshAnimator animator)
    {
      base.OnMeshAnimatorFrame(animator);

      if (this.State == SensorState.Hit && animator == m_HitAnimator2 && animator.CurrentFrame == 48)
      {
        this.Done();

        this.MeshSet.Stop(string.Empty);
        this.CreateFlyingSeagull();
      }
    }

    public void ChangeDirection()
    {
      if (this.ShouldChangeDirection)
      {
        Vector3 angles = this.GetComponent<Transform>().localEulerAngles;
        // Toggles y between 0 and 180; any angle other than 0 becomes 0.
        angles.y = (angles.y == 0.0f) ? 180 : 0;
        this.GetComponent<Transform>().localEulerAngles = angles;
      }
    }

    public void CreateFlyingSeagull()
    {
      GameObject original = m_DoneAnimator2.gameObject;
      GameObject gameObject = GameObject.Instantiate(original) as GameObject;
      gameObject.name = "FlyingSeagull";
      gameObject.GetComponent<Transform>().parent = original.GetComponent<Transform>().parent;
      gameObject.GetComponent<Transform>().localPosition = original.GetComponent<Transform>().localPosition;
      
      MeshAnimator animator = gameObject.GetComponent<MeshAnimator>();
      animator.Animation = m_DoneAnimator2.Animation;

      FlyingSeagullController flying = gameObject.AddComponent<FlyingSeagullController>();
      // A y above 90, such as the 180 set by ChangeDirection, gives Direction -1, which negates
      // the copy's x movement.
      flying.Direction = (this.GetComponent<Transform>().localEulerAngles.y > 90.0f) ? -1 : 1;
    }
  }
}
