/*
 * When this trap is released, it switches the player's bubble mode to Rainbow before running the
 * base release.
 */
using App.Game.Actions.Traps;
using App.Game.Players;

namespace App.Game.Actions.Concrete.RainbowFarts
{
  public class RainbowFartsController : TrapController
  {
    public override void Release()
    {
      PlayerController.BubbleMode = PlayerBubbleMode.Rainbow; 
      base.Release();
    }
  }
}
