using UnityEngine;

public class ImpactPointScript : MonoBehaviour {

	private Renderer DotRend;

	void Awake() {
		// the dot's Renderer is fetched in Awake so Enabled and PointMaterial can use it
		DotRend = GetComponent<Renderer>();
	}

	public bool Enabled {
		get { return DotRend.enabled; }
		set { DotRend.enabled = value; }
	}

	public Material PointMaterial {
		set { DotRend.sharedMaterial = value; }
	}

	// Update is called once per frame
	void Update () {
		if (!DotRend.enabled) return;
		// the dot sits where the aim point's barrel ray first hits
		Transform aim = transform.parent;
		RaycastHit hit;
		if (Physics.Raycast(new Ray(aim.position, aim.forward), out hit)) {
			transform.position = hit.point;
		}
	}
}
