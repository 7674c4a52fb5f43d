using UnityEngine;
using UnityEngine.UI;

public class LeaderboardButtonScript : MonoBehaviour
{
    Button button;

    // Use this for initialization
    void Start()
    {
        button = GetComponent<Button>();

        // Checks the sign-in after 1 second and then every 3 seconds, so signing in later turns the
        // button back on.
        InvokeRepeating("CheckSignIn", 1, 3);
    }

    void CheckSignIn()
    {
        if (!SingletonBehaviour<GPGSController>.instance.IsAuthenticated())
        {
            button.interactable = false;
        }
        else
        {
            button.interactable = true;
        }
    }
}
