using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// The main menu's own screen: the diamond count, diamonds credited while it is open, the
/// "don't like ads" popup that leads to the diamond store, the single-player start and the music
/// and sound switches.
/// </summary>
public class UIMainMenu : SingletonBehaviour<UIMainMenu>
{
    [SerializeField] private Text diamondsText;
    [SerializeField] private GameObject iAPPanel, dontLikeAdsPopup;

    void Start()
    {
        diamondsText.text = "" + EncryptedPlayerPrefs.GetInt("DiamondCount", 0);
    }

    public void DiamondAdd(int n)
    {
        int diamonds = EncryptedPlayerPrefs.GetInt("DiamondCount", 0) + n;
        EncryptedPlayerPrefs.SetInt("DiamondCount", diamonds);
        diamondsText.text = "" + diamonds;
        SingletonBehaviour<SoundController>.instance.PlayDiamondBuy();
    }

    public void ShowDontLikeAdsPopup()
    {
        dontLikeAdsPopup.SetActive(true);
        // The menu waits for the player's answer, as the battle screen does.
        Time.timeScale = 0f;
    }

    public void ButtonDontLikeAdsOk()
    {
        dontLikeAdsPopup.SetActive(false);
        Time.timeScale = 1f;
        SingletonBehaviour<SoundController>.instance.PlayButtonClickSound();
        iAPPanel.SetActive(true);
    }

    /// <summary>
    /// Starts the endless game. With ads on, an interstitial comes first and its close handler
    /// loads the scene; otherwise the scene loads at once: the tutorial until it is finished.
    /// </summary>
    public void ButtonPlay()
    {
        SingletonBehaviour<SoundController>.instance.PlayButtonClickSound();
        SingletonBehaviour<InventoryController>.instance.CampaignMode = false;

        if(EncryptedPlayerPrefs.GetInt("ShowAd", 0) == 1 && SingletonBehaviour<IronSourceController>.instance.ShowInterstitial(false, true))
            return;

        if(EncryptedPlayerPrefs.GetInt("TutorialFinished", 0) == 0)
            SceneManager.LoadScene("Tutorial");
        else
            SceneManager.LoadScene("SingleMain");
    }

    public void ButtonMusic()
    {
        int musicOn = 1 - EncryptedPlayerPrefs.GetInt("MusicOn", 1);
        EncryptedPlayerPrefs.SetInt("MusicOn", musicOn);
        if (musicOn == 1)
        {
            SingletonBehaviour<BGMusicController>.instance.VolumeOn();
        }
        else
        {
            SingletonBehaviour<BGMusicController>.instance.VolumeOff();
        }
        SingletonBehaviour<SoundController>.instance.PlayButtonClickSound();
    }

    public void ButtonSound()
    {
        EncryptedPlayerPrefs.SetInt("SFXOn", 1 - EncryptedPlayerPrefs.GetInt("SFXOn", 1));
        SingletonBehaviour<SoundController>.instance.PlayButtonClickSound();
    }
}
