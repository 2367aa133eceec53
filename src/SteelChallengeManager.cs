using UnityEngine;

public class SteelChallengeManager : MonoBehaviour {

	public int ShotsFired = 0;

	// every shot is counted, hit or miss
	public void RegisterShot() {
		ShotsFired++;
	}
}
