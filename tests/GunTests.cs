/*
 * Drive GunManager only through Program.Step lines and check what Program exposes: the gun's pose,
 * the shot count, muzzle-blast clones, target velocities and the sight renderers. xUnit creates a
 * new GunTests for each test, so the constructor gives each test a freshly cleared scene. Because
 * Engine and Input are static, these tests depend on xUnit running the tests of one class one
 * after another, which it does by default.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// Each test builds the start's scene and plays frames through its input, as a player would.
public class GunTests {

	public GunTests() {
		Program.BuildScene();
	}

	static int Shots => Object.FindObjectOfType<SteelChallengeManager>().ShotsFired;
	/// <summary>
	/// Blast clones stay counted until their delayed Destroy takes them out of the scene.
	/// </summary>
	static int Blasts => Engine.scene.Count(g => g.name == "MuzzleBlast(Clone)");
	static Vector3 Velocity(GameObject g) => g.GetComponent<Rigidbody>().velocity;
	static Transform GunAt => Program.Gun.transform;

	static void Near(Vector3 expected, Vector3 actual) {
		// The tolerance is one millimetre per vector.
		Assert.True(Vector3.Distance(expected, actual) < 0.001f, expected + " expected, was " + actual);
	}

	// pushed along the line from the gun through the target
	static void PushedAway(GameObject g) {
		// A positive dot product means the velocity points away from the gun.
		Assert.True(Vector3.Dot(Velocity(g), g.transform.position - GunAt.position) > 0f, g.name + " not pushed away");
	}

	// the sight dots' materials, lower case when hidden, then the laser dot's when shown
	static string Sight() {
		// Example: three hidden red dots and a shown green laser give "rrr GreenDot".
		string dots = string.Concat(Program.Dots.Select(d => d.enabled ? d.sharedMaterial.name[0] : char.ToLower(d.sharedMaterial.name[0])));
		return Program.Laser.enabled ? dots + " " + Program.Laser.sharedMaterial.name : dots;
	}

	[Fact]
	public void MouseAimsTheGun() {
		Program.Step("scroll -100");
		Near(new Vector3(0f, 1.6f, -1f), GunAt.position);
		Program.Step("scroll 1000");
		Near(new Vector3(0f, 1.6f, 2f), GunAt.position);
		Program.Step("scroll -5000");
		Near(new Vector3(0f, 1.6f, -7.95f), GunAt.position);
		Program.Step("mouse 1 -1");
		Near(new Vector3(6f, 354f, 0f), GunAt.localEulerAngles);
	}

	[Fact]
	public void ClickFiresAtThePan() {
		Program.Step("click");
		Assert.Equal(1, Shots);
		Assert.Equal(1, Blasts);
		Near(Vector3.zero, Velocity(Program.Pan));
		// The push comes on a later frame, so the pan is still at rest on the click frame.
		Program.Step("");
		PushedAway(Program.Pan);
		Program.Step("wait 1");
		Assert.Equal(0, Blasts);

		// Aiming 10 units up makes a shot that misses every target.
		Program.Step("mouse 0 10 click");
		Program.Step("wait 1");
		Assert.Equal(2, Shots);
		// The pan is skipped because it still moves from the first shot.
		Assert.All(Program.Targets.Skip(1), t => Near(Vector3.zero, Velocity(t)));
	}

	[Fact]
	public void KeyOneCyclesTheSight() {
		// Six presses of 1 come back to the first state.
		string[] states = { "GGG", "RRR", "GRR", "RGG", "rrr GreenDot", "ggg RedDot", "GGG" };
		foreach (string state in states) {
			Assert.Equal(state, Sight());
			Program.Step("1");
			// 9.5 is the front face of the pan's sphere: center at z 10, radius 0.5.
			if (Program.Laser.enabled) Near(new Vector3(0f, 1.6f, 9.5f), Program.Laser.transform.position);
		}
	}

	[Fact]
	public void VRControllerDrivesTheGun() {
		Program.Step("vr");
		Transform controller = Program.Controller.transform;
		Quaternion held = controller.rotation * Quaternion.Euler(246.5f, 0f, 180f);
		Near(controller.position + held * new Vector3(0f, -0.08f, -0.02f), GunAt.position);
		Near(held * Quaternion.Euler(-8f, 0f, 0f) * new Vector3(1f, 2f, 3f), GunAt.rotation * new Vector3(1f, 2f, 3f));

		// A held touchpad fires once; it fires again only after a frame without it.
		Program.Step("trigger");
		Program.Step("touchpad");
		Program.Step("touchpad");
		Assert.Equal(2, Shots);
		Program.Step("");
		Program.Step("touchpad");
		Assert.Equal(3, Shots);

		Program.Step("menu");
		Assert.Equal("RRR", Sight());
		MeshRenderer[] model = Program.Gun.RenderModel.GetComponentsInChildren<MeshRenderer>();
		Assert.All(model, r => Assert.False(r.enabled));
		// Grip and menu together toggle the controller model and change the gun's mount pose.
		Program.Step("grip menu");
		Assert.All(model, r => Assert.True(r.enabled));
		Program.Step("");
		Quaternion mounted = controller.rotation * Quaternion.Euler(0f, 180f, 0f) * Quaternion.Euler(-11f, 0f, 0f);
		Near(controller.position + controller.rotation * new Vector3(0f, -0.13f, -0.125f), GunAt.position);
		Near(mounted * new Vector3(1f, 2f, 3f), GunAt.rotation * new Vector3(1f, 2f, 3f));
		Program.Step("grip menu");
		Assert.All(model, r => Assert.False(r.enabled));
	}

	[Fact]
	public void HideControllerSwitchesOnlyStandardMaterials() {
		Program.Step("");
		Renderer hand = Program.Hand.GetComponentsInChildren<Renderer>().Single(r => r.sharedMaterial.name == "Standard");
		Program.Gun.HideController(true);
		Assert.False(hand.enabled);
		Assert.All(Program.Dots, d => Assert.True(d.enabled));
		Program.Gun.HideController(false);
		Assert.True(hand.enabled);
	}

	[Fact]
	public void OtherTargetsReact() {
		Program.Step("mouse -1 0 click");
		Program.Step("");
		PushedAway(Program.Pan2);
		Program.Step("mouse 2 0 click");
		PushedAway(Program.Target3);
		Program.Step("mouse -3 0 click");
		// The plate is 30 m away, so it is still at rest after 6 frames and moving after 9.
		Program.Step("wait 0.1");
		Near(Vector3.zero, Velocity(Program.Plate));
		Program.Step("wait 0.05");
		PushedAway(Program.Plate);

		Vector3 start = Program.Pan.transform.position;
		Program.Step("mouse 2 0 click");
		Program.Step("wait 0.5");
		// This shot aims at the support, which puts the moved pans back and stops them.
		Program.Step("mouse 0 -1 click");
		Near(start, Program.Pan.transform.position);
		Near(Vector3.zero, Velocity(Program.Pan));
		Near(Vector3.zero, Velocity(Program.Pan2));
	}

	[Fact]
	public void TwoTargetScriptsReactThroughTheFirstChecked() {
		Program.Pan.AddComponent<ReactiveTarget3>();
		Program.Step("click");
		Near(Vector3.zero, Velocity(Program.Pan));
		Program.Step("");
		// 1000/60 is ReactiveTarget3's Force of 1000 times the stub's deltaTime of 1/60, divided
		// by a mass of 1.
		Near(new Vector3(0f, 0f, 1000f / 60f), Velocity(Program.Pan));
	}
}
