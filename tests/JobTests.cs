/*
 * Runs the whole ocean scene from OceanScene.Load or Leave and checks one behaviour per test by
 * stepping frames and feeding taps, pointer changes and key presses. The tests cover start-up,
 * leaving the house, swimming and the camera, world wrapping, traps and snapping, loading by view,
 * the octopus, the lighthouse, hints, audio, music, the home and back buttons, scenery, water,
 * slow-device settings and returning pooled elements. BackButtonRecorder, Pool and PoolElement at
 * the end are small components that these tests attach to watch a back-button message and a pooled
 * element coming back.
 */
using System;
using System.Runtime.Loader;
using App.Game;
using App.Game.Actions;
using App.Game.Actions.Concrete.Lighthouse;
using App.Game.Actions.Concrete.Octopus;
using App.Game.Actions.Hints;
using App.Game.Actions.Sensors;
using App.Game.Actions.Traps.Conditions;
using App.Game.Audio;
using App.Game.Flows;
using App.Game.Water;
using App.Game.Environment;
using CalterelEngine;
using TalveLio;
using App.Game.Actions.Traps;
using App.Game.Cameras;
using App.Game.Players;
using CalterelApp;
using CalterelTouch;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Ocean.Tests.Scene;

namespace Ocean.Tests
{
	/// <summary>
	/// One test for each thing the scene does, through the example's scene and frames.
	/// </summary>
	public class JobTests
	{
		[Fact]
		public void StartOpensWithTheCreatureTrappedInTheHouseThenShowsHomeAndFadesMusicIn()
		{
			GameController game = OceanScene.Load();
			Host.Step(2);
			TrapController house = House(game);
			Assert.Equal(TrapState.Done, house.State);
			Assert.Equal(PlayerState.Trapped, game.PlayerController.State);
			Assert.Null(Shown(game));
			// The camera starts exactly at the camera blocking out position of the house's current
			// element.
			Assert.Equal(house.Flow.Current.CameraBlocking.OutPosition, game.CameraController.transform.position);
			Assert.Equal(CameraState.Idle, game.CameraController.State);
			// These are the normal-device values; the slow-device test expects an LOD of 0
			// instead.
			Assert.Equal(60, Application.targetFrameRate);
			Assert.Equal(100, Shader.globalMaximumLOD);

			Host.Step(15);
			// A quarter of a second in, the cubic ease is near 4 * 0.25^3, far under a linear
			// 0.25; the camera is deep, so all the gain is below water.
			Assert.InRange(game.MusicController.Below.volume, 0.05f, 0.1f);
			// After 17 frames the home button is still hidden; by frame 62 it is shown, and the
			// music below water has reached full volume.
			Assert.False(game.HomeButton.GetComponent<MeshRenderer>().enabled);
			Host.Step(45);
			Assert.True(game.HomeButton.GetComponent<MeshRenderer>().enabled);
			Assert.Equal(1f, game.MusicController.Below.volume, 3);
		}

		[Fact]
		public void ATapLeavesTheHouseOnTheExitFrameAndTheHouseRewindsToIdle()
		{
			GameController game = OceanScene.Load();
			// 120 frames lets the start-up settle before the tap.
			Host.Step(120);
			TrapController house = House(game);
			// Right after the tap the house is already on Element2 and trapped.
			Tap(Centre);
			Assert.Equal("Element2", house.Flow.Current.name);
			Assert.Equal(TrapState.Trapped, house.State);
			StepUntil(() => house.State != TrapState.Trapped);
			// The house leaves Trapped on hit frame 10, with the creature at the blocking out x to
			// three decimals.
			Assert.Equal(10, house.Flow.Current.HitAnimator.CurrentFrame);
			Assert.Equal(house.Flow.Current.PlayerBlocking.OutPosition.x, game.PlayerController.transform.position.x, 3);
			// Released swimming right: the body is not flipped and the camera follows it.
			Assert.Equal(Vector3.zero, game.PlayerController.transform.Find("Rotate/Flip").localEulerAngles);
			Assert.Equal(CameraState.Player, game.CameraController.State);
			// Done lasts until the continue condition runs later in the same frame.
			StepUntil(() => house.State == TrapState.Idle);
			// As in FlowTests, a rewind at the last element clears Current and makes Element1 next
			// again.
			Assert.Null(house.Flow.Current);
			Assert.Equal("Element1", house.Flow.Next.name);
		}

		[Fact]
		public void ATapSendsTheCreatureThereWithBubblesThroughTheTurnSwimAndSettleAnimators()
		{
			GameController game = Leave();
			PlayerController player = game.PlayerController;
			ParticleSystem bubbles = player.GetComponentInChildren<ParticleSystem>();
			Vector3 target = player.transform.position + new Vector3(2, -1, 0);
			// Holding the pointer for one frame must add between 3 and 6 bubbles to the count
			// taken before.
			int before = bubbles.particleCount;
			Host.SetPointer(true, ScreenOf(game, target));
			Host.Step();
			Assert.InRange(bubbles.particleCount - before, 3, 6);
			Assert.Equal(PlayerState.Move, player.State);
			// The swim shows IdleToSameSide, Move, MoveToIdle and Idle in that order, and each
			// StepUntil waits for the next name.
			Assert.Equal("IdleToSameSide", Shown(game).name);
			Host.SetPointer(false, ScreenOf(game, target));
			StepUntil(() => Shown(game).name == "Move");
			StepUntil(() => Shown(game).name == "MoveToIdle");
			StepUntil(() => Shown(game).name == "Idle");
			Assert.Equal(PlayerState.Idle, player.State);
			// The creature stops within one decimal of the tapped point.
			Assert.Equal(target.x, player.transform.position.x, 1);
			Assert.Equal(target.y, player.transform.position.y, 1);
		}

		[Fact]
		public void TheCameraEasesAfterTheCreature()
		{
			GameController game = Leave();
			Transform camera = game.CameraController.transform;
			Vector3 start = camera.position;
			SwimTo(game, game.PlayerController.transform.position + new Vector3(3, -1.5f, 0));
			Vector3 player = game.PlayerController.transform.position;
			// After 120 frames the camera is within one decimal of where the creature stopped, and
			// it has moved from where it started.
			Host.Step(120);
			Assert.Equal(player.x, camera.position.x, 1);
			Assert.Equal(player.y, camera.position.y, 1);
			Assert.NotEqual(start, camera.position);
		}

		[Fact]
		public void PastTheLeftEdgeTheCameraAndCreatureJumpOneWorldWidthAndWrapsShowNearTheCamera()
		{
			// The house is placed at x -1.5, near the left end of the world.
			GameController game = Leave(root => root.Find("Actions/House").localPosition = new Vector3(-1.5f, 5, 0));
			PlayerController player = game.PlayerController;
			Transform cloud = game.transform.Find("Environment/Clouds/Cloud");
			// A tap at screen x 0 sends the creature left, over the edge.
			Tap(new Vector2(0, 360));
			// Once the creature's x is past half the world width, it has jumped across the world,
			// and the camera must be within 4 of one width.
			StepUntil(() => player.transform.position.x > Game.WidthInMeters * 0.5f);
			Assert.InRange(game.CameraController.transform.position.x, Game.WidthInMeters - 4, Game.WidthInMeters + 4);
			ParticleSystem bubbles = player.GetComponentInChildren<ParticleSystem>();
			var particles = new ParticleSystem.Particle[bubbles.particleCount];
			bubbles.GetParticles(particles);
			Assert.NotEmpty(particles);
			// Every live bubble must be beyond x 30, so none are left behind at the old side of
			// the world.
			Assert.All(particles, p => Assert.True(p.position.x > 30));
			Host.Step(30);
			// Thirty frames later the cloud lies within half a world width of the camera on either
			// side.
			Assert.InRange(cloud.position.x - game.CameraController.transform.position.x, -Game.WidthInMeters * 0.5f, Game.WidthInMeters * 0.5f);
		}

		[Fact]
		public void SwimmingIntoTheNextElementSnapsTrapsReleasesOnTheExitFrameAndReturnsToIdle()
		{
			GameObject shell = null;
			GameController game = Leave(root => shell = AddTrap(root, "Shell", 14.5f, typeof(TrapController), typeof(FixedFlow), 1,
				typeof(SnapToNextElementCondition), typeof(ReleaseOnEveryElementCondition), typeof(IdleWhenLastElementNotTriggeredCondition)));
			TrapController trap = shell.GetComponent<TrapController>();
			// Setting the exit frame to 5 is why the release below is checked at hit frame 5.
			Find<PlayerBlocking>(shell, "Flow/Element1/Blocking").ExitFrame = 5;
			// Waits for the next element to load before the tap, since loading depends on the
			// view.
			StepUntil(() => trap.Flow.Next.IsLoaded);
			// The tap at x 15.8 lies past the shell at x 14.5, so the creature swims into the
			// element; in the next test a tap on the element snaps at once.
			Tap(ScreenOf(game, new Vector3(15.8f, 5, 0)));
			StepUntil(() => trap.State == TrapState.Snap);
			StepUntil(() => trap.State == TrapState.Trapped);
			// While trapped, the creature shows no animation of its own and the camera leaves the
			// player.
			Assert.Null(Shown(game));
			Assert.Equal(CameraState.Other, game.CameraController.State);
			StepUntil(() => trap.State == TrapState.Released);
			Assert.Equal(5, trap.Flow.Current.HitAnimator.CurrentFrame);
			// Released at x 16, checked to three decimals.
			Assert.Equal(16f, game.PlayerController.transform.position.x, 3);
			StepUntil(() => trap.State == TrapState.Idle);
		}

		[Fact]
		public void ATapOnAnElementSnapsIntoItAndATapElsewhereGoesToTheCreature()
		{
			GameObject shell = null;
			GameController game = Leave(root => shell = AddTrap(root, "Shell", 14.5f, typeof(TrapController), typeof(FixedFlow), 1, typeof(SnapToNextElementCondition)));
			TrapController trap = shell.GetComponent<TrapController>();
			StepUntil(() => trap.Flow.Next.IsLoaded);
			// A tap away from the element only moves the creature and leaves the trap idle.
			Tap(ScreenOf(game, new Vector3(12.5f, 3.5f, 0)));
			Assert.Equal(PlayerState.Move, game.PlayerController.State);
			Assert.Equal(TrapState.Idle, trap.State);
			StepUntil(() => game.PlayerController.State == PlayerState.Idle);
			// A tap on the element at x 14.5 sets the trap to Snap and the creature to Snapping in
			// the same call.
			Tap(ScreenOf(game, new Vector3(14.5f, 5, 0)));
			Assert.Equal(TrapState.Snap, trap.State);
			Assert.Equal(PlayerState.Snapping, game.PlayerController.State);
			StepUntil(() => trap.State == TrapState.Trapped);
		}

		[Fact]
		public void AnActionLoadsInViewAndUnloadsToItsPosterOutOfView()
		{
			GameController game = Leave();
			TrapController house = House(game);
			Assert.True(house.IdleAnimator.IsLoaded);
			Assert.True(house.IdleAnimator.GetComponent<MeshRenderer>().enabled);
			// Two swims carry the creature right to x 18.5; after sixty more frames the house is
			// out of view.
			SwimTo(game, new Vector3(15.5f, 5, 0));
			SwimTo(game, new Vector3(18.5f, 5, 0));
			Host.Step(60);
			// Out of view, the idle animator and the first element are unloaded and the poster
			// takes their place.
			Assert.False(house.IdleAnimator.IsLoaded);
			Assert.False(house.Flow.Elements[0].IsLoaded);
			Assert.True(house.transform.Find("Flow/Poster").GetComponent<MeshRenderer>().enabled);
			// Back near the house, the animator loads again and the poster is hidden.
			SwimTo(game, new Vector3(12.5f, 5, 0));
			StepUntil(() => house.IdleAnimator.IsLoaded && house.IdleAnimator.GetComponent<MeshRenderer>().enabled);
			Assert.False(house.transform.Find("Flow/Poster").GetComponent<MeshRenderer>().enabled);
		}

		[Fact]
		public void ATappedOctopusArmSnapsTheCreatureToTheIceCreamChompsAndPlaysItsHit()
		{
			GameObject body = null, arm = null;
			GameController game = Leave(root =>
			{
				// The body and the arm share one octopus node at x 14.5; the arm sits 1.5 below
				// it.
				Transform octopus = OceanScene.Node("Octopus", root.Find("Actions"), new Vector3(14.5f, 5, 0)).transform;
				body = OceanScene.AddAction(octopus, "Body", Vector3.zero, typeof(BodyController), typeof(FixedFlow), 1, typeof(SnapToNextElementCondition), typeof(ReleaseOnEveryElementCondition));
				arm = OceanScene.AddAction(octopus, "Arm", new Vector3(0, -1.5f, 0), typeof(ArmController), typeof(FixedFlow), 1, typeof(HitArmElementCondition));
				// The ice cream is a sphere of radius 0.2, half a unit right of the arm, which the
				// creature chomps towards.
				OceanScene.Node("IceCream", arm.transform, new Vector3(0.5f, 0, 0)).AddComponent<SphereCollider>().radius = 0.2f;
				OceanScene.Show(OceanScene.Node("Loader", octopus, Vector3.zero), new Vector2(3, 3)).AddComponent<OctopusLoader>();
				// 120 frames so that the body's hit reaches frame 116, where the arm appears.
				Find<MeshAnimator>(body, "Flow/Element1/Hit").Animation.FrameCount = 120;
			});
			var trap = body.GetComponent<BodyController>();
			var sensor = arm.GetComponent<ArmController>();
			Assert.Equal(SensorState.Hidden, sensor.State);
			TapInto(game, trap);
			StepUntil(() => sensor.State == SensorState.Appear);
			Assert.Equal(116, trap.Flow.Current.HitAnimator.CurrentFrame);
			StepUntil(() => sensor.State == SensorState.Idle && game.PlayerController.State == PlayerState.Idle);
			Tap(ScreenOf(game, sensor.Flow.Next.transform.position));
			Assert.Equal(SensorState.Hit, sensor.State);
			StepUntil(() => game.PlayerController.State == PlayerState.Chomp);
			Vector3 iceCream = arm.transform.Find("IceCream").position;
			// The creature must end between 0.025 and 0.175 away from the ice cream.
			Assert.InRange((game.PlayerController.transform.position - iceCream).magnitude, 0.025f, 0.175f);
			StepUntil(() => sensor.Flow.Current.HitAnimator.IsPlaying);
			StepUntil(() => sensor.State == SensorState.Done);
			// Setting the body trap to Idle hides the arm at once.
			trap.Idle();
			Assert.Equal(SensorState.Hidden, sensor.State);
		}

		[Fact]
		public void TheLighthouseBeamTurnsOnAtFrame61AndItsShapesFadeIn()
		{
			GameObject lighthouse = null;
			GameController game = Leave(root =>
			{
				lighthouse = AddTrap(root, "Lighthouse", 14.5f, typeof(LighthouseController), typeof(FixedFlow), 2, typeof(SnapToNextElementCondition), typeof(ReleaseOnEveryElementCondition));
				GameObject shape = OceanScene.Show(OceanScene.Node("Shape", OceanScene.Node("Beam", lighthouse.transform, Vector3.zero).transform, Vector3.zero), new Vector2(1, 1));
				// The shape gets its own beam material with a _Color alpha of 0.5 before loading.
				shape.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Beam"));
				shape.GetComponent<MeshRenderer>().sharedMaterial.SetColor("_Color", new Color(1, 1, 1, 0.5f));
				shape.transform.localEulerAngles = new Vector3(0, 90, 0);
				shape.AddComponent<BeamShape>();
				shape.transform.parent.gameObject.AddComponent<BeamController>();
				// Seventy frames leave room past frame 61.
				Find<MeshAnimator>(lighthouse, "Flow/Element1/Hit").Animation.FrameCount = 70;
			});
			var trap = lighthouse.GetComponent<LighthouseController>();
			var beam = lighthouse.GetComponentInChildren<BeamController>();
			// The material getter copies the shared material with its 0.5 alpha and makes that
			// copy the shared one, so this reference stays the material the renderer uses.
			Material material = lighthouse.GetComponentInChildren<BeamShape>().GetComponent<MeshRenderer>().material;
			TapInto(game, trap);
			// The beam turns on at hit frame 61 with its shape's alpha reset to 0, then fades
			// above 0.3 within 30 frames.
			StepUntil(() => beam.m_State);
			Assert.Equal(61, trap.Flow.Current.HitAnimator.CurrentFrame);
			Assert.Equal(0f, material.GetColor("_Color").a);
			Host.Step(30);
			Assert.True(material.GetColor("_Color").a > 0.3f);
		}

		[Fact]
		public void AHintShowsAtTheNextElementWhileTheTrapIsIdleAndTheCreatureNear()
		{
			GameObject shell = null;
			GameController game = Leave(root =>
			{
				// The shell at x 13.5 has one element, so the hint shape must sit at x 13.5.
				shell = AddTrap(root, "Shell", 13.5f, typeof(TrapController), typeof(FixedFlow), 1);
				GameObject hint = OceanScene.Node("Hint", shell.transform, Vector3.zero);
				hint.AddComponent<Hint>();
				OceanScene.Show(OceanScene.Node("Shape", hint.transform, Vector3.zero), new Vector2(1, 1)).AddComponent<HintShape>();
			});
			HintShape shape = shell.GetComponentInChildren<HintShape>();
			StepUntil(() => shape.State == HintState.Show);
			Host.Step(30);
			Assert.True(shape.GetComponent<MeshRenderer>().enabled);
			Assert.Equal(13.5f, shape.transform.position.x, 3);
			// Both scale and rotation change within ten frames while the hint is shown.
			Vector3 scale = shape.transform.localScale, angles = shape.transform.localEulerAngles;
			Host.Step(10);
			Assert.NotEqual(scale, shape.transform.localScale);
			Assert.NotEqual(angles, shape.transform.localEulerAngles);
			// Swimming away to (11, 4) hides the hint within ten frames.
			SwimTo(game, new Vector3(11, 4, 0));
			Host.Step(10);
			Assert.Equal(HintState.Hide, shape.State);
		}

		[Fact]
		public void AFrameWithClipsPlaysThemAtTheObjectThroughOneReusedSource()
		{
			AudioClip clip = null;
			GameController game = OceanScene.Load(root =>
			{
				MeshAnimator hit = root.Find("Actions/House/Flow/Element2/Hit").GetComponent<MeshAnimator>();
				hit.gameObject.AddComponent<MeshAudioPlayer>();
				// 22050 samples at 44100 Hz make half a second, which at 60 frames a second is 30
				// frames; the waits of 31 frames outlast it.
				clip = AudioClip.Create("Splash", 22050, 1, 44100, false);
				hit.Animation.Audio = new MeshAnimationAudio();
				// The clip is put on hit frame 3 of the house's second element.
				hit.Animation.Audio.Clips[3] = new[] { clip };
			});
			Host.Step(120);
			// A clip played without a transform plays at the world's origin and its source comes
			// back all the same.
			AudioSource source = game.AudioController.FindOrCreateSourceController().GetComponent<AudioSource>();
			// Played with no transform, the source stays without a parent and comes back under the
			// audio controller once the clip ends.
			game.AudioController.Play(clip);
			Assert.Null(source.transform.parent);
			Host.Step(31);
			Assert.Same(game.AudioController.transform, source.transform.parent);
			Tap(Centre);
			Transform hitTransform = House(game).Flow.Current.HitAnimator.transform;
			StepUntil(() => House(game).Flow.Current.HitAnimator.CurrentFrame == 3);
			// At hit frame 3 the same source is reused, parented to the hit animator and playing
			// the clip.
			Assert.Same(source, hitTransform.GetComponentInChildren<AudioSource>());
			Assert.Same(clip, source.clip);
			Assert.True(source.isPlaying);
			Assert.Same(hitTransform, source.transform.parent);
			// After the clip, the source goes back under the audio controller with its clip
			// cleared.
			Host.Step(31);
			Assert.Same(game.AudioController.transform, source.transform.parent);
			Assert.Null(source.clip);
		}

		[Fact]
		public void TheAmbiencesCrossfadeWithTheCameraDepth()
		{
			GameController game = OceanScene.Load();
			// 62 frames, by which time the start-up fade has reached full volume.
			Host.Step(62);
			Transform camera = game.CameraController.transform;
			// Half a metre below the surface, both ambiences are at 0.5.
			camera.position = new Vector3(10, Game.WaterSurfaceInMeters - 0.5f, -7.5f);
			Host.Step();
			Assert.Equal(0.5f, game.MusicController.Above.volume, 3);
			Assert.Equal(0.5f, game.MusicController.Below.volume, 3);
			// 0.2 above the surface, only the ambience above water is heard.
			camera.position = new Vector3(10, Game.WaterSurfaceInMeters + 0.2f, -7.5f);
			Host.Step();
			Assert.Equal(1f, game.MusicController.Above.volume, 3);
			Assert.Equal(0f, game.MusicController.Below.volume, 3);
		}

		[Fact]
		public void TheHomeButtonTurnsTouchOffFadesTheMusicAndGoesToTitle()
		{
			GameController game = OceanScene.Load();
			// 70 frames is past the 62 by which the home button is shown.
			Host.Step(70);
			Tap(ScreenOf(game, game.HomeButton.transform.position));
			// Touch is turned off as soon as the button is tapped and comes back on once the title
			// scene is active.
			Assert.False(TouchDispatcher.Instance.enabled);
			float volume = game.MusicController.Below.volume;
			Host.Step(10);
			Assert.True(game.MusicController.Below.volume < volume);
			StepUntil(() => SceneManager.GetActiveScene().name == "Title");
			Assert.True(TouchDispatcher.Instance.enabled);
			// No GameController is left once the title scene is active.
			Assert.Empty(UnityEngine.Object.FindObjectsOfType<GameController>());
		}

		[Fact]
		public void EscapeQuitsWhenQuitOnBackElseTellsTheDelegate()
		{
			GameController game = OceanScene.Load();
			Host.Step(2);
			// With the listener's default settings, Escape requests a quit.
			Host.PressKey(KeyCode.Escape);
			Host.Step();
			Assert.True(Host.IsQuitRequested);

			game = OceanScene.Load();
			var listener = game.GetComponent<BackButtonListener>();
			listener.quitOnBack = false;
			// The recorder becomes the delegate, so the second Escape is counted once instead of
			// quitting.
			listener.backButtonPressedDelegate = game.gameObject.AddComponent<BackButtonRecorder>();
			Host.PressKey(KeyCode.Escape);
			Host.Step();
			Assert.False(Host.IsQuitRequested);
			Assert.Equal(1, game.GetComponent<BackButtonRecorder>().Presses);
		}

		[Fact]
		public void TheSceneryBobsDriftsSwaysSpinsAndPulses()
		{
			GameController game = OceanScene.Load();
			Host.Step(2);
			Transform boat = game.transform.Find("Environment/TugBoat"), sun = game.transform.Find("Environment/Sun");
			Wrap cloud = game.transform.Find("Environment/Clouds/Cloud").GetComponent<Wrap>();
			Material plant = game.transform.Find("Environment/Plant").GetComponent<MeshRenderer>().material;
			Vector3 boatPosition = boat.position, sunAngles = sun.localEulerAngles, sunScale = sun.localScale, cloudPosition = cloud.Position;
			// GetVector returns a zero vector for a property never set, so a change below shows
			// the plant writes slope.
			Vector4 slope = plant.GetVector("slope");
			Host.Step(20);
			Assert.NotEqual(boatPosition.y, boat.position.y);
			Assert.NotEqual(0f, boat.localEulerAngles.z);
			// The cloud drifts 0.005 a frame, so after 20 frames its x has grown by 0.1.
			Assert.Equal(cloudPosition.x + 20 * 0.005f, cloud.Position.x, 3);
			Assert.NotEqual(slope.x, plant.GetVector("slope").x);
			Assert.True(sun.localEulerAngles.z > sunAngles.z);
			Assert.NotEqual(sunScale, sun.localScale);
			// Through a whole sway the slope stays between the plant's limits.
			PlantController sway = game.transform.Find("Environment/Plant").GetComponent<PlantController>();
			// Over 360 frames the slope stays within MinSlope and MaxSlope on both x and y.
			for (int i = 0; i < 360; i++)
			{
				Host.Step();
				Assert.InRange(plant.GetVector("slope").x, sway.MinSlope.x, sway.MaxSlope.x);
				Assert.InRange(plant.GetVector("slope").y, sway.MinSlope.y, sway.MaxSlope.y);
			}
		}

		[Fact]
		public void TheWaterIsBuiltAcrossItsSegmentsItsWavesMoveAndItsTopFadesWithDepth()
		{
			GameController game = OceanScene.Load();
			Host.Step(2);
			WaterController water = game.GetComponentInChildren<WaterController>();
			WaterSegment[] segments = water.GetComponentsInChildren<WaterSegment>();
			// The four segments share one top mesh; segment 1 sits one mesh width right of the
			// world's left end at minus half the width.
			Assert.Equal(4, segments.Length);
			Assert.All(segments, s => Assert.Same(water.TopMesh, s.Water.GetComponent<MeshFilter>().sharedMesh));
			Assert.Equal(-Game.WidthInMeters * 0.5f + water.MeshWidth, segments[1].transform.localPosition.x, 3);
			// vertices returns a copy, so before keeps the old heights after the step.
			Vector3[] before = water.BackMesh.vertices;
			Host.Step();
			Assert.NotEqual(before[4].y, water.BackMesh.vertices[4].y);
			// The camera is deep, so the top's front edge is opaque.
			Assert.Equal(255, water.TopMesh.colors32[2].a);
			game.CameraController.transform.position = new Vector3(10, Game.WaterSurfaceInMeters, -7.5f);
			Host.Step();
			// At the surface the front edge's alpha falls to 127, half of 255 rounded down.
			Assert.Equal(127, water.TopMesh.colors32[2].a);
		}

		[Fact]
		public void ASlowDeviceLosesItsHeavySceneryAndSetsLod0AndTheSkyColour()
		{
			// Set before Load so the scene starts with the slow-device settings; the finally block
			// clears it again for the tests that follow.
			Environment.SetEnvironmentVariable("GL_RENDERER", "PowerVR SGX 540");
			try
			{
				GameController game = OceanScene.Load();
				Host.Step(1);
				Assert.Equal(0, Shader.globalMaximumLOD);
				Assert.Null(game.transform.Find("Water"));
				Assert.Null(game.transform.Find("Environment/Sun"));
				Assert.NotNull(game.transform.Find("Environment/Plant"));
				Color sky = new Color32(0xA7, 0xD5, 0xD0, 0xFF);
				// Only the green part of the sky colour is compared, to three decimals.
				Assert.Equal(sky.g, game.CameraController.GetComponent<Camera>().backgroundColor.g, 3);
				// The world height is read once, when Game is first used, so a fresh copy of the
				// library shows it.
				var context = new AssemblyLoadContext("slow", true);
				Type type = context.LoadFromAssemblyPath(typeof(Game).Assembly.Location).GetType("App.Game.Game");
				Assert.Equal(Game.WaterSurfaceInPixels, type.GetField("HeightInPixels").GetValue(null));
				context.Unload();
			}
			finally
			{
				Environment.SetEnvironmentVariable("GL_RENDERER", null);
			}
		}

		[Fact]
		public void APoolElementHandsItselfBackToItsPoolWhenDestroyed()
		{
			Host.Reset();
			var go = new GameObject("Pool");
			var pool = go.AddComponent<Pool>();
			var element = new GameObject("Element").AddComponent<PoolElement>();
			((IComponentPoolElement)element).OnDepool(pool);
			UnityEngine.Object.Destroy(element.gameObject);
			Host.Step();
			Assert.Same(element, pool.Returned);
		}
	}

	/// <summary>
	/// Counts back-button messages; BackButtonPressed is private, and the escape test sees the
	/// count reach 1, so it is called by name rather than directly.
	/// </summary>
	public class BackButtonRecorder : MonoBehaviour
	{
		public int Presses;

		void BackButtonPressed()
		{
			Presses++;
		}
	}

	/// <summary>
	/// Keeps the last element handed back through Cleanup so the pool test can check it.
	/// </summary>
	public class Pool : MonoBehaviour, IComponentPool
	{
		public IComponentPoolElement Returned;

		public void Cleanup(IComponentPoolElement element)
		{
			Returned = element;
		}
	}

	public class PoolElement : AbstractComponentPoolElement<Pool>
	{
	}
}
