/*
 * Sets the required TextMesh to the localized text for key at Start; ResetLanguage reruns it.
 */
using UnityEngine;

[RequireComponent(typeof(TextMesh))]
public class LocalizationTextMesh : MonoBehaviour
{
	public string key; 
	
	// Use this for initialization
	void Start ()
    {
		GetComponent<TextMesh>().text = LocalizationManager.Instance.GetText(key);
	}

    public void ResetLanguage()
    {
        Start();
    }
}
