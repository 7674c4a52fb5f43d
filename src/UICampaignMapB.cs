/*
 * Runs a scrollable campaign map where each town is a level: it enables towns up to the saved
 * unlocked level, starts or replays them, pays out coins waiting on finished towns, and sells
 * per-town auto-collect for diamonds. Coin and diamond balances live in EncryptedPlayerPrefs and
 * are read, changed and written back on each award or spend, with the labels refreshed at the same
 * moment. Start must run SetVariables first, because it fills the 1-based town arrays that the
 * other methods index. A reward chest appears at one of twelve spots once 16 hours of online time
 * have passed since the last one was opened, and its pending state is saved so it survives leaving
 * the scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class UICampaignMapB : SingletonBehaviour<UICampaignMapB>
{
    [SerializeField]
    private ScrollRect scrollRect;

    [SerializeField]
    private GameObject fightAgainPopup;
    [SerializeField]
    private GameObject autoCollectButton;
    [SerializeField]
    private GameObject autoCollectTick;
    [SerializeField]
    private GameObject autoCollectInfoPopup;

    [SerializeField]
    private GameObject autoColCoinsPopup;
    [SerializeField]
    private Text autoColCoinsPopupText;

    [SerializeField]
    private Text coinText;
    [SerializeField]
    private Text diamondsText;

    [SerializeField]
    private GameObject coinPrefab;
    [SerializeField]
    private RectTransform coinPlace;

    [SerializeField]
    private GameObject diamondPrefab;
    [SerializeField]
    private RectTransform diamondPlace;

    [SerializeField]
    private GameObject iAPPanel;

    [SerializeField]
    private GameObject closedChestPrefab;
    [SerializeField]
    private GameObject openedChestPrefab;
    [SerializeField]
    private RectTransform[] campaignRewardPlaces;

    /// <summary>
    /// Replaced in SetVariables by the tagged town count plus one, so the default is only used
    /// before Start.
    /// </summary>
    private int townCount = 30;
    /// <summary>
    /// These arrays are 1-based: index i holds town i, and index 0 is left null.
    /// </summary>
    private GameObject[] towns;
    private GameObject[] townCoinPopup;
    private GameObject[] townSliders;
    private GameObject[] nextTownImage;
    private GameObject[] magnetImage;

    /// <summary>
    /// Level picked in the fight-again popup; ButtonFightAgainYes and ButtonAutoCollectYes both act
    /// on it, so they rely on ButtonLevel having set it first.
    /// </summary>
    private int fightAgainLevel = 1;

    /// <summary>
    /// Sum computed by _CheckAutoCollectTotal and paid once or doubled by the popup buttons.
    /// </summary>
    private int totalAutoCollCoins;

    public GameObject[] TownCoinPopup
    {
        get
        {
            return townCoinPopup;
        }
    }

    /// <summary>
    /// The order matters: the arrays must be filled before InitializeLevels and the auto-collect
    /// coroutine read them.
    /// </summary>
    private void Start()
    {
        int coinCount = EncryptedPlayerPrefs.GetInt("CoinCount", 0);
        coinText.text = "" + coinCount;

        int diamondCount = EncryptedPlayerPrefs.GetInt("DiamondCount", 0);
        diamondsText.text = "" + diamondCount;

        SetVariables();

        InitializeLevels();

        StartCoroutine(_CheckAutoCollectTotal());

        CheckCampaignRewardTimer();
    }

    private void Update()
    {
        // Escape closes the topmost open popup in a fixed priority order, and returns to the
        // island only when none is open.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (autoColCoinsPopup.activeSelf)
            {
                ButtonAutoColCoinsPopupOK();
            }
            else if (fightAgainPopup.activeSelf)
            {
                ButtonFightAgainNo(1);
            }
            else if (iAPPanel.activeSelf)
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

    /// <summary>
    /// The closed chest is destroyed right away, so a second tap cannot start a second opening.
    /// </summary>
    public void ButtonCampaignReward(GameObject closedChest, int index)
    {
        Destroy(closedChest);
        StartCoroutine(_CampaignRewardOpen(index));

    }

    private IEnumerator _CampaignRewardOpen(int index)
    {
        Debug.Log("opened index: " + index);
        // The opened chest is placed at the same spot and under the same parent as the closed one,
        // so it replaces it visually.
        GameObject openedChest = Instantiate(openedChestPrefab, campaignRewardPlaces[index].position, Quaternion.identity);
        openedChest.transform.SetParent(campaignRewardPlaces[index].parent);
        GameObject diamond = openedChest.transform.Find("DiamondImage").gameObject;
        GameObject coin = openedChest.transform.Find("CoinImage").gameObject;

        // About 51 percent of openings give diamonds and the rest give coins.
        if(Random.value < 0.51f)
        {
            // Diamond
            coin.SetActive(false);
            diamond.SetActive(true);
            // The integer Random.Range excludes its maximum, so this yields 1 or 2 diamonds, and
            // the coin branch yields 500 to 1000.
            int dCount = Random.Range(1, 3);
            diamond.transform.Find("Text").GetComponent<Text>().text = dCount + "";
            StartCoroutine(_OpenedChestAnim(openedChest.transform.Find("DiamondImage").gameObject, true));
            // 1.7 seconds matches the 1 second scale in _OpenedChestAnim plus the 0.7 second
            // flight, so the balance changes as the icon lands.
            yield return new WaitForSeconds(1.7f);
            DiamondAdd(dCount);
        }
        else
        {
            // Coin
            coin.SetActive(true);
            diamond.SetActive(false);
            int cCount = Random.Range(500, 1001);
            coin.transform.Find("Text").GetComponent<Text>().text = cCount + "";
            StartCoroutine(_OpenedChestAnim(openedChest.transform.Find("CoinImage").gameObject, false));
            yield return new WaitForSeconds(1.7f);

            CoinAdd(cCount);
        }

        // The flag and the time are written only after that wait, so leaving the scene sooner
        // keeps the chest pending for the next visit.
        EncryptedPlayerPrefs.SetInt("CRActive", 0);
        System.DateTime openedTime = SingletonBehaviour<TimeManager>.instance.GetOnlineDateTime();
        // Without online time the device clock stands in, so the 16 hour wait still starts now.
        if (openedTime == System.DateTime.MinValue)
        {
            openedTime = System.DateTime.Now;
        }
        // The time is stored as an OLE Automation double in text form, which
        // CheckCampaignRewardTimer parses back.
        EncryptedPlayerPrefs.SetString("LastCampaignRewardTime", openedTime.ToOADate().ToString());

        yield return new WaitForSeconds(1f);
        Destroy(openedChest);
    }

    private void CheckCampaignRewardTimer()
    {
        int crActive = EncryptedPlayerPrefs.GetInt("CRActive", 0);
        // A pending chest is rebuilt at its saved index, so it returns to the same spot each visit
        // until it is opened.
        if(crActive == 1)
        {
            // Show the campaign reward chest
            int ind = EncryptedPlayerPrefs.GetInt("CRChestPosIndex", 0);
            GameObject closedChest = Instantiate(closedChestPrefab, campaignRewardPlaces[ind].position, Quaternion.identity);
            closedChest.GetComponent<Button>().onClick.AddListener(()=> { ButtonCampaignReward(closedChest, ind); });
            closedChest.transform.SetParent(campaignRewardPlaces[ind].parent);
        }
        else
        {
            string date = EncryptedPlayerPrefs.GetString("LastCampaignRewardTime", "");
            double lastTime = 0;
            // With no saved time, lastTime stays 0, which is the OLE Automation base date, so a
            // first check counts as far past 16 hours.
            if (date != "")
            {
                lastTime = double.Parse(date);
            }

            System.DateTime currentTime = SingletonBehaviour<TimeManager>.instance.GetOnlineDateTime();

            // If online time is unavailable, no new chest is offered on this visit.
            if (currentTime != System.DateTime.MinValue)
            {
                System.TimeSpan ts = currentTime.Subtract(System.DateTime.FromOADate(lastTime));
                Debug.Log("totalhours: " + ts.TotalHours);
                if (ts.TotalHours >= 16)
                {
                    // The index ranges from 0 to 11, so campaignRewardPlaces needs at least twelve
                    // entries.
                    int ind = Random.Range(0, 12);
                    EncryptedPlayerPrefs.SetInt("CRChestPosIndex", ind);
                    EncryptedPlayerPrefs.SetInt("CRActive", 1);
                    GameObject closedChest = Instantiate(closedChestPrefab, campaignRewardPlaces[ind].position, Quaternion.identity);
                    closedChest.GetComponent<Button>().onClick.AddListener(() => { ButtonCampaignReward(closedChest, ind); });
                    closedChest.transform.SetParent(campaignRewardPlaces[ind].parent);
                }
            }
        }
    }

    private IEnumerator _CheckAutoCollectTotal()
    {
        // The total is read after a 1.5 second delay rather than in Start.
        yield return new WaitForSeconds(1.5f);
        totalAutoCollCoins = 0;
        for (int i = 0; i < townSliders.Length; i++)
        {
            // This null check skips the empty index 0 of the 1-based array.
            if (townSliders[i])
            {
                // The true argument also finds RewardTimer on inactive children, so towns with
                // hidden sliders still count.
                totalAutoCollCoins += townSliders[i].GetComponentInChildren<RewardTimer>(true).AutoCollectedCoins;
            }
        }

        // The popup opens only when some coins were gathered, so a zero total shows nothing.
        if (totalAutoCollCoins > 0)
        {
            autoColCoinsPopup.SetActive(true);
            autoColCoinsPopupText.text = LocalizationManager.Instance.GetText("AUTO_COLLECT_MESSAGE_1") + totalAutoCollCoins + LocalizationManager.Instance.GetText("AUTO_COLLECT_MESSAGE_2");
            autoColCoinsPopupText.font = LocalizationManager.Instance.GetFont();
        }
    }

    public void ButtonAutoColCoinsPopupOK()
    {
        CoinAdd(totalAutoCollCoins);
        StartCoroutine(_CoinAddAnim(autoColCoinsPopupText.transform.position));
        autoColCoinsPopup.SetActive(false);
    }

    public void ButtonAutoColCoinsPopupCollectX2()
    {
        // The payout happens later in AutoColCoinsX2VideoWatched, not here.
        SingletonBehaviour<IronSourceController>.instance.ShowRewardedVideo(RewardedResult.AutoCollectX2);
    }

    public void AutoColCoinsX2VideoWatched()
    {
        // For example, a total of 300 adds 600 here, against 300 from the OK button.
        CoinAdd(totalAutoCollCoins * 2);
        StartCoroutine(_CoinAddAnim(autoColCoinsPopupText.transform.position));
        autoColCoinsPopup.SetActive(false);
    }

    private void SetVariables()
    {
        // With 12 objects tagged Town, townCount becomes 13 and the loop fills indices 1 to 12.
        townCount = GameObject.FindGameObjectsWithTag("Town").Length + 1;

        towns = new GameObject[townCount];
        townCoinPopup = new GameObject[townCount];
        townSliders = new GameObject[townCount];
        nextTownImage = new GameObject[townCount];
        magnetImage = new GameObject[townCount];
        for (int i = 1; i < townCount; i++)
        {
            // Towns must be named Town-1 through Town-N with no gaps, and each needs children
            // CoinN, SliderN, NextTownImageN and MagnetImageN.
            GameObject town = GameObject.Find("Town-" + i);
            towns[i] = town;
            Debug.Log("town: " + i);
            townCoinPopup[i] = town.transform.Find("Coin" + i).gameObject;
            townSliders[i] = town.transform.Find("Slider" + i).gameObject;
            nextTownImage[i] = town.transform.Find("NextTownImage" + i).gameObject;
            magnetImage[i] = town.transform.Find("MagnetImage" + i).gameObject;
        }
    }


    private void InitializeLevels()
    {
        int unlockedLevel = EncryptedPlayerPrefs.GetInt("CampaignUnlockedLevel", 1);
        Debug.Log("unlocked level: " + unlockedLevel);
        for (int i = 1; i < towns.Length; i++)
        {
            // With an unlocked level of 3, towns 1 and 2 show their sliders, town 3 shows the
            // next-town marker, and towns 4 and up are disabled.
            if (i <= unlockedLevel)
            {
                towns[i].GetComponent<Button>().interactable = true;
                if (i < unlockedLevel)
                {
                    townSliders[i].SetActive(true);
                    nextTownImage[i].SetActive(false);
                }
                else
                {
                    nextTownImage[i].SetActive(true);
                }

                // The magnet shows only on unlocked towns whose auto-collect was bought.
                int autoCollectSet = EncryptedPlayerPrefs.GetInt("CampaignAutoCollectLevel" + i, 0);
                if (autoCollectSet == 1)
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

    public void ButtonLevel(int levelNo)
    {
        // A visible coin popup takes priority: a tap collects it instead of opening the level.
        if (townCoinPopup[levelNo].activeSelf)
        {
            // The reward is read back from the popup's label, so the label must hold a plain
            // integer.
            int reward = int.Parse(townCoinPopup[levelNo].transform.Find("Text").GetComponent<Text>().text);
            CoinAdd(reward);
            StartCoroutine(_CoinAddAnim(levelNo));
            ResetCoinTimer(levelNo);
        }
        else
        {
            int unlockedLevel = EncryptedPlayerPrefs.GetInt("CampaignUnlockedLevel", 1);

            // Beaten levels open the replay popup; the current level starts straight away.
            if (levelNo < unlockedLevel)
            {
                fightAgainPopup.SetActive(true);
                fightAgainLevel = levelNo;

                int autoCollectSet = EncryptedPlayerPrefs.GetInt("CampaignAutoCollectLevel" + levelNo, 0);
                if (autoCollectSet == 1)
                {
                    autoCollectTick.SetActive(true);
                    autoCollectButton.SetActive(false);
                }
                else
                {
                    autoCollectTick.SetActive(false);
                    autoCollectButton.SetActive(true);
                }
            }
            else
            {
                SingletonBehaviour<InventoryController>.instance.CampaignMode = true;
                // The island number is fixed at 1 for this map.
                SingletonBehaviour<InventoryController>.instance.CampaignIslandNo = 1;
                SingletonBehaviour<InventoryController>.instance.CampaignLevel = levelNo;
                SceneManager.LoadScene("SingleMain");
            }
        }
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
        SingletonBehaviour<InventoryController>.instance.CampaignMode = true;
        SingletonBehaviour<InventoryController>.instance.CampaignIslandNo = 1;
        // The level comes from fightAgainLevel, which ButtonLevel set when it opened the popup.
        SingletonBehaviour<InventoryController>.instance.CampaignLevel = fightAgainLevel;
        SceneManager.LoadScene("SingleMain");
    }

    public void ButtonFightAgainNo(int levelNo)
    {
        fightAgainPopup.SetActive(false);
    }

    public void ButtonAutoCollectYes()
    {
        // The 25 diamond cost is taken only if the balance covers it; otherwise the purchase panel
        // opens and nothing changes.
        if (DiamondRemove(25))
        {
            // The flag is saved per level under the same key that InitializeLevels and ButtonLevel
            // read.
            EncryptedPlayerPrefs.SetInt("CampaignAutoCollectLevel" + fightAgainLevel, 1);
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
    /// Hides the collected coins, saves a new start time and interval for the town, and shows its
    /// slider again.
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
        // About 10 percent of rolls give 14400, another 10 percent give 28800, and the rest keep
        // 21600.
        float interval = 21600f;
        float r = Random.value;
        if (r < 0.1f)
        {
            interval = 14400f;
        }
        else if (r > 0.9f)
        {
            interval = 28800f;
        }
        EncryptedPlayerPrefs.SetFloat("CampaignTown" + townNo + "TimeInterval", interval);
    }

    private void SetLevelStartTime(int townNo)
    {
        System.DateTime now = System.DateTime.Now;
        // The start time is six comma-separated, unpadded fields from year to second, taken from
        // the local device clock.
        string startTime = now.Year + "," + now.Month + "," + now.Day + "," + now.Hour + "," + now.Minute + "," + now.Second;
        EncryptedPlayerPrefs.SetString("CampaignTown" + townNo + "StartTime", startTime);
    }

    public void CoinAddAnim(int reward, int levelNo)
    {
        CoinAdd(reward);
        StartCoroutine(_CoinAddAnim(levelNo));
    }

    private IEnumerator _CoinAddAnim(int levelNo)
    {
        SingletonBehaviour<SoundController>.instance.PlayMapCollectCoin(0);
        // The coin is created under the object tagged Canvas and moved to the town's coin popup
        // before it flies.
        GameObject coin = Instantiate(coinPrefab, GameObject.FindGameObjectWithTag("Canvas").transform, false);
        coin.transform.position = townCoinPopup[levelNo].transform.position;

        float coincaseanimTime = 0.7f;
        Vector3 ctp = coinPlace.position;
        // The icon flies to the coin counter with z set to 0 while fading to 0.2 alpha over 0.7
        // seconds, then it is destroyed.
        LeanTween.move(coin, new Vector3(ctp.x, ctp.y, 0), coincaseanimTime).setEaseInBack();
        LeanTween.alpha(coin.GetComponent<RectTransform>(), 0.2f, coincaseanimTime).setEaseInBack();

        yield return new WaitForSeconds(coincaseanimTime);

        Destroy(coin);
    }

    private IEnumerator _OpenedChestAnim(GameObject go, bool isDiamond)
    {
        // The image grows over 1 second before the flying icon starts; it is destroyed as soon as
        // that icon is spawned.
        Vector3 newScale = new Vector3(6, 6, 0);
        LeanTween.scale(go.GetComponent<RectTransform>(), newScale, 1).setEaseOutBack();

        yield return new WaitForSeconds(1f);

        if (isDiamond)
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
    /// This overload starts from a world position, for the chest and the auto-collect popup,
    /// instead of a town index.
    /// </summary>
    private IEnumerator _CoinAddAnim(Vector3 pos)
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

    private IEnumerator _DiamondAddAnim(Vector3 pos)
    {
        SingletonBehaviour<SoundController>.instance.PlayMapCollectCoin(0);
        GameObject diamond = Instantiate(diamondPrefab, pos, Quaternion.identity);
        diamond.transform.SetParent(GameObject.FindGameObjectWithTag("Canvas").transform, false);

        float coincaseanimTime = 0.7f;
        // Same flight as the coin animation, but it lands on the diamond counter.
        Vector3 ctp = diamondPlace.position;
        LeanTween.move(diamond, new Vector3(ctp.x, ctp.y, 0), coincaseanimTime).setEaseInBack();
        LeanTween.alpha(diamond.GetComponent<RectTransform>(), 0.2f, coincaseanimTime).setEaseInBack();

        yield return new WaitForSeconds(coincaseanimTime);

        Destroy(diamond);
    }

    private void CoinAdd(int n)
    {
        // Reads the stored balance, adds n, then updates the label and storage together, so both
        // stay in step.
        int coinCount = EncryptedPlayerPrefs.GetInt("CoinCount", 0);
        coinCount = coinCount + n;
        coinText.text = "" + coinCount;
        EncryptedPlayerPrefs.SetInt("CoinCount", coinCount);

        // Each award is also logged to Firebase Analytics as an earn-virtual-currency event
        // carrying the amount.
        Firebase.Analytics.FirebaseAnalytics.LogEvent(Firebase.Analytics.FirebaseAnalytics.EventEarnVirtualCurrency, "MapB_Coin", n);
    }

    public void DiamondAdd(int n)
    {
        int diamondCount = EncryptedPlayerPrefs.GetInt("DiamondCount", 0);
        diamondCount = diamondCount + n;
        diamondsText.text = "" + diamondCount;
        EncryptedPlayerPrefs.SetInt("DiamondCount", diamondCount);

        Firebase.Analytics.FirebaseAnalytics.LogEvent(Firebase.Analytics.FirebaseAnalytics.EventEarnVirtualCurrency, "MapB_Diamond", n);
    }

    private bool DiamondRemove(int n)
    {
        // For example, a balance of 30 with n of 25 becomes 5 and returns true, while a balance of
        // 20 stays 20 and returns false.
        int c = EncryptedPlayerPrefs.GetInt("DiamondCount", 0);
        if (c >= n)
        {
            c = c - n;
            EncryptedPlayerPrefs.SetInt("DiamondCount", c);
            diamondsText.text = "" + c;
            SingletonBehaviour<SoundController>.instance.PlayDiamondSpend(0);
            return true;
        }
        else
        {
            return false;
        }
    }

    private void OnDestroy()
    {
        // Hands the current horizontal scroll position to InventoryController when this object is
        // destroyed, for example on a scene load.
        SingletonBehaviour<InventoryController>.instance.HorizontalNormalizedPosition = scrollRect.horizontalNormalizedPosition;
    }
}
