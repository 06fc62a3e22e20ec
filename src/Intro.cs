/*
 * Shows the app version, then loads the Main scene four seconds later through a coroutine.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class Intro : MonoBehaviour {
	public Text versionText;

    void Start() {
		versionText.text = "v"+Application.version;
        StartCoroutine(Continue());
    }

    IEnumerator Continue() {
        // Scaled time, so the wait stretches if timeScale drops.
        yield return new WaitForSeconds(4f);
        SceneManager.LoadScene("Main");
    }
}
