/*
 * Makes the attached object pulse in size endlessly once it starts.
 */
using UnityEngine;

public class ButtonBounceScript : MonoBehaviour {

	// Use this for initialization
	void Start () {
		// Eases x and y scale toward 1.05 over one second, then back, repeating.
		LeanTween.scale(gameObject, new Vector2(1.05f, 1.05f), 1f).setEaseInOutCubic().setLoopPingPong();
	}

}
