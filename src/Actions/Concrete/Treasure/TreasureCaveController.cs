/*
 * Fades a cave mesh in and out to follow its parent trap's state. LateUpdate compares the trap
 * state with the one it saw last frame: leaving Idle starts Appear, and returning to Idle starts
 * Disappear. Each transition first stops the other coroutine so their alpha changes don't mix.
 */
using App.Game.Actions.Traps;
using CalterelEngine;
using System.Collections;
using UnityEngine;

namespace App.Game.Actions.Concrete.Treasure
{
  public class TreasureCaveController : MonoBehaviour
  {
    private Color m_Current;
    private Color m_Target;
    private Material m_Material;
    private MeshRenderer m_Renderer;
    private TrapState m_State;
    private TrapController m_Trap;

    private void Start()
    {
      m_Current = new Color(1.0f, 1.0f, 1.0f, 0.0f);
      m_Target = new Color(1.0f, 1.0f, 1.0f, 0.0f);

      m_Renderer = this.GetComponent<MeshRenderer>();
      // Reading material gives this renderer its own copy, so alpha changes don't reach other
      // objects that share the material.
      m_Material = m_Renderer.material;
      m_Material.SetColor("_Color", m_Current);

      m_Trap = this.GetComponentInParent<TrapController>();
    }

    private void LateUpdate()
    {
      if (m_State == TrapState.Idle && m_Trap.State != TrapState.Idle)
      {
        // The coroutines are started by name so they can be stopped by name, because StopCoroutine
        // with a string affects only coroutines started that way.
        this.StopCoroutine("Disappear");
        this.StartCoroutine("Appear");
      }
      else if (m_State != TrapState.Idle && m_Trap.State == TrapState.Idle)
      {
        this.StopCoroutine("Appear");
        this.StartCoroutine("Disappear");
      }

      m_State = m_Trap.State;
    }

    private IEnumerator Appear()
    {
      yield return new WaitForSeconds(1.0f);

      m_Renderer.enabled = true;
      m_Current.a = m_Target.a = 1.0f;
      m_Material.SetColor("_Color", m_Current);
    }

    private IEnumerator Disappear()
    {
      m_Target.a = 0.0f;

      // Alpha closes 10% of the gap each frame. From 1 it falls below 0.001 after 66 frames, and
      // then the renderer is turned off.
      while (Mathf.Abs(m_Target.a - m_Current.a) > 0.001f)
      {
        m_Current.a = Mathf.Lerp(m_Current.a, m_Target.a, 0.1f);
        m_Material.SetColor("_Color", m_Current);
        yield return null;
      }

      m_Renderer.enabled = false;
    }
  }
}
