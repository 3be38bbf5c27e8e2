/*
 * Draws a tiled, animated water surface. Awake splits the game width across the WaterSegment
 * children, sets up three sine waves and builds three dynamic meshes (back, mask, top), keeping
 * their vertex arrays in fields. Start places the controller and its segments, and every segment
 * draws the same shared meshes. While playing, Update advances each wave's phase and rewrites
 * vertex heights in the cached arrays, so the Create methods must run before any Update method.
 * The top mesh's far rows also fade with the camera's height.
 */
using UnityEngine;
using System.Collections.Generic;

namespace App.Game.Water {
	[ExecuteInEditMode]
	public class WaterController : MonoBehaviour {
		/// <summary>
		/// The phase is kept in Radians and moves by Speed degrees on each played frame; Wavelength
		/// uses the same units as vertex x.
		/// </summary>
		public class WaveParameters {
			public float Amplitude;
			public float Radians;
			public float Speed;
			public float Wavelength;
		}

		[System.NonSerialized]
		GameController m_GameController;
		/// <summary>
		/// These cached arrays are edited in place each frame and then reassigned to their meshes;
		/// their layouts are fixed by the Create methods.
		/// </summary>
		Vector3[] _backMeshVertexArray;
		Vector3[] _maskMeshVertexArray;
		Color32[] _waterMeshColorArray;
		Vector3[] _waterMeshVertexArray;

		public GameController GameController { get { return m_GameController = m_GameController ?? GetComponentInParent<GameController>(); } }
		public WaveParameters WaveA { get; set; }
		public WaveParameters WaveB { get; set; }
		public WaveParameters WaveC { get; set; }
		public Mesh BackMesh { get; set; }
		public Mesh MaskMesh { get; set; }
		public Mesh TopMesh { get; set; }
		public Color MeshColor { get; set; }
		public int MeshResolution { get; set; }
		public float MeshSpacing { get; set; }
		public float MeshWidth { get; set; }
		public Vector2 WaterSize { get; set; }



		// ###################################################################
		// init
		// #################################################################

		public void Awake() {
			WaterSize = new Vector2(Game.WidthInMeters, Game.WaterSurfaceInMeters - Game.HeightInMeters * 0.5f + Game.HeightInMetersAtZ(20) * 0.5f);
			MeshColor = new Color32(167, 213, 208, 255);
			MeshResolution = 128;
			// Example: a width of 20 with 4 segments gives MeshWidth 5 and a spacing of 5/128,
			// about 0.039 per column; the division is done in floats, so with no segments the
			// result is infinity.
			MeshWidth = WaterSize.x / GetComponentsInChildren<WaterSegment>().Length;
			MeshSpacing = MeshWidth / MeshResolution;
			
			WaveA = new WaveParameters();
			WaveA.Amplitude = 0.025f;
			WaveA.Radians = 0;
			WaveA.Speed = -2;
			// Each wavelength fits a whole number of times into MeshWidth (15, 10 and 1 crests),
			// so heights at x 0 and x MeshWidth match and copies of the shared mesh join without a
			// step.
			WaveA.Wavelength = MeshWidth / 15;

			WaveB = new WaveParameters();
			WaveB.Amplitude = 0.0125f;
			WaveB.Radians = Mathf.PI;
			WaveB.Speed = 3;
			WaveB.Wavelength = MeshWidth / 10;

			WaveC = new WaveParameters();
			WaveC.Amplitude = 0.1f;
			WaveC.Radians = Mathf.PI;
			WaveC.Speed = -1;
			WaveC.Wavelength = MeshWidth / 1;
			
			BackMesh = CreateBackMesh();
			MaskMesh = CreateMaskMesh();
			TopMesh = CreateTopMesh();
		}

		public void Start() {
			GetComponent<Transform>().position = new Vector3(Game.WidthInMeters * 0.5f, Game.WaterSurfaceInMeters, 20);
			// The back and top meshes get their wave shape once here, which is all they show in
			// edit mode because Update changes nothing unless playing; the mask stays flat until
			// the first played frame.
			UpdateBackMesh(BackMesh);
			UpdateTopMesh(TopMesh);

			var children = new List<WaterSegment>(GetComponentsInChildren<WaterSegment>());
			children.Sort((a, b) => { return a.name.CompareTo(b.name); });
			for (var i = 0; i < children.Count; i++) {
				var waterSegment = children[i];
				// Example: width 20 and MeshWidth 5 put the segments at local x -10, -5, 0 and 5,
				// covering -10 to 10 around the controller, which sits at half the width.
				waterSegment.transform.localPosition = new Vector3(MeshWidth * i - Game.WidthInMeters * 0.5f, 0, 0);
				waterSegment.Setup();
			}
		}

		public void Update() {
			if (Application.isPlaying) {
				// Speed is in degrees per frame, not per second: WaveA's -2 lowers its phase by
				// about 0.035 radians each frame.
				WaveA.Radians += WaveA.Speed * Mathf.Deg2Rad;
				WaveB.Radians += WaveB.Speed * Mathf.Deg2Rad;
				WaveC.Radians += WaveC.Speed * Mathf.Deg2Rad;
				UpdateBackMesh(BackMesh);
				UpdateMaskMesh(MaskMesh);
				UpdateTopMesh(TopMesh);
			}
		}

		/// <summary>
		/// Meshes marked HideAndDontSave are not cleaned up automatically, so they are destroyed
		/// here; edit mode needs DestroyImmediate because Destroy is not allowed there.
		/// </summary>
		public void OnDestroy() {
			if (Application.isPlaying) {
				Object.Destroy(BackMesh);
				Object.Destroy(MaskMesh);
				Object.Destroy(TopMesh);
			} else {
				Object.DestroyImmediate(BackMesh);
				Object.DestroyImmediate(MaskMesh);
				Object.DestroyImmediate(TopMesh);
			}
		}



		// ###################################################################
		// create
		// #################################################################

		public Mesh CreateBackMesh() {
			// Vertices 0 to 3 form one quad from y -2 down to -WaterSize.y across the segment.
			// Each column then adds a quad from y 0 down to -2, in top-left, top-right,
			// bottom-right, bottom-left order, giving 516 vertices for 128 columns.
			var vertices = new List<Vector3>();
			var colors = new List<Color32>();
			var triangles = new List<int>();

			vertices.Add(new Vector3(0, -2, 0));
			vertices.Add(new Vector3(MeshWidth, -2, 0));
			vertices.Add(new Vector3(MeshWidth, -WaterSize.y, 0));
			vertices.Add(new Vector3(0, -WaterSize.y, 0));
			colors.Add(MeshColor);
			colors.Add(MeshColor);
			colors.Add(MeshColor);
			colors.Add(MeshColor);
			triangles.Add(0);
			triangles.Add(1);
			triangles.Add(2);
			triangles.Add(0);
			triangles.Add(2);
			triangles.Add(3);

			for (var i = 0; i < MeshResolution; i++) {
				var startIndex = vertices.Count;
				vertices.Add(new Vector3(MeshSpacing * i, 0, 0));
				vertices.Add(new Vector3(MeshSpacing * (i + 1), 0, 0));
				vertices.Add(new Vector3(MeshSpacing * (i + 1), -2, 0));
				vertices.Add(new Vector3(MeshSpacing * i, -2, 0));

				colors.Add(MeshColor);
				colors.Add(MeshColor);
				colors.Add(MeshColor);
				colors.Add(MeshColor);

				triangles.Add(startIndex + 0);
				triangles.Add(startIndex + 1);
				triangles.Add(startIndex + 2);
				triangles.Add(startIndex + 0);
				triangles.Add(startIndex + 2);
				triangles.Add(startIndex + 3);
			}

			_backMeshVertexArray = vertices.ToArray();

			var mesh = new Mesh();
			mesh.MarkDynamic();
			mesh.hideFlags = HideFlags.HideAndDontSave;
			mesh.name = "Back";
			mesh.vertices = _backMeshVertexArray;
			mesh.colors32 = colors.ToArray();
			mesh.triangles = triangles.ToArray();
			return mesh;
		}

		/// <summary>
		/// Uses the same vertex layout as the back mesh, but at z -20 and without colors, so
		/// UpdateMaskMesh can use the same indexing.
		/// </summary>
		public Mesh CreateMaskMesh() {
			var vertices = new List<Vector3>();
			var triangles = new List<int>();
			var z = -20.0f;

			vertices.Add(new Vector3(0, -2, z));
			vertices.Add(new Vector3(MeshWidth, -2, z));
			vertices.Add(new Vector3(MeshWidth, -WaterSize.y, z));
			vertices.Add(new Vector3(0, -WaterSize.y, z));
			triangles.Add(0);
			triangles.Add(1);
			triangles.Add(2);
			triangles.Add(0);
			triangles.Add(2);
			triangles.Add(3);

			for (var i = 0; i < MeshResolution; i++) {
				var startIndex = vertices.Count;
				vertices.Add(new Vector3(MeshSpacing * i, 0, z));
				vertices.Add(new Vector3(MeshSpacing * (i + 1), 0, z));
				vertices.Add(new Vector3(MeshSpacing * (i + 1), -2, z));
				vertices.Add(new Vector3(MeshSpacing * i, -2, z));

				triangles.Add(startIndex + 0);
				triangles.Add(startIndex + 1);
				triangles.Add(startIndex + 2);
				triangles.Add(startIndex + 0);
				triangles.Add(startIndex + 2);
				triangles.Add(startIndex + 3);
			}

			_maskMeshVertexArray = vertices.ToArray();

			var mesh = new Mesh();
			mesh.MarkDynamic();
			mesh.hideFlags = HideFlags.HideAndDontSave;
			mesh.name = "Mask";
			mesh.vertices = _maskMeshVertexArray;
			mesh.triangles = triangles.ToArray();
			return mesh;
		}

		public Mesh CreateTopMesh() {
			var vertices = new List<Vector3>();
			var colors = new List<Color32>();
			var triangles = new List<int>();

			// Each column has six vertices at y 0, stepping back in z: 0 and 1 at z 0, 5 and 2 at
			// -20, 4 and 3 at -30. They are joined as two quads, 0-1-2-5 and 5-2-3-4.
			for (var i = 0; i < MeshResolution; i++) {
				var startIndex = vertices.Count;
				vertices.Add(new Vector3(MeshSpacing * i, 0, 0));
				vertices.Add(new Vector3(MeshSpacing * (i + 1), 0, 0));
				vertices.Add(new Vector3(MeshSpacing * (i + 1), 0, -20));
				vertices.Add(new Vector3(MeshSpacing * (i + 1), 0, -30));
				vertices.Add(new Vector3(MeshSpacing * i, 0, -30));
				vertices.Add(new Vector3(MeshSpacing * i, 0, -20));

				colors.Add(MeshColor);
				colors.Add(MeshColor);
				colors.Add(MeshColor);
				colors.Add(MeshColor);
				colors.Add(MeshColor);
				colors.Add(MeshColor);

				triangles.Add(startIndex + 0);
				triangles.Add(startIndex + 1);
				triangles.Add(startIndex + 2);
				triangles.Add(startIndex + 0);
				triangles.Add(startIndex + 2);
				triangles.Add(startIndex + 5);
                
                triangles.Add(startIndex + 5);
                triangles.Add(startIndex + 2);
                triangles.Add(startIndex + 3);
				triangles.Add(startIndex + 5);
				triangles.Add(startIndex + 3);
				triangles.Add(startIndex + 4);
			}

			_waterMeshColorArray = colors.ToArray();
			_waterMeshVertexArray = vertices.ToArray();

			var mesh = new Mesh();
			mesh.MarkDynamic();
			mesh.hideFlags = HideFlags.HideAndDontSave;
			mesh.name = "Water";
			mesh.vertices = _waterMeshVertexArray;
			mesh.colors32 = _waterMeshColorArray;
			mesh.triangles = triangles.ToArray();
			return mesh;
		}



		// ###################################################################
		// Update
		// #################################################################

		public void UpdateBackMesh(Mesh mesh) {
			// i walks the top-left vertex of each column (4, 8, ...), and j is the previous
			// column's top-right vertex, which has the same x and gets the same height; for
			// example, i 8 gives j 5. For the first column, j wraps to the last column's top-right
			// vertex at x MeshWidth, index 513 of 516.
			for (var i = 4; i < _backMeshVertexArray.Length; i += 4) {
				var j = (i == 4) ? _backMeshVertexArray.Length - 3 : i - 3;

				// Only WaveC shapes the back mesh; the bottom row at -2 and the base quad are
				// never moved.
				_backMeshVertexArray[i].y = WaveC.Amplitude * Mathf.Sin(WaveC.Radians + _backMeshVertexArray[i].x * 2.0f * Mathf.PI / WaveC.Wavelength) - WaveC.Amplitude * 0;
				_backMeshVertexArray[j].y = _backMeshVertexArray[i].y;
			}

			mesh.vertices = _backMeshVertexArray;
		}

		public void UpdateMaskMesh(Mesh mesh) {
			for (var i = 4; i < _maskMeshVertexArray.Length; i += 4) {
				var j = (i == 4) ? _maskMeshVertexArray.Length - 3 : i - 3;

				var yOffset = 0.0f;
				// Uses the same indexing as UpdateBackMesh, but each height is WaveA plus WaveB,
				// so it stays within 0.0375 of zero.
				yOffset += WaveA.Amplitude * Mathf.Sin(WaveA.Radians + _maskMeshVertexArray[i].x * 2.0f * Mathf.PI / WaveA.Wavelength) - WaveA.Amplitude * 0;
				yOffset += WaveB.Amplitude * Mathf.Sin(WaveB.Radians + _maskMeshVertexArray[i].x * 2.0f * Mathf.PI / WaveB.Wavelength) - WaveB.Amplitude * 0;
				_maskMeshVertexArray[i].y = yOffset;
				_maskMeshVertexArray[j].y = _maskMeshVertexArray[i].y;
			}

			mesh.vertices = _maskMeshVertexArray;
		}

		public void UpdateTopMesh(Mesh mesh) {
			var ymax = Game.WaterSurfaceInMeters - 0.4f;
			var ymin = Game.WaterSurfaceInMeters - 1.5f;

			// Example: a camera at the surface minus 1.5 gives alpha 1 and byte 255, at the
			// surface minus 0.4 gives 0 and 127, and midway between gives 0.5 and 191; positions
			// outside that band clamp.
			var alpha = Mathf.Clamp(1 - (GameController.CameraController.GetComponent<Transform>().position.y - ymin) / (ymax - ymin), 0, 1);
			byte maxAlpha = 255;
			byte minAlpha = 127;
			byte currentAlpha = (byte)(minAlpha + System.Math.Round(alpha * (maxAlpha - minAlpha)));

			for (var i = 0; i < _waterMeshVertexArray.Length; i += 6) {
				var startIndex = i;
				var alphaIndex = i + 2;
				var alphaIndex2 = i + 3;
				var yIndex = i + 4;
				var yIndex2 = i + 5;
				// This is the previous column's block, which wraps to the last column when i is 0;
				// its right-edge vertices share this column's x.
				var startIndex2 = (i == 0) ? _waterMeshVertexArray.Length - 6 : i - 6;
				var openIndex = startIndex2 + 1;
				var openIndex2 = startIndex2 + 2;
				var openIndex3 = startIndex2 + 3;

				// The z 0 row uses WaveC and the z -20 row uses WaveA plus WaveB, the same
				// formulas the back and mask meshes use at the same x, so the top surface meets
				// both their edges; the z -30 row copies the z -20 height.
				_waterMeshVertexArray[startIndex].y = WaveC.Amplitude * Mathf.Sin(WaveC.Radians + _waterMeshVertexArray[startIndex].x * 2.0f * Mathf.PI / WaveC.Wavelength) - WaveC.Amplitude * 0;
				_waterMeshVertexArray[yIndex2].y = 0;
				_waterMeshVertexArray[yIndex2].y += WaveA.Amplitude * Mathf.Sin(WaveA.Radians + _waterMeshVertexArray[yIndex2].x * 2.0f * Mathf.PI / WaveA.Wavelength) - WaveA.Amplitude * 0;
				_waterMeshVertexArray[yIndex2].y += WaveB.Amplitude * Mathf.Sin(WaveB.Radians + _waterMeshVertexArray[yIndex2].x * 2.0f * Mathf.PI / WaveB.Wavelength) - WaveB.Amplitude * 0;
				_waterMeshVertexArray[openIndex].y = _waterMeshVertexArray[startIndex].y;
				_waterMeshVertexArray[yIndex].y = _waterMeshVertexArray[yIndex2].y;
				_waterMeshVertexArray[openIndex2].y = _waterMeshVertexArray[yIndex2].y;
				_waterMeshVertexArray[openIndex3].y = _waterMeshVertexArray[yIndex2].y;

				// Only the four vertices at z -20 and -30 fade; the z 0 row keeps MeshColor's full
				// alpha.
				_waterMeshColorArray[alphaIndex].a = currentAlpha;
				_waterMeshColorArray[alphaIndex2].a = currentAlpha;
				_waterMeshColorArray[yIndex].a = currentAlpha;
				_waterMeshColorArray[yIndex2].a = currentAlpha;
			}

			mesh.vertices = _waterMeshVertexArray;
			mesh.colors32 = _waterMeshColorArray;
		}
	}
}
