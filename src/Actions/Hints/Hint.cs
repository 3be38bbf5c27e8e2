/*
 * Drives hint markers for traps and portals. Hint.Start picks a mode from its parents (a trap with
 * a ConcurrentFlow, a trap with another flow, or a portal), each needing a GameController on or
 * above it, and runs that mode's Main as a coroutine. Each mode polls about 15 times a second and
 * calls Show or Hide on HintShape children, which animate themselves. A shape is hidden when its
 * owner isn't idle, when the player is not in the Idle, Move or Drag state, or when its flow
 * element is neither colliding nor within 128 pixels of the blocking player's in-position.
 */
using System.Collections;
using App.Game.Actions.Portals;
using App.Game.Actions.Traps;
using App.Game.Flows;
using App.Game.Players;
using CalterelEngine;
using UnityEngine;

namespace App.Game.Actions.Hints
{
  public class Hint : MonoBehaviour
  {
    public static int Count = 0;

    /// <summary>
    /// A trap parent wins over a portal parent. With no GameController, or with neither owner, this
    /// returns null and no hint logic runs.
    /// </summary>
    private HintMode CreateMode()
    {
      GameController gameController;
      TrapController trapController;
      PortalController portalController;
      
      gameController = this.GetComponentInParent<GameController>();
      if (gameController)
      {
        trapController = this.GetComponentInParent<TrapController>();
        if (trapController)
        {
          HintModeTrap mode;
          if (trapController.Flow is ConcurrentFlow)
          {
            mode = new HintModeTrapConcurrent();
          }
          else
          {
            mode = new HintModeTrapNonConcurrent();
          }
          mode.Hint = this;
          mode.Player = gameController.PlayerController;
          mode.Trap = trapController;
          return mode;
        }

        portalController = this.GetComponentInParent<PortalController>();
        if (portalController)
        {
          HintModePortal mode = new HintModePortal();
          mode.Hint = this;
          mode.Player = gameController.PlayerController;
          mode.Portal = portalController;
          return mode;
        }
      }

      return null;
    }

    private void Start()
    {
      HintMode mode = this.CreateMode();

      if (mode != null)
      {
        this.StartCoroutine(mode.Main());
      }

      Vector3 position = this.GetComponent<Transform>().position;
      // Sets world z to -0.001 whatever depth the hint had before.
      position.z = -0.001f;
      this.GetComponent<Transform>().position = position;
    }
  }

  internal abstract class HintMode
  {
    public Hint Hint { get; set; }
    public PlayerController Player { get; set; }

    public abstract IEnumerator Main();

    /// <summary>
    /// True for any player state other than Idle, Move or Drag.
    /// </summary>
    protected bool HideForPlayer
    {
      get
      {
        return this.Player.State != PlayerState.Idle &&
               this.Player.State != PlayerState.Move &&
               this.Player.State != PlayerState.Drag;
      }
    }
  }

  internal class HintModePortal : HintMode
  {
    public PortalController Portal { get; set; }

    protected HintShape Shape { get; set; }

    public override IEnumerator Main()
    {
      // Waits a frame, then looks up the shape and camera once and reuses them on every pass.
      yield return null;

      this.Shape = this.Hint.GetComponentInChildren<HintShape>();
      GameController gameController = this.Hint.GetComponentInParent<GameController>();
      Transform cameraTransform = gameController.CameraController.GetComponent<Transform>();
      Transform shapeTransform = this.Shape.GetComponent<Transform>();

      while (true)
      {
        // Vector2.Distance drops z, so only the x,y gap counts. Beyond an eighth of the screen
        // width (1 m if the width were 8 m), the mode checks only once a second.
        if (Vector2.Distance(cameraTransform.position, shapeTransform.position) > 
            (Game.WidthInMeters * 0.125f))
        {
          // No need to run if we're not on screen.
          yield return new WaitForSeconds(1.0f);
          continue;
        }
        
        if (this.HideForPortal || this.HideForPlayer || this.HideForShape)
        {
          this.Shape.Hide();
        }
        else
        {
          // The shape is pointed at the portal's next disappear element only while shown; a hidden
          // shape keeps its last element.
          this.Shape.Element = this.Portal.DisappearFlow.Next;
          this.Shape.Show();
        }

        yield return new WaitForSeconds(1.0f / 15.0f);
      }
    }

    protected bool HideForShape
    {
      get
      {
        // Missing or unloaded elements, and elements with no blocking player, hide the shape; a
        // colliding element always shows it.
        if (this.Portal && this.Portal.DisappearFlow && 
            this.Portal.DisappearFlow.Next && this.Portal.DisappearFlow.Next.IsLoaded)
        {
          if (this.Portal.DisappearFlow.Next.IsColliding)
          {
            return false;
          }

          if (this.Portal.DisappearFlow.Next.PlayerBlocking)
          {
            float distance = Vector2.Distance(this.Player.GetComponent<Transform>().position,
                                              this.Portal.DisappearFlow.Next.PlayerBlocking.InPosition);
            // The show radius is 128 pixels converted to meters, measured in x and y only.
            float fade = Game.PixelsToMeters(128.0f);
            return (distance > fade);
          }
        }

        return true;
      }
    }

    protected bool HideForPortal
    {
      get
      {
        return !(this.Portal.State == Portals.PortalState.Idle);
      }
    }
  }

  internal abstract class HintModeTrap : HintMode
  {
    public TrapController Trap { get; set; }

    protected bool HideForTrap
    {
      get
      {
        return (this.Trap.State != TrapState.Idle);
      }
    }
  }

  internal class HintModeTrapConcurrent : HintModeTrap
  {
    /// <summary>
    /// Same test as the portal's, but applied to the element each shape already holds, so each
    /// shape of a concurrent flow is judged on its own.
    /// </summary>
    protected bool HideForShape(HintShape shape)
    {
      if (shape.Element && shape.Element.IsLoaded)
      {
        if (shape.Element.IsColliding)
        {
          return false;
        }

        if (shape.Element.PlayerBlocking)
        {
          float distance = Vector2.Distance(this.Player.GetComponent<Transform>().position,
                                            shape.Element.PlayerBlocking.InPosition);
          float fade = Game.PixelsToMeters(128.0f);
          return (distance > fade);
        }
      }

      return true;
    }

    /// <summary>
    /// Unlike the other modes, there is no on-screen distance check and the shapes are fetched anew
    /// on each pass, so every HintShape child is updated every 1/15 s.
    /// </summary>
    public override IEnumerator Main()
    {
      yield return null;

      while (true)
      {
        foreach (HintShape shape in this.Hint.GetComponentsInChildren<HintShape>())
        {
          if (this.HideForTrap || this.HideForPlayer || this.HideForShape(shape))
          {
            shape.Hide();
          }
          else
          {
            shape.Show();
          }
        }

        yield return new WaitForSeconds(1.0f / 15.0f);
      }
    }
  }

  internal class HintModeTrapNonConcurrent : HintModeTrap
  {
    protected bool HideForShape
    {
      get
      {
        // Only the trap flow's next element matters, so the single shape follows the flow one step
        // at a time.
        FlowElement element = this.Trap.Flow.Next;
        if (element && element.IsLoaded)
        {
          if (element.IsColliding)
          {
            return false;
          }

          if (element.PlayerBlocking)
          {
            float distance = Vector2.Distance(this.PlayerTransform.position,
                                              element.PlayerBlocking.InPosition);
            float fade = Game.PixelsToMeters(128.0f);
            return (distance > fade);
          }
        }

        return true;
      }
    }

    protected HintShape Shape { get; set; }
    protected Transform PlayerTransform { get; set; }

    public override IEnumerator Main()
    {
      yield return null;

      // The player transform is cached once here; HideForShape reads it and only runs after this
      // point.
      this.PlayerTransform = this.Player.GetComponent<Transform>();
      this.Shape = this.Hint.GetComponentInChildren<HintShape>();
      GameController gameController = this.Hint.GetComponentInParent<GameController>();
      Transform cameraTransform = gameController.CameraController.GetComponent<Transform>();
      Transform shapeTransform = this.Shape.GetComponent<Transform>();

      while (true)
      {
        if (Vector2.Distance(cameraTransform.position, shapeTransform.position) > 
            (Game.WidthInMeters * 0.125f))
        {
          // No need to run if we're not on screen.
          yield return new WaitForSeconds(1.0f);
          continue;
        }
        
        if (this.HideForTrap || this.HideForPlayer || this.HideForShape)
        {
          this.Shape.Hide();
        }
        else
        {
          // As in the portal mode, the shape's element is set only while it is shown.
          this.Shape.Element = this.Trap.Flow.Next;
          this.Shape.Show();
        }

        yield return new WaitForSeconds(1.0f / 15.0f);
      }
    }
  }
}
