/*
 * Runs the in-game interface of a play scene. It handles the pause menu, the Escape key, banner
 * and interstitial ads, leaving for the main menu or a campaign map, paid or video continues,
 * diamond payments, and timed item offers and potions. Many screens share Time.timeScale: 0 means
 * frozen, and ButtonPause reads it to choose between pausing and resuming. Ads run only while the
 * "ShowAd" preference is 1; banners also need the remote-config flag. Offer activations start
 * coroutines that later restore the saved bow, arrow or shield, and OnDestroy restores these items
 * and the time scale when the scene ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Firebase.Analytics;

/// <summary>
/// Derives from SingletonBehaviour, so other code can reach it as
/// SingletonBehaviour&lt;UIMain&gt;.instance, the same way this class reaches its collaborators.
/// </summary>
public class UIMain : SingletonBehaviour<UIMain>
{
    /// <summary>
    /// These panels are assigned in the inspector. Update checks several of them with activeSelf to
    /// decide what Escape closes.
    /// </summary>
    [SerializeField] private GameObject iAPPanel, diamonds4CoinsPopup, pauseScreen, homePressedScreen, campBack2MapScreen, campFigtAgainProgressLostScreen, checkInternetPopup, dontLikeAdsPopup;
    [SerializeField] private GameObject inGameOfferScreen, inGamePotionScreen;
    [SerializeField] private Image inGameBowImage, inGameArrowImage, inGameShieldImage;
    [SerializeField] private Sprite[] inGameBowSprites, inGameArrowSprites, inGameShieldSprites;
    [SerializeField] private Text inGameBowText, inGameArrowText, inGameShieldText;
    [SerializeField] private Image[] itemImages;
    [SerializeField] private Sprite[] itemSprites;

    /// <summary>
    /// Maps an offer index to a BowType value: index i applies (BowType)specialOfferBowTypes[i], so
    /// index 0 gives BowType 3. The six entries match the six bow cases in ButtonInGameOffer and
    /// the cap of 5 in _InGameBowActivate.
    /// </summary>
    private int[] specialOfferBowTypes = {3, 4, 5, 6, 7, 8};
    /// <summary>
    /// The arrow and shield tables each hold two entries, matching the caps of 1 in their
    /// activation coroutines.
    /// </summary>
    private int[] specialOfferArrowTypes = {1, 2};
    private int[] specialOfferShieldTypes = {1, 2};
    /// <summary>
    /// Set by Diamonds4CoinsPopupShow and charged by ButtonDiamond4CoinsPopupYes, so the popup must
    /// be shown before Yes can charge the right amount.
    /// </summary>
    private int diamond4CoinDcnt;
    /// <summary>
    /// These start at 0 and move forward by one on each activation until the last table entry. Each
    /// offer therefore shows the next item, and it stays on the last item after that.
    /// </summary>
    private int specialOfferBowIndex, specialOfferArrowIndex, specialOfferShieldIndex;
    /// <summary>
    /// Read from remote config when the offer screen opens, and used later as the number of seconds
    /// the activated item lasts.
    /// </summary>
    private int specialOfferBowTime, specialOfferArrowTime, specialOfferShieldTime;
    /// <summary>
    /// Kept so that a second activation can stop the running timer first. Otherwise the older
    /// coroutine's reset would undo the new item before its time ran out.
    /// </summary>
    private Coroutine Co_InGameBowActivate, Co_InGameArrowActivate, Co_InGameShieldActivate;

    public GameObject IAPPanel{get{return iAPPanel;}}
    public GameObject PauseScreen{get{return pauseScreen;}}
    public GameObject CampBack2MapScreen{get{return campBack2MapScreen;}}
    public GameObject CampFigtAgainProgressLostScreen{get{return campFigtAgainProgressLostScreen;}}
    public GameObject InGameOfferScreen{get{return inGameOfferScreen;}}
    public GameObject InGamePotionScreen{get{return inGamePotionScreen;}}

    void Start()
    {
        // first start: 1, saved as 0 afterwards
        if(EncryptedPlayerPrefs.GetInt("FirstStart", 1) == 1)
        {
            EncryptedPlayerPrefs.SetInt("FirstStart", 0);
            // Ads are on from the first start, unless a purchase has already turned them off.
            EncryptedPlayerPrefs.SetInt("ShowAd", EncryptedPlayerPrefs.GetInt("ShowAd", 1));
        }

        // Banner ads controlled by remote config
        if(EncryptedPlayerPrefs.GetInt("ShowAd", 0) == 1)
        {
            // The banner appears only when both the stored ad preference and the remote-config
            // flag are on.
            if(SingletonBehaviour<FirebaseController>.instance.GetBannerAdValue())
            {
                SingletonBehaviour<AdmobController>.instance.BannerShow();
            }
        }

        // Fills the item slots. A slot that has a current item gets that item's sprite, indexed by
        // the ItemType value. An empty slot below ActiveItemsCount is shown, and one at or above
        // it is hidden. For example, with 4 slots, 1 current item and a count of 2: slot 0 gets a
        // sprite, slot 1 is shown without a new sprite, and slots 2 and 3 are hidden.
        List<ItemType> currentItems = SingletonBehaviour<InventoryController>.instance.CurrentItems;
        int activeItemCount = EncryptedPlayerPrefs.GetInt("ActiveItemsCount", 1);
        for(int i=0; i<itemImages.Length; i++)
        {
            if(i < currentItems.Count)
            {
                int itemType = (int)currentItems[i];
                itemImages[i].sprite = itemSprites[itemType];
            } else if(i < activeItemCount)
            {
                itemImages[i].gameObject.SetActive(true);
            } else
            {
                itemImages[i].gameObject.SetActive(false);
            }

        }

        // Logs one analytics event per scene start that records whether this run is a campaign
        // level or a single-player game.
        if(SingletonBehaviour<InventoryController>.instance.CampaignMode)
        {
            FirebaseAnalytics.LogEvent("Campaign");
        }
        else
        {
            FirebaseAnalytics.LogEvent("SinglePlayer");
        }
    }
	
	void Update()
	{
		// Escape closes the first open panel in this order: pause, IAP, then the diamonds popup.
		// If none is open, it leaves the game: campaign mode goes through the map-return prompts,
		// and single play saves and goes home.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			if(pauseScreen.activeSelf)
			{
				// The pause screen is open, so timeScale is normally 0 and ButtonPause takes its
				// resume branch.
				ButtonPause();
			}
            else if(iAPPanel.activeSelf)
            {
                ButtonIAPDone();
            }
            else if(diamonds4CoinsPopup.activeSelf)
            {
                ButtonDiamonds4CoinsPopupCross();
            }
			else if(SingletonBehaviour<InventoryController>.instance.CampaignMode)
			{
				CampaignSaveStateAndGo2Map();
			}
			else
			{
				// The state is saved before ButtonHome loads the next scene.
				SaveState();
				ButtonHome();
            }
		}
    }

    /// <summary>
    /// A running game writes StateReturn 1 and has GameManager save its state. A finished game
    /// writes 0, so no finished state is marked for return.
    /// </summary>
    void SaveState() 
    {
        if(!SingletonBehaviour<GameManager>.instance.IsGameOver)
        {
            EncryptedPlayerPrefs.SetInt("StateReturn", 1);
            SingletonBehaviour<GameManager>.instance.SaveState();
        }
        else
        {
            EncryptedPlayerPrefs.SetInt("StateReturn", 0);
        }
    }

    void CampaignSaveStateAndGo2Map()
    {
        // Island 0 keeps its unlocked level under its own key, and the other islands share
        // "CampaignUnlockedLevel"; either defaults to 1. Playing the highest unlocked level leads
        // to a prompt that saves progress. Replaying an earlier level leads to a prompt whose Yes
        // returns without saving.
        int unlockedLevel = EncryptedPlayerPrefs.GetInt(SingletonBehaviour<InventoryController>.instance.CampaignIslandNo == 0 ? "Campaign_A_UnlockedLevel" : "CampaignUnlockedLevel", 1);
        int campaignLevel = SingletonBehaviour<InventoryController>.instance.CampaignLevel;

        if(!SingletonBehaviour<GameManager>.instance.IsGameOver)
        {
            if(campaignLevel == unlockedLevel)
            {
                // Both prompts freeze time. Their No buttons restart it only if the pause screen
                // is not also open.
                Time.timeScale = 0f;
                campBack2MapScreen.SetActive(true);
            }
            else
            {
                Time.timeScale = 0f;
                campFigtAgainProgressLostScreen.SetActive(true);
            }
        }
        else
        {
            // After game over on the highest unlocked level of the saved island, StateCampaignLevel
            // -1 clears the saved campaign state so it is not resumed.
            if(campaignLevel == unlockedLevel && EncryptedPlayerPrefs.GetInt("StateCampaignIsland", -1) == SingletonBehaviour<InventoryController>.instance.CampaignIslandNo)
            {
                EncryptedPlayerPrefs.SetInt("StateCampaignLevel", -1);
                ButtonHome();
            }
            else
            {
                // After game over, both branches go home; the first one also clears the saved
                // level.
                ButtonHome();
            }
        }
    }

    /// <summary>
    /// Applies the same game-over clearing rule as CampaignSaveStateAndGo2Map but loads no scene,
    /// so callers can clear the state and choose where to go themselves.
    /// </summary>
    public void DiscardCampaignState()
    {
        int unlockedLevel = EncryptedPlayerPrefs.GetInt(SingletonBehaviour<InventoryController>.instance.CampaignIslandNo == 0 ? "Campaign_A_UnlockedLevel" : "CampaignUnlockedLevel", 1);
        int campaignLevel = SingletonBehaviour<InventoryController>.instance.CampaignLevel;

        if(SingletonBehaviour<GameManager>.instance.IsGameOver)
        {
            if(campaignLevel == unlockedLevel && EncryptedPlayerPrefs.GetInt("StateCampaignIsland", -1) == SingletonBehaviour<InventoryController>.instance.CampaignIslandNo)
            {
                EncryptedPlayerPrefs.SetInt("StateCampaignLevel", -1);
            }
        }
    }



    //---------------------------- Pause buttons -------------------------------//
    public void ButtonRestart()
    {
        // When ads are on, the interstitial is requested first, and "SingleMain" then reloads in
        // either case.
        SingletonBehaviour<SoundController>.instance.PlayButtonClickSound();

        if(EncryptedPlayerPrefs.GetInt("ShowAd", 0) == 1)
        {
            SingletonBehaviour<IronSourceController>.instance.ShowInterstitial(true, false);
            SceneManager.LoadScene("SingleMain");
        } 
        else
            SceneManager.LoadScene("SingleMain");
    }


    public void ButtonHome()
    {
        SingletonBehaviour<SoundController>.instance.PlayButtonClickSound();

        if(EncryptedPlayerPrefs.GetInt("ShowAd", 0) == 1)
        {
            SingletonBehaviour<IronSourceController>.instance.ShowInterstitial(false, false);
        }

        // Campaign mode loads the map of the current island. An island number outside 0 to 2 loads
        // no scene at all.
        if(!SingletonBehaviour<InventoryController>.instance.CampaignMode)
            SceneManager.LoadScene("MainMenu");
        else
        {
            if(SingletonBehaviour<InventoryController>.instance.CampaignIslandNo == 0)
                SceneManager.LoadScene("CampaignMapA");
            else if(SingletonBehaviour<InventoryController>.instance.CampaignIslandNo == 1)
                SceneManager.LoadScene("CampaignMapB");
            else if(SingletonBehaviour<InventoryController>.instance.CampaignIslandNo == 2)
                SceneManager.LoadScene("CampaignMapC");
        }
    }

    IEnumerator _Wait4UnityAd()
    {
        // Polls up to 10 times at 0.2 seconds, about 2 seconds at most. It then requests the
        // revive video whether or not one became available.
        for(int k=0; k<10; k++)
        {
            if(SingletonBehaviour<IronSourceController>.instance.IsRewardedVideoAvailable)
            {
                break;
            }
            Debug.Log("Unity ad not readyyyyy");
            yield return new WaitForSeconds(0.2f);
        }
        SingletonBehaviour<IronSourceController>.instance.ShowRewardedVideo(RewardedResult.Revive);
    }



    public void ButtonPause()
    {
        SingletonBehaviour<SoundController>.instance.PlayButtonClickSound();

        // The choice between pausing and resuming comes from timeScale, not from the pause screen.
        // Any other screen that froze time makes this button resume.
        if(Time.timeScale == 0) // Resuming
        {
            pauseScreen.SetActive(false);
            Time.timeScale = 1;

            // Banner ads controlled by remote config
            if(EncryptedPlayerPrefs.GetInt("ShowAd", 0) == 1)
            {
                if(SingletonBehaviour<FirebaseController>.instance.GetBannerAdValue())
                {
                    SingletonBehaviour<AdmobController>.instance.BannerShow();
                } 
            }
        }
        else  // Pausing
        {
            // The banner is hidden while paused and reshown on resume only when both ad flags
            // allow it.
            SingletonBehaviour<AdmobController>.instance.BannerHide();
            pauseScreen.SetActive(true);
            Time.timeScale = 0;
        }
    }

    public void ButtonPauseScreenHome()
    {
        SingletonBehaviour<SoundController>.instance.PlayButtonClickSound();

        // Single play saves and returns to the main menu directly. Campaign play shows the
        // map-return prompt, and that prompt can appear on top of the open pause screen.
        if(!SingletonBehaviour<InventoryController>.instance.CampaignMode)
        {
            SaveState();
            SceneManager.LoadScene("MainMenu");
        }
        else
        {
            CampaignSaveStateAndGo2Map();
        }
    }

    public void ButtonPauseScreenRestart()
    {
        // Only opens the confirmation. Its Yes button restarts the level and its No button closes
        // it.
        homePressedScreen.SetActive(true);
    }

    public void ButtonPauseScreenResume()
    {
        SingletonBehaviour<SoundController>.instance.PlayButtonClickSound();
        pauseScreen.SetActive(false);
        Time.timeScale = 1;

        // Banner ads controlled by remote config
        if(EncryptedPlayerPrefs.GetInt("ShowAd", 0) == 1)
        {
            if(SingletonBehaviour<FirebaseController>.instance.GetBannerAdValue())
            {
                SingletonBehaviour<AdmobController>.instance.BannerShow();
            } 
        }
    }

    //-------------------------- Home Pressed screen Yes/No -------------------------//
    public void ButtonHomePressedScreenYes()
    {
        ButtonRestart();
    }

    public void ButtonHomePressedScreenNo()
    {
        SingletonBehaviour<SoundController>.instance.PlayButtonClickSound();
        homePressedScreen.SetActive(false);
    }
    //-------------------------- cam Back 2 Map Yes/No -------------------------//
    public void ButtonCampBack2MapYes()
    {
        // Stores the level and island before saving, so the saved campaign state can be matched to
        // its island later. Game-over handling compares StateCampaignIsland and clears
        // StateCampaignLevel to -1.
        EncryptedPlayerPrefs.SetInt("StateCampaignLevel", SingletonBehaviour<InventoryController>.instance.CampaignLevel);
        EncryptedPlayerPrefs.SetInt("StateCampaignIsland", SingletonBehaviour<InventoryController>.instance.CampaignIslandNo);
        SingletonBehaviour<GameManager>.instance.SaveStateCampaign();
        SingletonBehaviour<SoundController>.instance.PlayButtonClickSound();
        Back2CampaignMap();
    }

    public void ButtonCampBack2MapNo()
    {
        campBack2MapScreen.SetActive(false);
        // The prompt can be opened from the pause menu. Time stays frozen while that menu is still
        // showing.
        if(!pauseScreen.activeSelf)
        {
            Time.timeScale = 1;
        }
    }
	//-------------------------- cam Fight Again Progress Lost Yes/No -------------------------//

	public void ButtonCampFightAgainProgressLostYes()
	{
        SingletonBehaviour<SoundController>.instance.PlayButtonClickSound();

		// Leaves for the map without saving any state, so progress on this replayed level is
		// dropped.
		Back2CampaignMap();
	}

    public void ButtonCampFightAgainProgressLostNo()
    {
        campFigtAgainProgressLostScreen.SetActive(false);
        if(!pauseScreen.activeSelf)
        {
            Time.timeScale = 1;
        }
    }
    //-------------------------- Pause buttons -------------------------//
    //-------------------------- Video ad button -------------------------//

    //--- Single
    public void ButtonContinueScreenVideoAd()
    {
        // When a video is available, ContinueGame shows it and the continue comes with its reward.
        // The coin path uses false for the same call.
        if(SingletonBehaviour<IronSourceController>.instance.IsRewardedVideoAvailable)
		{
			SingletonBehaviour<GameManager>.instance.ContinueGame(true);
		}
		else
		{
			// No video is available, so the popup is shown with its defaults and no game-over step
			// follows.
			StartCoroutine(_CheckInternetPopupShow());
		}
        
    }

    /// <summary>
    /// Shows the popup for 1.5 seconds of scaled time, then optionally moves the game on as the
    /// declined video would have. For a campaign victory, it calls the island's LevelPassed;
    /// otherwise it shows the game-over screen.
    /// </summary>
    IEnumerator _CheckInternetPopupShow(bool showGameOverScreen = false, bool isCampaignVictory = false)
    {
        checkInternetPopup.SetActive(true);
        yield return new WaitForSeconds(1.5f);
        checkInternetPopup.SetActive(false);
        if(showGameOverScreen)
        {
            if(isCampaignVictory)
            {
                if(SingletonBehaviour<InventoryController>.instance.CampaignIslandNo == 0)
                {
                    SingletonBehaviour<CampaignAManager>.instance.LevelPassed();
                }
                else if(SingletonBehaviour<InventoryController>.instance.CampaignIslandNo == 1)
                {
                    SingletonBehaviour<CampaignBManager>.instance.LevelPassed();
                }
                else if(SingletonBehaviour<InventoryController>.instance.CampaignIslandNo == 2)
                {
                    SingletonBehaviour<CampaignCManager>.instance.LevelPassed();
                }
            }
            else
            {
                SingletonBehaviour<GameManager>.instance.GameOverScreenShow();
            }
            
        }
    }

    //--- Coins
    public void ButtonContinueScreenPayCoin()
    {
        SingletonBehaviour<GameManager>.instance.ContinueGame(false);
    }

    public void ButtonX2CoinsScreenYes()
    {
        // A video from either provider is enough. The request itself is made through
        // IronSourceController with the matching result tag.
        if(SingletonBehaviour<IronSourceController>.instance.IsRewardedVideoAvailable
            || SingletonBehaviour<AdmobController>.instance.IsRewardedVideoAvailable())
        {
            SingletonBehaviour<IronSourceController>.instance.ShowRewardedVideo(RewardedResult.SingleX2Coins);
        }
        else
        {
            // With no video, the game-over screen follows the popup, as it would after No.
            StartCoroutine(_CheckInternetPopupShow(true));
        }
    }

    public void ButtonX2CoinsScreenNo()
    {
        SingletonBehaviour<GameManager>.instance.GameOverScreenShow();
    }

    //Campaign victory x2
    public void ButtonCampVictoryX2CoinsScreenYes()
    {
        if(SingletonBehaviour<IronSourceController>.instance.IsRewardedVideoAvailable
            || SingletonBehaviour<AdmobController>.instance.IsRewardedVideoAvailable())
        {
            SingletonBehaviour<IronSourceController>.instance.ShowRewardedVideo(RewardedResult.CampaignX2Coins);
        }
        else
        {
            StartCoroutine(_CheckInternetPopupShow(true, true));
        }
    }

    public void ButtonCampVictoryX2CoinsScreenNo()
    {
        // Dispatches by island number in the same way as _CheckInternetPopupShow. An island
        // outside 0 to 2 does nothing.
        if(SingletonBehaviour<InventoryController>.instance.CampaignIslandNo == 0)
        {
            SingletonBehaviour<CampaignAManager>.instance.LevelPassed();
        }
        else if(SingletonBehaviour<InventoryController>.instance.CampaignIslandNo == 1)
        {
            SingletonBehaviour<CampaignBManager>.instance.LevelPassed();
        }
        else if(SingletonBehaviour<InventoryController>.instance.CampaignIslandNo == 2)
        {
            SingletonBehaviour<CampaignCManager>.instance.LevelPassed();
        }
    }
    //-------------------------- Video ad button -------------------------//

    //-------------------------- IAP -------------------------//
    public void ButtonIAP()
    {
        SingletonBehaviour<SoundController>.instance.PlayButtonClickSound();
        iAPPanel.SetActive(true);
        // Pauses through GameManager's flag rather than timeScale, so the pause menu's timeScale
        // toggle is not affected.
        SingletonBehaviour<GameManager>.instance.IsGamePaused = true;

        SingletonBehaviour<AdmobController>.instance.BannerHide();
    }

    public void ButtonIAPDone()
    {
        SingletonBehaviour<SoundController>.instance.PlayButtonClickSound();
        iAPPanel.SetActive(false);
        SingletonBehaviour<GameManager>.instance.IsGamePaused = false;

        // On dragon levels, the dragon animation is started again after the store closes. It uses
        // the first object tagged "Enemy", which must carry a DragonBehaviour.
        if(SingletonBehaviour<InventoryController>.instance.CampaignMode
            && SingletonBehaviour<InventoryController>.instance.DragonLevels.Contains(SingletonBehaviour<InventoryController>.instance.CampaignLevel))
        {
            GameObject.FindGameObjectWithTag("Enemy").GetComponent<DragonBehaviour>().PlayDragonAnim();
        }

        // Banner ads controlled by remote config
        if(EncryptedPlayerPrefs.GetInt("ShowAd", 0) == 1)
        {
            if(SingletonBehaviour<FirebaseController>.instance.GetBannerAdValue())
            {
                SingletonBehaviour<AdmobController>.instance.BannerShow();
            }
        }   
    }
    //-------------------------- IAP -------------------------//

    //-------------------------- Victory button -------------------------//
    public void ButtonVictoryScreenBack2Map()
    {
		SingletonBehaviour<SoundController>.instance.PlayButtonClickSound();

		if(EncryptedPlayerPrefs.GetInt("ShowAd", 0) == 1)
		{
			// This interstitial is requested before Back2CampaignMap, which may request a campaign
			// interstitial as well.
			SingletonBehaviour<IronSourceController>.instance.ShowInterstitial(false, false);
		}

        Back2CampaignMap();
    }


    public void Back2CampaignMap()
    {
        // On island 0, no campaign interstitial is requested on the three levels returned by the
        // rate-screen getters. For example, if they return 3, 6 and 9, leaving level 6 loads the
        // map without an ad. The other islands request one on every return.
        if(EncryptedPlayerPrefs.GetInt("ShowAd", 0) == 1)
        {
            if(SingletonBehaviour<InventoryController>.instance.CampaignIslandNo == 0)
            {
                if(SingletonBehaviour<InventoryController>.instance.CampaignLevel != SingletonBehaviour<FirebaseController>.instance.GetRateScreenShow1Level()
                    && SingletonBehaviour<InventoryController>.instance.CampaignLevel != SingletonBehaviour<FirebaseController>.instance.GetRateScreenShow2Level()
                    && SingletonBehaviour<InventoryController>.instance.CampaignLevel != SingletonBehaviour<FirebaseController>.instance.GetRateScreenShow3Level())
                {
                    SingletonBehaviour<IronSourceController>.instance.ShowInterstitialCampaign(false, false);
                }                
            }
            else
            {
                SingletonBehaviour<IronSourceController>.instance.ShowInterstitialCampaign(false, false);
            }
        }
        

        if(SingletonBehaviour<InventoryController>.instance.CampaignIslandNo == 0){
            SceneManager.LoadScene("CampaignMapA");
        }
        else if(SingletonBehaviour<InventoryController>.instance.CampaignIslandNo == 1)
        {
            SceneManager.LoadScene("CampaignMapB");
        }
        else if(SingletonBehaviour<InventoryController>.instance.CampaignIslandNo == 2)
        {
            SceneManager.LoadScene("CampaignMapC");
        }
    }
    //-------------------------- Victory button -------------------------//


    //---------------------------- Diamonds 4 Coins -------------------------------//

    public void Diamonds4CoinsPopupShow(int cost)
    {
        SingletonBehaviour<SoundController>.instance.PlayButtonClickSound();
        diamonds4CoinsPopup.SetActive(true);
        // Coins are converted to diamonds at 250 coins per diamond, rounded up so a partial
        // diamond is still charged. For example, a cost of 600 gives 600/250 = 2.4, which rounds
        // up to 3 diamonds. A cost of 0 gives 0 diamonds.
        diamond4CoinDcnt = Mathf.CeilToInt(1f * cost / 250f);
        // Writes the count into the child path "Button/Text". Renaming either child makes Find
        // return null and this line throw.
        diamonds4CoinsPopup.transform.Find("Button").Find("Text").GetComponent<Text>().text = "" + diamond4CoinDcnt;
    }


    public void ButtonDiamond4CoinsPopupYes()
    {
        // The check and the charge happen together in DiamondRemove. When the player has too few
        // diamonds, the popup stays open and the store opens on top of it.
        if(DiamondRemove(diamond4CoinDcnt))
        {
            SingletonBehaviour<SoundController>.instance.PlayBuyItemSound();
            diamonds4CoinsPopup.SetActive(false);
            SingletonBehaviour<GameManager>.instance.ContinueGameAfterDiamondPayment();
        }
        else
        {
            ButtonIAP();
        }
    }
    public void ButtonDiamonds4CoinsPopupCross()
    {
        SingletonBehaviour<SoundController>.instance.PlayButtonClickSound();
        diamonds4CoinsPopup.SetActive(false);
        // Closing the popup returns the player to GameManager's continue screen instead of ending
        // the game.
        SingletonBehaviour<GameManager>.instance.ContinueScreen.SetActive(true);
    }



    /// <summary>
    /// Subtracts only when the stored count covers n, and otherwise changes nothing. For example,
    /// with 5 diamonds and n = 3, it saves 2, shows "2" and returns true. With n = 6 it returns
    /// false, and n = 0 always succeeds.
    /// </summary>
    bool DiamondRemove(int n)
    {
        int diamonds = EncryptedPlayerPrefs.GetInt("DiamondCount", 0);
        if(diamonds >= n)
        {
            diamonds -= n;
            EncryptedPlayerPrefs.SetInt("DiamondCount", diamonds);
            SingletonBehaviour<GameManager>.instance.DiamondsText.text = "" + diamonds;
            SingletonBehaviour<SoundController>.instance.PlayDiamondSpend();
            return true;
        }
        return false;
    }
    //---------------------------- Diamonds 4 Coins -------------------------------//


    public void ShowDontLikeAdsPopup()
    {
        dontLikeAdsPopup.SetActive(true);
        Time.timeScale = 0f;
    }

    public void ButtonDontLikeAdsOk()
    {
        dontLikeAdsPopup.SetActive(false);
        // Time restarts before the store opens, because ButtonIAP pauses through IsGamePaused and
        // not through timeScale.
        Time.timeScale = 1f;
        ButtonIAP();
    }

    //---------------------------- In Game Offer -------------------------------//
    public void ButtonInGameOffer()
    {
        SingletonBehaviour<AdmobController>.instance.BannerHide();

        // Each sprite array is indexed by its offer index, so it needs as many entries as the
        // index can reach: 6 bows, 2 arrows and 2 shields. Each label reads name, then "(seconds
        // word)". For example, a remote time of 30 gives the localized bow name followed by "(30"
        // and the localized word for seconds.
        inGameBowImage.sprite = inGameBowSprites[specialOfferBowIndex];
        if(specialOfferBowIndex == 0){
            specialOfferBowTime = SingletonBehaviour<FirebaseController>.instance.GetSpecialOfferLovelyBowTime();
            inGameBowText.text = LocalizationManager.Instance.GetText("LOVELY_BOW")+ " (" + specialOfferBowTime + " " + LocalizationManager.Instance.GetText("SECOND")+")";
        }
        else if(specialOfferBowIndex == 1){
            specialOfferBowTime = SingletonBehaviour<FirebaseController>.instance.GetSpecialOfferCompoundBowTime();
            inGameBowText.text = LocalizationManager.Instance.GetText("COMPOUND_BOW")+ " (" + specialOfferBowTime + " " + LocalizationManager.Instance.GetText("SECOND")+")";
        }
        else if(specialOfferBowIndex == 2){
            specialOfferBowTime = SingletonBehaviour<FirebaseController>.instance.GetSpecialOfferIndianBowTime();
            inGameBowText.text = LocalizationManager.Instance.GetText("INDIAN_BOW")+ " (" + specialOfferBowTime + " " + LocalizationManager.Instance.GetText("SECOND")+")";
        }
        else if(specialOfferBowIndex == 3){
            specialOfferBowTime = SingletonBehaviour<FirebaseController>.instance.GetSpecialOfferSorcererBowTime();
            inGameBowText.text = LocalizationManager.Instance.GetText("SORCERER_BOW")+ " (" + specialOfferBowTime + " " + LocalizationManager.Instance.GetText("SECOND")+")";
        }
        else if(specialOfferBowIndex == 4){
            specialOfferBowTime = SingletonBehaviour<FirebaseController>.instance.GetSpecialOfferElvisBowTime();
            inGameBowText.text = LocalizationManager.Instance.GetText("ELVIS_BOW")+ " (" + specialOfferBowTime + " " + LocalizationManager.Instance.GetText("SECOND")+")";
        }
        else if(specialOfferBowIndex == 5){
            specialOfferBowTime = SingletonBehaviour<FirebaseController>.instance.GetSpecialOfferChukonuBowTime();
            inGameBowText.text = LocalizationManager.Instance.GetText("CHUKONU")+ " (" + specialOfferBowTime + " " + LocalizationManager.Instance.GetText("SECOND")+")";
        }
        inGameArrowImage.sprite = inGameArrowSprites[specialOfferArrowIndex];
        if(specialOfferArrowIndex == 0){
            specialOfferArrowTime = SingletonBehaviour<FirebaseController>.instance.GetSpecialOfferFlamingArrowTime();
            inGameArrowText.text = LocalizationManager.Instance.GetText("FLAMING_ARROW")+ " (" + specialOfferArrowTime + " " + LocalizationManager.Instance.GetText("SECOND")+")";
        }
        else if(specialOfferArrowIndex == 1){
            specialOfferArrowTime = SingletonBehaviour<FirebaseController>.instance.GetSpecialOfferPiercingArrowTime();
            inGameArrowText.text = LocalizationManager.Instance.GetText("PIERCING_ARROW")+ " (" + specialOfferArrowTime + " " + LocalizationManager.Instance.GetText("SECOND")+")";
        }
        
        inGameShieldImage.sprite = inGameShieldSprites[specialOfferShieldIndex];
        if(specialOfferShieldIndex == 0){
            specialOfferShieldTime = SingletonBehaviour<FirebaseController>.instance.GetSpecialOfferIceShieldTime();
            inGameShieldText.text = LocalizationManager.Instance.GetText("ICE_SHIELD")+ " (" + specialOfferShieldTime + " " + LocalizationManager.Instance.GetText("SECOND")+")";
        }
        else if(specialOfferShieldIndex == 1){
            specialOfferShieldTime = SingletonBehaviour<FirebaseController>.instance.GetSpecialOfferFireShieldTime();
            inGameShieldText.text = LocalizationManager.Instance.GetText("FIRE_SHIELD")+ " (" + specialOfferShieldTime + " " + LocalizationManager.Instance.GetText("SECOND")+")";
        }

        inGameOfferScreen.SetActive(true);
        SingletonBehaviour<SoundController>.instance.PlayButtonClickSound();
        // Time stays frozen until ButtonInGameOfferScreenX runs, either from the close button or
        // after an activation.
        Time.timeScale = 0;
    }

    public void ButtonInGameBowWatchVideo()
    {
        // Only requests the video; this method grants no item.
        SingletonBehaviour<IronSourceController>.instance.ShowRewardedVideo(RewardedResult.InGameBow);
    }

    public void ButtonInGameArrowWatchVideo()
    {
        SingletonBehaviour<IronSourceController>.instance.ShowRewardedVideo(RewardedResult.InGameArrow);
    }

    public void ButtonInGameShieldWatchVideo()
    {
        SingletonBehaviour<IronSourceController>.instance.ShowRewardedVideo(RewardedResult.InGameShield);
    }

    public void InGameBowActivate()
    {
        // StartCoroutine runs the coroutine up to its first yield at once. The bow is therefore
        // applied and the index advanced before the offer screen closes.
        if(Co_InGameBowActivate != null) StopCoroutine(Co_InGameBowActivate);
        Co_InGameBowActivate = StartCoroutine(_InGameBowActivate());
        ButtonInGameOfferScreenX();
    }

    IEnumerator _InGameBowActivate()
    {
        // The analytics event names the bow being given now, because the index is read before it
        // is advanced.
        switch(specialOfferBowIndex)
        {
            case(0):
                FirebaseAnalytics.LogEvent("Bow_Lovely_1_RV");
                break;
            case(1):
                FirebaseAnalytics.LogEvent("Bow_Compound_2_RV");
                break;
            case(2):
                FirebaseAnalytics.LogEvent("Bow_Indian_3_RV");
                break;
            case(3):
                FirebaseAnalytics.LogEvent("Bow_Sorcerer_4_RV");
                break;
            case(4):
                FirebaseAnalytics.LogEvent("Bow_Elvis_5_RV");
                break;
            case(5):
                FirebaseAnalytics.LogEvent("Bow_Chuckonu_6_RV");
                break;
        }

        // current bow value change
        SingletonBehaviour<InventoryController>.instance.SetCurrentBowInGame((BowType)specialOfferBowTypes[specialOfferBowIndex]);
        // fire time current item use
        SingletonBehaviour<GameManager>.instance.SetCurrentItems();

        // The index moves forward before the wait, so reopening the offer during the effect
        // already shows the next bow.
        if(specialOfferBowIndex < 5 ) specialOfferBowIndex++;

        // WaitForSeconds counts scaled time, so time spent with timeScale at 0 does not use up the
        // effect. The duration is the value read when the offer screen last opened.
        yield return new WaitForSeconds(specialOfferBowTime);

        // after time finished

        // current bow reset to normal one
        SingletonBehaviour<InventoryController>.instance.SetCurrentBowInGame((BowType)EncryptedPlayerPrefs.GetInt("CurrentBow", 0));
        // fire time current item use
        SingletonBehaviour<GameManager>.instance.SetCurrentItems();
    }


    public void InGameArrowActivate()
    {
        // Follows the same pattern as the bow: stop the old timer, apply the new arrow at once,
        // then close the offer screen.
        if(Co_InGameArrowActivate != null) StopCoroutine(Co_InGameArrowActivate);
        Co_InGameArrowActivate = StartCoroutine(_InGameArrowActivate());
        ButtonInGameOfferScreenX();
    }

    IEnumerator _InGameArrowActivate()
    {
        if(specialOfferArrowIndex == 0)
        {
            FirebaseAnalytics.LogEvent("Arrow_Flaming_1_RV");
        }
        else if(specialOfferArrowIndex == 1)
        {
            FirebaseAnalytics.LogEvent("Arrow_Piercing_2_RV");
        }

        // current arrow value change
        SingletonBehaviour<InventoryController>.instance.SetCurrentArrowInGame((ArrowType)specialOfferArrowTypes[specialOfferArrowIndex]);
        // fire time current item use
        SingletonBehaviour<GameManager>.instance.SetCurrentItems();

        // The index stays at 1 after the piercing arrow, so later offers repeat it.
        if(specialOfferArrowIndex < 1 ) specialOfferArrowIndex++;

        yield return new WaitForSeconds(specialOfferArrowTime);

        // current arrow reset to normal one
        SingletonBehaviour<InventoryController>.instance.SetCurrentArrowInGame((ArrowType)EncryptedPlayerPrefs.GetInt("CurrentArrow", 0));
        // fire time current item use
        SingletonBehaviour<GameManager>.instance.SetCurrentItems();
    }


    public void InGameShieldActivate()
    {
        // Follows the same pattern as the bow and arrow: stop the old timer, apply the new shield
        // at once, then close the offer screen.
        if(Co_InGameShieldActivate != null) StopCoroutine(Co_InGameShieldActivate);
        Co_InGameShieldActivate = StartCoroutine(_InGameShieldActivate());
        ButtonInGameOfferScreenX();
    }

    IEnumerator _InGameShieldActivate()
    {
        if(specialOfferShieldIndex == 0)
        {
            FirebaseAnalytics.LogEvent("Shield_Ice_1_RV");
        }
        else if(specialOfferShieldIndex == 1)
        {
            FirebaseAnalytics.LogEvent("Shield_Fire_2_RV");
        }

        // current shield value change
        SingletonBehaviour<InventoryController>.instance.SetCurrentShieldInGame((ShieldType)specialOfferShieldTypes[specialOfferShieldIndex]);
        // fire time current item use
        SingletonBehaviour<GameManager>.instance.SetCurrentItems();

        // The index stays at 1 after the fire shield, so later offers repeat it.
        if(specialOfferShieldIndex < 1 ) specialOfferShieldIndex++;

        yield return new WaitForSeconds(specialOfferShieldTime);

        // current shield reset to normal one
        SingletonBehaviour<InventoryController>.instance.SetCurrentShieldInGame((ShieldType)EncryptedPlayerPrefs.GetInt("CurrentShield", 0));
        // fire time current item use
        SingletonBehaviour<GameManager>.instance.SetCurrentItems();
    }

    public void ButtonInGameOfferScreenX()
    {
        // Called by the close button and by every activation, so time always restarts and the
        // banner rule is applied again whenever the offer screen closes.
        Time.timeScale = 1;
        inGameOfferScreen.SetActive(false);
        SingletonBehaviour<SoundController>.instance.PlayButtonClickSound();

        // Banner Ad activate again
        if(EncryptedPlayerPrefs.GetInt("ShowAd", 0) == 1)
        {
            if(SingletonBehaviour<FirebaseController>.instance.GetBannerAdValue())
            {
                SingletonBehaviour<AdmobController>.instance.BannerShow();
            }
        }
    }

    //---------------------------- In Game Offer -------------------------------//


    //---------------------------- In Game Potion -------------------------------//
    public void ButtonInGamePotion()
    {
        inGamePotionScreen.SetActive(true);
        SingletonBehaviour<SoundController>.instance.PlayButtonClickSound();
        Time.timeScale = 0;
    }

    public void ButtonInGamePotionWatchVideo()
    {
        SingletonBehaviour<IronSourceController>.instance.ShowRewardedVideo(RewardedResult.InGamePotion);
    }

    public void InGamePotionActivate()
    {
        // The screen closes and time restarts first; then the player is healed. Enemy arrows
        // already thrown are destroyed, while those not yet thrown remain.
        ButtonInGamePotionScreenX();
        SingletonBehaviour<GameManager>.instance.PlayerHealthPotion();

        EnemyArrowMovement[] enemyArrows = FindObjectsOfType<EnemyArrowMovement>();
        foreach(EnemyArrowMovement eArrow in enemyArrows)
        {
            if(eArrow.isThrown)
            {
                Destroy(eArrow.gameObject);
            }
        }
    }

    public void ButtonInGamePotionScreenX()
    {
        Time.timeScale = 1;
        inGamePotionScreen.SetActive(false);
        SingletonBehaviour<SoundController>.instance.PlayButtonClickSound();
    }
    //---------------------------- In Game Potion -------------------------------//


    //---------------------------- Offers -------------------------------//
    public void ButtonOfferWall()
    {
        SingletonBehaviour<IronSourceController>.instance.ShowOfferWall();
    }
    //---------------------------- Offers -------------------------------//
    void OnDestroy()
    {
        // Restarts time, because scenes can be left while it is frozen, for example from the
        // map-return prompts. Otherwise the next scene would start at timeScale 0.
        Time.timeScale = 1;
        SingletonBehaviour<AdmobController>.instance.BannerHide();

        // setting current bow from backup value
        SingletonBehaviour<InventoryController>.instance.SetCurrentBowInGame((BowType)EncryptedPlayerPrefs.GetInt("CurrentBow", 0));
        SingletonBehaviour<InventoryController>.instance.SetCurrentArrowInGame((ArrowType)EncryptedPlayerPrefs.GetInt("CurrentArrow", 0));
        SingletonBehaviour<InventoryController>.instance.SetCurrentShieldInGame((ShieldType)EncryptedPlayerPrefs.GetInt("CurrentShield", 0));
    }
}
