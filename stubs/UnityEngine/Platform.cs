// Stand-in for the engine's host and platform types (UnityEngine): Time, Input (the finger and
// keys the host feeds through Host), Screen, Application, SystemInfo, Resources, Debug, scene
// loading by name, and AndroidJavaClass, a device stand-in whose glGetString(GL_RENDERER)
// answers the renderer named by the GL_RENDERER environment setting.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get { return (float)Host.TimeNow; } }
		public static float deltaTime { get { return Host.FrameTime; } }
	}

	public enum KeyCode
	{
		None = 0,
		Escape = 27,
	}

	/// <summary>
	/// One finger as the mouse's first button, and the keys pressed this frame.
	/// </summary>
	public static class Input
	{
		internal static bool s_NextDown, s_Down, s_WasDown;
		internal static Vector2 s_NextPosition;
		internal static readonly HashSet<KeyCode> s_NextKeys = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_Keys = new HashSet<KeyCode>();

		public static Vector3 mousePosition { get; private set; }

		public static bool GetMouseButton(int button) { return button == 0 && s_Down; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && s_Down && !s_WasDown; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && !s_Down && s_WasDown; }
		public static bool GetKeyDown(KeyCode key) { return s_Keys.Contains(key); }

		internal static void Latch()
		{
			s_WasDown = s_Down;
			s_Down = s_NextDown;
			mousePosition = s_NextPosition;
			s_Keys.Clear();
			s_Keys.UnionWith(s_NextKeys);
			s_NextKeys.Clear();
		}

		internal static void Reset()
		{
			s_NextDown = s_Down = s_WasDown = false;
			s_NextKeys.Clear();
			s_Keys.Clear();
		}
	}

	public enum ScreenOrientation
	{
		Unknown = 0,
		Portrait = 1,
		PortraitUpsideDown = 2,
		LandscapeLeft = 3,
		Landscape = 3,
		LandscapeRight = 4,
	}

	public static class Screen
	{
		public static int width { get { return 1280; } }
		public static int height { get { return 720; } }
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
		public static bool autorotateToLandscapeLeft { get; set; }
		public static bool autorotateToLandscapeRight { get; set; }
	}

	public static class Application
	{
		public static int targetFrameRate { get; set; } = -1;
		public static bool isPlaying { get { return true; } }

		public static void Quit() { Host.IsQuitRequested = true; }
	}

	public static class SystemInfo
	{
		/// <summary>
		/// The machine's memory in megabytes, or the device's named by the SYSTEM_MEMORY_MB
		/// setting.
		/// </summary>
		public static int systemMemorySize
		{
			get
			{
				string setting = Environment.GetEnvironmentVariable("SYSTEM_MEMORY_MB");
				return string.IsNullOrEmpty(setting) ? (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20) : int.Parse(setting);
			}
		}
	}

	public static class Resources
	{
		/// <summary>
		/// Frees the assets nothing in the scene refers to any more; done by the next frame.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets()
		{
			Host.UnloadUnusedAssets();
			return new AsyncOperation { isDone = true };
		}
	}

	public static class Debug
	{
		public static void Log(object message) { Console.Error.WriteLine(message); }
	}

	public class AndroidJavaClass : IDisposable
	{
		readonly string m_ClassName;

		public AndroidJavaClass(string className) { m_ClassName = className; }

		public T CallStatic<T>(string methodName, params object[] args)
		{
			if (m_ClassName == "android.opengl.GLES10" && methodName == "glGetString" && (int)args[0] == 0x1F01)
			{
				return (T)(object)(Environment.GetEnvironmentVariable("GL_RENDERER") ?? "");
			}
			throw new NotSupportedException(m_ClassName + "." + methodName + " is not on this device stand-in");
		}

		public void Dispose() { }
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; internal set; }
	}

	public static class SceneManager
	{
		public static void LoadScene(string sceneName) { Host.LoadScene(sceneName); }

		public static Scene GetActiveScene() { return new Scene { name = Host.SceneName }; }
	}
}
