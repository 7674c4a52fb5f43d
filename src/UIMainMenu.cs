using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The main menu's own screen: the diamond count, diamonds credited while it is open, and the
/// "don't like ads" popup that leads to the diamond store.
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
}
