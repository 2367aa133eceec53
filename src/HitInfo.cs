using UnityEngine;

// what FireShot sends to the hit object with SendMessage
public class HitInfo {

	public RaycastHit hit;
	public float force;

	public HitInfo(RaycastHit hit, float force) {
		this.hit = hit;
		this.force = force;
	}
}
