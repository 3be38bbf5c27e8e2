/*
 * Scene-level xUnit tests load the ocean scene and drive it the way a finger would, through Host
 * pointer input and frame stepping, then check the creature, the camera, Wrap positions and the
 * mesh animator that is showing. Most tests start from Leave, which taps the creature out of the
 * house and waits until the house trap is idle, so the creature begins free. Pointer positions
 * come from WorldToScreenPoint on the scene camera, so a tap lands where a world point currently
 * appears on screen. Tests that set an environment variable restore it in finally, because every
 * test runs in the same Host world. WrapSpawner registers a Wrap during its own Awake.
 */
using System;
using App.Game;
using App.Game.Actions.Traps;
using App.Game.Flows;
using App.Game.Players;
using CalterelEngine;
using Example;
using UnityEngine;
using Xunit;
using static Ocean.Tests.Scene;

namespace Ocean.Tests
{
	/// <summary>
	/// The creature, the camera following it, the wrapping world and loading, in the scene.
	/// </summary>
	public class PlayerTests
	{
		[Fact]
		public void AFingerOnTheBodyDragsItLargerAndLettingGoShrinksItBack()
		{
			GameController game = Leave();
			Transform player = game.PlayerController.transform, rotate = player.Find("Rotate");
			Vector3 start = player.position;
			// The press starts on the creature's own screen point, so the body is what the finger
			// grabs.
			Host.SetPointer(true, ScreenOf(game, start));
			Host.Step();
			for (int i = 1; i <= 20; i++)
			{
				// Each frame moves the finger 0.05 m further right, so after i = 20 it is 1 m from
				// start, and the creature must have followed more than half of that.
				Host.SetPointer(true, ScreenOf(game, start + new Vector3(0.05f * i, 0, 0)));
				Host.Step();
			}
			// Sixty frames of holding let the scale settle before it is read.
			Host.Step(60);
			Assert.Equal(1.25f, rotate.localScale.x, 2);
			Assert.True(player.position.x > start.x + 0.5f);
			// Releasing the pointer must bring the scale back to 1 within 20 frames.
			Host.SetPointer(false, Vector2.zero);
			Host.Step(20);
			Assert.Equal(1f, rotate.localScale.x, 2);
		}

		[Fact]
		public void ATapAboveTheWaterStopsAtTheSurfaceAndWellAboveItWhileIdlePlaysTheTrick()
		{
			GameController game = Leave();
			// Rest 0.3 m below the surface, then wait so the tap below starts from rest.
			SwimTo(game, new Vector3(12.5f, Game.WaterSurfaceInMeters - 0.3f, 0));
			Host.Step(120);
			// A target 0.5 m above the water has its y limited to the surface, and the target is
			// read straight after the tap's two frames.
			Tap(ScreenOf(game, new Vector3(13, Game.WaterSurfaceInMeters + 0.5f, 0)));
			Assert.Equal(Game.WaterSurfaceInMeters, game.PlayerController.PositionTarget.y, 3);
			StepUntil(() => game.PlayerController.State == PlayerState.Idle);
			// Once idle, a tap 1.5 m above the surface starts the trick instead of a swim.
			Tap(ScreenOf(game, new Vector3(13, Game.WaterSurfaceInMeters + 1.5f, 0)));
			Assert.Equal(PlayerState.Trick, game.PlayerController.State);
			Assert.Equal("Trick", Shown(game).name);
			StepUntil(() => game.PlayerController.State == PlayerState.Idle);
		}

		[Fact]
		public void TurningThroughTheVerticalWhileSwimmingPlaysTheRoll()
		{
			GameController game = Leave();
			Transform player = game.PlayerController.transform;
			// The first tap, up and to the right, starts a swim so that Move shows.
			Tap(ScreenOf(game, player.position + new Vector3(3, 1.5f, 0)));
			StepUntil(() => Shown(game).name == "Move");
			// The second target lies up and slightly left, so the heading swings through straight
			// up, and Roll must show within 60 frames.
			Tap(ScreenOf(game, player.position + new Vector3(-0.8f, 3, 0)));
			StepUntil(() => Shown(game).name == "Roll", 60);
			StepUntil(() => Shown(game).name == "Move");
		}

		[Fact]
		public void TheCameraStopsWhereTheViewWouldLeaveTheWorldBottom()
		{
			GameController game = Leave();
			// The creature descends in three swims to y = 0.3, and 200 frames let the camera
			// settle.
			SwimTo(game, new Vector3(12.5f, 3, 0));
			SwimTo(game, new Vector3(12.5f, 1, 0));
			SwimTo(game, new Vector3(12.5f, 0.3f, 0));
			Host.Step(200);
			// The expected camera y is 7.5 · tan(FieldOfView / 2), half the height the view spans
			// at 7.5 m, so the lower edge of that span rests at y = 0.
			float halfHeight = 7.5f * Mathf.Tan(Game.FieldOfView * 0.5f * Mathf.Deg2Rad);
			Assert.Equal(halfHeight, game.CameraController.transform.position.y, 2);
		}

		[Fact]
		public void ACameraSnapAcrossTheSeamTakesTheNearerCopy()
		{
			GameObject far = null;
			// A one-element trap at x = 55, near the right end of the world.
			GameController game = OceanScene.Load(root => far = AddTrap(root, "Far", 55, typeof(TrapController), typeof(FixedFlow), 1));
			Host.Step(2);
			bool done = false;
			// Snap moves the camera to the trap's CameraBlocking and runs the callback when it
			// finishes, and StepUntil waits for that callback.
			game.CameraController.Snap(far.GetComponentInChildren<FlowElement>().CameraBlocking, () => done = true);
			StepUntil(() => done);
			// Within the tween's last frame of the copy 6.44 m left of the world, not 44.5 m right.
			Assert.InRange(game.CameraController.transform.position.x, 55 - Game.WidthInMeters - 0.02f, 55 - Game.WidthInMeters + 0.02f);
		}

		[Fact]
		public void AWrapKeepsItsCopyOffsetAndShowsAtTheCopyNearestTheCamera()
		{
			Wrap rock = null;
			WrapSpawner spawner = null;
			GameController game = OceanScene.Load(root =>
			{
				// A rock at x = 60 under Environment, from where it displays at 60 −
				// WidthInMeters.
				rock = OceanScene.Node("Rock", root.Find("Environment"), new Vector3(60, 2, 0)).AddComponent<Wrap>();
				spawner = root.gameObject.AddComponent<WrapSpawner>();
			});
			Host.Step(70);
			Assert.Equal(60 - Game.WidthInMeters, rock.DisplayPosition.x, 3);
			// An item that registered before the WrapController woke is wrapped too.
			Assert.Equal(62 - Game.WidthInMeters, spawner.Spawned.DisplayPosition.x, 3);
			// Moving Position by 1 m moves the transform by the same 1 m, so the copy offset of
			// −WidthInMeters is kept.
			rock.Position += new Vector3(1, 0, 0);
			Assert.Equal(61 - Game.WidthInMeters, rock.transform.position.x, 3);
			// A cloud drifting past the world's edge starts again at its beginning.
			Wrap cloud = game.transform.Find("Environment/Clouds/Cloud").GetComponent<Wrap>();
			// Placed exactly at the world width, the cloud must read 0.005 for both Position and
			// DisplayPosition after one frame, back at the world's start rather than kept as a
			// shifted copy.
			cloud.Position = new Vector3(Game.WidthInMeters, 12, 5);
			Host.Step();
			Assert.Equal(0.005f, cloud.Position.x, 3);
			Assert.Equal(0.005f, cloud.DisplayPosition.x, 3);
		}

		[Fact]
		public void ATapTheHouseTakesNeverReachesTheCreatureAndOnceItDeclinesTheTapSwims()
		{
			// Loaded without Leave, so the creature is still inside the house.
			GameController game = OceanScene.Load();
			Host.Step(120);
			// While the house holds the creature, this tap leaves it Trapped.
			Tap(new Vector2(900, 200));
			Assert.Equal(PlayerState.Trapped, game.PlayerController.State);
			StepUntil(() => House(game).State == TrapState.Idle);
			// The same screen point, tapped once the house is idle, starts a swim.
			Tap(new Vector2(900, 200));
			Assert.Equal(PlayerState.Move, game.PlayerController.State);
		}

		[Fact]
		public void UnloadingFreesTheFramesOnlyOnALowMemoryDevice()
		{
			// Runs once with no memory variable and once with 512.
			foreach (string memory in new[] { null, "512" })
			{
				Environment.SetEnvironmentVariable("SYSTEM_MEMORY_MB", memory);
				try
				{
					GameController game = Leave();
					MeshAnimator hit = House(game).Flow.Elements[0].HitAnimator;
					Mesh frame = hit.Animation.Frames[0];
					Mesh[] move = game.PlayerController.transform.Find("Rotate/Flip/Move").GetComponent<MeshAnimator>().Animation.Frames;
					// Two swims take the house out of view so its elements unload.
					SwimTo(game, new Vector3(15.5f, 5, 0));
					SwimTo(game, new Vector3(18.5f, 5, 0));
					Host.Step(10);
					Assert.False(hit.IsLoaded);
					// The mesh converts to bool, so with no variable the first hit frame must
					// still exist, and with 512 it must be destroyed.
					Assert.Equal(memory == null, frame);
					// What the scene still holds survives: the creature's frames, and the house's
					// elements load again and trap it once it is back in view.
					Assert.All(move, mesh => Assert.True(mesh));
					SwimTo(game, new Vector3(13.5f, 5, 0));
					// Returning to x = 13.5 brings the house back into view, and TapInto requires
					// its next element to load again and trap the creature.
					TapInto(game, House(game));
				}
				finally
				{
					// Cleared so later tests do not see a low-memory device.
					Environment.SetEnvironmentVariable("SYSTEM_MEMORY_MB", null);
				}
			}
		}
	}

	/// <summary>
	/// Adds a Wrap under the scene root from its Awake, which runs before the WrapController's.
	/// </summary>
	public class WrapSpawner : MonoBehaviour
	{
		public Wrap Spawned;

		void Awake()
		{
			// The shell is parented to the root rather than Environment, and lies at x = 62, which
			// is why it is expected at 62 − WidthInMeters.
			Spawned = OceanScene.Node("Shell", transform, new Vector3(62, 2, 0)).AddComponent<Wrap>();
		}
	}
}
