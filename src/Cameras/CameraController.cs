/*
 * Drives the camera through three modes held in State: Idle leaves it where it is, Other copies
 * the position of a followed transform, and Player eases toward the player each Update, with
 * limits around the water surface and the world bounds. Snap tweens a hidden helper object and
 * follows it. Trap jumps to a blocking's in-position and may follow its animated tracking object.
 * Release jumps to the out-position and goes back to following the player. Horizontal positions
 * repeat every world width, which WrapCameraPosition and Wrap take into account.
 */
using App.Game;
using System;
using UnityEngine;

namespace App.Game.Cameras {
	[RequireComponent (typeof (Camera))]
	[RequireComponent (typeof (Transform))]
	public class CameraController : AbstractController {
		/// <summary>
		/// The player's current position pushed back to z = -7.5; it is used only as the starting
		/// position in Start.
		/// </summary>
		private Vector3 DefaultPosition {
			get {
				Vector3 position = PlayerController.GetComponent<Transform> ().position;
				position.z = -7.5f;
				return position;
			}
		}

		public CameraState State {
			get;
			protected set;
		}

		private Transform OtherTransform {
			get;
			set;
		}

		/// <summary>
		/// Picks the copy of the target that is at most half a world width away, so a move takes
		/// the short way across the seam. For example, with the camera at x 2 and the target at x
		/// 60, the gap of 58 exceeds 30.72, so the target becomes 60 - 61.44 = -1.44.
		/// </summary>
		private Vector3 WrapCameraPosition (Vector3 cameraPosition) {
			var vector = cameraPosition - GetComponent<Transform> ().position;
			if (Math.Abs (vector.x) > Game.WidthInMeters * 0.5f) {
				cameraPosition.x -= (Mathf.Abs (Game.WidthInMeters) * (vector.x < 0 ? -1 : 1));
			}
			return cameraPosition;
		}

		public void Snap (CameraBlocking blocking, Action completionHandler) {
			MoveToWorldPosition (WrapCameraPosition (blocking.InPosition), completionHandler);
		}

		/// <summary>
		/// Idle is set first so Update stops moving the camera. The camera and any tracking object
		/// are then placed at the in-position. Only a tracking object that has an Animation is
		/// followed, and its animation restarts from the beginning.
		/// </summary>
		public void Trap (CameraBlocking blocking) {
			Idle ();
			ResetToWorldPosition (blocking.InPosition);
			if (blocking.Tracking != null) {
				blocking.Tracking.GetComponent<Transform> ().position = blocking.InPosition;
				if (blocking.Tracking.GetComponent<Animation> () != null) {
					FollowOther (blocking.Tracking.GetComponent<Transform> ());
					blocking.Tracking.GetComponent<Animation> ().Rewind ();
					blocking.Tracking.GetComponent<Animation> ().Play ();
				}
			}
		}

		public void Release (CameraBlocking blocking) {
			GetComponent<Transform> ().position = blocking.OutPosition;
			FollowPlayer ();
		}

		public void Wrap (int direction) {
			GetComponent<Transform> ().position += new Vector3 (Game.WidthInMeters * direction, 0, 0);
		}

		private void FollowOther (Transform otherTransform) {
			State = CameraState.Other;
			OtherTransform = otherTransform;
			// Runs one Update at once so the camera lands on the followed transform in this frame
			// rather than the next.
			Update ();
		}

		private void FollowPlayer () {
			State = CameraState.Player;
			OtherTransform = null;
		}

		public void Idle () {
			State = CameraState.Idle;
			OtherTransform = null;
		}

		private void MoveToWorldPosition (Vector3 position, Action completionHandler) {
			// Speed is 200 pixels (2 m) per unit of duration, and the duration is capped at 1. A 1
			// m move takes 0.5, while a 10 m move is clamped to 1.
			float velocity = Game.PixelsToMeters (200.0f);
			float distance = (position - GetComponent<Transform> ().position).magnitude;
			float duration = Math.Min (distance / velocity, 1.0f);
			MoveToWorldPosition (position, duration, completionHandler);
		}

		private void MoveToWorldPosition (Vector3 position, float duration, Action completionHandler) {
			// A zero duration jumps straight to the position and calls the handler synchronously,
			// without creating the helper object.
			if (Mathf.Approximately (duration, 0)) {
				ResetToWorldPosition (position);
				if (completionHandler != null) {
					completionHandler ();
				}
				return;
			}
			// The helper object is moved by the tween while the camera follows it in Other state.
			// The completion action destroys the helper before calling the handler.
			var temporary = new GameObject ("CameraMove");
			temporary.hideFlags = HideFlags.HideAndDontSave;
			temporary.transform.position = transform.position;
			Action action = delegate {
				Destroy (temporary);
				if (completionHandler != null) {
					completionHandler ();
				}
			};
			OceanSwimmerTween.TweenObj (temporary, action, position, duration);
			FollowOther (temporary.GetComponent<Transform> ());
		}

		private void ResetToWorldPosition (Vector3 position) {
			GetComponent<Transform> ().position = position;
			Idle ();
		}

		// MARK: MonoBehaviour

		public void Start () {
			GetComponent<Camera> ().transparencySortMode = TransparencySortMode.Orthographic;
			GetComponent<Transform> ().position = DefaultPosition;
			FollowPlayer ();
		}

		public void Update () {
			if (State == CameraState.Idle) {
				return;
			} else if (State == CameraState.Other) {
				if (OtherTransform != null) {
					Vector3 position = OtherTransform.position;
					// Forces z to be non-positive, so a followed z of 7.5 becomes -7.5.
					position.z = (position.z > 0 ? position.z * -1 : position.z);
					GetComponent<Transform> ().position = position;
				}
			} else if (State == CameraState.Player) {
				Vector3 position = GetComponent<Transform> ().position;
				Bounds bounds = new Bounds ();
				// The world rectangle visible at the camera's distance; its extents keep the view
				// inside the world vertically below.
				bounds.min = GetComponent<Camera> ().ScreenToWorldPoint (new Vector3 (0, 0, -position.z));
				bounds.max = GetComponent<Camera> ().ScreenToWorldPoint (new Vector3 (Screen.width, Screen.height, -position.z));
				// Follow Y position.
				Vector3 playerPosition = PlayerController.GetComponent<Transform> ().position;
				float graceOffset = Game.WaterSurfaceInMeters + 0.4f;
				float swimInMarginOffset = Game.WaterSurfaceInMeters - 0.4f;
				float swimInOffset = Game.WaterSurfaceInMeters - 0.5f;
				// A player y of 9.74 m or more gives a target height of 10.64 m; a lower y is
				// limited to at most 9.84 m.
				bool isInWater = playerPosition.y >= swimInOffset;
				if (isInWater) {
					playerPosition.y = graceOffset;
				} else {
					playerPosition.y = Mathf.Min (playerPosition.y, swimInMarginOffset);
				}
				// Keeps the camera centre at least half the visible height away from the world's
				// top and bottom.
				playerPosition.y = Math.Max (playerPosition.y, Game.BoundsInMeters.min.y + bounds.extents.y);
				playerPosition.y = Math.Min (playerPosition.y, Game.BoundsInMeters.max.y - bounds.extents.y);
				playerPosition.z = position.z;
				Vector3 velocity = playerPosition - position;
				// Middle Ease
				float middleEase = Game.PixelsToMeters (256.0f);
				// Limits the step to 2.56 m: an offset of 5 m gives a ratio of 0.512, which
				// shrinks it to 2.56 m. A zero offset divides to infinity and clamps to 1.
				float middleRatio = Mathf.Clamp (middleEase / velocity.magnitude, 0.0f, 1.0f);
				velocity *= middleRatio;
				if (PlayerController.State == App.Game.Players.PlayerState.Drag) {
					// Viewport Ease
					Vector2 viewExtremeEase = Vector3.zero;
					Bounds playerBounds = PlayerController.GetComponent<BoxCollider> ().bounds;
					var playerCenterScreenMax = (Vector2)GetComponent<Camera> ().WorldToScreenPoint (new Vector3 (playerBounds.center.x, playerBounds.max.y, playerBounds.center.z));
					var playerCenterScreenMin = (Vector2)GetComponent<Camera> ().WorldToScreenPoint (new Vector3 (playerBounds.center.x, playerBounds.min.y, playerBounds.center.z));
					var playerCenterScreenPosition = (Vector2)GetComponent<Camera> ().WorldToScreenPoint (PlayerController.PositionTarget);
					var screenCenterPosition = (Vector2)GetComponent<Camera> ().WorldToScreenPoint (new Vector3 (GetComponent<Camera> ().transform.position.x, GetComponent<Camera> ().transform.position.y, playerBounds.center.z));
					var playerTopOffset = playerCenterScreenMax - screenCenterPosition;
					var playerBottomOffset = playerCenterScreenMin - screenCenterPosition;
					var playerTargetOffset = playerCenterScreenPosition - screenCenterPosition;
					viewExtremeEase = (playerTopOffset.magnitude > viewExtremeEase.magnitude ? playerTopOffset : viewExtremeEase);
					viewExtremeEase = (playerBottomOffset.magnitude > viewExtremeEase.magnitude ? playerBottomOffset : viewExtremeEase);
					viewExtremeEase = (playerTargetOffset.magnitude > viewExtremeEase.magnitude ? playerTargetOffset : viewExtremeEase);
					var max = Screen.height * 0.5f;
					var min = Screen.height * 0.125f;
					// The weight rises from 0 at one eighth of the screen height to 1 at half of
					// it. On a 1000-pixel-high screen, the largest offset of top, bottom and drag
					// target at 312.5 pixels gives 0.5.
					float viewWeight = Mathf.Clamp ((viewExtremeEase.magnitude - min) / (max - min), 0, 1);
					float chaseMin = Game.WaterSurfaceInMeters - 2.4f;
					// Goes from 0 with the camera at 7.84 m to 1 at 9.84 m, so vertical chasing
					// stays on near the surface even when the drag weight is low.
					float camRatio = Mathf.Clamp ((transform.position.y - chaseMin) / (swimInMarginOffset - chaseMin), 0, 1);
					velocity.x *= viewWeight;
					velocity.y *= Mathf.Max (viewWeight, camRatio);
				}
				// Speed ease
				velocity *= 0.05f;
				GetComponent<Transform> ().position += velocity;
			}
		}
	}
}
