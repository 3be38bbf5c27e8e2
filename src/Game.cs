/*
 * Fixed world measurements and shared helpers: a world 6144 pixels wide with the water surface at
 * 1024 pixels, converted at 100 pixels per meter. The static constructor derives the meter values,
 * such as WidthInMeters 61.44 and WaterSurfaceInMeters 10.24. The class also provides device
 * checks and hit and screen tests.
 */
using SagoBiz;
using System;
using UnityEngine;

namespace App.Game {
	public class Game
	{
        public static readonly float FieldOfView = 30.0f;

		// Aspect Ratio

		public static readonly float MaximumAspectRatio = 16.0f / 9.0f;

		public static readonly float MinimumAspectRatio = 4.0f / 3.0f;

		// Bounds

		public static readonly float WaterSurfaceInMeters;

		public static readonly float WaterSurfaceInPixels = 1024.0f;

		public static readonly Bounds BoundsInMeters;

		public static readonly Bounds BoundsInPixels;

		public static readonly float HeightInMeters;

		/// <summary>
		/// Static field initializers run before the constructor body, so IsSlowDevice is queried
		/// once at type setup. Slow devices get a height of 1024 pixels instead of 1320.
		/// </summary>
		public static readonly float HeightInPixels = IsSlowDevice ? WaterSurfaceInPixels : 1320.0f;

		public static readonly float MetersToPixelsRatio = 100.0f;

		public static readonly float PixelsToMetersRatio = 0.01f;

		public static readonly float WidthInMeters;

		public static readonly float WidthInPixels = 6144.0f;

		static Game () {
			BoundsInPixels = new Bounds ();
			BoundsInPixels.min = new Vector2 (0.0f, 0.0f);
			BoundsInPixels.max = new Vector2 (WidthInPixels, HeightInPixels);
			WaterSurfaceInMeters = WaterSurfaceInPixels * PixelsToMetersRatio;
			BoundsInMeters = new Bounds ();
			BoundsInMeters.min = BoundsInPixels.min * PixelsToMetersRatio;
			BoundsInMeters.max = BoundsInPixels.max * PixelsToMetersRatio;
			HeightInMeters = HeightInPixels * PixelsToMetersRatio;
			WidthInMeters = WidthInPixels * PixelsToMetersRatio;
		}

		// Detect Device

		public static bool IsLowMemoryDevice {
			get {
				// SystemInfo.systemMemorySize is in megabytes, so less than 1000 counts as low
				// memory.
				if (SystemInfo.systemMemorySize < 1000) {
					return true;
				}
				return false;
			}
		}

		public static bool IsSlowDevice {
			get {
				// https://android.googlesource.com/platform/frameworks/base/+/android-4.0.1_r1.2/tools/wrapper_tester/src/com/android/glwrapper_tester/GLPerfTest.java
				string[] slowGlRenderers = new string[]{
					"PowerVR SGX 540"
				};
				// Asks the Android OpenGL ES 1.0 class for the renderer name, and treats a match
				// with a listed name as slow.
				using var glClass = new AndroidJavaClass ("android.opengl.GLES10");
				const int GL_RENDERER = 0x1F01;
				string glRenderer = glClass.CallStatic<string> ("glGetString", GL_RENDERER);
				foreach (var slowGlRenderer in slowGlRenderers) {
					if (slowGlRenderer == glRenderer) {
						return true;
					}
				}
                // The device also counts as slow when a Controller instance exists and its
                // OperatingSystemVersion converts to 15 or less.
                if (Controller.Instance && Convert.ToInt32(Controller.Instance.Native.OperatingSystemVersion) <= 15)
                {
                    return true;
                }
				return false;
			}
		}

        /// <summary>
        /// With the 30° field of view, visible height grows by 2·tan(15°) ≈ 0.536 per meter of z.
        /// For example, z 10 gives 13.2 + 5.36 = 18.56.
        /// </summary>
        public static float HeightInMetersAtZ(float z)
        {
            return HeightInMeters + Mathf.Tan(0.5f * FieldOfView * Mathf.Deg2Rad) * 2.0f * z;
        }

		/// <summary>
		/// Casts a ray from the point toward the bounds centre. If no hit occurs before reaching
		/// the centre, the point counts as inside. A point at the centre itself counts as inside
		/// immediately.
		/// </summary>
		public static bool HitTest (Collider collider, Vector3 position) {
			if (collider == null) {
				return false;
			}
            Bounds bounds = collider.bounds;
			Vector3 offset = bounds.center - position;
			float range = offset.magnitude;
			if (Mathf.Approximately (range, 0.0f)) {
				return true;
			}
			Ray ray = new Ray (position, offset);
			RaycastHit hit = new RaycastHit ();
			return !collider.Raycast (ray, out hit, range);
		}

		/// <summary>
		/// Casts a ray through the screen point and reports a hit only within the camera-to-centre
		/// distance.
		/// </summary>
		public static bool HitTest (Collider collider, Camera camera, Vector2 position) {
			if (collider == null) {
				return false;
			}
            Bounds bounds = collider.bounds;
			Vector3 offset = bounds.center - camera.GetComponent<Transform> ().position;
			float range = offset.magnitude;
            Vector3 screenPoint = new Vector3(position.x, position.y, offset.z);
			Ray ray = camera.ScreenPointToRay (screenPoint);
			RaycastHit hit = new RaycastHit ();
			return collider.Raycast (ray, out hit, range);
		}

		/// <summary>
		/// True when the animator's Crop rectangle overlaps the 0–1 viewport at least partly; a
		/// null animator gives false.
		/// </summary>
		public static bool ScreenTest(Camera camera, CalterelEngine.MeshAnimator animator)
		{
			if (animator != null) {
				var cropMin = (Vector2)camera.WorldToViewportPoint (animator.Crop.min);
				var cropMax = (Vector2)camera.WorldToViewportPoint (animator.Crop.max);
				return !(cropMin.x > 1 || cropMin.y > 1 || cropMax.x < 0 || cropMax.y < 0);
			}
			return false;
		}

		public static float MetersToPixels (float meters) {
			return meters * Game.MetersToPixelsRatio;
		}

		public static float PixelsToMeters (float pixels) {
			return pixels * Game.PixelsToMetersRatio;
		}
	}
}
