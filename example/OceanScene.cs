using System;
using App.Game;
using App.Game.Actions;
using App.Game.Actions.Traps;
using App.Game.Actions.Traps.Conditions;
using App.Game.Audio;
using App.Game.Cameras;
using App.Game.Environment;
using App.Game.Flows;
using App.Game.Music;
using App.Game.Players;
using App.Game.Triggers;
using App.Game.Water;
using CalterelApp;
using CalterelEngine;
using CalterelTouch;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Example
{
	/// <summary>
	/// Builds the ocean scene as the engine loads it: inactive, with every child the scripts look
	/// up by name and blank placeholder art (animations with frame counts and rates, no images),
	/// then activated.
	/// </summary>
	public static class OceanScene
	{
		public const string Name = "Ocean";

		/// <summary>
		/// Starts the app as it starts: the touch dispatcher and mesh loader first, kept across
		/// scenes, then the ocean scene loaded by name. addActions gets the inactive scene root,
		/// to add what a run needs before the scene is activated.
		/// </summary>
		public static GameController Load(Action<Transform> addActions = null)
		{
			Host.Reset();
			var app = new GameObject("App");
			Object.DontDestroyOnLoad(app);
			app.AddComponent<TouchDispatcher>();
			app.AddComponent<MeshLoader>();
			Host.RegisterScene(Name, () =>
			{
				GameObject root = Build();
				if (addActions != null)
				{
					addActions(root.transform);
				}
				root.SetActive(true);
			});
			SceneManager.LoadScene(Name);
			return Object.FindObjectsOfType<GameController>()[0];
		}

		/// <summary>
		/// The scene root, inactive: camera, player, the house, music, audio, wrap, water and
		/// scenery.
		/// </summary>
		public static GameObject Build()
		{
			var root = new GameObject(Name);
			root.SetActive(false);
			root.AddComponent<GameController>();
			root.AddComponent<GameFixer>();
			root.AddComponent<BackButtonListener>().quitOnBack = true;

			GameObject camera = Node("Camera", root.transform, new Vector3(8, 5, -7.5f));
			camera.tag = "MainCamera";
			camera.AddComponent<Camera>().fieldOfView = Game.FieldOfView;
			camera.AddComponent<CameraController>();
			// The button rides with the camera in the view's top left corner.
			GameObject home = Show(Node("HomeButton", camera.transform, new Vector3(-3.2f, 1.65f, 7.5f)), new Vector2(0.5f, 0.5f));
			home.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 0.1f);
			home.AddComponent<HomeButton>();

			BuildPlayer(root.transform, new Vector3(8, 5, 0));

			GameObject house = AddAction(Node("Actions", root.transform, Vector3.zero).transform, "House", new Vector3(8, 5, 0), typeof(TrapController), typeof(FixedFlow), 2,
				typeof(TrapLoader), typeof(SnapToNextElementCondition), typeof(ReleaseOnLastElementCondition), typeof(IdleWhenLastElementNotTriggeredCondition));
			foreach (PlayerBlocking blocking in house.GetComponentsInChildren<PlayerBlocking>(true))
			{
				blocking.ExitFrame = 10;
			}

			GameObject music = Node("Music", root.transform, Vector3.zero);
			music.AddComponent<MusicController>();
			foreach (string ambient in new[] { "AmbientAboveWater", "AmbientBelowWater" })
			{
				Node(ambient, music.transform, Vector3.zero).AddComponent<AudioSource>().clip = AudioClip.Create(ambient, 44100 * 60, 1, 44100, true);
			}
			Node("Audio", root.transform, Vector3.zero).AddComponent<AudioController>();
			Node("Wrap", root.transform, Vector3.zero).AddComponent<WrapController>();

			GameObject water = Node("Water", root.transform, Vector3.zero);
			water.AddComponent<WaterController>();
			for (int i = 1; i <= 4; i++)
			{
				Node("Segment" + i, water.transform, Vector3.zero).AddComponent<WaterSegment>();
			}

			Transform environment = Node("Environment", root.transform, Vector3.zero).transform;
			GameObject cloud = Node("Cloud", Node("Clouds", environment, Vector3.zero).transform, new Vector3(12, 12, 5));
			cloud.AddComponent<Wrap>();
			cloud.AddComponent<CloudController>();
			Node("Sun", environment, new Vector3(14, 12.5f, 10)).AddComponent<SunController>();
			GameObject boat = Node("TugBoat", environment, new Vector3(10, Game.WaterSurfaceInMeters, 0));
			boat.AddComponent<Wrap>();
			boat.AddComponent<BoatController>().Reset();
			GameObject plant = Show(Node("Plant", environment, new Vector3(9, 3.5f, 0.5f)), new Vector2(1, 2));
			plant.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Plant"));
			plant.GetComponent<MeshRenderer>().sharedMaterial.SetVector("slope", new Vector4());
			plant.AddComponent<PlantController>().Reset();
			return root;
		}

		static void BuildPlayer(Transform root, Vector3 position)
		{
			GameObject player = Node("Player", root, position);
			player.tag = "Player";
			player.AddComponent<BoxCollider>().size = new Vector3(0.6f, 0.4f, 1);
			Transform flip = Node("Flip", Node("Rotate", player.transform, Vector3.zero).transform, Vector3.zero).transform;
			string[] names = { "Chomp", "Idle", "IdleBubbles", "IdleToOtherSide", "IdleToSameSide", "IdleWave", "Move", "MoveToIdle", "Roll", "Trick" };
			// The move strip holds 9 headings of 24 frames; turns and the roll hold 21.
			int[] frames = { 12, 24, 24, 21, 21, 24, 9 * 24, 21, 21, 24 };
			for (int i = 0; i < names.Length; i++)
			{
				Animated(flip, names[i], Art(names[i], frames[i], names[i] == "Idle" || names[i] == "Move"), false);
			}
			Node("Bubbles", Node("Particles", flip, Vector3.zero).transform, Vector3.zero).AddComponent<ParticleSystem>();
			player.AddComponent<PlayerController>();
			Bake(player);
		}

		/// <summary>
		/// Adds an action as the scene holds one: the controller on the action object; its Flow
		/// (flow type and MeshSet) with Idle, Appear and Poster elements and N elements 3 m apart,
		/// each with Hit and Done animations, a Blocking (a camera tracking clip 2.5 m to the
		/// right, PlayerIn, PlayerOut 1.5 m to the right) and a Trigger for the player and touches.
		/// Loader types in parts go on a Loader child the size of the action; the others are
		/// conditions and go on the Flow.
		/// </summary>
		public static GameObject AddAction(Transform parent, string name, Vector3 position, Type controller, Type flow, int elements, params Type[] parts)
		{
			GameObject action = Node(name, parent, position);
			Transform flowTransform = Node("Flow", action.transform, Vector3.zero).transform;
			flowTransform.gameObject.AddComponent(flow);
			flowTransform.gameObject.AddComponent<MeshSet>();
			Animated(flowTransform, "Idle", Art(name + "/Idle", 24, true), true);
			Animated(flowTransform, "Appear", Art(name + "/Appear", 12, false), true);
			Show(Node("Poster", flowTransform, Vector3.zero), new Vector2(2, 2)).AddComponent<MeshSetElement>();
			for (int i = 1; i <= elements; i++)
			{
				Transform element = Node("Element" + i, flowTransform, new Vector3((i - 1) * 3, 0, 0)).transform;
				element.gameObject.AddComponent<FlowElement>();
				Animated(element, "Hit", Art(name + "/Element" + i + "/Hit", 30, false), true);
				Animated(element, "Done", Art(name + "/Element" + i + "/Done", 12, false), true);
				Transform blocking = Node("Blocking", element, Vector3.zero).transform;
				Node("PlayerIn", blocking, Vector3.zero);
				Node("PlayerOut", blocking, new Vector3(1.5f, 0, 0));
				GameObject tracking = Node("CameraTracking", blocking, new Vector3(0, 0, -7.5f));
				tracking.AddComponent<CameraTracking>().GetComponent<Animation>().clip = Track(new Vector3(0, 0, -7.5f), new Vector3(2.5f, 0, -7.5f), 1);
				blocking.gameObject.AddComponent<CameraBlocking>();
				PlayerBlocking playerBlocking = blocking.gameObject.AddComponent<PlayerBlocking>();
				playerBlocking.Reset();
				playerBlocking.ExitDirection = PlayerBlockingDirection.Right;
				GameObject trigger = Node("Trigger", element, Vector3.zero);
				trigger.AddComponent<BoxCollider>().size = new Vector3(1.2f, 1.2f, 1);
				trigger.AddComponent<PlayerTrigger>();
				trigger.AddComponent<PlayerTriggerAdaptor>();
				trigger.AddComponent<TouchTrigger>();
			}
			action.AddComponent(controller);
			foreach (Type part in parts)
			{
				if (typeof(ActionLoader).IsAssignableFrom(part))
				{
					Show(Node("Loader", action.transform, new Vector3((elements - 1) * 1.5f, 0, 0)), new Vector2(elements * 3, 3)).AddComponent(part);
				}
				else
				{
					flowTransform.gameObject.AddComponent(part);
				}
			}
			return action;
		}

		/// <summary>
		/// Gives every animation under the object its frames, as art kept in the scene rather than
		/// loaded on demand.
		/// </summary>
		public static void Bake(GameObject go)
		{
			foreach (MeshAnimator animator in go.GetComponentsInChildren<MeshAnimator>(true))
			{
				MeshAnimation animation = animator.Animation;
				animation.Frames = new Mesh[animation.FrameCount];
				for (int i = 0; i < animation.FrameCount; i++)
				{
					animation.Frames[i] = new Mesh { name = animation.name + "/" + i };
				}
				animator.Animation = animation;
			}
		}

		/// <summary>
		/// A blank animation at 24 frames a second with a 2 m crop.
		/// </summary>
		public static MeshAnimation Art(string name, int frames, bool loop)
		{
			MeshAnimation animation = ScriptableObject.CreateInstance<MeshAnimation>();
			animation.name = name;
			animation.FrameCount = frames;
			animation.IsLooping = loop;
			animation.CropSize = new Vector2(2, 2);
			return animation;
		}

		public static AnimationClip Track(Vector3 from, Vector3 to, float length)
		{
			var clip = new AnimationClip { name = "Track" };
			clip.SetCurve("", typeof(Transform), "localPosition.x", AnimationCurve.Linear(0, from.x, length, to.x));
			clip.SetCurve("", typeof(Transform), "localPosition.y", AnimationCurve.Linear(0, from.y, length, to.y));
			clip.SetCurve("", typeof(Transform), "localPosition.z", AnimationCurve.Linear(0, from.z, length, to.z));
			return clip;
		}

		public static GameObject Node(string name, Transform parent, Vector3 localPosition)
		{
			var go = new GameObject(name);
			go.transform.parent = parent;
			go.transform.localPosition = localPosition;
			return go;
		}

		static MeshAnimator Animated(Transform parent, string name, MeshAnimation animation, bool element)
		{
			GameObject go = Node(name, parent, Vector3.zero);
			go.AddComponent<MeshFilter>();
			go.AddComponent<MeshRenderer>();
			if (element)
			{
				go.AddComponent<MeshSetElement>();
			}
			MeshAnimator animator = go.AddComponent<MeshAnimator>();
			animator.Animation = animation;
			return animator;
		}

		/// <summary>
		/// A blank quad of the given size, centred on the object, that the camera can see.
		/// </summary>
		public static GameObject Show(GameObject go, Vector2 size)
		{
			Vector2 h = size * 0.5f;
			go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = go.name, vertices = new[] { new Vector3(-h.x, -h.y, 0), new Vector3(h.x, h.y, 0) } };
			go.AddComponent<MeshRenderer>();
			return go;
		}
	}
}
