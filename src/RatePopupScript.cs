using UnityEngine;

/// <summary>
/// The rate popup of map A (UICampaignMapA.RateCheck opens it at the remote-config levels): rating
/// opens the store page and turns the popup off for good (ShowRatePanel -1); later only closes it.
/// </summary>
public class RatePopupScript : MonoBehaviour
{
    [SerializeField] private string storeURL;

    public void ButtonRatePopupRate()
    {
        SingletonBehaviour<SoundController>.instance.PlayButtonClickSound(0f);
        EncryptedPlayerPrefs.SetInt("ShowRatePanel", -1);
        Application.OpenURL(storeURL);
        gameObject.SetActive(false);
    }

    public void ButtonRatePopupLater()
    {
        SingletonBehaviour<SoundController>.instance.PlayButtonClickSound(0f);
        gameObject.SetActive(false);
    }
}
