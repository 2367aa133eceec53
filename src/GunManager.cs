/*
 * Positions a pistol model from a tracked SteamVR controller or, when no controller device is
 * available, from mouse and keyboard, and fires shots on input. Each frame Update copies the pose,
 * applies a mount offset and reads the trigger, touchpad, menu, mouse and keys. FireShot registers
 * the shot, plays sound, the slide animation and haptics, spawns a muzzle blast, then raycasts
 * from AimPoint and hands the hit to the first matching target component. Two cyclic enums choose
 * the controller offset and visibility and the sight dot colours; each Cycle call is paired with
 * its Update call, which applies the new state.
 */
using UnityEngine;
using UnityEngine.UI;
using Valve.VR;
using UnityEngine.SceneManagement;
using Valve.VR.InteractionSystem;

public class GunManager : MonoBehaviour {

	public SceneController sceneController;
	public GameObject GunControlObject;
	public GameObject AimPoint;
	public AudioSource soundSource;
	public AudioClip gunShotSound;
	public AudioClip gunShot_Hit;
	public GameObject MuzzleBlastPrefab;
	public Camera SightCamera;
	public SteamVR_RenderModel RenderModel;
	public SteamVR_TrackedObject TrackedObject_SteamVR;
	private SteamVR_Controller Controller_SteamVR;
	private SteamVR_Controller.Device Device_SteamVRController;
	private SteelChallengeManager steelChallengeManager;
	private Animator animator;
	/// <summary>
	/// Push magnitude passed to target reactions and to the HitInfo sent by message.
	/// </summary>
	public float InitialForce = 1000f;
	/// <summary>
	/// Divided by 3.281 in FireShot to get the speed used for steel target hit times.
	/// </summary>
	public float BulletFPS = 739.13f;
	/// <summary>
	/// Accumulated pitch for mouse aiming; yaw is instead read back from the transform each frame.
	/// </summary>
	private float xRotation = 0f;
	private float yRotation = 0f;
	private bool bModelVisible = true;
	/// <summary>
	/// Distance of the gun in front of SightCamera in mouse mode, adjusted by the scroll wheel and
	/// kept within 0.05 to 10.
	/// </summary>
	public float NoVRGunDistance = 8f;
	private float rotationSpeed = 6;
	/// <summary>
	/// Edge detector for the touchpad so a held touch fires one shot, not one per frame.
	/// </summary>
	private bool bAlreadyTouching = false;
	public ImpactPointScript ImpactPointIndicator;
	public Material RedDotMaterial;
	public Material GreenDotMaterial;
	private Renderer FrontSightDotRend;
	private Renderer RearSightDotRightRend;
	private Renderer RearSightDotLeftRend;
	private ControllerHide GunControllerHide;
	private SightDisplayStates SightDisplayState = SightDisplayStates.AllGreen;
	private ControllerDisplayStates ControllerDisplayState = ControllerDisplayStates.ViveControllerAs1911_ControllerNotVisible;
	/// <summary>
	/// Cleared when the controller device is lost, so both display states are applied again once it
	/// returns.
	/// </summary>
	private bool bControllerDisplayStateInitialized = false;
	public UIController UIController1;
	/// <summary>
	/// Subtracted from the 270 degree pitch offset in the two As1911 modes; at 23.5 the gun is
	/// pitched 246.5 degrees.
	/// </summary>
	public float GunAngle = 23.5f;

	private enum SightDisplayStates {
		AllGreen,
		AllRed,
		GreenFrontRedBack,
		RedFrontGreenBack,
		LaserDotGreen,
		LaserDotRed
	}

	private enum ControllerDisplayStates {
		ViveControllerAs1911_ControllerVisible,
		ViveControllerAs1911_ControllerNotVisible,
		ViveControllerInMountOn1911_ControllerVisible,
		ViveControllerInMountOn1911_ControllerNotVisible
	}
	
	void Awake()
	{
		// Cached in Awake so FireShot can trigger the slide animation regardless of Start order.
		animator = GetComponent<Animator>();
	}
	
	void Start () {

		steelChallengeManager = FindObjectOfType<SteelChallengeManager>();
		// These children must exist under slide_Cube.002, or Find returns null and GetComponent
		// throws.
		FrontSightDotRend = transform.Find("slide_Cube.002/FrontSightDot").GetComponent<Renderer>();
		RearSightDotRightRend = transform.Find("slide_Cube.002/RearSightDot_Right").GetComponent<Renderer>();
		RearSightDotLeftRend = transform.Find("slide_Cube.002/RearSightDot_Left").GetComponent<Renderer>();
		// initialize all colors to green to start
		FrontSightDotRend.sharedMaterial = GreenDotMaterial;
		RearSightDotRightRend.sharedMaterial = GreenDotMaterial;
		RearSightDotLeftRend.sharedMaterial = GreenDotMaterial;

		SightDisplayState = SightDisplayStates.AllGreen;
		ControllerDisplayState = ControllerDisplayStates.ViveControllerAs1911_ControllerNotVisible;
		bControllerDisplayStateInitialized = false;
	}
	
	// Update is called once per frame
	void Update () {

		// VR controller
		if (TrackedObject_SteamVR != null && TrackedObject_SteamVR.index != SteamVR_TrackedObject.EIndex.None) {
			// Re-fetched every frame, so a controller that changes index is picked up.
			Device_SteamVRController = SteamVR_Controller.Input((int)TrackedObject_SteamVR.index);
			if (Device_SteamVRController != null) {
				// initialize controller display state
				if (!bControllerDisplayStateInitialized) {
					// While the flag is clear, the stored states are applied to the controller
					// model and sight renderers.
					UpdateControllerDisplayState();
					UpdateSightDisplayState();
				}

				// gun follows the controller object
				transform.position = GunControlObject.transform.position;
				transform.rotation = GunControlObject.transform.rotation;

				switch (ControllerDisplayState) {
				case ControllerDisplayStates.ViveControllerAs1911_ControllerVisible:
				case ControllerDisplayStates.ViveControllerAs1911_ControllerNotVisible:
					// Rotate and Translate work in local space, so order matters: the translation
					// is along the already rotated axes, and the final -8 degree tilt pivots about
					// the shifted origin.
					transform.Rotate(270f - GunAngle, 0f, 180f);
					transform.Translate(new Vector3(0f, -0.08f, -0.02f));
					transform.Rotate(-8f, 0f, 0f);
					break;
				case ControllerDisplayStates.ViveControllerInMountOn1911_ControllerVisible:
				case ControllerDisplayStates.ViveControllerInMountOn1911_ControllerNotVisible:
					// Mount modes translate first, then turn the gun 180 degrees about Y and tilt
					// it 11 degrees, with no GunAngle term.
					transform.Translate(new Vector3(0f, -0.13f, -0.125f));
					transform.Rotate(0f, 180f, 0f);
					transform.Rotate(-11f, 0f, 0f);
					break;
				}

				// touchpad touch fires only once per touch
				if (Device_SteamVRController.GetTouch(SteamVR_Controller.ButtonMask.Axis0)) {
					if (!bAlreadyTouching) {
						FireShot();
						bAlreadyTouching = true;
					}
				} else {
					bAlreadyTouching = false;
				}

				// fire with trigger touch
				if (Device_SteamVRController.GetTouchDown(SteamVR_Controller.ButtonMask.Trigger)) {
					// GetTouchDown is already true for one frame only, so the trigger needs no
					// flag.
					FireShot();
				}

				// change 1911 display
				if (Device_SteamVRController.GetTouchDown(SteamVR_Controller.ButtonMask.ApplicationMenu)) {
					// Grip held while pressing the menu button cycles the controller mount mode;
					// without grip it cycles the sight colours.
					if (Device_SteamVRController.GetTouch(SteamVR_Controller.ButtonMask.Grip)) {
						CycleControllerDisplayState();
						UpdateControllerDisplayState();
					}
					else {
						CycleSightDisplayState();
						UpdateSightDisplayState();
					}
				}
				
			}
			else {
				bControllerDisplayStateInitialized = false;
			}
		}
		
		
		// no VR, mouse & keyboard aiming
		if (TrackedObject_SteamVR == null || Device_SteamVRController == null) {
			// Scroll is scaled by 0.01, so one unit of wheel moves the gun 1 cm before clamping.
			NoVRGunDistance += Input.GetAxis("Mouse ScrollWheel")*.01f;
			if (NoVRGunDistance < 0.05f) NoVRGunDistance = 0.05f;
			if (NoVRGunDistance > 10f) NoVRGunDistance = 10f;
			// The gun is placed along the camera's forward direction at NoVRGunDistance, so it
			// stays centred in view.
			transform.position = SightCamera.transform.position + SightCamera.transform.rotation * Vector3.forward * NoVRGunDistance;
			
			xRotation -= Input.GetAxis("Mouse Y") * rotationSpeed;
			float mouseX = -Input.GetAxis("Mouse X") * rotationSpeed;
			// Yaw is relative: mouse X is added to the current local yaw, while pitch is rebuilt
			// from the accumulated xRotation.
			float yRotation = transform.localEulerAngles.y + mouseX;
			transform.localEulerAngles = new Vector3(xRotation, yRotation, 0f);
			
			if (Input.GetMouseButtonDown(0)) {
				FireShot();
			}
			if (Input.GetKeyDown(KeyCode.Alpha1)) {
				CycleSightDisplayState();
				UpdateSightDisplayState();
			}
		}
	}
	
	/// <summary>
	/// Advances through the four modes in a fixed ring: As1911 visible, not visible, mount visible,
	/// mount not visible, then back.
	/// </summary>
	void CycleControllerDisplayState() {
		switch (ControllerDisplayState) {
		case ControllerDisplayStates.ViveControllerAs1911_ControllerVisible:
			ControllerDisplayState = ControllerDisplayStates.ViveControllerAs1911_ControllerNotVisible;
			break;
		case ControllerDisplayStates.ViveControllerAs1911_ControllerNotVisible:
			ControllerDisplayState = ControllerDisplayStates.ViveControllerInMountOn1911_ControllerVisible;
			break;
		case ControllerDisplayStates.ViveControllerInMountOn1911_ControllerVisible:
			ControllerDisplayState = ControllerDisplayStates.ViveControllerInMountOn1911_ControllerNotVisible;
			break;
		case ControllerDisplayStates.ViveControllerInMountOn1911_ControllerNotVisible:
			ControllerDisplayState = ControllerDisplayStates.ViveControllerAs1911_ControllerVisible;
			break;
		default:
			break;
		}
	}


	/// <summary>
	/// Six-step ring: all green, all red, green front, red front, laser green, laser red, then all
	/// green.
	/// </summary>
	void CycleSightDisplayState() {
		switch (SightDisplayState) {
		case SightDisplayStates.AllGreen:
			SightDisplayState = SightDisplayStates.AllRed;
			break;
		case SightDisplayStates.AllRed:
			SightDisplayState = SightDisplayStates.GreenFrontRedBack;
			break;
		case SightDisplayStates.GreenFrontRedBack:
			SightDisplayState = SightDisplayStates.RedFrontGreenBack;
			break;
		case SightDisplayStates.RedFrontGreenBack:
			SightDisplayState = SightDisplayStates.LaserDotGreen;
			break;
		case SightDisplayStates.LaserDotGreen:
			SightDisplayState = SightDisplayStates.LaserDotRed;
			break;
		case SightDisplayStates.LaserDotRed:
			SightDisplayState = SightDisplayStates.AllGreen;
			break;
		default:
			break;
		}
	}
	
	/// <summary>
	/// Only visibility is decided here; the mount mode affects the pose offset in Update, not this
	/// method.
	/// </summary>
	void UpdateControllerDisplayState() {
		// set desired controller display state
		bool bControllerVisible = false;
		switch (ControllerDisplayState) {
		case ControllerDisplayStates.ViveControllerAs1911_ControllerVisible:
		case ControllerDisplayStates.ViveControllerInMountOn1911_ControllerVisible:
			bControllerVisible = true;
			break;
		case ControllerDisplayStates.ViveControllerAs1911_ControllerNotVisible:
		case ControllerDisplayStates.ViveControllerInMountOn1911_ControllerNotVisible:
			bControllerVisible = false;
			break;
		}
		
		// set controller(s) to desired visibility state
		MeshRenderer[] meshRenders = RenderModel.gameObject.GetComponentsInChildren<MeshRenderer> ();
		foreach (MeshRenderer mr in meshRenders) {
			mr.enabled = bControllerVisible;
		}
	}

	public void HideController(bool bHide) {
		// Searches every Renderer under the gun's parent, including the gun itself.
		Renderer[] meshRenders = transform.parent
			.GetComponentsInChildren<Renderer> ();
		for (int i = 0; i < meshRenders.Length; i++) {
			// Reading .material gives each renderer its own material copy, whose name carries the
			// " (Instance)" suffix; only renderers whose material is named "Standard (Instance)"
			// are toggled.
			if (meshRenders [i].material.name == "Standard (Instance)") {
				meshRenders [i].enabled = !bHide;
			}
		}
	}
	
	/// <summary>
	/// Returns true when none of the render model's mesh renderers is enabled.
	/// </summary>
	bool ValidateControllerNotVisible() {
		// true=controller model is NOT visible, false=some component of the controller model IS visible
		MeshRenderer[] meshRenders = RenderModel.gameObject.GetComponentsInChildren<MeshRenderer> ();
		// Stops at the first enabled renderer; with no renderers it returns true.
		foreach (MeshRenderer mr in meshRenders) {
			if (mr.enabled) {
				return false;
			}
		}
		return true;
	}
	
	void UpdateSightDisplayState() {
		// First pass decides whether the three sight dots or the impact point indicator are shown.
		switch (SightDisplayState) {
		case SightDisplayStates.AllGreen:
		case SightDisplayStates.AllRed:
		case SightDisplayStates.GreenFrontRedBack:
		case SightDisplayStates.RedFrontGreenBack:
			// enable mesh visibility
			FrontSightDotRend.enabled = true;
			RearSightDotRightRend.enabled = true;
			RearSightDotLeftRend.enabled = true;
			// disable Impact Point Indicator
			ImpactPointIndicator.Enabled = false;
			break;
		case SightDisplayStates.LaserDotGreen:
		case SightDisplayStates.LaserDotRed:
			// disable mesh visibility
			FrontSightDotRend.enabled = false;
			RearSightDotRightRend.enabled = false;
			RearSightDotLeftRend.enabled = false;
			// enable Impact Point Indicator
			ImpactPointIndicator.Enabled = true;
			break;
		default:
			break;	
		}
		
		// Second pass sets colours; the laser states also set the hidden dot materials to the
		// colour opposite the indicator dot.
		switch (SightDisplayState) {
		case SightDisplayStates.AllGreen:
			// sight mesh materials
			FrontSightDotRend.sharedMaterial = GreenDotMaterial;
			RearSightDotRightRend.sharedMaterial = GreenDotMaterial;
			RearSightDotLeftRend.sharedMaterial = GreenDotMaterial;
			break;
		case SightDisplayStates.AllRed:
			// sight mesh materials
			FrontSightDotRend.sharedMaterial = RedDotMaterial;
			RearSightDotRightRend.sharedMaterial = RedDotMaterial;
			RearSightDotLeftRend.sharedMaterial = RedDotMaterial;
			break;
		case SightDisplayStates.GreenFrontRedBack:
			// sight mesh materials
			FrontSightDotRend.sharedMaterial = GreenDotMaterial;
			RearSightDotRightRend.sharedMaterial = RedDotMaterial;
			RearSightDotLeftRend.sharedMaterial = RedDotMaterial;
			break;
		case SightDisplayStates.RedFrontGreenBack:
			// sight mesh materials
			FrontSightDotRend.sharedMaterial = RedDotMaterial;
			RearSightDotRightRend.sharedMaterial = GreenDotMaterial;
			RearSightDotLeftRend.sharedMaterial = GreenDotMaterial;
			break;
		case SightDisplayStates.LaserDotGreen:
			// sight mesh materials
			FrontSightDotRend.sharedMaterial = RedDotMaterial;
			RearSightDotRightRend.sharedMaterial = RedDotMaterial;
			RearSightDotLeftRend.sharedMaterial = RedDotMaterial;
			// Impact Point Indicator dot material
			ImpactPointIndicator.PointMaterial = GreenDotMaterial;
			break;
		case SightDisplayStates.LaserDotRed:
			// sight mesh materials
			FrontSightDotRend.sharedMaterial = GreenDotMaterial;
			RearSightDotRightRend.sharedMaterial = GreenDotMaterial;
			RearSightDotLeftRend.sharedMaterial = GreenDotMaterial;
			// Impact Point Indicator dot material
			ImpactPointIndicator.PointMaterial = RedDotMaterial;
			break;
		default:
			break;	
		}
	}

	public void FireShot() {
		// Counted before the raycast, so misses are registered too.
		steelChallengeManager.RegisterShot();

		// shot sound
		soundSource.PlayOneShot(gunShotSound);

		// play slide animation
		animator.SetTrigger("Fire");
		
		// play haptics on controller when shooting
		if (Device_SteamVRController != null) {
			// 1000 is passed as the pulse duration on the touchpad axis.
			Device_SteamVRController.TriggerHapticPulse(1000, EVRButtonId.k_EButton_Axis0);
		}

		// show muzzle blast effect
		GameObject m = Instantiate(MuzzleBlastPrefab);
		m.transform.position = AimPoint.transform.position;
		m.transform.rotation = AimPoint.transform.rotation;
		// Moves the blast 1 cm down in the aim point's own frame and turns it 180 degrees about
		// its local Y; it is removed after one second.
		m.transform.Translate(new Vector3(0f, -.01f, 0f), Space.Self);
		m.transform.Rotate(0f, 180f, 0f, Space.Self);
		Destroy(m, 1f);

		Vector3 AimPoint_Position = AimPoint.transform.position;
		Vector3 AimPoint_Forward = AimPoint.transform.forward;
		Ray theRay = new Ray(AimPoint_Position, AimPoint_Forward);
		RaycastHit hit;
		// Unlimited range along AimPoint's forward; with no hit only the sound, animation and
		// blast happen.
		if (Physics.Raycast(theRay, out hit)) {
			GameObject go = hit.transform.gameObject;
			Debug.Log("Hit " + hit.transform.gameObject.name + hit.point);
			
			// send a HitInfo to the ReactiveTarget script that handles target response rigid body reactions
			HitInfo ht = new HitInfo(hit, InitialForce);
			// Broadcast to every script on the hit object, and no error is raised if none has
			// ReactToHit.
			hit.transform.gameObject.SendMessage("ReactToHit", ht, SendMessageOptions.DontRequireReceiver);
			
			// only targets with a rigid body react
			Rigidbody thatRigidBody = go.GetComponent<Rigidbody>();
			// Objects without a Rigidbody get only the message; otherwise the component checks
			// below run in order and the first match returns.
			if (thatRigidBody != null) {
				// do any of the pie pan target scripts on the object
				ReactiveTarget et = go.GetComponent<ReactiveTarget>();
				if (et != null) {
					// Distance is measured to the target's origin, not the hit point, then scaled
					// by 0.001: 20 m gives 0.02.
					float hitDistance = Vector3.Distance(go.transform.position, AimPoint.transform.position);
					// The force points into the surface, opposite the normal: normal (0,0,1) with
					// 1000 gives (0,0,-1000).
					et.ReactToHit(hit.normal * -InitialForce, hit.point, hitDistance * 0.001f);
					return;
				}
				ReactiveTarget2 et2 = go.GetComponent<ReactiveTarget2>();
				if (et2 != null) {
					float hitDistance = Vector3.Distance(go.transform.position, AimPoint.transform.position);
					et2.ReactToHit(hit, InitialForce, hitDistance * 0.001f);
					return;
				}
				SupportReset sr = go.GetComponent<SupportReset>();
				if (sr != null) {
					// Takes no hit data; only the fact of the hit is passed on.
					sr.ReactToHit();
					return;
				}
				ReactiveTarget3 et3 = go.GetComponent<ReactiveTarget3>();
				if (et3 != null) {
					et3.ReactToHit(hit);
					return;
				}
				SteelChallengeTarget sct = go.GetComponent<SteelChallengeTarget>();
				if (sct != null) {
					float dist = Vector3.Distance(go.transform.position, AimPoint.transform.position);
					// Flight time is distance over speed: 739.13 / 3.281 is about 225.28, so a
					// target 22.5 m away gets a time near 0.1.
					float time = dist / (BulletFPS / 3.281f);
					sct.ReactToHit(hit, InitialForce, time);
				}
			}
		}
	}
}
