/*
 * A trap linked to an optional seagull, acting on it before the base behaviour runs. When trapping
 * it hides the seagull first; when done it rewinds the seagull's flow and shows it again.
 */
using App.Game.Actions.Concrete.Seagull;
using App.Game.Actions.Sensors;
using App.Game.Actions.Traps;
using CalterelEngine;
using UnityEngine;

namespace App.Game.Actions.Concrete.Submarine
{
  public class SubmarineController : TrapController
  {
    public SeagullController SeagullController;

    public override void Done()
    {
      if (this.SeagullController)
      {
        this.SeagullController.EndSubmarine();
      }

      base.Done();
    }

    public override void Trap()
    {
      if (this.SeagullController)
      {
        this.SeagullController.BeginSubmarine();
      }

      base.Trap();
    }
  }
}
