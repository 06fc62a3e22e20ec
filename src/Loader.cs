/*
 * Spawns the controller prefab only when no GameController instance exists yet.
 */
using UnityEngine;

public class Loader : MonoBehaviour {
    public GameObject gameController;

    void Awake() {
		if (GameController.instance == null) {
			Instantiate(gameController);
        }
    }
}
