using System;
using App.Game;
using App.Game.Actions.Traps;
using CalterelEngine;
using Example;
using UnityEngine;
using Xunit;

// The engine stand-in is one world, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ocean.Tests
{
	/// <summary>
	/// Drives the example's scene as a player's finger would.
	/// </summary>
	static class Scene
	{
		public static readonly Vector2 Centre = new Vector2(640, 360);

		public static TrapController House(GameController game)
		{
			return game.transform.Find("Actions/House").GetComponent<TrapController>();
		}

		public static Vector2 ScreenOf(GameController game, Vector3 world)
		{
			return game.CameraController.GetComponent<Camera>().WorldToScreenPoint(world);
		}

		public static void Tap(Vector2 position)
		{
			Host.SetPointer(true, position);
			Host.Step();
			Host.SetPointer(false, position);
			Host.Step();
		}

		public static void StepUntil(Func<bool> condition, int frames = 900)
		{
			for (int i = 0; i < frames && !condition(); i++)
			{
				Host.Step();
			}
			Assert.True(condition(), "not reached in " + frames + " frames");
		}

		/// <summary>
		/// Starts the scene and taps the creature out of the house once it has loaded.
		/// </summary>
		public static GameController Leave(Action<Transform> addActions = null)
		{
			GameController game = OceanScene.Load(addActions);
			Host.Step(120);
			Tap(Centre);
			StepUntil(() => House(game).State == TrapState.Idle);
			return game;
		}

		/// <summary>
		/// Swims to a world point with one tap and waits until the creature is idle there.
		/// </summary>
		public static void SwimTo(GameController game, Vector3 world)
		{
			Tap(ScreenOf(game, world));
			StepUntil(() => game.PlayerController.State == App.Game.Players.PlayerState.Idle);
		}

		/// <summary>
		/// Adds a trap with a TrapLoader, its conditions on the flow, to the scene's actions.
		/// </summary>
		public static GameObject AddTrap(Transform root, string name, float x, Type controller, Type flow, int elements, params Type[] conditions)
		{
			Type[] parts = new Type[conditions.Length + 1];
			parts[0] = typeof(TrapLoader);
			conditions.CopyTo(parts, 1);
			return OceanScene.AddAction(root.Find("Actions"), name, new Vector3(x, 5, 0), controller, flow, elements, parts);
		}

		/// <summary>
		/// Taps the trap's next element, which snaps the creature into it, and waits until it is
		/// trapped.
		/// </summary>
		public static void TapInto(GameController game, TrapController trap)
		{
			StepUntil(() => trap.Flow.Next != null && trap.Flow.Next.IsLoaded);
			Tap(ScreenOf(game, trap.Flow.Next.transform.position));
			StepUntil(() => trap.State == TrapState.Trapped);
		}

		public static MeshAnimator Shown(GameController game)
		{
			return Array.Find(game.PlayerController.GetComponentsInChildren<MeshAnimator>(), a => a.GetComponent<MeshRenderer>().enabled);
		}

		public static T Find<T>(GameObject action, string path)
		{
			return action.transform.Find(path).GetComponent<T>();
		}
	}
}
