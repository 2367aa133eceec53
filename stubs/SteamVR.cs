// Stand-in for SteamVR and its hand controller, a device that can't be had here: the start sets
// the touch state of each frame; the haptic pulse is printed.
using System;
using UnityEngine;
using Valve.VR;

public class SteamVR_TrackedObject : MonoBehaviour {
	public enum EIndex { None = -1, Hmd, Device1 }
	public EIndex index = EIndex.None;
}

public class SteamVR_RenderModel : MonoBehaviour { }

public class SteamVR_Controller {
	public class ButtonMask {
		public const ulong ApplicationMenu = 1, Grip = 2, Axis0 = 4, Trigger = 8;
	}

	public class Device {
		public ulong touch, touchDown;

		public bool GetTouch(ulong buttonMask) => (touch & buttonMask) != 0;
		public bool GetTouchDown(ulong buttonMask) => (touchDown & buttonMask) != 0;

		public void TriggerHapticPulse(ushort durationMicroSec, EVRButtonId buttonId) {
			Console.WriteLine("haptic pulse: " + durationMicroSec + " us on " + buttonId);
		}
	}

	static readonly Device[] devices = new Device[16];

	public static Device Input(int deviceIndex) => devices[deviceIndex] ??= new Device();
}

namespace Valve.VR {
	public enum EVRButtonId { k_EButton_Axis0 }
}

namespace Valve.VR.InteractionSystem {
	class Player { }
}
