// Stand-in for the engine's camera and rendering types (UnityEngine): a perspective Camera that
// projects between world, screen and viewport, renderers whose isVisible is worked out each
// frame by Host, materials holding named properties, meshes and mesh filters. Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode
	{
		Off,
		On,
	}
}

namespace UnityEngine
{
	public enum TransparencySortMode
	{
		Default,
		Perspective,
		Orthographic,
	}

	/// <summary>
	/// Looks down its transform's +z with a vertical field of view and the screen's aspect.
	/// </summary>
	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public Color backgroundColor;
		public TransparencySortMode transparencySortMode;

		public static Camera main
		{
			get { return Array.Find(FindObjectsOfType<Camera>(), c => c.enabled && c.tag == "MainCamera"); }
		}

		float HalfHeight { get { return Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }
		float Aspect { get { return (float)Screen.width / Screen.height; } }

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float h = HalfHeight * local.z;
			return new Vector3(local.x / (h * Aspect) * 0.5f + 0.5f, local.y / h * 0.5f + 0.5f, local.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
		}

		/// <summary>
		/// The point at the given screen position lying position.z in front of the camera.
		/// </summary>
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float h = HalfHeight * position.z;
			var local = new Vector3((position.x / Screen.width * 2 - 1) * h * Aspect, (position.y / Screen.height * 2 - 1) * h, position.z);
			return transform.position + transform.rotation * local;
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 origin = transform.position;
			return new Ray(origin, ScreenToWorldPoint(new Vector3(position.x, position.y, 1)) - origin);
		}

		/// <summary>
		/// True when any corner in front of the camera puts the box over the viewport.
		/// </summary>
		internal bool Sees(Bounds bounds)
		{
			Vector3 lo = bounds.min, hi = bounds.max;
			float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
			bool inFront = false;
			for (int i = 0; i < 8; i++)
			{
				Vector3 v = WorldToViewportPoint(new Vector3((i & 1) == 0 ? lo.x : hi.x, (i & 2) == 0 ? lo.y : hi.y, (i & 4) == 0 ? lo.z : hi.z));
				if (v.z > nearClipPlane)
				{
					inFront = true;
					minX = Math.Min(minX, v.x);
					maxX = Math.Max(maxX, v.x);
					minY = Math.Min(minY, v.y);
					maxY = Math.Max(maxY, v.y);
				}
			}
			return inFront && minX <= 1 && maxX >= 0 && minY <= 1 && maxY >= 0;
		}
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public bool receiveShadows = true;
		public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
		public Material sharedMaterial;
		[NonSerialized] Material m_Instance;
		[NonSerialized] internal bool m_IsVisible;

		/// <summary>
		/// Visible when enabled, active and inside an enabled camera's view at the last frame.
		/// </summary>
		public bool isVisible { get { return m_IsVisible; } }

		/// <summary>
		/// This renderer's own copy of its shared material, made on first use.
		/// </summary>
		public Material material
		{
			get
			{
				if (m_Instance == null)
				{
					m_Instance = sharedMaterial == null ? new Material((Shader)null) : new Material(sharedMaterial);
					sharedMaterial = m_Instance;
				}
				return m_Instance;
			}
			set { sharedMaterial = m_Instance = value; }
		}

		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		/// <summary>
		/// The world box around a local box, through the whole parent chain.
		/// </summary>
		internal static Bounds WorldBounds(Transform t, Bounds local)
		{
			Vector3 lo = local.min, hi = local.max;
			var result = new Bounds(t.TransformPoint(lo), Vector3.zero);
			for (int i = 1; i < 8; i++)
			{
				result.Encapsulate(t.TransformPoint(new Vector3((i & 1) == 0 ? lo.x : hi.x, (i & 2) == 0 ? lo.y : hi.y, (i & 4) == 0 ? lo.z : hi.z)));
			}
			return result;
		}
	}

	public class MeshRenderer : Renderer
	{
		/// <summary>
		/// The mesh filter's mesh in world space, or a point at the position without one.
		/// </summary>
		public override Bounds bounds
		{
			get
			{
				MeshFilter filter = GetComponent<MeshFilter>();
				return filter != null && filter.sharedMesh != null ? WorldBounds(transform, filter.sharedMesh.bounds) : base.bounds;
			}
		}
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
	}

	public class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];

		public Bounds bounds { get; set; }
		public Color32[] colors32 { get; set; }
		public int[] triangles { get; set; }

		/// <summary>
		/// Setting the vertices works out the bounds again.
		/// </summary>
		public Vector3[] vertices
		{
			get { return (Vector3[])m_Vertices.Clone(); }
			set
			{
				m_Vertices = (Vector3[])value.Clone();
				var b = new Bounds(m_Vertices.Length > 0 ? m_Vertices[0] : Vector3.zero, Vector3.zero);
				foreach (Vector3 v in m_Vertices)
				{
					b.Encapsulate(v);
				}
				bounds = b;
			}
		}

		public void MarkDynamic() { }
	}

	public class Shader : Object
	{
		public static int globalMaximumLOD = int.MaxValue;

		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	/// <summary>
	/// Holds the named properties that have been set on it.
	/// </summary>
	public class Material : Object
	{
		readonly Dictionary<string, object> m_Properties;

		public Material(Shader shader)
		{
			m_Properties = new Dictionary<string, object>();
			this.shader = shader;
		}

		public Material(Material source)
		{
			m_Properties = new Dictionary<string, object>(source.m_Properties);
			shader = source.shader;
			name = source.name;
		}

		public Shader shader { get; set; }

		public bool HasProperty(string name) { return m_Properties.ContainsKey(name); }

		public Color GetColor(string name)
		{
			object value;
			return m_Properties.TryGetValue(name, out value) ? (Color)value : new Color(0, 0, 0, 0);
		}

		public void SetColor(string name, Color value) { m_Properties[name] = value; }

		public Vector4 GetVector(string name)
		{
			object value;
			return m_Properties.TryGetValue(name, out value) ? (Vector4)value : new Vector4();
		}

		public void SetVector(string name, Vector4 value) { m_Properties[name] = value; }
	}
}
