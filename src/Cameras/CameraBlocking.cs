/*
 * Supplies the camera entry and exit positions for a blocking. Setup finds or creates the
 * CameraIn, CameraOut and CameraTracking children. When the tracking animation has a clip, Setup
 * samples its first and last poses into the in and out transforms. The position getters flip a
 * positive z to negative.
 */
using UnityEngine;

namespace App.Game.Cameras
{
  public class CameraBlocking : MonoBehaviour
  {
    public Vector3 InPosition
    {
      get
      {
        Vector3 position = this.InTransform.position;
        // Example: a z of 7.5 returns -7.5, while -7.5 and 0 are returned unchanged.
        position.z = position.z > 0.0f ? -position.z : position.z;
        return position;
      }
    }

    public Transform InTransform { get; protected set; }

    public Vector3 OutPosition
    {
      get
      {
        Vector3 position = this.OutTransform.position;
        position.z = position.z > 0.0f ? -position.z : position.z;
        return position;
      }
    }

    public Transform OutTransform { get; protected set; }

    public CameraTracking Tracking { get; protected set; }

    public void Awake()
    {
      this.Setup();
    }

    public void Setup()
    {
      // In and Out are resolved before FindInAndOutPositions writes to them.
      this.InTransform = this.FindOrCreateTransform("CameraIn");
      this.OutTransform = this.FindOrCreateTransform("CameraOut");

      this.Tracking = this.FindOrCreateTracking("CameraTracking");
      this.FindInAndOutPositions();
    }

    private CameraTracking CreateTracking(string name)
    {
      GameObject gameObject = new GameObject();
      gameObject.name = name;
      Transform transform = gameObject.GetComponent<Transform>();
      transform.parent = GetComponent<Transform>();
      transform.localRotation = Quaternion.identity;
      transform.localScale = Vector3.one;
      // Position is set after parenting, so it is in world space: this object's x and y at z -7.5.
      transform.position = new Vector3(GetComponent<Transform>().position.x, GetComponent<Transform>().position.y, -7.5f);

      CameraTracking tracking = gameObject.AddComponent<CameraTracking>();

      Animation animation = tracking.GetComponent<Animation>();
      animation.playAutomatically = false;

      return tracking;
    }

    private Transform CreateTransform(string name)
    {
      GameObject gameObject = new GameObject();
      gameObject.name = name;
      Transform transform = gameObject.GetComponent<Transform>();
      transform.parent = GetComponent<Transform>();
      transform.localRotation = Quaternion.identity;
      transform.localScale = Vector3.one;
      transform.position = new Vector3(GetComponent<Transform>().position.x, GetComponent<Transform>().position.y, -7.5f);
      return transform;
    }

    private CameraTracking FindTracking(string name)
    {
      Transform transform = this.FindTransform(name);
      return transform ? transform.GetComponent<CameraTracking>() : null;
    }

    private Transform FindTransform(string name)
    {
      // Names without a slash make Find search only direct children.
      return this.GetComponent<Transform>().Find(name);
    }

    private CameraTracking FindOrCreateTracking(string name)
    {
      CameraTracking tracking = this.FindTracking(name);

      if (tracking == null)
      {
        tracking = this.CreateTracking(name);
      }

      return tracking;
    }

    private Transform FindOrCreateTransform(string name)
    {
      Transform transform = this.FindTransform(name);

      if (transform == null)
      {
        transform = this.CreateTransform(name);
      }

      return transform;
    }

    private void FindInAndOutPositions()
    {
      // Searches this object and its active children for any CameraTracking, not only the one
      // Setup resolved.
      CameraTracking tracking = this.GetComponentInChildren<CameraTracking>();
      if (tracking == null)
      {
        return;
      }

      Animation animation = tracking.GetComponent<Animation>();
      if (animation == null)
      {
        return;
      }

      AnimationClip clip = animation.clip;
      // Without a clip, or with one of zero length, In and Out keep the positions they were
      // created or placed with.
      if (clip == null || clip.length == 0.0f)
      {
        return;
      }

      // The state is enabled at full weight so that Sample applies this clip.
      AnimationState state = animation[clip.name];
      state.enabled = true;
      state.weight = 1.0f;

      // Time 0 samples the first pose, which becomes the camera entry point.
      state.normalizedTime = 0.0f;
      animation.Sample();
      this.InTransform.position = tracking.GetComponent<Transform>().position;

      // normalizedTime is a 0 to 1 fraction, so 1 samples the clip's last pose for the camera exit
      // point; the state is disabled again so the clip is only posed, not played.
      state.normalizedTime = 1.0f;
      animation.Sample();
      state.enabled = false;
      this.OutTransform.position = tracking.GetComponent<Transform>().position;
    }
  }
}
