using UnityEngine;

// GunManager only holds a field of this
public class SceneController : MonoBehaviour {
}
