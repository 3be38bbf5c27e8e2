using CalterelTouch;

namespace App.Game.Triggers {
	/// <summary>
	/// Told of the touches on a TouchTrigger; a touch is claimed only when OnTouchBegan returns
	/// true.
	/// </summary>
	public interface ITouchTriggerDelegate {
		bool OnTouchBegan(TouchTrigger trigger, Touch touch);
		void OnTouchMoved(TouchTrigger trigger, Touch touch);
		void OnTouchEnded(TouchTrigger trigger, Touch touch);
		void OnTouchCancelled(TouchTrigger trigger, Touch touch);
	}
}
