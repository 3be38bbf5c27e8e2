// Stand-in for the engine's player loop (UnityEngine): the host program calls Step() once a
// frame. It runs the scripts' messages found by name (Awake, OnEnable, Start, FixedUpdate,
// Update, LateUpdate, OnDisable, OnDestroy, OnTrigger*, OnBecameVisible/Invisible), their
// coroutines, trigger overlaps, legacy animations, particles, renderer visibility, end-of-frame
// destroys and scene loading by name. Time advances by a fixed step of 1/60 s a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
	/// <summary>
	/// Runs the scripts' frame loop in place of the engine's. Each Step latches input, then runs
	/// starts, FixedUpdate, triggers, coroutines, Update, animations, particles, LateUpdate,
	/// visibility and queued destroys, in that order. All of these share the static lists of
	/// components, objects and assets, which Reset empties.
	/// </summary>
	public static class Host
	{
		public const float FrameTime = 1f / 60f;

		internal static readonly List<Component> Components = new List<Component>();
		internal static readonly List<GameObject> Objects = new List<GameObject>();
		internal static readonly List<Object> Assets = new List<Object>();
		internal static readonly List<Object> DestroyQueue = new List<Object>();
		static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		static readonly Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>();
		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_Methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();
		static Dictionary<long, Collider[]> s_Contacts = new Dictionary<long, Collider[]>();
		static int s_Frame;
		static double s_Time;

		public static int FrameCount { get { return s_Frame; } }
		public static double TimeNow { get { return s_Time; } }
		public static string SceneName { get; private set; } = "";

		/// <summary>
		/// Set by Application.Quit; the host ends its run when it sees it.
		/// </summary>
		public static bool IsQuitRequested { get; internal set; }

		#region Host

		public static void RegisterScene(string name, Action build) { s_Scenes[name] = build; }

		/// <summary>
		/// The finger as the next frame's Input will report it.
		/// </summary>
		public static void SetPointer(bool down, Vector2 position)
		{
			Input.s_NextDown = down;
			Input.s_NextPosition = position;
		}

		public static void PressKey(KeyCode key) { Input.s_NextKeys.Add(key); }

		public static void Step(int frames)
		{
			for (int i = 0; i < frames && !IsQuitRequested; i++)
			{
				Step();
			}
		}

		public static void Step()
		{
			s_Frame++;
			s_Time += FrameTime;
			Input.Latch();
			RunStarts();
			// FixedUpdate runs exactly once per Step, and time always advances by FrameTime; the
			// engine runs FixedUpdate zero or more times a frame on its own fixed timestep.
			RunPhase("FixedUpdate");
			RunTriggers();
			RunCoroutines(true);
			RunStarts();
			RunPhase("Update");
			RunCoroutines(false);
			foreach (Component c in Components.ToArray())
			{
				if (c is Animation && ((Animation)c).m_EnableSent)
				{
					((Animation)c).Tick(FrameTime);
				}
				else if (c is ParticleSystem && !c.m_Destroyed && c.gameObject.activeInHierarchy)
				{
					((ParticleSystem)c).Tick(FrameTime);
				}
			}
			RunPhase("LateUpdate");
			RunVisibility();
			while (DestroyQueue.Count > 0)
			{
				Object[] queue = DestroyQueue.ToArray();
				DestroyQueue.Clear();
				Array.ForEach(queue, DestroyNow);
			}
		}

		/// <summary>
		/// Drops every object, coroutine and setting, so the next scene starts from frame 0.
		/// </summary>
		public static void Reset()
		{
			Components.ForEach(c => c.m_Destroyed = true);
			Objects.ForEach(o => o.m_Destroyed = true);
			Assets.ForEach(o => o.m_Destroyed = true);
			Components.Clear();
			Objects.Clear();
			Assets.Clear();
			DestroyQueue.Clear();
			s_Coroutines.Clear();
			s_Scenes.Clear();
			s_Contacts.Clear();
			s_Frame = 0;
			s_Time = 0;
			SceneName = "";
			IsQuitRequested = false;
			Input.Reset();
		}

		#endregion

		#region Messages

		static MethodInfo FindMethod(Type type, string name)
		{
			Dictionary<string, MethodInfo> methods;
			if (!s_Methods.TryGetValue(type, out methods))
			{
				s_Methods[type] = methods = new Dictionary<string, MethodInfo>();
			}
			MethodInfo found;
			if (!methods.TryGetValue(name, out found))
			{
				const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
				for (Type t = type; found == null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					found = Array.Find(t.GetMethods(flags), m => m.Name == name && !m.IsAbstract && m.GetParameters().Length <= 1);
				}
				methods[name] = found;
			}
			return found;
		}

		/// <summary>
		/// Calls the named method on the component's class, private ones too, and returns what it
		/// returns; a class without it is skipped.
		/// </summary>
		internal static object Send(Component c, string name, object arg)
		{
			MethodInfo method = FindMethod(c.GetType(), name);
			if (method == null)
			{
				return null;
			}
			try
			{
				return method.Invoke(c, method.GetParameters().Length == 1 ? new[] { arg } : null);
			}
			catch (TargetInvocationException e)
			{
				// The exception leaves Step at once and skips the remaining scripts and phases of
				// the frame, whereas the engine logs a script's exception and goes on.
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
		}

		static void SendToObject(GameObject go, string name, object arg)
		{
			foreach (Component c in go.m_Components.ToArray())
			{
				if (c is MonoBehaviour && c.m_Awoken && !c.m_Destroyed)
				{
					Send(c, name, arg);
				}
			}
		}

		static void RunPhase(string name)
		{
			foreach (Component c in Components.ToArray())
			{
				var mb = c as MonoBehaviour;
				if (mb != null && mb.m_Started && mb.m_EnableSent && !mb.m_Destroyed)
				{
					Send(mb, name, null);
				}
			}
		}

		static void RunStarts()
		{
			foreach (Component c in Components.ToArray())
			{
				var mb = c as MonoBehaviour;
				if (mb != null && !mb.m_Started && mb.m_EnableSent && !mb.m_Destroyed)
				{
					mb.m_Started = true;
					var routine = Send(mb, "Start", null) as IEnumerator;
					if (routine != null)
					{
						StartCoroutine(mb, routine, null);
					}
				}
			}
		}

		#endregion

		#region Lifecycle

		static void CollectAll(Transform t, List<Component> list)
		{
			list.AddRange(t.gameObject.m_Components);
			foreach (Transform child in t.m_Children.ToArray())
			{
				CollectAll(child, list);
			}
		}

		/// <summary>
		/// Every Awake of the batch runs before any of its OnEnable, as when a scene loads.
		/// </summary>
		internal static void Awaken(List<Component> list)
		{
			foreach (Component c in list)
			{
				if (!c.m_Awoken && !c.m_Destroyed && c.gameObject.activeInHierarchy)
				{
					c.m_Awoken = true;
					if (c is MonoBehaviour)
					{
						Send(c, "Awake", null);
					}
				}
			}
			foreach (Component c in list)
			{
				if (c is Behaviour)
				{
					Enable((Behaviour)c);
				}
			}
		}

		static void Enable(Behaviour b)
		{
			if (b.m_Awoken && !b.m_EnableSent && b.m_Enabled && !b.m_Destroyed && b.gameObject.activeInHierarchy)
			{
				b.m_EnableSent = true;
				if (b is MonoBehaviour)
				{
					Send(b, "OnEnable", null);
				}
			}
		}

		static void Disable(Behaviour b)
		{
			if (b.m_EnableSent)
			{
				b.m_EnableSent = false;
				if (b is MonoBehaviour)
				{
					Send(b, "OnDisable", null);
				}
			}
		}

		internal static void OnEnabledChanged(Behaviour b)
		{
			if (b.m_Enabled)
			{
				Enable(b);
			}
			else
			{
				Disable(b);
			}
		}

		internal static void OnHierarchyActiveChanged(GameObject go, bool before)
		{
			if (before == go.activeInHierarchy)
			{
				return;
			}
			var list = new List<Component>();
			CollectAll(go.transform, list);
			if (!before)
			{
				Awaken(list);
				return;
			}
			foreach (Component c in list)
			{
				if (c is Behaviour)
				{
					Disable((Behaviour)c);
				}
				if (c is MonoBehaviour)
				{
					StopCoroutines((MonoBehaviour)c, null);
				}
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.m_Destroyed)
			{
				return;
			}
			var go = obj as GameObject;
			if (go == null && !(obj is Component))
			{
				obj.m_Destroyed = true;
				Assets.Remove(obj);
				return;
			}
			var list = new List<Component>();
			if (go != null)
			{
				CollectAll(go.transform, list);
			}
			else
			{
				list.Add((Component)obj);
			}
			foreach (Component c in list)
			{
				if (c is Behaviour)
				{
					Disable((Behaviour)c);
				}
			}
			foreach (Component c in list)
			{
				if (c is MonoBehaviour && c.m_Awoken)
				{
					Send(c, "OnDestroy", null);
				}
			}
			foreach (Component c in list)
			{
				c.m_Destroyed = true;
				Components.Remove(c);
				c.gameObject.m_Components.Remove(c);
				if (c is MonoBehaviour)
				{
					StopCoroutines((MonoBehaviour)c, null);
				}
				if (go != null && c is Transform)
				{
					c.gameObject.m_Destroyed = true;
					Objects.Remove(c.gameObject);
				}
			}
			if (go != null && go.transform.m_Parent != null)
			{
				go.transform.m_Parent.m_Children.Remove(go.transform);
			}
		}

		#endregion

		#region Coroutines

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
		{
			var co = new Coroutine { m_Owner = owner, m_Routine = routine, m_Name = name };
			s_Coroutines.Add(co);
			Advance(co);
			return co;
		}

		/// <summary>
		/// Runs the routine to its next yield; a yielded IEnumerator runs as a nested coroutine.
		/// </summary>
		static void Advance(Coroutine co)
		{
			if (!co.m_Routine.MoveNext())
			{
				co.m_Done = true;
				s_Coroutines.Remove(co);
				return;
			}
			object wait = co.m_Routine.Current;
			co.m_ResumeFrame = s_Frame + 1;
			if (wait is IEnumerator)
			{
				wait = StartCoroutine(co.m_Owner, (IEnumerator)wait, null);
			}
			else if (wait is WaitForSeconds)
			{
				co.m_ResumeTime = s_Time + ((WaitForSeconds)wait).m_Seconds;
			}
			co.m_Wait = wait;
		}

		static bool IsReady(Coroutine co, bool fixedStep)
		{
			object wait = co.m_Wait;
			if (wait is WaitForFixedUpdate || fixedStep)
			{
				return wait is WaitForFixedUpdate && fixedStep;
			}
			if (s_Frame < co.m_ResumeFrame)
			{
				return false;
			}
			if (wait is WaitForSeconds)
			{
				return s_Time + 1e-6 >= co.m_ResumeTime;
			}
			if (wait is Coroutine)
			{
				return ((Coroutine)wait).m_Done;
			}
			return !(wait is AsyncOperation) || ((AsyncOperation)wait).isDone;
		}

		static void RunCoroutines(bool fixedStep)
		{
			foreach (Coroutine co in s_Coroutines.ToArray())
			{
				if (!co.m_Done && IsReady(co, fixedStep))
				{
					Advance(co);
				}
			}
		}

		internal static void StopCoroutines(MonoBehaviour owner, string name)
		{
			foreach (Coroutine co in s_Coroutines.ToArray())
			{
				if (co.m_Owner == (object)owner && (name == null || co.m_Name == name))
				{
					co.m_Done = true;
					s_Coroutines.Remove(co);
				}
			}
		}

		#endregion

		#region Physics and rendering

		static bool IsLive(Component c, bool enabled)
		{
			return enabled && !c.m_Destroyed && c.gameObject.activeInHierarchy;
		}

		/// <summary>
		/// Overlapping collider pairs where one is a trigger get OnTriggerEnter once, then
		/// OnTriggerStay each step, then OnTriggerExit, on both objects.
		/// </summary>
		static void RunTriggers()
		{
			List<Collider> colliders = Components.FindAll(c => c is Collider && IsLive(c, ((Collider)c).enabled)).ConvertAll(c => (Collider)c);
			var contacts = new Dictionary<long, Collider[]>();
			for (int i = 0; i < colliders.Count; i++)
			{
				for (int j = i + 1; j < colliders.Count; j++)
				{
					Collider a = colliders[i], b = colliders[j];
					// No Rigidbody or layer check is made here; the engine sends trigger messages
					// only when one of the pair has a Rigidbody and their layers may collide.
					if ((a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject && a.Overlaps(b))
					{
						contacts[Math.Min(a.m_Id, b.m_Id) * 100000000L + Math.Max(a.m_Id, b.m_Id)] = new[] { a, b };
					}
				}
			}
			foreach (KeyValuePair<long, Collider[]> pair in contacts)
			{
				SendPair(s_Contacts.ContainsKey(pair.Key) ? "OnTriggerStay" : "OnTriggerEnter", pair.Value);
			}
			foreach (KeyValuePair<long, Collider[]> pair in s_Contacts)
			{
				if (!contacts.ContainsKey(pair.Key) && Array.TrueForAll(pair.Value, c => IsLive(c, c.enabled)))
				{
					SendPair("OnTriggerExit", pair.Value);
				}
			}
			s_Contacts = contacts;
		}

		static void SendPair(string name, Collider[] pair)
		{
			SendToObject(pair[0].gameObject, name, pair[1]);
			SendToObject(pair[1].gameObject, name, pair[0]);
		}

		static void RunVisibility()
		{
			List<Component> cameras = Components.FindAll(c => c is Camera && ((Camera)c).m_EnableSent);
			foreach (Component c in Components.ToArray())
			{
				var renderer = c as Renderer;
				if (renderer == null || renderer.m_Destroyed)
				{
					continue;
				}
				bool visible = IsLive(renderer, renderer.enabled) && cameras.Exists(camera => ((Camera)camera).Sees(renderer.bounds));
				if (visible != renderer.m_IsVisible)
				{
					renderer.m_IsVisible = visible;
					SendToObject(renderer.gameObject, visible ? "OnBecameVisible" : "OnBecameInvisible", null);
				}
			}
		}

		#endregion

		#region Scenes and assets

		/// <summary>
		/// Destroys the scene's root objects but those kept with DontDestroyOnLoad, then builds the
		/// named scene when the host registered one.
		/// </summary>
		internal static void LoadScene(string name)
		{
			// The load runs immediately inside the caller's frame, while the engine's
			// SceneManager.LoadScene completes on the next frame.
			foreach (GameObject go in Objects.ToArray())
			{
				if (!go.m_Destroyed && go.transform.m_Parent == null && !go.m_DontDestroyOnLoad)
				{
					DestroyNow(go);
				}
			}
			SceneName = name;
			Action build;
			// An unregistered name still empties the scene here; the engine logs an error and
			// keeps the current scene.
			if (s_Scenes.TryGetValue(name, out build))
			{
				build();
			}
		}

		/// <summary>
		/// Destroys every asset that no live component reaches through its fields and that is not
		/// flagged to stay.
		/// </summary>
		internal static void UnloadUnusedAssets()
		{
			// The unload finishes at once and counts only what components reach; the engine's
			// Resources.UnloadUnusedAssets runs asynchronously and also examines static fields.
			var reached = new HashSet<object>(ReferenceEqualityComparer.Instance);
			foreach (Component c in Components.ToArray())
			{
				Mark(c, reached, true);
			}
			foreach (Object asset in Assets.ToArray())
			{
				if (!reached.Contains(asset) && (asset.hideFlags & HideFlags.DontUnloadUnusedAsset) == 0)
				{
					DestroyNow(asset);
				}
			}
		}

		static void Mark(object o, HashSet<object> reached, bool root)
		{
			if (o == null || o is string || o is Delegate || o is MemberInfo || o is Pointer)
			{
				return;
			}
			Type type = o.GetType();
			// A component met through a field is left unmarked, so its own turn as a root still
			// walks its fields; arrays of engine objects are walked item by item.
			if (type.IsPrimitive || type.IsEnum || (!root && (o is GameObject || o is Component)) || (!type.IsValueType && !reached.Add(o)))
			{
				return;
			}
			if (type.IsArray || type.Assembly == typeof(object).Assembly)
			{
				if (o is IEnumerable)
				{
					foreach (object item in (IEnumerable)o)
					{
						Mark(item, reached, false);
					}
				}
				return;
			}
			for (Type t = type; t != null; t = t.BaseType)
			{
				foreach (FieldInfo field in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					Mark(field.GetValue(o), reached, false);
				}
			}
		}

		/// <summary>
		/// Copies a hierarchy inactive, component by component, recording each original and its
		/// copy.
		/// </summary>
		internal static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
		{
			var clone = new GameObject(source.name);
			clone.m_ActiveSelf = false;
			clone.tag = source.tag;
			map[source] = clone;
			map[source.transform] = clone.transform;
			clone.transform.m_LocalPosition = source.transform.m_LocalPosition;
			clone.transform.m_LocalRotation = source.transform.m_LocalRotation;
			clone.transform.m_LocalScale = source.transform.m_LocalScale;
			foreach (Component c in source.m_Components)
			{
				if (!(c is Transform))
				{
					var copy = (Component)Activator.CreateInstance(c.GetType(), true);
					copy.m_GameObject = clone;
					clone.m_Components.Add(copy);
					Components.Add(copy);
					map[c] = copy;
				}
			}
			foreach (Transform child in source.transform.m_Children)
			{
				GameObject childClone = CloneHierarchy(child.gameObject, map);
				childClone.transform.m_Parent = clone.transform;
				clone.transform.m_Children.Add(childClone.transform);
				childClone.m_ActiveSelf = child.gameObject.m_ActiveSelf;
			}
			return clone;
		}

		/// <summary>
		/// Copies what the engine serializes: a script's public and [SerializeField] fields, and
		/// the engine components' own fields, never [NonSerialized] ones or delegates; lists and
		/// arrays are copied, references into the copied hierarchy are pointed at the copy.
		/// </summary>
		internal static void CopyFields(Object source, Object target, Dictionary<Object, Object> map)
		{
			bool engine = source.GetType().Assembly == typeof(Host).Assembly;
			for (Type t = source.GetType(); t != typeof(Component) && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (FieldInfo field in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					bool serialized = engine || field.IsPublic || field.IsDefined(typeof(SerializeField), false);
					if (!serialized || field.IsDefined(typeof(NonSerializedAttribute), false) || field.IsInitOnly || typeof(Delegate).IsAssignableFrom(field.FieldType))
					{
						continue;
					}
					object value = field.GetValue(source);
					Object mapped;
					if (value is Object && map.TryGetValue((Object)value, out mapped))
					{
						value = mapped;
					}
					else if (value is Array)
					{
						// Elements are kept as they are, so an array or list holding objects of
						// the copied hierarchy still points at the originals; the engine's
						// Instantiate points them at the copies.
						value = ((Array)value).Clone();
					}
					else if (value is IList && value.GetType().IsGenericType)
					{
						value = Activator.CreateInstance(value.GetType(), value);
					}
					// Other class values, such as a serializable plain class, end up shared by
					// source and copy, whereas the engine copies them by value.
					field.SetValue(target, value);
				}
			}
		}

		#endregion
	}
}
