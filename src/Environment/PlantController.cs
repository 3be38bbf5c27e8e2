/*
 * Sways a plant by writing a two-component value to its material's slope property, with each axis
 * following its own sine wave between MinSlope and MaxSlope.
 */
using System;
using UnityEngine;

namespace App.Game.Environment {
	[RequireComponent (typeof (MeshRenderer))]
	public class PlantController : MonoBehaviour {
		private Material m_Material;

		/// <summary>
		/// Reading MeshRenderer.material creates a copy for this renderer on first access. That
		/// copy is cached here and destroyed in OnDestroy.
		/// </summary>
		public Material Material {
			get {
				if (m_Material == null && GetComponent<MeshRenderer> () != null) {
					m_Material = GetComponent<MeshRenderer> ().material;
				}
				return m_Material;
			}
		}

		private MeshRenderer m_Renderer;

		public MeshRenderer Renderer {
			get {
				return m_Renderer;
			}
			set {
				m_Renderer = value;
			}
		}

		[SerializeField]
		private Vector2 m_MaxSlope;

		public Vector2 MaxSlope {
			get {
				return m_MaxSlope;
			}
			set {
				m_MaxSlope = value;
			}
		}

		[SerializeField]
		private Vector2 m_MinSlope;

		public Vector2 MinSlope {
			get {
				return m_MinSlope;
			}
			set {
				m_MinSlope = value;
			}
		}

		[SerializeField]
		private Vector2 m_Offset;

		public Vector2 Offset {
			get {
				return m_Offset;
			}
			set {
				m_Offset = value;
			}
		}

		public Vector2 Radians {
			get;
			set;
		}

		[SerializeField]
		private Vector2 m_Speed;

		public Vector2 Speed {
			get {
				return m_Speed;
			}
			set {
				m_Speed = value;
			}
		}

		// MonoBehaviour

		public void OnDestroy () {
			if (m_Material) {
				Destroy (m_Material);
			}
		}

		public void Reset () {
			MaxSlope = new Vector2 (0.025f, 0.15f);
			MinSlope = new Vector2 (-0.025f, -0.15f);
			// Random offsets from 0 to 1 become starting phases in Start, so plants do not sway in
			// step.
			Offset = new Vector2 (UnityEngine.Random.value, UnityEngine.Random.value);
			Speed = new Vector2 (1.0f, 0.7f);
		}

		public void Start () {
			Radians = Offset * Mathf.PI * 2;
			Renderer = GetComponent<MeshRenderer> ();
		}

		public void Update () {
			// Only a visible renderer whose material has the slope property advances its phase, so
			// swaying pauses while off screen.
			if (Renderer.isVisible && Material && Material.HasProperty ("slope")) {
				Vector2 radians = Radians;
				// Speed is in degrees per Update call; for example, 0.7 gives a full y cycle about
				// every 514 calls.
				radians.x += Speed.x * Mathf.Deg2Rad;
				radians.y += Speed.y * Mathf.Deg2Rad;
				Radians = radians;
				// Slope runs from MinSlope to MaxSlope, as sine swings from -1 to 1.
				Material.SetVector ("slope", new Vector4 (
                    MinSlope.x + ((MaxSlope.x - MinSlope.x) * (Mathf.Sin (Radians.x) + 1) * 0.5f), 
                    MinSlope.y + ((MaxSlope.y - MinSlope.y) * (Mathf.Sin (Radians.y) + 1) * 0.5f), 
                    0, 
                    0));
			}
		}
	}
}
