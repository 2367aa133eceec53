/*
 * Stores, on its first frame, the pose of every Rigidbody under its parent, its own included; a
 * hit puts each one back and stops it.
 */
using UnityEngine;

// the target stand's support: shooting it puts the stand's targets back
public class SupportReset : MonoBehaviour {

	private Rigidbody[] bodies;
	private Vector3[] startPositions;
	private Quaternion[] startRotations;

	void Start () {
		// Targets not parented to this stand, such as Target3 and the steel plate, are left alone.
		bodies = transform.parent.GetComponentsInChildren<Rigidbody>();
		startPositions = new Vector3[bodies.Length];
		startRotations = new Quaternion[bodies.Length];
		for (int i = 0; i < bodies.Length; i++) {
			startPositions[i] = bodies[i].transform.position;
			startRotations[i] = bodies[i].transform.rotation;
		}
	}

	public void ReactToHit() {
		for (int i = 0; i < bodies.Length; i++) {
			bodies[i].transform.position = startPositions[i];
			bodies[i].transform.rotation = startRotations[i];
			bodies[i].velocity = Vector3.zero;
		}
	}
}
