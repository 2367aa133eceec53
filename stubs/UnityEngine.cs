// Stand-in for the Unity engine, which can't run here: only the members that src/, the start and
// the tests call. A transform's pose is its world pose; what the engine shows or plays is printed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using N = System.Numerics;

namespace UnityEngine {

	// the engine's part that runs the scripts, one Frame a frame
	public static class Engine {
		public static readonly List<GameObject> scene = new List<GameObject>();
		static readonly List<(float due, Action act)> pending = new List<(float, Action)>();

		public static void Clear() {
			scene.Clear();
			pending.Clear();
			Time.time = 0f;
		}

		internal static void At(float delay, Action act) {
			pending.Add((Time.time + delay, act));
		}

		public static void Frame() {
			Time.time += Time.deltaTime;
			List<MonoBehaviour> all = scene.SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
			foreach (MonoBehaviour b in all.Where(b => !b.started)) {
				b.started = true;
				b.Call("Start");
			}
			foreach (MonoBehaviour b in all) b.Call("Update");
			foreach (var p in pending.Where(p => p.due <= Time.time + 1e-4f).ToList()) {
				pending.Remove(p);
				p.act();
			}
			// Unlike Unity, where a Rigidbody uses gravity by default, this stub only moves bodies
			// along their velocity, with no gravity and no rotation.
			foreach (Rigidbody rb in scene.SelectMany(g => g.components.OfType<Rigidbody>()))
				rb.transform.position += rb.velocity * Time.deltaTime;
			Input.axes.Clear();
			Input.mouseButtonsDown.Clear();
			Input.keysDown.Clear();
		}
	}

	public class Object {
		public string name;

		public static T Instantiate<T>(T original) where T : Object {
			Object copy;
			// Unlike Unity, which clones a GameObject's components and children, this copies only
			// the position and rotation.
			if (original is GameObject g) {
				GameObject c = new GameObject();
				c.transform.position = g.transform.position;
				c.transform.rotation = g.transform.rotation;
				copy = c;
			} else {
				copy = (Object)original.MemberwiseClone();
			}
			copy.name = original.name + "(Clone)";
			return (T)copy;
		}

		public static void Destroy(Object obj, float t = 0f) {
			// Passing a component removes nothing here; Unity would destroy that component.
			Engine.At(t, () => Engine.scene.Remove(obj as GameObject));
		}

		public static T FindObjectOfType<T>() where T : Object {
			return Engine.scene.SelectMany(g => g.components.OfType<T>()).FirstOrDefault();
		}
	}

	public class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		public readonly Transform transform;

		public GameObject(string name = "New Game Object") {
			this.name = name;
			transform = AddComponent<Transform>();
			Engine.scene.Add(this);
		}

		public T AddComponent<T>() where T : Component, new() {
			T c = new T();
			c.gameObject = this;
			components.Add(c);
			(c as MonoBehaviour)?.Call("Awake");
			return c;
		}

		public T GetComponent<T>() {
			return components.OfType<T>().FirstOrDefault();
		}

		public T[] GetComponentsInChildren<T>() {
			return Engine.scene.Where(g => g.transform.IsChildOf(transform)).SelectMany(g => g.components.OfType<T>()).ToArray();
		}

		/// <summary>
		/// options is ignored; Unity logs an error under RequireReceiver when no method receives
		/// the message.
		/// </summary>
		public void SendMessage(string methodName, object value, SendMessageOptions options) {
			foreach (Component c in components.ToList())
				foreach (MethodInfo m in c.GetType().GetMethods(MonoBehaviour.Flags))
					if (m.Name == methodName && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsInstanceOfType(value))
						m.Invoke(c, new[] { value });
		}
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class Component : Object {
		public GameObject gameObject;
		public Transform transform => gameObject.transform;
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
	}

	public class Behaviour : Component { }

	public class MonoBehaviour : Behaviour {
		internal const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		internal bool started;

		internal void Call(string method) {
			GetType().GetMethod(method, Flags, Type.EmptyTypes)?.Invoke(this, null);
		}

		public void Invoke(string methodName, float time) {
			Engine.At(time, () => Call(methodName));
		}
	}

	public enum Space { World, Self }

	public class Transform : Component {
		public Vector3 position;
		public Quaternion rotation = Quaternion.identity;
		public Transform parent;

		public Vector3 forward => rotation * Vector3.forward;

		public Vector3 localEulerAngles {
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value.x, value.y, value.z); }
		}

		public bool IsChildOf(Transform other) {
			for (Transform t = this; t != null; t = t.parent)
				if (t == other) return true;
			return false;
		}

		public Transform Find(string path) {
			Transform t = this;
			foreach (string n in path.Split('/'))
				t = Engine.scene.FirstOrDefault(g => t != null && g.transform.parent == t && g.name == n)?.transform;
			return t;
		}

		public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) {
			Quaternion r = Quaternion.Euler(x, y, z);
			rotation = relativeTo == Space.Self ? rotation * r : r * rotation;
		}

		public void Translate(Vector3 translation, Space relativeTo = Space.Self) {
			position += relativeTo == Space.Self ? rotation * translation : translation;
		}
	}

	public class Material : Object { }

	public class Renderer : Component {
		public bool enabled = true;
		public Material sharedMaterial;
		private Material own;

		// the renderer's own copy of its material, made on first use
		public Material material {
			get {
				if (sharedMaterial != null && sharedMaterial != own)
					sharedMaterial = own = new Material { name = sharedMaterial.name + " (Instance)" };
				return sharedMaterial;
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class AudioClip : Object { }

	public class AudioSource : Behaviour {
		public void PlayOneShot(AudioClip clip) => Console.WriteLine("sound: " + clip.name);
	}

	public class Animator : Behaviour {
		public void SetTrigger(string name) => Console.WriteLine("animation: " + name);
	}

	public class Camera : Behaviour { }

	public class Rigidbody : Component {
		public float mass = 1f;
		public Vector3 velocity;

		/// <summary>
		/// The position is ignored, so no spin results, unlike Unity, which adds torque for an
		/// off-center point. The velocity change, force times deltaTime over mass, lands at once.
		/// </summary>
		public void AddForceAtPosition(Vector3 force, Vector3 position) {
			velocity += force * (Time.deltaTime / mass);
		}
	}

	public class SphereCollider : Component {
		public float radius = 0.5f;
	}

	public struct Ray {
		public Vector3 origin, direction;

		public Ray(Vector3 origin, Vector3 direction) {
			this.origin = origin;
			this.direction = direction.normalized;
		}
	}

	public struct RaycastHit {
		public Vector3 point, normal;
		public Transform transform;
	}

	public static class Physics {
		// the nearest sphere in front of the ray's origin
		public static bool Raycast(Ray ray, out RaycastHit hit) {
			hit = default;
			float best = float.MaxValue;
			foreach (GameObject g in Engine.scene) {
				SphereCollider s = g.GetComponent<SphereCollider>();
				if (s == null) continue;
				Vector3 oc = ray.origin - g.transform.position;
				float b = Vector3.Dot(oc, ray.direction), d = b * b - Vector3.Dot(oc, oc) + s.radius * s.radius;
				if (d < 0f) continue;
				float t = -b - MathF.Sqrt(d);
				if (t < 0f || t >= best) continue;
				best = t;
				hit.point = ray.origin + ray.direction * t;
				hit.normal = (hit.point - g.transform.position).normalized;
				hit.transform = g.transform;
			}
			return hit.transform != null;
		}
	}

	public struct Vector3 {
		public float x, y, z;

		public Vector3(float x, float y, float z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 zero => new Vector3(0f, 0f, 0f);
		public static Vector3 forward => new Vector3(0f, 0f, 1f);
		public float magnitude => MathF.Sqrt(Dot(this, this));
		public Vector3 normalized => this * (1f / magnitude);

		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => a + b * -1f;
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
		public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
		public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
	}

	public struct Quaternion {
		const float Deg = MathF.PI / 180f;
		N.Quaternion q;

		public static Quaternion identity => new Quaternion { q = N.Quaternion.Identity };

		// z, then x, then y, as Unity turns them; System.Numerics' roll, pitch, yaw is that order
		public static Quaternion Euler(float x, float y, float z) {
			return new Quaternion { q = N.Quaternion.CreateFromYawPitchRoll(y * Deg, x * Deg, z * Deg) };
		}

		public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion { q = a.q * b.q };

		public static Vector3 operator *(Quaternion r, Vector3 v) {
			N.Vector3 n = N.Vector3.Transform(new N.Vector3(v.x, v.y, v.z), r.q);
			return new Vector3(n.X, n.Y, n.Z);
		}

		public Vector3 eulerAngles {
			get {
				Vector3 f = this * Vector3.forward, r = this * new Vector3(1f, 0f, 0f), u = this * new Vector3(0f, 1f, 0f);
				return new Vector3(Degrees(MathF.Asin(Math.Clamp(-f.y, -1f, 1f))), Degrees(MathF.Atan2(f.x, f.z)), Degrees(MathF.Atan2(r.y, u.y)));
			}
		}

		static float Degrees(float radians) => (radians / Deg + 360f) % 360f;
	}

	public static class Time {
		public static float deltaTime = 1f / 60f;
		public static float time;
	}

	public enum KeyCode { Alpha1 }

	// set by the start for each frame, cleared after it
	public static class Input {
		public static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		public static readonly HashSet<int> mouseButtonsDown = new HashSet<int>();
		public static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

		public static float GetAxis(string axisName) => axes.GetValueOrDefault(axisName);
		public static bool GetMouseButtonDown(int button) => mouseButtonsDown.Contains(button);
		public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
	}

	public static class Debug {
		public static void Log(object message) => Console.WriteLine(message);
	}
}

namespace UnityEngine.UI {
	class Text { }
}

namespace UnityEngine.SceneManagement {
	class SceneManager { }
}
