/*
 * Handles the tutorial's HUD and pause menu. Start shows the saved coin and diamond counts, and
 * Escape or the pause button toggles the pause screen by setting Time.timeScale to 0 or 1. The
 * menu buttons either leave for the main menu or a campaign map chosen from InventoryController,
 * or record the tutorial as finished and load a battle scene. The pause buttons hide or show the
 * banner ad only when ShowAd is 1 and FirebaseController allows banners.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.SocialPlatforms;

public class UITutorial : MonoBehaviour
{
    [SerializeField] private GameObject pauseScreen;
    [SerializeField] private Text coinsText;
    [SerializeField] private Text diamondsText;

    private void Start()
    {
        int coinCount = EncryptedPlayerPrefs.GetInt("CoinCount", 0);
        // Adding the count to an empty string formats it as text; a missing key shows 0.
        coinsText.text = string.Empty + coinCount;

        int diamondCount = EncryptedPlayerPrefs.GetInt("DiamondCount", 0);
        diamondsText.text = string.Empty + diamondCount;
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            ButtonPause();
        }
    }

    public void ButtonPause()
    {
        SoundController.instance.PlayButtonClickSound();
        // A time scale of 0 is the paused state, so this test chooses between resuming and
        // pausing.
        if (Time.timeScale == 0f)
        {
            pauseScreen.SetActive(false);
            Time.timeScale = 1f;

            if (EncryptedPlayerPrefs.GetInt("ShowAd") == 1 && FirebaseController.instance.GetBannerAdValue())
            {
                AdmobController.instance.BannerHide();
            }
        }
        else
        {
            pauseScreen.SetActive(true);
            Time.timeScale = 0f;
        }
    }

    public void ButtonPauseScreenHome()
    {
        SoundController.instance.PlayButtonClickSound();

        if (EncryptedPlayerPrefs.GetInt("ShowAd") == 1 && FirebaseController.instance.GetBannerAdValue())
        {
            AdmobController.instance.BannerHide();
        }

        // Outside campaign mode this goes to MainMenu; island numbers 0, 1 and 2 pick maps A, B
        // and C, and any other number loads no scene.
        if (!InventoryController.instance.CampaignMode)
        {
            SceneManager.LoadScene("MainMenu");
        }
        else if (InventoryController.instance.CampaignIslandNo == 0)
        {
            SceneManager.LoadScene("CampaignMapA");
        }
        else if (InventoryController.instance.CampaignIslandNo == 1)
        {
            SceneManager.LoadScene("CampaignMapB");
        }
        else if (InventoryController.instance.CampaignIslandNo == 2)
        {
            SceneManager.LoadScene("CampaignMapC");
        }
    }

    public void ButtonPauseScreenResume()
    {
        SoundController.instance.PlayButtonClickSound();

        pauseScreen.SetActive(false);
        Time.timeScale = 1f;

        if (EncryptedPlayerPrefs.GetInt("ShowAd") == 1 && FirebaseController.instance.GetBannerAdValue())
        {
            AdmobController.instance.BannerShow();
        }
    }

    public void ButtonStartRealBattle()
    {
        // The finished flag is saved before the scene changes.
        EncryptedPlayerPrefs.SetInt("TutorialFinished", 1);
        SoundController.instance.PlayButtonClickSound();

        // As written, non-campaign mode loads CampaignIsland and campaign mode loads SingleMain.
        if (!InventoryController.instance.CampaignMode) {
            SceneManager.LoadScene("CampaignIsland");
        } else {
            SceneManager.LoadScene("SingleMain");
        }
    }

    void OnDestroy()
    {
        // Leaving the scene while paused would otherwise keep time stopped in the next scene; the
        // banner is hidden here regardless of the ad settings.
        Time.timeScale = 1f;
        AdmobController.instance.BannerHide();
    }
}
