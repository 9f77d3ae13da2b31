/*
 * Start registers the shared instance and loads scene 1 at once; ClearSplashScreen later destroys
 * the neighbor objects, this object, and clears the instance.
 */
using UnityEngine;

public class OBBLoaderScreen : MonoBehaviour {

	public GameObject[] neighbors;

	public static OBBLoaderScreen instance;

	void Start() {
		instance = this;
		LoadOBB ();
	}

	void LoadOBB() {
		LoadMainGame ();
	}

	void LoadMainGame() {
		Application.LoadLevel (1);
	}

	public void ClearSplashScreen() {
		foreach (GameObject neighbor in neighbors) {
			Destroy(neighbor);
		}
		Destroy (this.gameObject);
		instance = null;
	}


}
