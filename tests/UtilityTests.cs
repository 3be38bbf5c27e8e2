/*
 * Unit tests for the water meshes, PlayerTrigger enter and exit counting, the editor attributes,
 * Game.IsSlowDevice, GetBounds on an empty renderer and OceanSwimmerTween easing. Tests that build
 * their own objects call Host.Reset first so they start from an empty world. The water test
 * instead loads the full scene and reads the generated meshes.
 */
using System;
using App.Game;
using App.Game.Players;
using App.Game.Triggers;
using App.Game.Water;
using Example;
using TalveLio;
using UnityEngine;
using Xunit;

namespace Ocean.Tests
{
	public class UtilityTests
	{
		/// <summary>
		/// Each column's left edge matches the column before, the first matching the last, so the
		/// shared meshes tile across the segments without a seam.
		/// </summary>
		[Fact]
		public void TheWaterMeshesJoinWithoutSeams()
		{
			GameController game = OceanScene.Load();
			Host.Step(30);
			WaterController water = game.GetComponentInChildren<WaterController>();
			foreach (Mesh mesh in new[] { water.BackMesh, water.MaskMesh })
			{
				Vector3[] v = mesh.vertices;
				// The back and mask meshes use four vertices per column. For left = 8 the check
				// compares v[8] with v[5] of the quad before, and for left = 4 it compares with
				// v.Length − 3, in the last quad.
				for (int left = 4; left < v.Length; left += 4)
				{
					Assert.Equal(v[left].y, v[left == 4 ? v.Length - 3 : left - 3].y);
				}
			}
			Vector3[] top = water.TopMesh.vertices;
			// The top mesh uses six vertices per column, and vertices 0, 5 and 4 must match
			// vertices 1, 2 and 3 of the previous column, wrapping from the first column to the
			// last.
			for (int column = 0; column < top.Length; column += 6)
			{
				int previous = column == 0 ? top.Length - 6 : column - 6;
				Assert.Equal(top[column].y, top[previous + 1].y);
				Assert.Equal(top[column + 5].y, top[previous + 2].y);
				Assert.Equal(top[column + 4].y, top[previous + 3].y);
			}
			// The first top vertex equals wave C evaluated one MeshWidth along, at phase Radians +
			// MeshWidth · 2π / Wavelength.
			Assert.Equal(top[0].y, water.WaveC.Amplitude * Mathf.Sin(water.WaveC.Radians + water.MeshWidth * 2 * Mathf.PI / water.WaveC.Wavelength), 3);
		}

		[Fact]
		public void APlayerTriggerEntersOnTheFirstOverlapAndExitsOnTheLast()
		{
			Host.Reset();
			var trigger = new GameObject("Trigger").AddComponent<PlayerTrigger>();
			foreach (float x in new[] { 0f, 1f })
			{
				// Unit boxes at x = 0 and 1 span −0.5 to 0.5 and 0.5 to 1.5, so they meet at x =
				// 0.5.
				GameObject part = OceanScene.Node("Part", trigger.transform, new Vector3(x, 0, 0));
				part.AddComponent<BoxCollider>().isTrigger = true;
				part.AddComponent<PlayerTriggerAdaptor>();
			}
			var listener = new Listener();
			trigger.Delegate = listener;
			var player = new GameObject("Player") { tag = "Player" };
			player.AddComponent<BoxCollider>().size = new Vector3(0.2f, 0.2f, 0.2f);
			// An untagged collider at the origin must never count.
			var other = new GameObject("Other");
			other.AddComponent<BoxCollider>();
			// At x = 0.5 the 0.2 m player overlaps both parts (count 2), at 0 only the first (1),
			// and at 5 neither (0). Enter is therefore logged once and exit only when the last
			// overlap ends.
			foreach (float x in new[] { 0.5f, 0f, 5f })
			{
				player.transform.position = new Vector3(x, 0, 0);
				Host.Step();
				listener.Counts += trigger.IsCollidingCount;
			}
			Assert.Equal("enter exit ", listener.Log);
			Assert.Equal(2 + 1 + 0, listener.Counts);
		}

		[Fact]
		public void AttributesKeepWhatTheyAreGiven()
		{
			// A non-enum type is rejected.
			Assert.Throws<InvalidOperationException>(() => new EnumMaskAttribute(typeof(int)));
			Assert.Same(typeof(PlayerState), new EnumMaskAttribute(typeof(PlayerState)).EnumType);
			// The attribute finds the static IsNamed by name and calls it with the inspected
			// object. A method name that does not exist makes IsDisabled return false, even for
			// null.
			var disable = new DisableAttribute(typeof(UtilityTests), "IsNamed", true, 2);
			Assert.Equal(2, disable.Indent);
			Assert.True(disable.HideWhenDisabled);
			Assert.True(disable.IsDisabled(new Material((Shader)null) { name = "named" }));
			Assert.False(disable.IsDisabled(new Material((Shader)null)));
			Assert.False(new DisableAttribute(typeof(UtilityTests), "Missing").IsDisabled(null));
		}

		/// <summary>
		/// Only reached through DisableAttribute by its name.
		/// </summary>
		static bool IsNamed(UnityEngine.Object obj)
		{
			return obj.name == "named";
		}

		[Fact]
		public void AnOperatingSystemVersionOf15OrBelowMakesASlowDevice()
		{
			try
			{
				// "15" makes a slow device and "16" does not, and the finally block clears the
				// variable for other tests.
				Environment.SetEnvironmentVariable("OS_VERSION", "15");
				Assert.True(Game.IsSlowDevice);
				Environment.SetEnvironmentVariable("OS_VERSION", "16");
				Assert.False(Game.IsSlowDevice);
			}
			finally
			{
				Environment.SetEnvironmentVariable("OS_VERSION", null);
			}
		}

		[Fact]
		public void ARendererWithoutAMeshHasItsBoundsAtItsPosition()
		{
			Host.Reset();
			var go = new GameObject("Marker");
			go.transform.position = new Vector3(3, 4, 5);
			// With no mesh, the bounds center is the object's position.
			Assert.Equal(new Vector3(3, 4, 5), go.AddComponent<MeshRenderer>().GetBounds().center);
		}

		[Fact]
		public void ATweenEasesToItsTargetAndCallsBackOnce()
		{
			Host.Reset();
			var go = new GameObject("Swimmer");
			int calls = 0;
			// 0.99 s is not a whole number of frames, so the last frame passes the duration.
			OceanSwimmerTween.TweenObj(go, () => calls++, new Vector3(4, 0, 0), 0.99f);
			// In 15 frames the ease covers 2 · (0.25 / 0.99)² ≈ 0.1275 of the 4 m, about 0.51 m.
			Host.Step(15);
			// A quarter second in, the quadratic ease-in covers 2 * (0.25 / 0.99)^2 of the way.
			Assert.Equal(0.51f, go.transform.position.x, 2);
			// Sixty more frames go well past the duration, and the tween must end exactly on the
			// target with one callback.
			Host.Step(60);
			Assert.Equal(new Vector3(4, 0, 0), go.transform.position);
			Assert.Equal(1, calls);
		}

		/// <summary>
		/// Records enter and exit in order, ignores stay events, and adds up the IsCollidingCount
		/// values the test reads after each frame.
		/// </summary>
		class Listener : IPlayerTriggerDelegate
		{
			public string Log = "";
			public int Counts;

			public void OnPlayerEnter(PlayerTrigger trigger, Collider collider) { Log += "enter "; }
			public void OnPlayerStay(PlayerTrigger trigger, Collider collider) { }
			public void OnPlayerExit(PlayerTrigger trigger, Collider collider) { Log += "exit "; }
		}
	}
}
