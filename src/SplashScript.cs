/*
 * Shows the splash scene for three seconds, then initializes Google Play Games through
 * GPGSController and loads the MainMenu scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SplashScript : MonoBehaviour
{
    // Use this for initialization
    void Start ()
    {
        StartCoroutine(_Switch2MainScene());		
	}

    IEnumerator _Switch2MainScene()
    {
        yield return new WaitForSeconds(3);
        GPGSController.instance.InitializeGooglePlayGames();
        SceneManager.LoadScene("MainMenu");
    }
}
