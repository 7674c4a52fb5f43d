using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the raised shield's time left, counting down to zero, on the Text of its object.
/// </summary>
public class ShieldTimer : MonoBehaviour
{
    private float timeLeft;
    private Text timerText;

    public float TimeLeft
    {
        set
        {
            timeLeft = value;
            Show();
        }
    }

    void Update()
    {
        timeLeft = Mathf.Max(0f, timeLeft - Time.deltaTime);
        Show();
    }

    void Show()
    {
        if (timerText == null)
        {
            timerText = GetComponent<Text>();
        }
        timerText.text = timeLeft.ToString("0.0");
    }
}
