using UnityEngine;

// pie pan target, told the hit and the force
public class ReactiveTarget2 : MonoBehaviour {

	private RaycastHit lastHit;
	private float hitForce;

	// the pan is pushed into the hit once the bullet has flown for delay seconds
	public void ReactToHit(RaycastHit hit, float force, float delay) {
		lastHit = hit;
		hitForce = force;
		Invoke("Push", delay);
	}

	void Push() {
		GetComponent<Rigidbody>().AddForceAtPosition(lastHit.normal * -hitForce, lastHit.point);
	}
}
