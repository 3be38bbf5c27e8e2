/*
 * Keeps this renderer's visibility in step with the trap's Flow/Element2/Hit renderer, checking
 * each LateUpdate so it follows changes made earlier in the frame.
 */
using App.Game.Actions.Traps;
using UnityEngine;

namespace App.Game.Actions.Concrete.Turtle
{
  public class TurtleIslandController : MonoBehaviour
  {
    private MeshRenderer m_Other;
    private MeshRenderer m_Renderer;
    private TrapController m_Trap;

    public void Awake()
    {
      m_Trap = this.GetComponentInParent<TrapController>();
      m_Renderer = this.GetComponent<MeshRenderer>();

      // The path is looked up under the trap found among the parents, not under this object.
      m_Other = m_Trap.GetComponent<Transform>().Find("Flow/Element2/Hit").GetComponent<MeshRenderer>();
    }

    public void LateUpdate()
    {
      if (m_Renderer.enabled != m_Other.enabled)
      {
        m_Renderer.enabled = m_Other.enabled;
      }
    }
  }
}
