/*
 * Builds the visible parts of one water strip. When WaterController calls Setup, it finds or
 * creates child objects named Back, Mask and Water, each with a MeshFilter and a MeshRenderer. It
 * then points them at the controller's shared meshes and turns shadows off.
 */
using UnityEngine;

namespace App.Game.Water {
	public class WaterSegment : MonoBehaviour {
		public Bounds Bounds
		{
			get
			{
				var back = this.Back;
				if (back == null)
				{
					// An empty Bounds, centred at the origin with zero size, is returned until
					// Setup has assigned Back.
					return new Bounds();
				}

				var meshRenderer = back.GetComponent<MeshRenderer>();
				if (meshRenderer == null)
				{
					return new Bounds();
				}

				return meshRenderer.bounds;
			}

		}

		public Transform Back { get; set; }
		public Transform Mask { get; set; }
		public Transform Water { get; set; }

		public void Setup() {
			var waterController = GetComponent<Transform>().parent.GetComponent<WaterController>();
			if (waterController) {
				Back = SetupTransform("Back", waterController.BackMesh);
				Mask = SetupTransform("Mask", waterController.MaskMesh);
				Water = SetupTransform("Water", waterController.TopMesh);
			}
		}

		Transform SetupTransform(string name, Mesh mesh) {
			var t = FindOrCreateTransform(name);

			var meshFilter = t.GetComponent<MeshFilter>();
			// The mesh is shared rather than copied, so the controller's single per-frame update
			// shows in every segment.
			meshFilter.sharedMesh = mesh;

			var meshRenderer = t.GetComponent<MeshRenderer>();
			meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			meshRenderer.receiveShadows = false;

			return t;
		}

		Transform FindOrCreateTransform(string name) {
			var t = GetComponent<Transform>().Find(name);
			if (t == null) {
				var go = new GameObject();
				go.name = name;
				go.AddComponent<MeshFilter>();
				go.AddComponent<MeshRenderer>();
				t = go.GetComponent<Transform>();
				t.parent = GetComponent<Transform>();
				t.localPosition = Vector3.zero;
			}
			return t;
		}
	}
}
