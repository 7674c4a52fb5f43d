/*
 * Runs the campaign map screen for island 2. Start shows the coin and diamond balances, builds the
 * per-town arrays and sets each town's locked, beaten or next state from saved progress. It then
 * sums the coins that towns collected while away and decides whether a reward chest should appear.
 * SetVariables must run before InitializeLevels and the auto-collect sum, because both read the
 * arrays it fills. Tapping a town either collects its coin popup, offers a replay with an
 * auto-collect purchase, or starts the next fight. All balance changes go through CoinAdd,
 * DiamondAdd and DiamondRemove, which keep the labels and stored totals in step.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using Firebase.Analytics;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class UICampaignMapC : SingletonBehaviour<UICampaignMapC> 
{
    [SerializeField] RectTransform contentRT;
    [SerializeField] ScrollRect scrollRect;
    [SerializeField] GameObject fightAgainPopup;
    [SerializeField] GameObject autoCollectButton;
    [SerializeField] GameObject autoCollectTick;
    [SerializeField] GameObject autoCollectInfoPopup;
    [SerializeField] GameObject autoColCoinsPopup;
    [SerializeField] Text autoColCoinsPopupText;
    [SerializeField] Text coinText;
    [SerializeField] Text diamondsText;
    [SerializeField] GameObject coinPrefab;
    [SerializeField] RectTransform coinPlace;
    [SerializeField] GameObject diamondPrefab;
    [SerializeField] RectTransform diamondPlace;
    [SerializeField] GameObject iAPPanel;
    [SerializeField] GameObject closedChestPrefab;
    [SerializeField] GameObject openedChestPrefab;
    /// <summary>
    /// Spots where a reward chest can appear; CheckCampaignRewardTimer picks an index from 0 to 11,
    /// so at least 12 entries are needed.
    /// </summary>
    [SerializeField] RectTransform[] campaignRewardPlaces;

    /// <summary>
    /// The per-town arrays are indexed by town number, which starts at 31, so slots below 31 stay
    /// null.
    /// </summary>
    GameObject[] towns;
    
    GameObject[] townCoinPopup;
    public GameObject[] TownCoinPopup 
    {
        get { return townCoinPopup; }
    }

    GameObject[] townSliders;
    GameObject[] nextTownImage;
    GameObject[] magnetImage;
    /// <summary>
    /// Replaced in SetVariables by the tagged town count plus one.
    /// </summary>
    int townCount = 30;
    /// <summary>
    /// Set by ButtonLevel when a beaten town is tapped; ButtonFightAgainYes and
    /// ButtonAutoCollectYes read it.
    /// </summary>
    int fightAgainLevel = 1;
    
    /// <summary>
    /// Filled once by _CheckAutoCollectTotal and paid out by the popup's OK or x2 path.
    /// </summary>
    int totalAutoCollCoins;

    void Start()
    {
        int coinCount = EncryptedPlayerPrefs.GetInt("CoinCount", 0);
        coinText.text = string.Empty + coinCount;

        int diamCount = EncryptedPlayerPrefs.GetInt("DiamondCount", 0);
        diamondsText.text = string.Empty + diamCount;

        SetVariables();
        InitializeLevels();
        StartCoroutine(_CheckAutoCollectTotal());
        CheckCampaignRewardTimer();
    }

    void Update()
    {
        // Escape closes the first open popup in this priority order and only leaves the map when
        // none is open.
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            if(autoColCoinsPopup.activeSelf)
            {
                ButtonAutoColCoinsPopupOK();
            }
            else if(fightAgainPopup.activeSelf)
            {
                ButtonFightAgainNo(1);
            }
            else if(iAPPanel.activeSelf)
            {
                ButtonIAPDone();
            }
            else
            {
                ButtonHome();
            }
        }
    }

    public void ButtonHome()
    {
        SingletonBehaviour<SoundController>.instance.PlayButtonClickSound(0);
        
        SceneManager.LoadScene("CampaignIsland");
    }

    // open closed chest
    public void ButtonCampaignReward(GameObject closedChest, int index)
    {
        // The closed chest is removed first, so it can't be tapped again while the opened chest
        // animates.
        Destroy(closedChest);
        StartCoroutine(_CampaignRewardOpen(index));
    }

    /// <summary>
    /// About 51% of openings give diamonds, the rest give coins. The reward is credited only after
    /// 1.7 s, which covers the 1 s scale plus the 0.7 s fly-off in _OpenedChestAnim.
    /// </summary>
    IEnumerator _CampaignRewardOpen(int index)
    {
        Debug.Log("opened index: "+ index);
        GameObject openedChest = Instantiate(openedChestPrefab, campaignRewardPlaces[index].position, Quaternion.identity);
        openedChest.transform.SetParent(campaignRewardPlaces[index].parent);
        
        GameObject diamondImage = openedChest.transform.Find("DiamondImage").gameObject;
        GameObject coinImage = openedChest.transform.Find("CoinImage").gameObject;
        if(UnityEngine.Random.value < 0.51f)
        {
            coinImage.SetActive(false);
            diamondImage.SetActive(true);

            // The upper bound of the int overload is exclusive, so this gives 1 or 2 diamonds.
            var dCount = UnityEngine.Random.Range(1, 3);
            diamondImage.transform.Find("Text").GetComponent<Text>().text = dCount + string.Empty;
            
            StartCoroutine(_OpenedChestAnim(openedChest.transform.Find("DiamondImage").gameObject, true));
            yield return new WaitForSeconds(1.7f);

            DiamondAdd(dCount);
        }
        else
        {
            coinImage.SetActive(true);
            diamondImage.SetActive(false);

            // Gives 500 to 1000 coins inclusive.
            var cCount = UnityEngine.Random.Range(500, 1001);
            coinImage.transform.Find("Text").GetComponent<Text>().text = cCount + string.Empty;
            
            StartCoroutine(_OpenedChestAnim(openedChest.transform.Find("CoinImage").gameObject, false));
            yield return new WaitForSeconds(1.7f);

            CoinAdd(cCount);
        }

        
        // Clearing the flag makes the next CheckCampaignRewardTimer use the timer branch instead
        // of rebuilding this chest.
        EncryptedPlayerPrefs.SetInt("CRActive", 0);
        DateTime openedTime = SingletonBehaviour<TimeManager>.instance.GetOnlineDateTime();
        // Without online time the device clock stands in, so the 16 hour wait still starts now.
        if (openedTime == DateTime.MinValue)
        {
            openedTime = DateTime.Now;
        }
        // Stored as an OLE Automation date in a string; CheckCampaignRewardTimer turns it back
        // with double.Parse and FromOADate.
        EncryptedPlayerPrefs.SetString("LastCampaignRewardTime", openedTime.ToOADate().ToString());
        
        yield return new WaitForSeconds(1f);
        Destroy(openedChest);
    }

    /// <summary>
    /// A pending chest is rebuilt at its saved index, so it survives leaving and reloading the map
    /// until opened. Otherwise a new chest is placed once 16 hours have passed since the last
    /// opening.
    /// </summary>
    void CheckCampaignRewardTimer()
    {
        var chestActive = EncryptedPlayerPrefs.GetInt("CRActive", 0);
        if(chestActive == 1)
        {
            var index = EncryptedPlayerPrefs.GetInt("CRChestPosIndex", 0);
            GameObject closedChest = Instantiate(closedChestPrefab, campaignRewardPlaces[index].position, Quaternion.identity);
            // The lambda captures this chest and index, so each button opens exactly its own
            // chest.
            closedChest.GetComponent<Button>().onClick.AddListener(()=>{ButtonCampaignReward(closedChest, index);});
            closedChest.transform.SetParent(campaignRewardPlaces[index].parent);
        }
        else
        {
            string lastRewardTime = EncryptedPlayerPrefs.GetString("LastCampaignRewardTime", string.Empty);
            double lastRewardTimeDouble = 0;
            if (lastRewardTime != string.Empty)
            {
                // With no saved time the value stays 0, an OLE date far in the past, so the first
                // check with online time always spawns a chest.
                lastRewardTimeDouble = double.Parse(lastRewardTime);
            }
            DateTime timeNow = SingletonBehaviour<TimeManager>.instance.GetOnlineDateTime();
            // Without online time the check is skipped and no chest appears this visit.
            if (timeNow != DateTime.MinValue)
            {
                TimeSpan ts = timeNow.Subtract(DateTime.FromOADate(lastRewardTimeDouble));
                Debug.Log("totalhours: " + ts.TotalHours);
                // Example: opened at 10:00 and checked at 02:00 the next day gives 16 hours, so a
                // chest spawns; at 01:59 it does not.
                if (ts.TotalHours >= 16)
                {
                    // Picks 0 to 11 and saves it so a reload puts the chest back in the same spot.
                    var randomIndex = UnityEngine.Random.Range(0, 12);
                    EncryptedPlayerPrefs.SetInt("CRChestPosIndex", randomIndex);
                    EncryptedPlayerPrefs.SetInt("CRActive", 1);
                    GameObject closedChest = Instantiate(closedChestPrefab, campaignRewardPlaces[randomIndex].position, Quaternion.identity);
                    closedChest.GetComponent<Button>().onClick.AddListener(()=>{ButtonCampaignReward(closedChest, randomIndex);});
                    closedChest.transform.SetParent(campaignRewardPlaces[randomIndex].parent);
                }
            }
        }
    }

    /// <summary>
    /// Waits 1.5 s before summing, then reads each town's RewardTimer as it stands at that point.
    /// </summary>
    IEnumerator _CheckAutoCollectTotal()
    {
        yield return new WaitForSeconds(1.5f);

        totalAutoCollCoins = 0;
        for (int i = 0; i < townSliders.Length; i++)
        {
            // Skips the null slots below 31.
            if(townSliders[i])
            {
                // Passing true lets this find RewardTimer on inactive children too.
                totalAutoCollCoins += townSliders[i].GetComponentInChildren<RewardTimer>(true).AutoCollectedCoins;
            }
        }
        // The popup only opens when at least one coin was auto-collected.
        if(totalAutoCollCoins > 0)
        {
            autoColCoinsPopup.SetActive(true);
            autoColCoinsPopupText.text = LocalizationManager.Instance.GetText("AUTO_COLLECT_MESSAGE_1") + totalAutoCollCoins + LocalizationManager.Instance.GetText("AUTO_COLLECT_MESSAGE_2");
            autoColCoinsPopupText.font = LocalizationManager.Instance.GetFont();
        }
    }

    public void ButtonAutoColCoinsPopupOK()
    {
        CoinAdd(totalAutoCollCoins);
        // The coin flies from the popup text, using the position overload of _CoinAddAnim.
        StartCoroutine(_CoinAddAnim(autoColCoinsPopupText.transform.position));

        autoColCoinsPopup.SetActive(false);
    }

    public void ButtonAutoColCoinsPopupCollectX2()
    {
        // Only requests the video; the doubled payout is credited in AutoColCoinsX2VideoWatched.
        SingletonBehaviour<IronSourceController>.instance.ShowRewardedVideo(RewardedResult.AutoCollectX2);
    }

    public void AutoColCoinsX2VideoWatched()
    {
        CoinAdd(totalAutoCollCoins*2);
        StartCoroutine(_CoinAddAnim(autoColCoinsPopupText.transform.position));

        autoColCoinsPopup.SetActive(false);
    }

    /// <summary>
    /// Town objects must be named "Town-31" upward with children "Coin{i}", "Slider{i}",
    /// "NextTownImage{i}" and "MagnetImage{i}". If a name is missing, Find returns null and the
    /// next lookup throws. Example: 10 tagged towns give townCount 11 and arrays of 41, so i runs
    /// from 31 to 40.
    /// </summary>
    void SetVariables()
    {
        townCount = GameObject.FindGameObjectsWithTag("Town").Length + 1;

        towns = new GameObject[townCount + 30];
        townCoinPopup = new GameObject[townCount + 30];

        townSliders = new GameObject[townCount+30];
        nextTownImage = new GameObject[townCount+30];
        magnetImage = new GameObject[townCount+30];

        for (int i = 31; i < townCount + 30; i++)
        {
            GameObject town = GameObject.Find("Town-" + i);

            towns[i] =  town;

            townCoinPopup[i] = town.transform.Find("Coin" + i).gameObject;
            townSliders[i] = town.transform.Find("Slider" + i).gameObject;
            nextTownImage[i] = town.transform.Find("NextTownImage" + i).gameObject;
            magnetImage[i] = town.transform.Find("MagnetImage" + i).gameObject;
        }
    }

    /// <summary>
    /// Compares each town number with the saved unlocked level. With the default of 1, every town
    /// from 31 up starts locked.
    /// </summary>
    void InitializeLevels()
    {
        int unlockedLevel = EncryptedPlayerPrefs.GetInt("CampaignUnlockedLevel", 1);

        for (int i = 31; i < towns.Length; i++)
        {

            // Example: unlocked level 33 makes 31 and 32 beaten with sliders shown, 33 the next
            // town, and 34 onward locked.
            if(i <= unlockedLevel)
            {
                towns[i].GetComponent<Button>().interactable = true;

                if(i < unlockedLevel)
                {
                    townSliders[i].SetActive(true);
                    nextTownImage[i].SetActive(false);
                }
                else
                {
                    nextTownImage[i].SetActive(true);
                }

                // The magnet shows only on unlocked towns whose auto-collect was bought.
                var autoCollectLevel = EncryptedPlayerPrefs.GetInt("CampaignAutoCollectLevel"+i, 0);
                if(autoCollectLevel == 1)
                {
                    magnetImage[i].SetActive(true);
                }
            }
            else
            {
                towns[i].GetComponent<Button>().interactable = false;
                nextTownImage[i].SetActive(false);
            }

        }
    }

    


    
    /// <summary>
    /// A visible coin popup takes priority: its coins are collected and the timer restarts, with no
    /// fight. A beaten town opens the replay popup. The current unlocked town starts a fight.
    /// </summary>
    public void ButtonLevel(int levelNo)
    {
        if(townCoinPopup[levelNo].activeSelf)
        {
            // The popup label must hold a plain integer, or int.Parse throws.
            int coins = int.Parse(townCoinPopup[levelNo].transform.Find("Text").GetComponent<Text>().text);
            CoinAdd(coins);
            StartCoroutine(_CoinAddAnim(levelNo));
            ResetCoinTimer(levelNo);
            
            return;
        }

        int campaignUnlockedLevel = EncryptedPlayerPrefs.GetInt("CampaignUnlockedLevel", 1);
        if(levelNo < campaignUnlockedLevel)
        {
            fightAgainPopup.SetActive(true);
            fightAgainLevel = levelNo;

            // The popup shows the tick if auto-collect is already owned, otherwise the buy button.
            var autoCollectLevel = EncryptedPlayerPrefs.GetInt("CampaignAutoCollectLevel"+levelNo, 0);
            if(autoCollectLevel == 1)
            {
                autoCollectTick.SetActive(true);
                autoCollectButton.SetActive(false);
            }
            else
            {
                autoCollectTick.SetActive(false);
                autoCollectButton.SetActive(true);
            }
            
            return;
        }

        // InventoryController carries the chosen island and level into the SingleMain scene.
        InventoryController.instance.CampaignMode = true;
        InventoryController.instance.CampaignIslandNo = 2;
        InventoryController.instance.CampaignLevel = levelNo;

        SceneManager.LoadScene("SingleMain");
    }

    public void ButtonIAP()
    {
        SingletonBehaviour<SoundController>.instance.PlayButtonClickSound(0);

        iAPPanel.SetActive(true);
    }

    public void ButtonIAPDone()
    {
        SingletonBehaviour<SoundController>.instance.PlayButtonClickSound(0);
        
        iAPPanel.SetActive(false);
    }

    public void ButtonFightAgainYes(int levelNo)
    {
        fightAgainPopup.SetActive(false);

        InventoryController.instance.CampaignMode = true;
        InventoryController.instance.CampaignIslandNo = 2;
        // The town comes from fightAgainLevel, set when the popup was opened.
        InventoryController.instance.CampaignLevel = fightAgainLevel;

        SceneManager.LoadScene("SingleMain");
    }

    public void ButtonFightAgainNo(int levelNo)
    {
        fightAgainPopup.SetActive(false);
    }

    /// <summary>
    /// Costs 25 diamonds and marks fightAgainLevel as auto-collecting. If the player has too few
    /// diamonds, nothing changes and the purchase panel opens.
    /// </summary>
    public void ButtonAutoCollectYes()
    {
        if(DiamondRemove(25))
        {
            EncryptedPlayerPrefs.SetInt("CampaignAutoCollectLevel"+fightAgainLevel, 1);

            autoCollectTick.SetActive(true);
            autoCollectButton.SetActive(false);

            magnetImage[fightAgainLevel].SetActive(true);
        }
        else
        {
            ButtonIAP();
        }
    }

    public void ButtonAutoCollectInfo()
    {
        autoCollectInfoPopup.SetActive(true);
    }

    public void ButtonAutoCollectInfoCross()
    {
        autoCollectInfoPopup.SetActive(false);
    }

    /// <summary>
    /// Hides the coin popup, stores a new start time and a random interval, then shows the slider
    /// again.
    /// </summary>
    public void ResetCoinTimer(int townNo)
    {
        townCoinPopup[townNo].SetActive(false);
        
        SetLevelStartTime(townNo);
        SetLevelPassedTime(townNo);

        townSliders[townNo].SetActive(true);
    }

    public void SetLevelPassedTime(int townNo)
    {
        // About 80% of calls get 6 hours; a draw below 0.1 gives 4 hours and above 0.9 gives 8
        // hours.
        float time = 21600; //21600: 6h*60m*60s
        float chance = UnityEngine.Random.value;
        if(chance < 0.1f)
        {
            time = 14400; //14400: 4h*60m*60s
        }
        else if(chance > 0.9f)
        {
            time = 28800; //28800: 8h*60m*60s
        }

        EncryptedPlayerPrefs.SetFloat("CampaignTown" + townNo + "TimeInterval", time);
    }

    /// <summary>
    /// Saves local device time as comma-separated year, month, day, hour, minute and second with no
    /// zero padding.
    /// </summary>
    void SetLevelStartTime(int townNo)
    {
        DateTime now = System.DateTime.Now;
        string timeAsString = now.Year + "," + now.Month + "," + now.Day + "," + now.Hour + "," + now.Minute + "," + now.Second;
        
        EncryptedPlayerPrefs.SetString("CampaignTown" + townNo + "StartTime", timeAsString);
    }

    /// <summary>
    /// Public entry that credits a town's reward and plays the coin flight from that town's popup.
    /// </summary>
    public void CoinAddAnim(int reward, int levelNo)
    {
        CoinAdd(reward);
        StartCoroutine(_CoinAddAnim(levelNo));
    }



    /// <summary>
    /// A coin starts at the town's popup, flies to the coin counter and fades to 0.2 alpha over 0.7
    /// s, then is destroyed.
    /// </summary>
    IEnumerator _CoinAddAnim(int levelNo)
    {
        SingletonBehaviour<SoundController>.instance.PlayMapCollectCoin(0);
    
        // The coin is parented to the object tagged "Canvas", then moved onto the popup's world
        // position.
        GameObject coin = Instantiate(coinPrefab, GameObject.FindGameObjectWithTag("Canvas").transform, false);
        coin.transform.position = townCoinPopup[levelNo].transform.position;

        float coincaseanimTime = 0.7f;

        Vector3 ctp = coinPlace.position;
        
        LeanTween.move(coin, new Vector3(ctp.x, ctp.y, 0), coincaseanimTime).setEaseInBack();
        LeanTween.alpha(coin.GetComponent<RectTransform>(), 0.2f, coincaseanimTime).setEaseInBack();

        yield return new WaitForSeconds(coincaseanimTime);
        Destroy(coin);
    }

    /// <summary>
    /// Grows the reward image to 6x over 1 s, then starts its flight and destroys the image; the
    /// coroutine's own wait is part of the 1.7 s its caller waits.
    /// </summary>
    IEnumerator _OpenedChestAnim(GameObject go, bool isDiamond)
    {
        Vector3 newScale = new Vector3(6, 6, 0);
        LeanTween.scale(go.GetComponent<RectTransform>(), newScale, 1f).setEaseOutBack();
        yield return new WaitForSeconds(1f);

        if(isDiamond)
        {
            StartCoroutine(_DiamondAddAnim(go.transform.position));
        }
        else
        {
            StartCoroutine(_CoinAddAnim(go.transform.position));
        }
        
        Destroy(go);
    }


    /// <summary>
    /// Same coin flight as the level overload, but starting from any world position, such as the
    /// chest or popup text.
    /// </summary>
    IEnumerator _CoinAddAnim(Vector3 pos)
    {
        SingletonBehaviour<SoundController>.instance.PlayMapCollectCoin(0);
    
        GameObject coin = Instantiate(coinPrefab, pos, Quaternion.identity);
        coin.transform.SetParent(GameObject.FindGameObjectWithTag("Canvas").transform, false);

        float coincaseanimTime = 0.7f;

        Vector3 ctp = coinPlace.position;
        
        LeanTween.move(coin, new Vector3(ctp.x, ctp.y, 0), coincaseanimTime).setEaseInBack();
        LeanTween.alpha(coin.GetComponent<RectTransform>(), 0.2f, coincaseanimTime).setEaseInBack();

        yield return new WaitForSeconds(coincaseanimTime);
        Destroy(coin);
    }

    /// <summary>
    /// Diamond version of the flight, ending at diamondPlace.
    /// </summary>
    IEnumerator _DiamondAddAnim(Vector3 pos)
    {
        SingletonBehaviour<SoundController>.instance.PlayMapCollectCoin(0);
    
        GameObject diamond = Instantiate(diamondPrefab, pos, Quaternion.identity);
        diamond.transform.SetParent(GameObject.FindGameObjectWithTag("Canvas").transform, false);

        float coincaseanimTime = 0.7f;

        Vector3 ctp = diamondPlace.position;
        
        LeanTween.move(diamond, new Vector3(ctp.x, ctp.y, 0), coincaseanimTime).setEaseInBack();
        LeanTween.alpha(diamond.GetComponent<RectTransform>(), 0.2f, coincaseanimTime).setEaseInBack();

        yield return new WaitForSeconds(coincaseanimTime);
        Destroy(diamond);
    }


    /// <summary>
    /// Reads the stored total, adds n, updates the label and storage, and logs an earn event with
    /// the amount.
    /// </summary>
    void CoinAdd(int n)
    {
        int coinCount = EncryptedPlayerPrefs.GetInt("CoinCount", 0);
        coinCount += n;
        coinText.text = string.Empty + coinCount;
        EncryptedPlayerPrefs.SetInt("CoinCount", coinCount);

        FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventEarnVirtualCurrency,"MapC_Coin",n);
    }

    /// <summary>
    /// Works like CoinAdd for diamonds and is public so other code can grant diamonds.
    /// </summary>
    public void DiamondAdd(int n)
    {
        int diamCount = EncryptedPlayerPrefs.GetInt("DiamondCount", 0);
        diamCount += n;
        diamondsText.text = string.Empty + diamCount;
        EncryptedPlayerPrefs.SetInt("DiamondCount", diamCount);

        FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventEarnVirtualCurrency,"MapC_Diamond",n);
    }

    /// <summary>
    /// Deducts only when the balance covers n. Example: 30 with n = 25 leaves 5 and returns true;
    /// 20 returns false and nothing changes. Spending logs no analytics event.
    /// </summary>
    bool DiamondRemove(int n)
    {
        int diamCount = EncryptedPlayerPrefs.GetInt("DiamondCount", 0);
        if(diamCount >= n)
        {
            diamCount -= n;
            EncryptedPlayerPrefs.SetInt("DiamondCount", diamCount);
            diamondsText.text = string.Empty + diamCount;
            SingletonBehaviour<SoundController>.instance.PlayDiamondSpend(0);
            
            return true;
        }
        else
        {
            return false;
        }
    }


    /// <summary>
    /// Stores the map's horizontal scroll position in InventoryController when this object is
    /// destroyed, such as on a scene load.
    /// </summary>
    void OnDestroy()
    {
        InventoryController.instance.HorizontalNormalizedPosition = scrollRect.horizontalNormalizedPosition;    
    }

}
