// Stand-in for the Unity engine (UnityEngine). It is not the real engine: it holds only the members
// this code and its host call, doing their work plainly. Engine is the stand-in's own part: the
// host registers its scene and prefab recipes there, runs frames and presses keys through it.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class Engine
	{
		public static Dictionary<string, System.Action> scenes = new Dictionary<string, System.Action>();
		public static Dictionary<string, System.Func<GameObject>> prefabs = new Dictionary<string, System.Func<GameObject>>();
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<Routine> routines = new List<Routine>();
		internal static float time;
		internal static KeyCode pressed = KeyCode.None;
		private static int building;
		private static Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

		// Runs frames of Time.deltaTime for the given game time: Start, Update, then coroutines.
		public static void Run(float seconds)
		{
			for(int f = 0, cnt = (int)System.Math.Ceiling(seconds / Time.deltaTime - 0.001f); f < cnt; f++)
			{
				time += Time.deltaTime;
				objects.RemoveAll(o => o.destroyed);
				foreach(GameObject go in objects.ToArray())
				{
					foreach(Component c in go.components.ToArray())
					{
						MonoBehaviour b = c as MonoBehaviour;
						if(b == null || go.destroyed || !go.activeInHierarchy)
							continue;
						if(!b.started)
						{
							b.started = true;
							Call(b, "Start", null);
						}
						Call(b, "Update", null);
					}
				}
				foreach(Routine r in routines.ToArray())
					r.Step();
				pressed = KeyCode.None;
			}
		}

		public static void Press(KeyCode key)
		{
			pressed = key;
			Run(Time.deltaTime);
		}

		internal static void Build(System.Action recipe)
		{
			int first = objects.Count;
			building++;
			recipe();
			building--;
			foreach(GameObject go in objects.GetRange(first, objects.Count - first))
			{
				if(go.transform.parent == null)
					Enable(go);
			}
		}

		// Awake the first time an object is active, OnEnable each time it becomes active.
		internal static void Enable(GameObject go)
		{
			if(building > 0 || go.destroyed || !go.activeInHierarchy)
				return;
			foreach(Component c in go.components.ToArray())
			{
				MonoBehaviour b = c as MonoBehaviour;
				if(b == null)
					continue;
				if(!b.awoken)
				{
					b.awoken = true;
					Call(b, "Awake", null);
				}
				Call(b, "OnEnable", null);
			}
			foreach(Transform child in go.transform.children.ToArray())
				Enable(child.gameObject);
		}

		internal static void Discard(GameObject go)
		{
			go.destroyed = true;
			foreach(Transform child in go.transform.children)
				Discard(child.gameObject);
		}

		// Calls a method by name as Unity does, with the value when it takes one; false when there is none.
		internal static bool Call(Component target, string name, object value)
		{
			string key = target.GetType().FullName + "." + name;
			MethodInfo m;
			if(!methods.TryGetValue(key, out m))
			{
				for(System.Type t = target.GetType(); m == null && t != null; t = t.BaseType)
					m = t.GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
				methods[key] = m;
			}
			if(m == null)
				return false;
			try
			{
				m.Invoke(target, m.GetParameters().Length == 0 ? null : new object[]{ value });
			}
			catch(TargetInvocationException e)
			{
				Debug.LogError(e.InnerException);
			}
			return true;
		}

		internal class Prefab : Object
		{
			internal System.Func<GameObject> recipe;
		}

		internal class Routine
		{
			private MonoBehaviour owner;
			private IEnumerator routine;
			private float resumeAt;

			internal Routine(MonoBehaviour owner, IEnumerator routine)
			{
				this.owner = owner;
				this.routine = routine;
				routines.Add(this);
				Next();
			}

			internal void Step()
			{
				if(owner != null && (owner.gameObject.destroyed || !owner.gameObject.activeInHierarchy))
					routines.Remove(this);
				else if(time >= resumeAt - 0.0001f)
					Next();
			}

			private void Next()
			{
				bool more = false;
				try
				{
					more = routine.MoveNext();
				}
				catch(System.Exception e)
				{
					Debug.LogError(e);
				}
				if(!more)
				{
					routines.Remove(this);
					return;
				}
				WaitForSeconds wait = routine.Current as WaitForSeconds;
				resumeAt = wait == null ? time : time + wait.seconds;
			}
		}
	}

	public class Object
	{
		public virtual string name { get; set; }

		/// <summary>
		/// Unity also destroys components and assets, and does so after the current frame. This
		/// stub casts to GameObject, so anything else throws, and it detaches the object and marks
		/// it and its children destroyed at once.
		/// </summary>
		public static void Destroy(Object obj)
		{
			GameObject go = (GameObject)obj;
			go.transform.parent = null;
			Engine.Discard(go);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			((GameObject)target).kept = true;
		}

		// Builds a fresh copy of a prefab from the recipe the host registered.
		public static Object Instantiate(Object original)
		{
			GameObject copy = null;
			// Unity clones whatever object is passed. This stub builds only from a registered
			// prefab recipe, so any Object that is not a prefab returned by Resources.Load fails
			// the cast.
			Engine.Build(() => copy = ((Engine.Prefab)original).recipe());
			return copy;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> found = new List<T>();
			foreach(GameObject go in Engine.objects)
			{
				if(go.destroyed || !go.activeInHierarchy)
					continue;
				foreach(Component c in go.components)
				{
					if(c is T)
						found.Add(c as T);
				}
			}
			return found.ToArray();
		}
	}

	public class GameObject : Object
	{
		public Transform transform;
		internal List<Component> components = new List<Component>();
		internal bool destroyed;
		internal bool kept;
		private bool active = true;

		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
			Engine.objects.Add(this);
		}

		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

		/// <summary>
		/// Unity sends OnDisable when an object is switched off. This stub sends nothing then and
		/// only runs Awake and OnEnable when an inactive object turns active.
		/// </summary>
		public void SetActive(bool value)
		{
			bool was = activeInHierarchy;
			active = value;
			if(!was)
				Engine.Enable(this);
		}

		/// <summary>
		/// Unity runs Awake and OnEnable as soon as a behaviour is added to an active object. Here
		/// they wait for Engine.Enable, so a behaviour added outside a scene or prefab build or
		/// SetActive gets only Start and Update.
		/// </summary>
		public T AddComponent<T>() where T : Component, new()
		{
			T c = new T();
			c.gameObject = this;
			components.Add(c);
			return c;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(System.Type type)
		{
			return components.Find(c => type.IsInstanceOfType(c));
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach(Component c in components.ToArray())
			{
				if(c is MonoBehaviour && Engine.Call(c, methodName, value))
					received = true;
			}
			if(!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			return Engine.objects.Find(o => !o.destroyed && o.name == name && o.activeInHierarchy);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject;
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

		public T GetComponent<T>()
		{
			return gameObject.GetComponent<T>();
		}
	}

	public class MonoBehaviour : Component
	{
		internal bool awoken;
		internal bool started;

		public void StartCoroutine(IEnumerator routine)
		{
			new Engine.Routine(this, routine);
		}
	}

	public class Transform : Component
	{
		private Transform parentTransform;
		internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Vector3 localScale = new Vector3(1f, 1f, 1f);

		// Setting the parent keeps the world position.
		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				Vector3 world = position;
				if(parentTransform != null)
					parentTransform.children.Remove(this);
				parentTransform = value;
				if(value != null)
					value.children.Add(this);
				position = world;
			}
		}

		/// <summary>
		/// Unity applies each parent's rotation and scale. This stub's world position is only the
		/// sum of local positions up the parents.
		/// </summary>
		public Vector3 position
		{
			get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
			set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
		}

		public Transform Find(string path)
		{
			Transform found = this;
			foreach(string part in path.Split('/'))
			{
				found = found.children.Find(c => c.name == part);
				if(found == null)
					return null;
			}
			return found;
		}

		/// <summary>
		/// Unity also applies rotation and scale to the point; this stub only adds the world
		/// position.
		/// </summary>
		public Vector3 TransformPoint(Vector3 point)
		{
			return position + point;
		}
	}

	public class Camera : Component
	{
	}

	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator *(Vector3 a, float f) { return new Vector3(a.x * f, a.y * f, a.z * f); }
		public static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
		public static Vector3 Lerp(Vector3 a, Vector3 b, float t) { return a + (b - a) * t; }
		public static float Distance(Vector3 a, Vector3 b) { return (float)System.Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z)); }

		public override string ToString()
		{
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
		}
	}

	public struct Color
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b, float a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static Color Lerp(Color from, Color to, float t)
		{
			return new Color(from.r + (to.r - from.r) * t, from.g + (to.g - from.g) * t, from.b + (to.b - from.b) * t, from.a + (to.a - from.a) * t);
		}
	}

	public static class Random
	{
		private static System.Random random = new System.Random();

		// The max is excluded.
		public static int Range(int min, int max)
		{
			return random.Next(min, max);
		}
	}

	public static class Mathf
	{
		public static float Abs(float f) { return System.Math.Abs(f); }
	}

	public static class Time
	{
		/// <summary>
		/// Unity reports the measured frame time; this stub fixes it at a thirtieth of a second.
		/// </summary>
		public static float deltaTime { get { return 1f / 30f; } }
	}

	public enum LogType { Error, Warning, Log }

	public static class Debug
	{
		public static void Log(object message) { Application.Log(message, LogType.Log); }
		public static void LogWarning(object message) { Application.Log(message, LogType.Warning); }
		public static void LogError(object message) { Application.Log(message, LogType.Error); }
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		public static string loadedLevelName;

		internal static void Log(object message, LogType type)
		{
			if(logMessageReceived != null)
				logMessageReceived(message.ToString(), string.Empty, type);
		}

		// Destroys every root that DontDestroyOnLoad does not keep, then builds the scene's recipe.
		public static void LoadLevel(string name)
		{
			System.Action recipe;
			if(!Engine.scenes.TryGetValue(name, out recipe))
			{
				Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			foreach(GameObject go in Engine.objects.ToArray())
			{
				if(!go.destroyed && !go.kept && go.transform.parent == null)
					Object.Destroy(go);
			}
			Engine.objects.RemoveAll(o => o.destroyed);
			loadedLevelName = name;
			Engine.Build(recipe);
		}
	}

	// Kept in a file in the working folder, like a device's storage.
	public static class PlayerPrefs
	{
		private static string file = Path.Combine(Directory.GetCurrentDirectory(), "PlayerPrefs.json");
		private static Dictionary<string, string> prefs;

		private static Dictionary<string, string> Prefs
		{
			get
			{
				if(prefs == null)
					prefs = File.Exists(file) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
				return prefs;
			}
		}

		public static string GetString(string key, string defaultValue)
		{
			string value;
			return Prefs.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static int GetInt(string key, int defaultValue)
		{
			string value;
			return Prefs.TryGetValue(key, out value) ? int.Parse(value) : defaultValue;
		}

		public static void SetString(string key, string value) { Prefs[key] = value; }
		public static void SetInt(string key, int value) { Prefs[key] = value.ToString(); }
		public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
		public static void DeleteAll() { Prefs.Clear(); }
		public static void Save() { File.WriteAllText(file, JsonConvert.SerializeObject(Prefs)); }
	}

	public class WaitForSeconds
	{
		internal float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public enum KeyCode { None, Escape }

	public class SerializeField : System.Attribute
	{
	}

	public class TextAsset : Object
	{
		public string text;
	}

	public class AudioClip : Object
	{
	}

	public static class AudioSource
	{
		// There is no sound device: the clip is logged.
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
		{
			Debug.Log("sound: " + clip.name);
		}
	}

	public static class Input
	{
		public static bool GetKeyDown(KeyCode key) { return Engine.pressed == key; }
	}

	public static class Resources
	{
		// A prefab the host registered, else a file under the output's Resources folder.
		public static Object Load(string path)
		{
			System.Func<GameObject> recipe;
			if(Engine.prefabs.TryGetValue(path, out recipe))
				return new Engine.Prefab { name = path, recipe = recipe };
			string dir = Path.Combine(System.AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
			string[] files = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*") : new string[0];
			if(files.Length == 0)
				return null;
			if(files[0].EndsWith(".wav"))
				return new AudioClip { name = Path.GetFileName(path) };
			return new TextAsset { name = path, text = File.ReadAllText(files[0]) };
		}
	}
}
