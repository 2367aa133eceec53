using UnityEngine;

// pie pan target
public class ReactiveTarget : MonoBehaviour {

	private Vector3 hitForce;
	private Vector3 hitPoint;

	// the pan is pushed once the bullet has flown for delay seconds
	public void ReactToHit(Vector3 force, Vector3 point, float delay) {
		hitForce = force;
		hitPoint = point;
		Invoke("Push", delay);
	}

	void Push() {
		GetComponent<Rigidbody>().AddForceAtPosition(hitForce, hitPoint);
	}
}
