// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, UnityEngine.SceneManagement), which no registry serves:
// only what the game's scripts call, plus the engine's own work in Engine: opening a scene from its builder and
// letting game time pass in frames. Nothing is drawn and nothing is heard.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		public string name;

		public static GameObject Instantiate(GameObject original) {
			return Engine.Clone(original);
		}

		/// <summary>
		/// The rotation argument is ignored here, while Unity applies it to the copy's transform.
		/// </summary>
		public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) {
			GameObject copy = Engine.Clone(original);
			copy.transform.position = position;
			return copy;
		}

		/// <summary>
		/// The cast makes a Component passed here throw when its timer runs, while Unity's Destroy
		/// removes just that component. With t of 0 the removal waits for Engine.Step's next timer
		/// pass.
		/// </summary>
		public static void Destroy(Object obj, float t = 0f) {
			Engine.Later(null, t, () => Engine.Remove((GameObject) obj));
		}

		public static void DontDestroyOnLoad(Object target) {
			((GameObject) target).kept = true;
		}
	}

	public class GameObject : Object {
		public string tag = "Untagged";
		public Transform transform;
		internal List<Component> components = new List<Component>();
		internal bool kept;

		public GameObject(string name) {
			this.name = name;
			transform = AddComponent<Transform>();
			Engine.all.Add(this);
			Engine.roots.Add(this);
		}

		public bool activeSelf { get; private set; } = true;
		public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		/// <summary>
		/// Only the flag changes here. Unity would also call OnEnable or OnDisable, and Awake on an
		/// object's first activation.
		/// </summary>
		public void SetActive(bool value) {
			activeSelf = value;
		}

		public T AddComponent<T>() where T : Component {
			return (T) AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType) {
			Component component = (Component) Activator.CreateInstance(componentType);
			component.gameObject = this;
			components.Add(component);
			return component;
		}

		public T GetComponent<T>() {
			return components.OfType<T>().FirstOrDefault();
		}

		// A name, or a path "A/B/C" ending at the object; active objects of the open scene, in the order they were made.
		public static GameObject Find(string name) {
			return Engine.Objects().FirstOrDefault(g => ("/" + Engine.Path(g)).EndsWith("/" + name));
		}

		/// <summary>
		/// A tag that no object carries gives an empty array in this stub, while Unity throws when
		/// the tag is not defined in its tag list.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag) {
			return Engine.Objects().Where(g => g.tag == tag).ToArray();
		}

		public static GameObject FindGameObjectWithTag(string tag) {
			return FindGameObjectsWithTag(tag).FirstOrDefault();
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;

		public T GetComponent<T>() {
			return gameObject.GetComponent<T>();
		}
	}

	public class Transform : Component {
		public Vector3 position;
		public Transform parent { get; private set; }
		internal List<Transform> children = new List<Transform>();

		public void SetParent(Transform p, bool worldPositionStays = true) {
			if (parent != null) parent.children.Remove(this); else Engine.roots.Remove(gameObject);
			parent = p;
			if (p != null) p.children.Add(this); else Engine.roots.Add(gameObject);
		}

		// Inactive children too.
		public Transform Find(string path) {
			Transform t = this;
			foreach (string part in path.Split('/')) {
				t = t?.children.Find(c => c.gameObject.name == part);
			}
			return t;
		}
	}

	public class Behaviour : Component {
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour {
		internal bool started;

		public void StartCoroutine(IEnumerator routine) {
			Engine.Resume(this, routine);
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate) {
			MethodInfo method = GetType().GetMethod(methodName, Engine.flags);
			Action call = null;
			call = () => {
				Engine.Call(this, method);
				Engine.Later(this, repeatRate, call);
			};
			Engine.Later(this, time, call);
		}
	}

	public class WaitForSeconds {
		internal float seconds;

		public WaitForSeconds(float seconds) {
			this.seconds = seconds;
		}
	}

	// The engine's own work: scenes by name, prefabs, frames of game time with coroutines, invokes and timed Destroys.
	public static class Engine {
		public static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		internal static List<GameObject> all = new List<GameObject>();
		internal static List<GameObject> roots = new List<GameObject>();
		internal const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		static List<(long due, Component owner, Action action)> timers = new List<(long, Component, Action)>();
		static long ms;

		// Takes a tree out of the scene: it is neither found nor updated, only copied by Instantiate.
		public static GameObject Prefab(GameObject root) {
			roots.Remove(root);
			return root;
		}

		public static void Load(string scene) {
			foreach (GameObject g in roots.ToArray()) {
				if (!g.kept) Remove(g);
			}
			HashSet<GameObject> old = new HashSet<GameObject>(roots);
			scenes[scene]();
			foreach (GameObject g in roots.ToArray()) {
				if (!old.Contains(g)) Awake(g);
			}
		}

		// One frame: Start once, then Update, for enabled behaviours of active objects; then what fell due before it.
		public static void Step() {
			ms += (long) Math.Round(Time.deltaTime * 1000);
			List<MonoBehaviour> live = Objects().SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(b => b.enabled).ToList();
			foreach (MonoBehaviour b in live) {
				if (!b.started) {
					b.started = true;
					Call(b, b.GetType().GetMethod("Start", flags));
				}
			}
			foreach (MonoBehaviour b in live) {
				Call(b, b.GetType().GetMethod("Update", flags));
			}
			foreach (var timer in timers.Where(t => t.due <= ms).OrderBy(t => t.due).ToList()) {
				timers.Remove(timer);
				if (timer.owner == null || InScene(timer.owner.gameObject)) timer.action();
			}
		}

		public static void Run(float seconds) {
			for (int i = 0; i < Math.Round(seconds / Time.deltaTime); i++) {
				Step();
			}
		}

		// Active objects of the open scene, in the order they were made.
		public static List<GameObject> Objects() {
			return all.Where(g => g.activeInHierarchy && InScene(g)).ToList();
		}

		public static string Path(GameObject g) {
			return g.transform.parent == null ? g.name : Path(g.transform.parent.gameObject) + "/" + g.name;
		}

		static bool InScene(GameObject g) {
			while (g.transform.parent != null) g = g.transform.parent.gameObject;
			return roots.Contains(g);
		}

		internal static void Later(Component owner, float seconds, Action action) {
			timers.Add((ms + (long) Math.Round(seconds * 1000), owner, action));
		}

		internal static void Resume(MonoBehaviour owner, IEnumerator routine) {
			if (routine.MoveNext()) {
				Later(owner, routine.Current is WaitForSeconds wait ? wait.seconds : Time.deltaTime, () => Resume(owner, routine));
			}
		}

		internal static void Call(MonoBehaviour b, MethodInfo method) {
			method?.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null);
		}

		static void Awake(GameObject g) {
			if (!g.activeSelf) return;
			foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().ToArray()) {
				Call(b, b.GetType().GetMethod("Awake", flags));
			}
			foreach (Transform child in g.transform.children.ToArray()) {
				Awake(child.gameObject);
			}
		}

		internal static void Remove(GameObject g) {
			if (!all.Contains(g)) return;
			g.transform.SetParent(null);
			roots.Remove(g);
			Forget(g);
		}

		static void Forget(GameObject g) {
			all.Remove(g);
			foreach (Transform child in g.transform.children) {
				Forget(child.gameObject);
			}
		}

		// A copy of the whole tree with its components; references inside the tree point to the copies, others stay.
		internal static GameObject Clone(GameObject original) {
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy = Copy(original, null, map);
			foreach (KeyValuePair<Object, Object> pair in map) {
				if (pair.Key is Transform || !(pair.Key is Component)) continue;
				for (Type t = pair.Key.GetType(); t != typeof(Component); t = t.BaseType) {
					foreach (FieldInfo f in t.GetFields(flags | BindingFlags.DeclaredOnly)) {
						object value = f.GetValue(pair.Key);
						f.SetValue(pair.Value, value is Object o && map.ContainsKey(o) ? map[o] : value);
					}
				}
			}
			Awake(copy);
			return copy;
		}

		static GameObject Copy(GameObject g, Transform parent, Dictionary<Object, Object> map) {
			GameObject copy = new GameObject(g.name) { tag = g.tag };
			copy.SetActive(g.activeSelf);
			copy.transform.position = g.transform.position;
			if (parent != null) copy.transform.SetParent(parent);
			map[g] = copy;
			map[g.transform] = copy.transform;
			foreach (Component c in g.components) {
				if (!(c is Transform)) map[c] = copy.AddComponent(c.GetType());
			}
			foreach (Transform child in g.transform.children) {
				Copy(child.gameObject, copy.transform, map);
			}
			return copy;
		}
	}

	public struct Vector3 {
		public float x, y, z;

		public Vector3(float x, float y, float z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}
	}

	public struct Quaternion {
		public static Quaternion identity => new Quaternion();
	}

	public struct Color {
		public float r, g, b, a;

		public Color(float r, float g, float b, float a) {
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}
	}

	public struct Color32 {
		public byte r, g, b, a;

		public Color32(byte r, byte g, byte b, byte a) {
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
	}

	public class Sprite : Object { }
	public class AudioClip : Object { }
	public class TextAsset : Object { public string text; }
	public class Animator : Behaviour { }

	public class Camera : Behaviour {
		/// <summary>
		/// This does not check enabled, while Unity's Camera.main gives the first enabled camera
		/// tagged MainCamera.
		/// </summary>
		public static Camera main => GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>();
	}

	// There is no speaker: the clip's name is printed.
	public class AudioSource : Behaviour {
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) {
			Console.WriteLine("(sound: " + clip.name + ")");
		}
	}

	public class AudioListener : Behaviour {
		public static float volume = 1f;
	}

	public class HeaderAttribute : Attribute {
		public HeaderAttribute(string header) { }
	}

	// The values live in one text file of key=value lines, read at first use and written by Save.
	public static class PlayerPrefs {
		static string file = "PlayerPrefs.txt";
		static Dictionary<string, string> prefs;

		public static string path {
			get { return file; }
			set { file = value; prefs = null; }
		}

		static Dictionary<string, string> Prefs() {
			if (prefs == null) {
				prefs = new Dictionary<string, string>();
				if (File.Exists(file)) {
					foreach (string line in File.ReadAllLines(file)) {
						prefs[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
					}
				}
			}
			return prefs;
		}

		public static bool HasKey(string key) => Prefs().ContainsKey(key);
		public static string GetString(string key) => HasKey(key) ? prefs[key] : "";
		public static int GetInt(string key) => HasKey(key) ? int.Parse(prefs[key], CultureInfo.InvariantCulture) : 0;
		public static float GetFloat(string key) => HasKey(key) ? float.Parse(prefs[key], CultureInfo.InvariantCulture) : 0f;
		public static void SetString(string key, string value) => Prefs()[key] = value;
		public static void SetInt(string key, int value) => SetString(key, value.ToString(CultureInfo.InvariantCulture));
		public static void SetFloat(string key, float value) => SetString(key, value.ToString(CultureInfo.InvariantCulture));

		public static void Save() {
			File.WriteAllLines(file, Prefs().Select(p => p.Key + "=" + p.Value));
		}
	}

	public enum SystemLanguage { English, Russian, Unknown }

	public static class Application {
		public static string version => typeof(Application).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion.Split('+')[0];
		public static SystemLanguage systemLanguage => Enum.TryParse(CultureInfo.CurrentUICulture.Parent.EnglishName, out SystemLanguage l) ? l : SystemLanguage.Unknown;
	}

	public static class Screen {
		public static int sleepTimeout;
	}

	public static class SleepTimeout {
		public const int NeverSleep = -1;
	}

	public static class Time {
		/// <summary>
		/// Every frame here is a fixed 0.1 s, so ten Engine.Step calls make one second of game
		/// time, while Unity's deltaTime is the measured length of the last frame.
		/// </summary>
		public static float deltaTime => 0.1f;
	}

	public static class Mathf {
		public static int FloorToInt(float f) => (int) Math.Floor(f);
	}

	public static class Random {
		static System.Random random = new System.Random();

		public static int Range(int min, int max) => random.Next(min, max);
	}

	// The game's Resources folder, copied beside the build output.
	public static class Resources {
		/// <summary>
		/// Whatever T is, this reads a TextAsset from path plus .json and throws when the file is
		/// missing, or when T is another type. Unity's Resources.Load returns null for a missing
		/// asset.
		/// </summary>
		public static T Load<T>(string path) where T : Object {
			return (T) (Object) new TextAsset { text = File.ReadAllText(System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json")) };
		}
	}
}

namespace UnityEngine.UI {
	public class Text : Behaviour {
		public string text;
	}

	public class Image : Behaviour {
		public Sprite sprite;
	}

	public class Slider : Behaviour {
		public float minValue, maxValue, value;
	}

	public struct ColorBlock {
		public Color normalColor, highlightedColor;
	}

	public class Button : Behaviour {
		public bool interactable = true;
		public ColorBlock colors;
	}
}

namespace UnityEngine.SceneManagement {
	public static class SceneManager {
		// Drops the open scene but what DontDestroyOnLoad keeps, builds the named one, then runs its Awakes.
		public static void LoadScene(string sceneName) {
			Engine.Load(sceneName);
		}
	}
}
