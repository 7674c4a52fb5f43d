/*
 * Fills the required UI Text with the localized string for key and, outside the SplashScreen
 * scene, picks the font for the current language.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(UnityEngine.UI.Text))]
public class LocalizationUIText : MonoBehaviour
{
	public string key; 
	
    /// <summary>
    /// OnEnable runs before Start, so the text is set on every enable and once more at Start.
    /// </summary>
    private void OnEnable()
    {
        Start();
    }

	void Start ()
    {
        // Does nothing if no LocalizationManager exists yet.
        if (LocalizationManager.Instance)
        {
            GetComponent<UnityEngine.UI.Text>().text = LocalizationManager.Instance.GetText(key);
            if (SceneManager.GetActiveScene().name != "SplashScreen")
            {
                // Language IDs in this list get NotoFontEastern, ID 1 gets the Arabic font, ID 15
                // the Thai one, and all others Cocogoose.
                List<int> easternLanguages = new List<int> { 4, 5, 9, 10, 16 };
                if (easternLanguages.Contains(LocalizationManager.Instance.GetCurrentLanguage()))
                {
                    GetComponent<UnityEngine.UI.Text>().font = LocalizationManager.Instance.NotoFontEastern;
                }
                else if (LocalizationManager.Instance.GetCurrentLanguage() == 1)
                {
                    GetComponent<UnityEngine.UI.Text>().font = LocalizationManager.Instance.NotoFontARABIC;
                }
                else if (LocalizationManager.Instance.GetCurrentLanguage() == 15)
                {
                    GetComponent<UnityEngine.UI.Text>().font = LocalizationManager.Instance.NotoFontTHAI;
                }
                else
                {
                    GetComponent<UnityEngine.UI.Text>().font = LocalizationManager.Instance.CocogooseFont;
                }
            }
        }
	}

    public void ResetLanguage()
    {
        Start();
    }
}
