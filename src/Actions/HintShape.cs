/*
 * Animates a hint marker from its Start coroutine, which never ends. Show and Hide only set a
 * state. Each frame the loop eases a base scale toward 1 or 0, multiplies it by a sine pulse and
 * spins the shape; when the shape's flow element has a blocking player, it also moves the shape to
 * that player's in-position. The renderer is switched off once a hidden shape has shrunk below a
 * threshold.
 */
using App.Game.Flows;
using CalterelEngine;
using System.Collections;
using UnityEngine;

namespace App.Game.Actions
{
  [RequireComponent(typeof(MeshRenderer))]
  public class HintShape : MonoBehaviour
  {
    [SerializeField]
    private FlowElement m_Element;
    private HintState m_State;

    public FlowElement Element
    {
      get
      {
        return m_Element;
      }
      set
      {
        m_Element = value;
      }
    }

    public HintState State
    {
      get
      {
        return m_State;
      }
      private set
      {
        m_State = value;
      }
    }

    public void Show()
    {
      m_State = HintState.Show;
    }

    public void Hide()
    {
      m_State = HintState.Hide;
    }

    public IEnumerator Start()
    {
      MeshRenderer renderer = this.GetComponent<MeshRenderer>();
      Transform transform = this.GetComponent<Transform>();
      // Starting at zero scale makes the shape grow in from nothing once the loop runs.
      transform.localScale = Vector3.zero;

      yield return null;

      float rotationDegrees = 0.0f;
      float rotationSpeed = -0.5f;

      float pulseScaleMax = 1.1f;
      float pulseScaleMin = 0.9f;
      float pulseScaleRadians = 0.0f;
      float pulseScaleSpeed = 5.0f;

      float pulseScale = 0.0f;
      float targetBaseScale = 0.0f;
      float baseScale = 0.0f;

      float thresholdScale = 0.25f;

      Vector3 localEulerAngles = Vector3.zero;
      Vector3 localScale = Vector3.zero;
      Vector3 worldPosition = Vector3.zero;

      while (true)
      {
        // A hidden shape below 0.25 stops updating. Shrinking from 1 at 10% per frame takes 14
        // frames to get there (0.9^14 ≈ 0.23).
        if (m_State == HintState.Hide && baseScale < thresholdScale)
        {
          if (renderer.enabled)
          {
            renderer.enabled = false;
          }

          yield return null;
          continue;
        }

        // Between the hide cutoff and this check the renderer keeps its current state. Growing
        // from 0, the scale passes 0.25 on the third frame (0.1, 0.19, 0.271).
        if (baseScale > thresholdScale && !renderer.enabled)
        {
          renderer.enabled = true;
        }

        if (m_Element && m_Element.PlayerBlocking)
        {
          worldPosition.x = m_Element.PlayerBlocking.InPosition.x;
          worldPosition.y = m_Element.PlayerBlocking.InPosition.y;
          // Only x and y follow the player; the shape keeps its own z.
          worldPosition.z = transform.position.z; 
          if (transform.position != worldPosition)
          {
            transform.position = worldPosition;
          }
        }

        rotationDegrees += rotationSpeed;
        rotationDegrees %= 360.0f;
       
        localEulerAngles = new Vector3(0.0f, 0.0f, rotationDegrees);
        if (transform.localEulerAngles != localEulerAngles)
        {
          transform.localEulerAngles = localEulerAngles;
        }

        targetBaseScale = (m_State == HintState.Hide) ? 0.0f : 1.0f;
        baseScale += (targetBaseScale - baseScale) * 0.1f;
        baseScale = Mathf.Clamp(baseScale, 0.0f, 1.0f);

        pulseScaleRadians += pulseScaleSpeed * Mathf.Deg2Rad;
        pulseScaleRadians %= Mathf.PI * 2.0f;
       
        // Advancing 5 degrees per frame, the sine gives a scale from 0.9 to 1.1 with a period of
        // 72 frames.
        pulseScale = 1.0f + (Mathf.Sin(pulseScaleRadians) * (pulseScaleMax - pulseScaleMin) * 0.5f);

        localScale = Vector3.one * baseScale * pulseScale * Game.PixelsToMetersRatio;
        if (transform.localScale != localScale)
        {
          transform.localScale = localScale;
        }

        yield return null;
      }
    }
  }
}
