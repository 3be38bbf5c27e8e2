/*
 * Moves a detached seagull copy along an eased path and destroys it once Game.ScreenTest reports
 * it off camera. Start reparents the copy under the game controller, keeps the seagull's rotation
 * and adds a Wrap, whose position Update drives each frame.
 */
using CalterelEngine;
using UnityEngine;

namespace App.Game.Actions.Concrete.Seagull
{
  public class FlyingSeagullController : AbstractController
  {
    private Wrap m_Wrap;

    public int Direction { get; set; }
    protected float ElapsedTime { get; set; }

    public void Start()
    {
      SeagullController seagull = this.GetComponentInParent<SeagullController>();

      this.ElapsedTime = 0.0f;

      Transform transform = this.GetComponent<Transform>();
      transform.parent = this.GameController.GetComponent<Transform>();
      transform.localEulerAngles = seagull.GetComponent<Transform>().localEulerAngles;
      transform.localScale = new Vector3(Game.PixelsToMetersRatio, Game.PixelsToMetersRatio, Game.PixelsToMetersRatio);

      m_Wrap = base.gameObject.AddComponent<Wrap>();

      this.GetComponent<MeshAnimator>().Play();
      this.GetComponent<MeshRenderer>().enabled = true;
    }

    public void Update()
    {
      float t = this.ElapsedTime + Time.deltaTime;
      Vector3 delta = Vector3.zero;
      // The Ease result is added every frame as a step. The horizontal step grows from 0 to 5
      // pixels per frame over the first second and then holds; the vertical step starts half a
      // second later.
      delta.x = this.Ease(Mathf.Clamp(t, 0.0f, 1.0f), 0, Game.PixelsToMeters(5.0f), 1.0f) * this.Direction;
      delta.y = this.Ease(Mathf.Clamp(t - 0.5f, 0.0f, 1.0f), 0, Game.PixelsToMeters(1.0f), 1.0f);
      delta.z = 0.0f;

      Vector3 position = m_Wrap.Position;
      position.x += delta.x; 
      position.y += delta.y;
      // Depth is set outright. With d = 10 and t clamped at 5, Ease stops halfway, so z rises from
      // 0 to 5 by t = 5.5 s.
      position.z = this.Ease(Mathf.Clamp(t - 0.5f, 0.0f, 5.0f), 0.0f, 10.0f, 10.0f);
      m_Wrap.Position = position;
      this.GameController.WrapController.WrapImmediate(m_Wrap);

      this.ElapsedTime = t;

      if (!Game.ScreenTest(this.CameraController.GetComponent<Camera>(), this.GetComponent<MeshAnimator>()))
      {
        Destroy(this.gameObject);
      }
    }

    /// <summary>
    /// Quadratic ease in and out. For example, with t = 0.5 and d = 1, t becomes 1, then t-- gives
    /// 0, and the result is -c/2 * (0 - 1) + b = b + c/2; at t = d it returns b + c.
    /// </summary>
    protected float Ease(float t, float b, float c, float d)
    {
      t /= d / 2;
      if (t < 1)
      {
        return c / 2 * t * t + b;
      }
      t--;
      return -c / 2 * (t * (t - 2) - 1) + b;
    }
  }
}
