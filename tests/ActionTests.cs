/*
 * Builds small ocean scenes with OceanScene.Load or Leave, adding actions and traps with a chosen
 * controller, flow type, element count and condition types. It then drives them frame by frame
 * with Host.Step and StepUntil, and checks states, animator frames, particle systems, renderers
 * and material colours. The objects are captured inside the setup callback, so the tests use those
 * references only after the load returns. Most tests step two frames and then call Flow.Advance
 * before Trap or Hit, so that Flow.Current is the element whose animators the assertions read.
 */
using App.Game;
using App.Game.Actions;
using App.Game.Actions.Concrete.Lighthouse;
using App.Game.Actions.Concrete.Octopus;
using App.Game.Actions.Concrete.Party;
using App.Game.Actions.Concrete.RainbowFarts;
using App.Game.Actions.Concrete.Seagull;
using App.Game.Actions.Concrete.Seahorse;
using App.Game.Actions.Concrete.Submarine;
using App.Game.Actions.Concrete.Treasure;
using App.Game.Actions.Concrete.Turtle;
using App.Game.Actions.Concrete.Whale;
using App.Game.Actions.Hints;
using App.Game.Actions.Portals;
using App.Game.Actions.Sensors;
using App.Game.Actions.Traps;
using App.Game.Actions.Traps.Conditions;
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
	/// Sensors, the concrete actions' reactions and hints, in the scene.
	/// </summary>
	public class ActionTests
	{
		/// <summary>
		/// Parent for actions added inside a Load callback, found by its direct child name under
		/// the root handed to that callback.
		/// </summary>
		static Transform Actions(Transform root)
		{
			return root.Find("Actions");
		}

		/// <summary>
		/// Creates a child with this name under the parent at Vector3.zero, so the components added
		/// to it are reached by the owner's GetComponent(s)InChildren calls.
		/// </summary>
		static GameObject Child(GameObject parent, string name)
		{
			return OceanScene.Node(name, parent.transform, Vector3.zero);
		}

		[Fact]
		public void TheSeagullHidesWhileTheSubmarineHasTheCreatureAndAppearsAgainAfter()
		{
			// Both are set inside the Load callback, so they are non-null only once Load has
			// returned.
			GameObject gull = null, sub = null;
			OceanScene.Load(root =>
			{
				gull = OceanScene.AddAction(Actions(root), "Seagull", new Vector3(20, 9, 0), typeof(SeagullController), typeof(FixedFlow), 2);
				sub = AddTrap(root, "Submarine", 25, typeof(SubmarineController), typeof(FixedFlow), 1);
			});
			var seagull = gull.GetComponent<SeagullController>();
			var submarine = sub.GetComponent<SubmarineController>();
			// Links the submarine to this seagull after loading; the hide and appear checks below
			// depend on this link.
			submarine.SeagullController = seagull;
			Host.Step(2);
			// A fixed flow has no current element until the first Advance (see FlowTests), so
			// Advance comes before Trap.
			submarine.Flow.Advance();
			submarine.Trap();
			Assert.Equal(SensorState.Hidden, seagull.State);
			// Hidden means that no MeshRenderer anywhere under the seagull is still enabled.
			Assert.DoesNotContain(gull.GetComponentsInChildren<MeshRenderer>(), r => r.enabled);
			// Done switches the seagull to Appear with its appear animator already playing, with
			// no frame stepped in between.
			submarine.Done();
			Assert.Equal(SensorState.Appear, seagull.State);
			Assert.True(seagull.AppearAnimator.IsPlaying);
			// StepUntil steps frames until the condition holds, so the test ends once the appear
			// has brought the seagull back to Idle.
			StepUntil(() => seagull.State == SensorState.Idle);
		}

		[Fact]
		public void AfterItsSecondHitAFlyingSeagullLeavesAndTheSeagullTurnsOnceOutOfView()
		{
			GameObject gull = null;
			GameController game = Leave(root =>
			{
				gull = OceanScene.AddAction(Actions(root), "Seagull", new Vector3(14.5f, 5, 0), typeof(SeagullController), typeof(FixedFlow), 2,
					typeof(ActionLoader), typeof(HitArmElementCondition), typeof(SeagullContinueCondition));
				// With ShouldChangeDirection set, the facing is expected to go from 0 to 180 and
				// back to 0 over the two rounds below.
				gull.GetComponent<SeagullController>().ShouldChangeDirection = true;
				// Moves the second element two units below the seagull, so the two elements sit
				// apart; each tap aims at Flow.Next's own position.
				gull.transform.Find("Flow/Element2").localPosition = new Vector3(0, -2, 0);
				// Sixty frames is more than 48, so the second hit still has frames left after the
				// flying copy takes over.
				Find<MeshAnimator>(gull, "Flow/Element2/Hit").Animation.FrameCount = 60;
				// Runs after the edits above, so the moved element and the longer hit animation
				// are already in place when the seagull is baked.
				OceanScene.Bake(gull);
			});
			var seagull = gull.GetComponent<SeagullController>();
			MeshAnimator hit = Find<MeshAnimator>(gull, "Flow/Element2/Hit");
			// Each pass is one round of two hits: after the first hit the seagull faces 0 in round
			// one and 180 in round two.
			foreach (float facing in new[] { 0f, 180f })
			{
				Tap(ScreenOf(game, seagull.Flow.Next.transform.position));
				Assert.Equal(SensorState.Hit, seagull.State);
				StepUntil(() => seagull.State == SensorState.Idle);
				// Compared to two decimal places, since the angle is a float read back from Euler
				// angles.
				Assert.Equal(facing, gull.transform.localEulerAngles.y, 2);
				// Every round's second hit plays from its first frame to frame 48, where the
				// flying copy takes over.
				Tap(ScreenOf(game, seagull.Flow.Next.transform.position));
				Assert.Equal(SensorState.Hit, seagull.State);
				Assert.Equal(0, hit.CurrentFrame);
				StepUntil(() => seagull.State == SensorState.Done);
				// Looked up while the flying copy is still under the element; one frame later it
				// must be parented to the game's transform.
				Transform flying = gull.transform.Find("Flow/Element2/FlyingSeagull");
				Host.Step();
				Assert.Same(game.transform, flying.parent);
				// Waits until the flying copy's transform compares equal to null, that is until it
				// has been destroyed.
				StepUntil(() => flying == null);
				// Both swims take the creature left, away from the seagull at x 14.5; the seagull
				// then has to get back to Idle before the next round can tap it.
				SwimTo(game, new Vector3(12.5f, 2.5f, 0));
				SwimTo(game, new Vector3(9.5f, 2.5f, 0));
				StepUntil(() => seagull.State == SensorState.Idle);
			}
			// After two rounds the direction has changed twice, so the seagull faces 0 again.
			Assert.Equal(0f, gull.transform.localEulerAngles.y, 2);
		}

		[Fact]
		public void TheSeahorseSparklesFromFrame3AndABobCalmsWhileItsActionIsBusy()
		{
			GameObject horse = null, buoy = null;
			OceanScene.Load(root =>
			{
				horse = OceanScene.AddAction(Actions(root), "Seahorse", new Vector3(20, 5, 0), typeof(SeahorseController), typeof(FixedFlow), 1);
				Child(horse, "Sparkles").AddComponent<ParticleSystem>();
				buoy = AddTrap(root, "Buoy", 25, typeof(TrapController), typeof(FixedFlow), 1);
				buoy.AddComponent<Wrap>();
				buoy.AddComponent<ActionBob>().Reset();
			});
			Host.Step(2);
			var sensor = horse.GetComponent<SeahorseController>();
			var sparkles = horse.GetComponentInChildren<ParticleSystem>();
			sensor.Flow.Advance();
			sensor.Hit();
			// Sparkles must still be off at hit frame 2 and on at frame 3, which pins their start
			// to frame 3 exactly.
			StepUntil(() => sensor.Flow.Current.HitAnimator.CurrentFrame == 2);
			Assert.False(sparkles.isPlaying);
			StepUntil(() => sensor.Flow.Current.HitAnimator.CurrentFrame == 3);
			Assert.True(sparkles.isPlaying);

			// Tracks the largest distance from y 5 over 300 frames; going past 0.05 shows that the
			// buoy bobs while its trap is idle.
			float swing = 0;
			for (int i = 0; i < 300; i++)
			{
				Host.Step();
				swing = Mathf.Max(swing, Mathf.Abs(buoy.transform.position.y - 5));
			}
			Assert.True(swing > 0.05f);
			var trap = buoy.GetComponent<TrapController>();
			trap.Flow.Advance();
			// Once the buoy is trapped, sixty frames are enough for the bob to settle back to y 5,
			// checked to two decimals.
			trap.Trap();
			Host.Step(60);
			Assert.Equal(5f, buoy.transform.position.y, 2);
		}

		[Fact]
		public void PartyConfettiBurstsAtFrame56AndTheWhaleSpoutsAtFrame42()
		{
			GameObject party = null, whale = null;
			OceanScene.Load(root =>
			{
				party = AddTrap(root, "Party", 20, typeof(PartyController), typeof(FixedFlow), 1);
				Child(party, "Confetti").AddComponent<ParticleSystem>();
				Child(party, "Confetti1").AddComponent<ParticleSystem>();
				// Given 60 frames so that the hit animation can reach frame 56.
				Find<MeshAnimator>(party, "Flow/Element1/Hit").Animation.FrameCount = 60;
				whale = AddTrap(root, "Whale", 30, typeof(WhaleController), typeof(FixedFlow), 2);
				Child(whale, "Blow").AddComponent<ParticleSystem>();
				Find<MeshAnimator>(whale, "Flow/Element2/Hit").Animation.FrameCount = 60;
			});
			Host.Step(2);
			var partyTrap = party.GetComponent<PartyController>();
			partyTrap.Flow.Advance();
			partyTrap.Trap();
			// No confetti system plays at hit frame 55; three more frames take the animation past
			// 56, and then both systems must be playing.
			StepUntil(() => partyTrap.Flow.Current.HitAnimator.CurrentFrame == 55);
			Assert.DoesNotContain(party.GetComponentsInChildren<ParticleSystem>(), p => p.isPlaying);
			Host.Step(3);
			Assert.All(party.GetComponentsInChildren<ParticleSystem>(), p => Assert.True(p.isPlaying));

			var whaleTrap = whale.GetComponent<WhaleController>();
			// Two advances make Element2 current, the element whose hit animator was given 60
			// frames in the setup.
			whaleTrap.Flow.Advance();
			whaleTrap.Flow.Advance();
			whaleTrap.Trap();
			StepUntil(() => whaleTrap.Flow.Current.HitAnimator.CurrentFrame == 42);
			Assert.True(whale.GetComponentInChildren<ParticleSystem>().isPlaying);
		}

		[Fact]
		public void TheRainbowActionLeavesTheCreatureBlowingRainbowBubbles()
		{
			GameObject rainbow = null;
			GameController game = OceanScene.Load(root => rainbow = AddTrap(root, "Rainbow", 20, typeof(RainbowFartsController), typeof(FixedFlow), 1, typeof(ReleaseOnEveryElementCondition)));
			Host.Step(2);
			var trap = rainbow.GetComponent<RainbowFartsController>();
			trap.Flow.Advance();
			trap.Trap();
			StepUntil(() => trap.State == TrapState.Done);
			Assert.Equal(PlayerBubbleMode.Rainbow, game.PlayerController.BubbleMode);
			ParticleSystem bubbles = game.PlayerController.GetComponentInChildren<ParticleSystem>();
			// The rainbow colour changes from frame to frame, so one step must change the red part
			// of the start colour.
			Color first = bubbles.startColor;
			Host.Step();
			Assert.NotEqual(first.r, bubbles.startColor.r);
		}

		[Fact]
		public void TheTreasureCaveFadesWithItsTrapAndTheTurtleIslandFollowsItsHit()
		{
			GameObject cave = null, turtle = null;
			OceanScene.Load(root =>
			{
				cave = AddTrap(root, "Cave", 20, typeof(TrapController), typeof(FixedFlow), 1);
				OceanScene.Show(Child(cave, "Inside"), new Vector2(1, 1)).AddComponent<TreasureCaveController>();
				turtle = AddTrap(root, "Turtle", 30, typeof(TrapController), typeof(FixedFlow), 2);
				OceanScene.Show(Child(turtle, "Island"), new Vector2(1, 1)).AddComponent<TurtleIslandController>();
			});
			Host.Step(2);
			var caveTrap = cave.GetComponent<TrapController>();
			MeshRenderer inside = cave.GetComponentInChildren<TreasureCaveController>().GetComponent<MeshRenderer>();
			caveTrap.Flow.Advance();
			caveTrap.Trap();
			// Sixty-two frames after Trap the inside is fully shown.
			Host.Step(62);
			Assert.True(inside.enabled);
			// Reading material returns the renderer's single copy, made on first use, and GetColor
			// gives alpha 0 when _Color was never set, so an alpha of 1 means the fade wrote it.
			Assert.Equal(1f, inside.material.GetColor("_Color").a);
			// Ten frames into Idle the fade is only partway, so alpha sits strictly between its
			// ends; the renderer is turned off once the fade finishes.
			caveTrap.Idle();
			Host.Step(10);
			Assert.InRange(inside.material.GetColor("_Color").a, 0.1f, 0.9f);
			StepUntil(() => !inside.enabled);

			var turtleTrap = turtle.GetComponent<TrapController>();
			MeshRenderer island = turtle.GetComponentInChildren<TurtleIslandController>().GetComponent<MeshRenderer>();
			// While its trap has not been trapped, the island stays hidden.
			Host.Step();
			Assert.False(island.enabled);
			// Trapping on the second element turns the island on within one frame.
			turtleTrap.Flow.Advance();
			turtleTrap.Flow.Advance();
			turtleTrap.Trap();
			Host.Step();
			Assert.True(island.enabled);
		}

		[Fact]
		public void TheLighthouseBeamTurnsOffAtFrame36AndIdleShowsTheLastDoneAnimation()
		{
			GameObject lighthouse = null;
			OceanScene.Load(root =>
			{
				lighthouse = AddTrap(root, "Lighthouse", 20, typeof(LighthouseController), typeof(FixedFlow), 2);
				Child(lighthouse, "Beam").AddComponent<BeamController>();
				// Forty frames leave room past frame 36.
				Find<MeshAnimator>(lighthouse, "Flow/Element2/Hit").Animation.FrameCount = 40;
			});
			Host.Step(2);
			var trap = lighthouse.GetComponent<LighthouseController>();
			var beam = lighthouse.GetComponentInChildren<BeamController>();
			// Turned on first, so the test can see the hit turn it off.
			beam.TurnOn();
			trap.Flow.Advance();
			trap.Flow.Advance();
			trap.Trap();
			// Still on at hit frame 35 and off three frames later, which puts the switch at frame
			// 36.
			StepUntil(() => trap.Flow.Current.HitAnimator.CurrentFrame == 35);
			Assert.True(beam.m_State);
			Host.Step(3);
			Assert.False(beam.m_State);
			// Idle must reuse the same done animation object for the idle animator, not a copy of
			// it.
			MeshAnimation done = trap.Flow.Current.DoneAnimator.Animation;
			trap.Idle();
			Assert.Same(done, trap.IdleAnimator.Animation);
		}

		[Fact]
		public void AConcurrentHintShowsEachShapeByItsOwnElementAndAPortalHintByItsDisappearFlow()
		{
			GameObject reef = null, portal = null;
			GameController game = Leave(root =>
			{
				// A concurrent flow with two elements; each of the two hint shapes below is tied
				// to one of them.
				reef = AddTrap(root, "Reef", 13.5f, typeof(TrapController), typeof(ConcurrentFlow), 2);
				GameObject hint = Child(reef, "Hint");
				hint.AddComponent<Hint>();
				for (int i = 1; i <= 2; i++)
				{
					HintShape shape = OceanScene.Show(Child(hint, "Shape" + i), new Vector2(1, 1)).AddComponent<HintShape>();
					shape.Element = reef.transform.Find("Flow/Element" + i).GetComponent<FlowElement>();
				}
				portal = OceanScene.AddAction(Actions(root), "Portal", new Vector3(12.5f, 3.8f, 0), typeof(PortalController), typeof(FixedFlow), 1);
				// Renamed before Bake; the last assertion shows that the controller's
				// DisappearFlow is this flow.
				portal.transform.Find("Flow").name = "DisappearFlow";
				OceanScene.Bake(portal);
				// Unlike the reef's shapes, this one is given no Element here; the last assertion
				// expects it to be taken from the portal's DisappearFlow.
				OceanScene.Show(Child(Child(portal, "Hint"), "Shape"), new Vector2(1, 1)).AddComponent<HintShape>();
				portal.transform.Find("Hint").gameObject.AddComponent<Hint>();
			});
			HintShape[] shapes = reef.GetComponentsInChildren<HintShape>();
			HintShape portalShape = portal.GetComponentInChildren<HintShape>();
			// Waits until the first reef shape and the portal shape are both shown, while the
			// second reef shape stays hidden.
			StepUntil(() => shapes[0].State == HintState.Show && portalShape.State == HintState.Show);
			Assert.Equal(HintState.Hide, shapes[1].State);
			Assert.Same(portal.GetComponent<PortalController>().DisappearFlow.Next, portalShape.Element);
		}
	}
}
