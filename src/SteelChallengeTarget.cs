using UnityEngine;

// steel plate of the steel challenge
public class SteelChallengeTarget : MonoBehaviour {

	private RaycastHit lastHit;
	private float hitForce;

	// the plate is pushed into the hit when the bullet arrives, time seconds after the shot
	public void ReactToHit(RaycastHit hit, float force, float time) {
		lastHit = hit;
		hitForce = force;
		Invoke("Push", time);
	}

	void Push() {
		GetComponent<Rigidbody>().AddForceAtPosition(lastHit.normal * -hitForce, lastHit.point);
	}
}
