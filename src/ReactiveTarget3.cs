using UnityEngine;

// target that is pushed with a force of its own
public class ReactiveTarget3 : MonoBehaviour {

	public float Force = 1000f;

	public void ReactToHit(RaycastHit hit) {
		GetComponent<Rigidbody>().AddForceAtPosition(hit.normal * -Force, hit.point);
	}
}
