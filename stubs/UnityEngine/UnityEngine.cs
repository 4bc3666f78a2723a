// A plain stand-in for the Unity engine: what the scripts call, and the frame loop of Unity's player.
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;
using N = System.Numerics;

namespace UnityEngine;

public record struct Vector3(float x, float y, float z) {
	public static Vector3 zero => default;
	public static Vector3 up => new(0, 1, 0);
	public static Vector3 down => new(0, -1, 0);

	public static implicit operator N.Vector3(Vector3 v) => new(v.x, v.y, v.z);
	public static implicit operator Vector3(N.Vector3 v) => new(v.X, v.Y, v.Z);
	public static Vector3 operator +(Vector3 a, Vector3 b) => N.Vector3.Add(a, b);
	public static Vector3 operator -(Vector3 a, Vector3 b) => N.Vector3.Subtract(a, b);
	public static Vector3 operator *(Vector3 a, float d) => N.Vector3.Multiply(a, d);
	public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => N.Vector3.Lerp(a, b, Math.Clamp(t, 0, 1));
}

public record struct Quaternion(N.Quaternion value) {
	public static Quaternion identity => new(N.Quaternion.Identity);
	public static Quaternion AngleAxis(float angle, Vector3 axis) => new(N.Quaternion.CreateFromAxisAngle(N.Vector3.Normalize(axis), angle * MathF.PI / 180));

	public static Quaternion operator *(Quaternion a, Quaternion b) => new(a.value * b.value);
	public static Vector3 operator *(Quaternion q, Vector3 v) => N.Vector3.Transform(v, q.value);
}

public record struct Rect(float x, float y, float width, float height);

public record struct Ray(Vector3 origin, Vector3 direction);

public record struct RaycastHit(Vector3 point);

public class Object {
	public string name;

	// Copies a prefab into the scene; gives the copy of the given component
	public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
		GameObject prefab = ((Component)original).gameObject;
		GameObject copy = new(prefab.name, prefab.components.Skip(1).Select(c => (Component)c.MemberwiseClone()).ToArray()) { tag = prefab.tag };
		copy.transform.position = position;
		copy.transform.rotation = rotation;
		return copy.components[prefab.components.IndexOf((Component)original)];
	}

	/// <summary>
	/// Only a GameObject is removed, and at once; a component passed here is ignored, whereas Unity
	/// destroys components too and defers destruction to the end of the frame.
	/// </summary>
	public static void Destroy(Object obj) => Engine.objects.Remove(obj as GameObject);
}

public class GameObject : Object {
	public string tag = "Untagged";
	public List<Component> components;
	public Transform transform = new();

	public GameObject(string name, params Component[] parts) {
		this.name = name;
		components = parts.Prepend(transform).ToList();
		components.ForEach(c => c.gameObject = this);
		Engine.objects.Add(this);
	}

	public AudioSource audio => GetComponent<AudioSource>();
	public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
	public bool CompareTag(string tag) => this.tag == tag;
	/// <summary>
	/// A tag that is not defined gives an empty array here, unlike Unity, which throws.
	/// </summary>
	public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.objects.Where(o => o.CompareTag(tag)).ToArray();
}

public class Component : Object {
	public GameObject gameObject;

	public Transform transform => gameObject.transform;
	public AudioSource audio => gameObject.audio;
	public Rigidbody rigidbody => GetComponent<Rigidbody>();
	public T GetComponent<T>() => gameObject.GetComponent<T>();
	public bool CompareTag(string tag) => gameObject.CompareTag(tag);
}

public class Transform : Component {
	public Vector3 position;
	public Quaternion rotation = Quaternion.identity;

	public Vector3 forward => rotation * new Vector3(0, 0, 1);

	public void RotateAround(Vector3 point, Vector3 axis, float angle) {
		Quaternion q = Quaternion.AngleAxis(angle, axis);
		position = point + q * (position - point);
		rotation = q * rotation;
	}

	// Euler angles, Z then X then Y, as in Unity
	public void Rotate(Vector3 eulerAngles) {
		Vector3 e = eulerAngles * (MathF.PI / 180);
		rotation *= new Quaternion(N.Quaternion.CreateFromYawPitchRoll(e.y, e.x, e.z));
	}
}

public class MonoBehaviour : Component {
	/// <summary>
	/// The routine takes its first step only in a later frame's routine pass, unlike Unity, which
	/// runs it to its first yield at once; yielded values are ignored, so each yield waits exactly
	/// one frame.
	/// </summary>
	public void StartCoroutine(IEnumerator routine) => Engine.routines.Add(routine);
}

// An axis-aligned box centred on its transform
public class Collider : Component {
	public Vector3 size;
	public bool isTrigger;
}

public record Collision(GameObject gameObject);

public class Rigidbody : Component {
	/// <summary>
	/// False by default here; Unity's Rigidbody starts with gravity on.
	/// </summary>
	public bool useGravity;
	public Vector3 velocity, angularVelocity;
}

public class Camera : Component {
	public static Camera main;
	// Orthographic: half the screen's height in world units
	public float orthographicSize = 5;

	static readonly Vector3 centre = new(Screen.width / 2, Screen.height / 2, 0);
	float unitsPerPixel => orthographicSize / centre.y;

	public Ray ScreenPointToRay(Vector3 p) => new(transform.position + transform.rotation * ((p - centre) * unitsPerPixel), transform.forward);

	public Vector3 WorldToScreenPoint(Vector3 p) {
		Vector3 local = new Quaternion(N.Quaternion.Inverse(transform.rotation.value)) * (p - transform.position);
		return new(centre.x + local.x / unitsPerPixel, centre.y + local.y / unitsPerPixel, local.z);
	}
}

// No sound device: a sound prints its clip's name
public class AudioSource : Component {
	public AudioClip clip;

	public void PlayOneShot(AudioClip clip) => Console.WriteLine("Sound: " + clip.name);
	public void Play() => PlayOneShot(clip);
}

// A blank placeholder with a name
public class AudioClip : Object {
}

public class GUISkin : Object {
}

// The host's calls: the scene, clicks and frames
public static class Engine {
	public static List<GameObject> objects = new();
	internal static List<IEnumerator> routines = new();
	static HashSet<MonoBehaviour> started = new();

	public static void Reset() {
		objects.Clear();
		routines.Clear();
	}

	// A left click, seen by the next frame
	public static void Click(float x, float y) {
		Input.mousePosition = new(x, y, 0);
		Input.clicked = true;
	}

	public static void Frame() {
		List<MonoBehaviour> behaviours = Components<MonoBehaviour>().ToList();
		behaviours.Where(started.Add).ToList().ForEach(b => Call(b, "Start"));
		behaviours.ForEach(b => Call(b, "Update"));
		// Physics runs after Update, whereas Unity steps physics and sends collision messages
		// before Update.
		Physics.Step();
		routines.RemoveAll(r => !r.MoveNext());
		GUI.texts.Clear();
		behaviours.ForEach(b => Call(b, "OnGUI"));
		Input.clicked = false;
	}

	internal static IEnumerable<T> Components<T>() => objects.ToList().SelectMany(o => o.components.OfType<T>());

	// Unity calls these methods by name, private ones too
	internal static void Call(Component c, string method, params object[] args) {
		c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(c, args);
	}
}

public static class Physics {
	static HashSet<(Collider, Collider)> touching = new();

	// Steps along the ray to the first box it meets, triggers included
	public static bool Raycast(Ray ray, out RaycastHit hit) {
		hit = default;
		for (float t = 0; t < 1000; t += 0.01f) {
			hit.point = ray.origin + ray.direction * t;
			if (OverlapSphere(hit.point, 0).Any()) {
				return true;
			}
		}
		return false;
	}

	public static Collider[] OverlapSphere(Vector3 position, float radius) =>
		Engine.Components<Collider>().Where(c => Distance(position, c.transform.position, c.size) <= radius).ToArray();

	static float Distance(Vector3 point, Vector3 centre, Vector3 size) =>
		N.Vector3.Max(N.Vector3.Abs(point - centre) - (N.Vector3)size / 2, default).Length();

	// Gravity, then a message to the body's behaviours for each new overlap of its box
	internal static void Step() {
		HashSet<(Collider, Collider)> now = new();
		foreach (Rigidbody body in Engine.Components<Rigidbody>()) {
			if (body.useGravity) {
				body.velocity.y -= 9.81f * Time.deltaTime;
			}
			body.transform.position += body.velocity * Time.deltaTime;
			Collider mine = body.GetComponent<Collider>();
			foreach (Collider other in Engine.Components<Collider>()
				.Where(o => o != mine && Distance(mine.transform.position, o.transform.position, mine.size + o.size) == 0)) {
				if (now.Add((mine, other)) && !touching.Contains((mine, other))) {
					// Only the moving body's behaviours get the message, and overlapping bodies
					// are not pushed apart; Unity notifies both objects and resolves solid
					// contacts.
					body.gameObject.components.OfType<MonoBehaviour>().ToList().ForEach(b =>
						Engine.Call(b, other.isTrigger ? "OnTriggerEnter" : "OnCollisionEnter", other.isTrigger ? other : new Collision(other.gameObject)));
				}
			}
		}
		touching = now;
	}
}

public static class Input {
	public static Vector3 mousePosition;
	internal static bool clicked;

	public static bool GetMouseButtonDown(int button) => button == 0 && clicked;
}

public static class GUI {
	public static GUISkin skin;
	// The texts drawn this frame
	public static List<string> texts = new();

	public static void Box(Rect position, string text) => texts.Add(text);
	public static void Label(Rect position, string text) => texts.Add(text);

	// GUI rects have y from the top
	public static bool Button(Rect r, string text) {
		texts.Add(text);
		float x = Input.mousePosition.x, y = Screen.height - Input.mousePosition.y;
		return Input.clicked && x >= r.x && x <= r.x + r.width && y >= r.y && y <= r.y + r.height;
	}
}

public static class Screen {
	public const int width = 800, height = 600;
}

public static class Time {
	/// <summary>
	/// Fixed at 0.02 seconds per frame, however long a frame really takes; in Unity it is measured.
	/// </summary>
	public static float deltaTime = 0.02f;
}

public static class Random {
	static System.Random random = new();

	public static int seed { set { random = new(value); } }
	public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
	public static int Range(int min, int max) => random.Next(min, max);
}

public static class Debug {
	public static void Log(object message) => Console.WriteLine(message);
	public static void LogWarning(object message) => Log(message);
}

public static class SystemInfo {
	public static string deviceUniqueIdentifier => Environment.MachineName;
	public static string operatingSystem => RuntimeInformation.OSDescription;
}

// A real HTTP GET; HttpClient takes the http_proxy setting
public class WWW {
	static readonly HttpClient client = new();
	readonly Task<string> request;

	public WWW(string url) => request = client.GetStringAsync(url);

	public bool isDone => request.IsCompleted;
	public string error => request.IsFaulted ? request.Exception.InnerException.Message : null;
	public string text => request.Result;
	public static string EscapeURL(string s) => Uri.EscapeDataString(s);
}
