// Stand-in for the engine's object model (UnityEngine): Object, GameObject, Component, Transform,
// Behaviour, MonoBehaviour, ScriptableObject and the attributes the scripts carry. A destroyed
// object compares equal to null; the lifecycle itself is run by Host.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Each Object takes the next number from a static counter as its id, which also serves as its
	/// hash code. Objects other than GameObjects and components enter Host.Assets on construction,
	/// while a new GameObject enters Host.Objects and puts its own Transform in Host.Components.
	/// Destroying, activating, reparenting and enabling all hand off to Host, and activation
	/// changes pass along the activeInHierarchy value from before the change.
	/// </summary>
	[Flags]
	public enum HideFlags
	{
		None = 0,
		DontUnloadUnusedAsset = 32,
		HideAndDontSave = 61,
	}

	public class Object
	{
		static int s_NextId;

		[NonSerialized] internal bool m_Destroyed;
		[NonSerialized] internal readonly int m_Id = ++s_NextId;
		string m_Name = "";

		public Object()
		{
			if (!(this is GameObject) && !(this is Component))
			{
				Host.Assets.Add(this);
			}
		}

		public virtual string name { get { return m_Name; } set { m_Name = value; } }
		public HideFlags hideFlags { get; set; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_Destroyed; }

		public static bool operator ==(Object a, Object b) { return IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b); }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }

		public override bool Equals(object other) { return other is Object && this == (Object)other; }
		public override int GetHashCode() { return m_Id; }
		/// <summary>
		/// This returns only the name, whereas Unity's ToString also appends the type in
		/// parentheses.
		/// </summary>
		public override string ToString() { return name; }

		/// <summary>
		/// Takes effect at the end of the frame.
		/// </summary>
		public static void Destroy(Object obj)
		{
			if (obj)
			{
				Host.DestroyQueue.Add(obj);
			}
		}

		public static void DestroyImmediate(Object obj)
		{
			if (obj)
			{
				Host.DestroyNow(obj);
			}
		}

		public static void DontDestroyOnLoad(Object target)
		{
			// This marks the root of whatever hierarchy the target is in, whereas Unity applies
			// DontDestroyOnLoad only to root GameObjects or components on them. An argument that
			// is neither a GameObject nor a Component fails the cast here, while Unity accepts any
			// Object.
			GameObject go = target as GameObject ?? ((Component)target).gameObject;
			go.transform.root.gameObject.m_DontDestroyOnLoad = true;
		}

		/// <summary>
		/// Clones a GameObject with its children and the serialized field values of their
		/// components; references inside the copied hierarchy point into the copy.
		/// </summary>
		public static Object Instantiate(Object original)
		{
			// Anything other than a GameObject or Component, such as a ScriptableObject, fails
			// this cast and throws, whereas Unity's Instantiate clones any Object.
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			var map = new Dictionary<Object, Object>();
			GameObject clone = Host.CloneHierarchy(source, map);
			clone.name = source.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> pair in map)
			{
				if (pair.Key is Component && !(pair.Key is Transform))
				{
					Host.CopyFields(pair.Key, pair.Value, map);
				}
			}
			Transform t = clone.transform;
			t.localPosition = source.transform.position;
			t.localRotation = source.transform.rotation;
			clone.SetActive(source.activeSelf);
			return original is GameObject ? clone : map[original];
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var found = new List<T>();
			foreach (Component c in Host.Components.ToArray())
			{
				if (c is T && c.gameObject.activeInHierarchy && !c.m_Destroyed)
				{
					found.Add((T)(Object)c);
				}
			}
			return found.ToArray();
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_ActiveSelf = true;
		internal bool m_DontDestroyOnLoad;
		readonly Transform m_Transform;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			m_Transform = new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			Host.Components.Add(m_Transform);
			Host.Objects.Add(this);
		}

		public Transform transform { get { return m_Transform; } }
		public string tag { get; set; } = "Untagged";
		public bool activeSelf { get { return m_ActiveSelf; } }

		public bool activeInHierarchy
		{
			get { return m_ActiveSelf && (m_Transform.m_Parent == null || m_Transform.m_Parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value)
			{
				return;
			}
			bool before = activeInHierarchy;
			m_ActiveSelf = value;
			Host.OnHierarchyActiveChanged(this, before);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		/// <summary>
		/// Components named by RequireComponent are added first when missing.
		/// </summary>
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (GetComponent(require.m_Type) == null)
				{
					AddComponent(require.m_Type);
				}
			}
			var component = (Component)Activator.CreateInstance(type, true);
			component.m_GameObject = this;
			m_Components.Add(component);
			Host.Components.Add(component);
			if (activeInHierarchy)
			{
				Host.Awaken(new List<Component> { component });
			}
			return component;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components)
			{
				if (type.IsInstanceOfType(c))
				{
					return c;
				}
			}
			return null;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public T[] GetComponents<T>()
		{
			var found = new List<T>();
			foreach (Component c in m_Components)
			{
				if (c is T)
				{
					found.Add((T)(object)c);
				}
			}
			return found.ToArray();
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			T[] found = GetComponentsInChildren<T>(includeInactive);
			return found.Length > 0 ? found[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var found = new List<T>();
			Collect(m_Transform, includeInactive, found);
			return found.ToArray();
		}

		static void Collect<T>(Transform t, bool includeInactive, List<T> found)
		{
			if (!includeInactive && !t.gameObject.activeInHierarchy)
			{
				return;
			}
			found.AddRange(t.gameObject.GetComponents<T>());
			foreach (Transform child in t.m_Children.ToArray())
			{
				Collect(child, includeInactive, found);
			}
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = m_Transform; t != null; t = t.m_Parent)
			{
				T found = t.gameObject.GetComponent<T>();
				if (found != null)
				{
					return found;
				}
			}
			return default(T);
		}

		/// <summary>
		/// Calls the named method on every MonoBehaviour of this object, disabled ones too.
		/// </summary>
		public void SendMessage(string methodName)
		{
			foreach (Component c in m_Components.ToArray())
			{
				if (c is MonoBehaviour)
				{
					Host.Send(c, methodName, null);
				}
			}
		}
	}

	public class Component : Object
	{
		[NonSerialized] internal GameObject m_GameObject;
		[NonSerialized] internal bool m_Awoken;

		public GameObject gameObject { get { return m_GameObject; } }
		public Transform transform { get { return m_GameObject.transform; } }
		public override string name { get { return m_GameObject.name; } set { m_GameObject.name = value; } }
		public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }

		public Component GetComponent(Type type) { return m_GameObject.GetComponent(type); }
		public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(); }
		public void SendMessage(string methodName) { m_GameObject.SendMessage(methodName); }
	}

	/// <summary>
	/// Position, rotation and scale relative to the parent; world values go through the whole
	/// parent chain.
	/// </summary>
	public class Transform : Component
	{
		internal Vector3 m_LocalPosition;
		internal Quaternion m_LocalRotation = Quaternion.identity;
		internal Vector3 m_LocalScale = Vector3.one;
		[NonSerialized] internal Transform m_Parent;
		[NonSerialized] internal readonly List<Transform> m_Children = new List<Transform>();

		public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
		public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; } }
		public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }
		public Vector3 localEulerAngles { get { return m_LocalRotation.eulerAngles; } set { m_LocalRotation = Quaternion.Euler(value); } }
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Transform root { get { return m_Parent == null ? this : m_Parent.root; } }

		public Vector3 position
		{
			get { return m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
			set { m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
			set { m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
		}

		public Vector3 lossyScale
		{
			get { return m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); }
		}

		/// <summary>
		/// Setting the parent keeps the world position, rotation and scale.
		/// </summary>
		public Transform parent
		{
			get { return m_Parent; }
			set
			{
				if (value == m_Parent)
				{
					return;
				}
				Vector3 worldPosition = position, worldScale = lossyScale;
				Quaternion worldRotation = rotation;
				bool before = gameObject.activeInHierarchy;
				if (m_Parent != null)
				{
					m_Parent.m_Children.Remove(this);
				}
				m_Parent = value;
				if (value != null)
				{
					value.m_Children.Add(this);
				}
				position = worldPosition;
				rotation = worldRotation;
				Vector3 parentScale = value == null ? Vector3.one : value.lossyScale;
				m_LocalScale = new Vector3(worldScale.x / parentScale.x, worldScale.y / parentScale.y, worldScale.z / parentScale.z);
				Host.OnHierarchyActiveChanged(gameObject, before);
			}
		}

		public Vector3 TransformPoint(Vector3 point)
		{
			Vector3 local = m_LocalRotation * Vector3.Scale(m_LocalScale, point) + m_LocalPosition;
			return m_Parent == null ? local : m_Parent.TransformPoint(local);
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			Vector3 local = (m_Parent == null ? point : m_Parent.InverseTransformPoint(point)) - m_LocalPosition;
			local = Quaternion.Inverse(m_LocalRotation) * local;
			return new Vector3(local.x / m_LocalScale.x, local.y / m_LocalScale.y, local.z / m_LocalScale.z);
		}

		/// <summary>
		/// Finds a descendant by a path of child names such as "Actions/House", inactive ones too.
		/// </summary>
		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/'))
			{
				t = t.m_Children.Find(child => child.name == part);
				if (t == null)
				{
					return null;
				}
			}
			return t;
		}
	}

	public class Behaviour : Component
	{
		internal bool m_Enabled = true;
		[NonSerialized] internal bool m_EnableSent;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled != value)
				{
					m_Enabled = value;
					Host.OnEnabledChanged(this);
				}
			}
		}

	}

	/// <summary>
	/// Scripts get their messages from Host by name; coroutines run in Host's frame.
	/// </summary>
	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool m_Started;

		public Coroutine StartCoroutine(IEnumerator routine) { return Host.StartCoroutine(this, routine, null); }

		public Coroutine StartCoroutine(string methodName)
		{
			return Host.StartCoroutine(this, (IEnumerator)Host.Send(this, methodName, null), methodName);
		}

		public void StopCoroutine(string methodName) { Host.StopCoroutines(this, methodName); }

		public void StopAllCoroutines() { Host.StopCoroutines(this, null); }
	}

	public class ScriptableObject : Object
	{
		/// <summary>
		/// This only constructs the object; it does not send Awake or OnEnable, which Unity does
		/// when it creates a ScriptableObject this way.
		/// </summary>
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)Activator.CreateInstance(typeof(T), true); }
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;

		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Routine;
		internal string m_Name;
		internal object m_Wait;
		internal int m_ResumeFrame;
		internal double m_ResumeTime;
		internal bool m_Done;
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		internal readonly Type m_Type;

		public RequireComponent(Type type) { m_Type = type; }
	}

	public sealed class ExecuteInEditMode : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public abstract class PropertyAttribute : Attribute
	{
	}
}
