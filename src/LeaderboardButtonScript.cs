using UnityEngine;
using UnityEngine.UI;

public class LeaderboardButtonScript : MonoBehaviour
{
    Button lb;

    // Use this for initialization
    void Start()
    {
        lb = GetComponent<Button>();

        // Checks the sign-in after 1 second and then every 3 seconds, so signing in later turns the
        // button back on.
        InvokeRepeating("CheckSignIn", 1, 3);
    }

    void CheckSignIn()
    {
        if (!SingletonBehaviour<GPGSController>.instance.IsAuthenticated())
        {
            lb.interactable = false;
        }
        else
        {
            lb.interactable = true;
        }
    }
}
