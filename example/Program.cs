/*
 * Loads the ocean scene, then reads one command a line from standard input and turns it into host
 * input: frames stepped, a pointer pressed, moved or released, or a key pressed. Each recognised
 * command ends with a status line; a malformed one prints the usage instead. The loop ends on
 * "quit", at end of input, or when the host reports a quit request.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using App.Game;
using App.Game.Actions.Sensors;
using App.Game.Actions.Traps;
using CalterelEngine;
using CalterelTouch;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Example
{
	/// <summary>
	/// Loads the ocean scene and runs it, reading a finger's input from standard input and
	/// printing one status line after each command.
	/// </summary>
	public static class Program
	{
		const string Usage = "usage: wait N | down X Y | move X Y | up | tap X Y | key escape | quit";

		public static void Main()
		{
			OceanScene.Load();
			// Kept between commands so "up" releases where the last down, move or tap left the
			// finger; before any of those it is at the origin.
			Vector2 finger = Vector2.zero;
			string line;
			while (!Host.IsQuitRequested && (line = Console.ReadLine()) != null)
			{
				string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				if (words.Length == 0)
				{
					continue;
				}
				if (words[0] == "quit")
				{
					break;
				}
				int frames;
				float x, y;
				// A count that is not an integer falls through to the usage line.
				if (words[0] == "wait" && words.Length == 2 && int.TryParse(words[1], out frames))
				{
					Host.Step(frames);
				}
				else if ((words[0] == "down" || words[0] == "move" || words[0] == "tap") && words.Length == 3 &&
					float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out x) &&
					float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
				{
					// Coordinates parse with the invariant culture, so "0.5" reads the same on any
					// locale.
					finger = new Vector2(x, y);
					Host.SetPointer(true, finger);
					Host.Step();
					// A tap takes two frames: "tap 1 2" presses at (1, 2), steps, then releases at
					// (1, 2) and steps again.
					if (words[0] == "tap")
					{
						Host.SetPointer(false, finger);
						Host.Step();
					}
				}
				else if (words[0] == "up" && words.Length == 1)
				{
					Host.SetPointer(false, finger);
					Host.Step();
				}
				else if (line.Trim() == "key escape")
				{
					Host.PressKey(KeyCode.Escape);
					Host.Step();
				}
				else
				{
					Console.WriteLine(Usage);
					// Skips the status line, so output shows only the usage for a bad command.
					continue;
				}
				Console.WriteLine(Status());
			}
		}

		/// <summary>
		/// frame, player position, state and shown animator, camera position and state, each
		/// action's state, music volumes, home button, touch enabled, scene.
		/// </summary>
		public static string Status()
		{
			var parts = new List<string> { "frame " + Host.FrameCount };
			GameController[] games = Object.FindObjectsOfType<GameController>();
			// Without a GameController the line holds only frame, touch and scene.
			if (games.Length > 0)
			{
				GameController game = games[0];
				// The first player animator with an enabled renderer; "-" when none is shown.
				MeshAnimator shown = Array.Find(game.PlayerController.GetComponentsInChildren<MeshAnimator>(), a => a.GetComponent<MeshRenderer>().enabled);
				parts.Add(string.Format("player {0} {1} {2}", game.PlayerController.transform.position, game.PlayerController.State, shown != null ? shown.name : "-"));
				parts.Add(string.Format("camera {0} {1}", game.CameraController.transform.position, game.CameraController.State));
				foreach (TrapController trap in game.GetComponentsInChildren<TrapController>())
				{
					parts.Add(trap.name + " " + trap.State);
				}
				foreach (SensorController sensor in game.GetComponentsInChildren<SensorController>())
				{
					parts.Add(sensor.name + " " + sensor.State);
				}
				parts.Add(string.Format("music {0:F2}/{1:F2}", game.MusicController.Above.volume, game.MusicController.Below.volume));
				parts.Add("home " + (game.HomeButton.GetComponent<MeshRenderer>().enabled ? "shown" : "hidden"));
			}
			parts.Add("touch " + (TouchDispatcher.Instance && TouchDispatcher.Instance.enabled ? "on" : "off"));
			parts.Add("scene " + SceneManager.GetActiveScene().name);
			return string.Join(" | ", parts);
		}
	}
}
