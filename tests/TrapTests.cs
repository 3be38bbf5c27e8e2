/*
 * Tests of trap and sensor controllers, their flows and conditions, and the ActionSnap join, each
 * on a scene loaded with extra actions through OceanScene.Load or Leave. Several tests call
 * controller methods such as Flow.Advance, Trap, Done and Snap directly instead of tapping, then
 * step frames and assert on TrapState and PlayerState. TrapRecorder and SensorRecorder are
 * conditions that add their Priority to a shared list and return their Acts value. That lets the
 * first test see the order in which a controller runs its conditions and where it stops.
 */
using System;
using System.Collections.Generic;
using App.Game;
using App.Game.Actions;
using App.Game.Actions.Sensors;
using App.Game.Actions.Traps;
using App.Game.Actions.Traps.Conditions;
using App.Game.Flows;
using App.Game.Players;
using Example;
using UnityEngine;
using Xunit;
using static Ocean.Tests.Scene;

namespace Ocean.Tests
{
	public class TrapTests
	{
		[Fact]
		public void TrapAndSensorConditionsRunHighestPriorityFirstAndStopAtTheFirstThatActs()
		{
			GameObject shell = null, gull = null;
			GameController game = OceanScene.Load(root =>
			{
				shell = AddTrap(root, "Shell", 20, typeof(TrapController), typeof(FixedFlow), 1);
				gull = OceanScene.AddAction(root.Find("Actions"), "Gull", new Vector3(25, 5, 0), typeof(SensorController), typeof(FixedFlow), 1);
				foreach (GameObject action in new[] { shell, gull })
				{
					Transform flow = action.transform.Find("Flow");
					// Recorders are added in the order 1, 5, 3, so any descending order in the log
					// comes from the controller, not from insertion.
					foreach (int priority in new[] { 1, 5, 3 })
					{
						Component recorder = flow.gameObject.AddComponent(action == shell ? typeof(TrapRecorder) : typeof(SensorRecorder));
						((IRecorder)recorder).Priority = priority;
					}
				}
			});
			Host.Step(2);
			var trap = shell.GetComponent<TrapController>();
			var sensor = gull.GetComponent<SensorController>();
			// Advance followed by Done puts both actions where their conditions are checked each
			// frame.
			trap.Flow.Advance();
			trap.Done();
			sensor.Flow.Advance();
			sensor.Done();
			var log = new List<int>();
			// The log is attached only now, so the setup frames record nothing.
			Array.ForEach(shell.GetComponentsInChildren<IRecorder>(), r => r.Log = log);
			Array.ForEach(gull.GetComponentsInChildren<IRecorder>(), r => r.Log = log);
			Host.Step();
			// In one frame the trap's conditions run before the sensor's, each set from priority 5
			// down to 1.
			Assert.Equal(new[] { 5, 3, 1, 5, 3, 1 }, log);
			// Index 2 is the third recorder added, priority 3, and once it acts, priority 1 no
			// longer runs, so each set logs only 5 and 3.
			shell.GetComponentsInChildren<IRecorder>()[2].Acts = true;
			gull.GetComponentsInChildren<IRecorder>()[2].Acts = true;
			log.Clear();
			Host.Step();
			Assert.Equal(new[] { 5, 3, 5, 3 }, log);
		}

		[Fact]
		public void SnapTrapAndDoneRefuseATrapWithNoCurrentElement()
		{
			GameObject shell = null;
			OceanScene.Load(root => shell = AddTrap(root, "Shell", 20, typeof(TrapController), typeof(FixedFlow), 1));
			Host.Step(2);
			var trap = shell.GetComponent<TrapController>();
			// Two frames after load nothing has been advanced, so there is no current element, and
			// Snap, Trap and Done must each throw InvalidOperationException.
			Assert.Null(trap.Flow.Current);
			Assert.Throws<InvalidOperationException>(() => trap.Snap());
			Assert.Throws<InvalidOperationException>(() => trap.Trap());
			Assert.Throws<InvalidOperationException>(() => trap.Done());
		}

		[Fact]
		public void ActionSnapRunsItsHandlerOnceBothHaveFinished()
		{
			// Host.Reset gives an empty world, since this test builds its own object.
			Host.Reset();
			var snap = new GameObject("Snap").AddComponent<ActionSnap>();
			int calls = 0;
			snap.Reset(() => calls++);
			// Player completion alone must not run the handler.
			snap.PlayerComplete();
			Assert.Equal(0, calls);
			// After both sides complete, repeated completions leave the count at one.
			snap.CameraComplete();
			snap.CameraComplete();
			snap.PlayerComplete();
			Assert.Equal(1, calls);
			// Reset installs a new handler without calling it.
			snap.Reset(() => calls++);
			Assert.Equal(1, calls);
		}

		[Fact]
		public void EveryElementReleasesOnItsExitFrameOrWithoutOneOnCompletion()
		{
			GameObject shell = null;
			GameController game = OceanScene.Load(root => shell = AddTrap(root, "Shell", 20, typeof(TrapController), typeof(FixedFlow), 2, typeof(ReleaseOnEveryElementCondition)));
			// Only the second element gets an exit frame, 4, and the first has none.
			Find<PlayerBlocking>(shell, "Flow/Element2/Blocking").ExitFrame = 4;
			Host.Step(2);
			var trap = shell.GetComponent<TrapController>();
			trap.Flow.Advance();
			// The first element, without an exit frame, goes straight to Done on completion, and
			// the creature is already idle.
			trap.Trap();
			StepUntil(() => trap.State != TrapState.Trapped);
			Assert.Equal(TrapState.Done, trap.State);
			Assert.Equal(PlayerState.Idle, game.PlayerController.State);
			trap.Flow.Advance();
			// The second element is Released on its hit animator's frame 4 and reaches Done later.
			trap.Trap();
			StepUntil(() => trap.State != TrapState.Trapped);
			Assert.Equal(TrapState.Released, trap.State);
			Assert.Equal(4, trap.Flow.Current.HitAnimator.CurrentFrame);
			StepUntil(() => trap.State == TrapState.Done);
		}

		[Fact]
		public void OnlyTheLastElementReleasesWhenReleasingOnTheLast()
		{
			GameObject shell = null;
			GameController game = OceanScene.Load(root => shell = AddTrap(root, "Shell", 20, typeof(TrapController), typeof(FixedFlow), 2, typeof(ReleaseOnLastElementCondition)));
			Host.Step(2);
			var trap = shell.GetComponent<TrapController>();
			trap.Flow.Advance();
			// Releasing on the last element keeps the creature trapped after the first element is
			// done.
			trap.Trap();
			StepUntil(() => trap.State == TrapState.Done);
			Assert.Equal(PlayerState.Trapped, game.PlayerController.State);
			trap.Flow.Advance();
			// Only the last element's completion frees the creature.
			trap.Trap();
			StepUntil(() => trap.State == TrapState.Done);
			Assert.Equal(PlayerState.Idle, game.PlayerController.State);
		}

		[Fact]
		public void SnappingToAnyElementTakesTheTouchedOneOutOfOrder()
		{
			GameObject reef = null;
			GameController game = Leave(root =>
			{
				reef = AddTrap(root, "Reef", 14.5f, typeof(TrapController), typeof(ConcurrentFlow), 2, typeof(SnapToAnyElementCondition));
				// The second element is moved 2 m down, so its tap point is separate from the
				// first element's.
				reef.transform.Find("Flow/Element2").localPosition = new Vector3(0, -2, 0);
			});
			var trap = reef.GetComponent<TrapController>();
			StepUntil(() => trap.Flow.Elements[1].IsLoaded);
			// A concurrent flow has no next element to claim the tap, so the creature swims in.
			Tap(ScreenOf(game, trap.Flow.Elements[1].transform.position));
			StepUntil(() => trap.State == TrapState.Snap);
			// The touched second element becomes current even though the first was never taken.
			Assert.Same(trap.Flow.Elements[1], trap.Flow.Current);
		}

		[Fact]
		public void DoneWaitsForTheCurrentElementToLeaveTheView()
		{
			GameObject near = null, far = null;
			OceanScene.Load(root =>
			{
				// At x = 11 the near trap is in view, and at x = 40 the far one is not.
				near = AddTrap(root, "Near", 11, typeof(TrapController), typeof(FixedFlow), 1, typeof(IdleWhenCurrentElementNotVisibleCondition));
				far = AddTrap(root, "Far", 40, typeof(TrapController), typeof(FixedFlow), 1, typeof(IdleWhenCurrentElementNotVisibleCondition));
			});
			Host.Step(2);
			foreach (GameObject action in new[] { near, far })
			{
				action.GetComponent<TrapController>().Flow.Advance();
				action.GetComponent<TrapController>().Done();
			}
			// After one frame only the far trap, whose element is out of view, has moved from Done
			// to Idle.
			Host.Step();
			Assert.Equal(TrapState.Done, near.GetComponent<TrapController>().State);
			Assert.Equal(TrapState.Idle, far.GetComponent<TrapController>().State);
		}

		[Fact]
		public void DoneWaitsForTheCreatureToSwimTheThresholdAwayFromTheElement()
		{
			GameObject shell = null;
			GameController game = Leave(root =>
			{
				shell = AddTrap(root, "Shell", 14, typeof(TrapController), typeof(FixedFlow), 1, typeof(IdleWhenCurrentElementThresholdDistanceAwayFromPlayerCondition));
				// A sphere collider under the element's Hit gives the distance check a shape to
				// measure from.
				OceanScene.Node("Sphere", shell.transform.Find("Flow/Element1/Hit"), Vector3.zero).AddComponent<SphereCollider>();
				shell.GetComponentInChildren<IdleWhenCurrentElementThresholdDistanceAwayFromPlayerCondition>(true).ThresholdDistance = 3;
			});
			var trap = shell.GetComponent<TrapController>();
			trap.Flow.Advance();
			trap.Done();
			Host.Step(10);
			Assert.Equal(TrapState.Done, trap.State);
			// At x = 10.5 the creature is 3.5 m from the trap at 14, beyond the threshold of 3, so
			// the trap becomes Idle.
			SwimTo(game, new Vector3(10.5f, 5, 0));
			Assert.Equal(TrapState.Idle, trap.State);
		}

		[Fact]
		public void DoneOnTheLastElementWaitsWhileTheCreatureIsInItsTrigger()
		{
			GameObject shell = null;
			GameController game = Leave(root => shell = AddTrap(root, "Shell", 14, typeof(TrapController), typeof(FixedFlow), 1, typeof(IdleWhenLastElementNotTriggeredCondition)));
			var trap = shell.GetComponent<TrapController>();
			// Beside the trigger, so the tap reaches the creature, whose body then overlaps it.
			SwimTo(game, new Vector3(13.2f, 5, 0));
			trap.Flow.Advance();
			trap.Done();
			Host.Step(10);
			Assert.Equal(TrapState.Done, trap.State);
			// At x = 11.5 the creature is clear of the trigger, so Done turns to Idle.
			SwimTo(game, new Vector3(11.5f, 5, 0));
			Assert.Equal(TrapState.Idle, trap.State);
		}
	}

	/// <summary>
	/// The interface exposes setters only, so the test can configure both recorder types the same
	/// way. Priority is supplied by each base condition class.
	/// </summary>
	interface IRecorder
	{
		int Priority { set; }
		bool Acts { set; }
		List<int> Log { set; }
	}

	public class TrapRecorder : ContinueCondition, IRecorder
	{
		public bool Acts { get; set; }
		public List<int> Log { get; set; }

		public override bool Apply(TrapController trap)
		{
			// Log stays null until the test assigns it, so frames before that record nothing.
			// Returning Acts as true ends the run of lower-priority conditions.
			Log?.Add(Priority);
			return Acts;
		}
	}

	public class SensorRecorder : App.Game.Actions.Sensors.Conditions.ContinueCondition, IRecorder
	{
		public bool Acts { get; set; }
		public List<int> Log { get; set; }

		public override bool Apply(SensorController sensor)
		{
			// Same as the trap recorder, but for sensor conditions.
			Log?.Add(Priority);
			return Acts;
		}
	}
}
