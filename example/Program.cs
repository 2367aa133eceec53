// The start: does Unity's part for GunManager. It builds the scene in code, turns each typed line
// into one frame's input, runs the frames and prints what the player would see and hear.
using System;
using System.Linq;
using UnityEngine;

public static class Program {

	/// <summary>
	/// Static so the tests can reach the built scene; BuildScene overwrites every one of these
	/// fields on each call.
	/// </summary>
	public static GunManager Gun;
	public static GameObject Hand, Controller, Pan, Pan2, Support, Target3, Plate;
	public static GameObject[] Targets;
	public static Renderer[] Dots;
	public static Renderer Laser;
	public static SteamVR_TrackedObject Tracked;

	public static void Main() {
		BuildScene();
		string line;
		while ((line = Console.ReadLine()) != null) {
			Step(line);
			Print();
		}
	}

	/// <summary>
	/// The position is set as a world position, so a child made with the default position sits at
	/// the origin, not at its parent's position.
	/// </summary>
	static GameObject Make(string name, Transform parent, Vector3 position = default) {
		GameObject g = new GameObject(name);
		g.transform.parent = parent;
		g.transform.position = position;
		return g;
	}

	static Renderer Mesh(string name, Transform parent, Material material) {
		// Each renderer gets its own object placed at the parent's position, so the laser dot
		// starts where the gun is.
		MeshRenderer r = Make(name, parent, parent.position).AddComponent<MeshRenderer>();
		r.sharedMaterial = material;
		return r;
	}

	// a target yaw and pitch degrees off the gun's first aim, dist metres away
	static GameObject Target<T>(string name, Transform parent, float yaw, float pitch, float dist) where T : MonoBehaviour, new() {
		// Example: yaw 0, pitch 0, dist 10 gives (0, 1.6, 10), so the pie pan's sphere (radius
		// 0.5) has its front face at z 9.5.
		GameObject g = Make(name, parent, new Vector3(0f, 1.6f, 0f) + Quaternion.Euler(pitch, yaw, 0f) * Vector3.forward * dist);
		g.AddComponent<Rigidbody>();
		g.AddComponent<SphereCollider>();
		g.AddComponent<T>();
		return g;
	}

	public static void BuildScene() {
		// Clears the shared static scene and timers first, so a second call (one per test) starts
		// from nothing.
		Engine.Clear();
		Camera eye = Make("SightCamera", null, new Vector3(0f, 1.6f, -8f)).AddComponent<Camera>();
		Make("SteelChallengeManager", null).AddComponent<SteelChallengeManager>();
		Material green = new Material { name = "GreenDot" }, red = new Material { name = "RedDot" };

		Hand = Make("Hand", null);
		GameObject gun = Make("Gun", Hand.transform);
		gun.AddComponent<Animator>();
		AudioSource sound = gun.AddComponent<AudioSource>();
		Transform slide = Make("slide_Cube.002", gun.transform).transform;
		// The three sight dots share the green material object, so changing it on one renderer
		// without copying would change all three.
		Dots = new[] { "FrontSightDot", "RearSightDot_Right", "RearSightDot_Left" }.Select(n => Mesh(n, slide, green)).ToArray();
		Mesh("HandModel", Hand.transform, new Material { name = "Standard" });
		Laser = Mesh("ImpactPoint", gun.transform, green);
		// The laser dot starts hidden.
		Laser.enabled = false;

		Gun = gun.AddComponent<GunManager>();
		Gun.SightCamera = eye;
		Gun.soundSource = sound;
		Gun.gunShotSound = new AudioClip { name = "gunshot" };
		Gun.gunShot_Hit = new AudioClip { name = "gunshot_hit" };
		Gun.AimPoint = gun;
		Gun.ImpactPointIndicator = Laser.gameObject.AddComponent<ImpactPointScript>();
		Gun.RedDotMaterial = red;
		Gun.GreenDotMaterial = green;
		Gun.MuzzleBlastPrefab = Make("MuzzleBlast", null);

		Controller = Make("Controller", null, new Vector3(0.2f, 1.2f, 0.3f));
		Controller.transform.rotation = Quaternion.Euler(-30f, 10f, 5f);
		Gun.GunControlObject = Controller;
		// The index stays None until a "vr" word sets it.
		Gun.TrackedObject_SteamVR = Tracked = Controller.AddComponent<SteamVR_TrackedObject>();
		Transform model = Make("RenderModel", Controller.transform, Controller.transform.position).transform;
		Gun.RenderModel = model.gameObject.AddComponent<SteamVR_RenderModel>();
		Mesh("body", model, null);
		Mesh("trackpad", model, null);

		Transform stand = Make("Stand", null).transform;
		Pan = Target<ReactiveTarget>("PiePan", stand, 0f, 0f, 10f);
		Pan2 = Target<ReactiveTarget2>("PiePan2", stand, 6f, 0f, 10f);
		Support = Target<SupportReset>("Support", stand, 0f, 6f, 10f);
		Target3 = Target<ReactiveTarget3>("Target3", null, -6f, 0f, 15f);
		Plate = Target<SteelChallengeTarget>("SteelPlate", null, 12f, 0f, 30f);
		Targets = new[] { Pan, Pan2, Support, Target3, Plate };
		// A large sphere 70 m to 130 m out, behind every target, gives rays that pass the targets
		// something to hit.
		Make("Backstop", null, new Vector3(0f, 1.6f, 100f)).AddComponent<SphereCollider>().radius = 30f;
	}

	// one line: the player's input for one frame, or for the first of `wait` seconds of frames
	public static void Step(string line) {
		// Empty words are dropped, so a blank line runs one frame with no input.
		string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		// The same cached Device object is returned on every call for this index, so flags set
		// here are the ones GunManager reads.
		SteamVR_Controller.Device device = SteamVR_Controller.Input((int)SteamVR_TrackedObject.EIndex.Device1);
		int frames = 1;
		for (int i = 0; i < words.Length; i++) {
			switch (words[i]) {
			// Words such as "scroll" take the next word as their argument; a missing argument
			// throws IndexOutOfRangeException, and a non-number throws FormatException.
			case "scroll": Input.axes["Mouse ScrollWheel"] = float.Parse(words[++i]); break;
			case "mouse":
				Input.axes["Mouse X"] = float.Parse(words[++i]);
				Input.axes["Mouse Y"] = float.Parse(words[++i]);
				break;
			case "click": Input.mouseButtonsDown.Add(0); break;
			case "1": Input.keysDown.Add(KeyCode.Alpha1); break;
			case "vr": Tracked.index = SteamVR_TrackedObject.EIndex.Device1; break;
			// touchDown is a press on this frame only; touch is a hold, but it is also cleared
			// after every frame.
			case "trigger": device.touchDown |= SteamVR_Controller.ButtonMask.Trigger; break;
			case "touchpad": device.touch |= SteamVR_Controller.ButtonMask.Axis0; break;
			case "menu": device.touchDown |= SteamVR_Controller.ButtonMask.ApplicationMenu; break;
			case "grip": device.touch |= SteamVR_Controller.ButtonMask.Grip; break;
			// At 60 frames a second, "wait 1" gives 60 frames and "wait 0.05" gives 3. "wait 0"
			// gives no frame at all, so this line's input stays set for the next line's first
			// frame.
			case "wait": frames = (int)MathF.Round(float.Parse(words[++i]) * 60f); break;
			default: Console.WriteLine("unknown input: " + words[i]); break;
			}
		}
		// Input is cleared by Engine.Frame and the touch flags by the next line, so the typed
		// input lasts only for the first frame.
		for (int f = 0; f < frames; f++) {
			Engine.Frame();
			device.touch = device.touchDown = 0;
		}
	}

	static string Show(Renderer r) {
		return r.gameObject.name + (r.enabled ? " shown " : " hidden ") + r.sharedMaterial.name;
	}

	static void Print() {
		Transform g = Gun.transform;
		// The gun's pose is printed in world space, with angles in the range 0 to 360.
		Console.WriteLine($"gun {g.position} angles {g.localEulerAngles} distance {Gun.NoVRGunDistance:F2}");
		Console.WriteLine("shots " + UnityEngine.Object.FindObjectOfType<SteelChallengeManager>().ShotsFired);
		Console.WriteLine("sights: " + string.Join(", ", Dots.Select(Show)));
		Console.WriteLine("laser: " + Show(Laser) + " at " + Laser.transform.position);
		// The model counts as shown if any one of its renderers is enabled.
		Console.WriteLine("controller model " + (Gun.RenderModel.GetComponentsInChildren<MeshRenderer>().Any(r => r.enabled) ? "shown" : "hidden"));
		// Spawned blasts are counted by their clone name until a delayed Destroy removes them.
		Console.WriteLine("muzzle blasts " + Engine.scene.Count(o => o.name == "MuzzleBlast(Clone)"));
		foreach (GameObject t in Targets) {
			Console.WriteLine($"{t.name} at {t.transform.position} moving {t.GetComponent<Rigidbody>().velocity}");
		}
	}
}
