/*
 * Runs one play session of the archery game. It loads enemy, arrow, bow and gift prefabs, applies
 * the equipped items, spawns waves of enemies and bats at free spawn points, and tracks score,
 * player health, coins and the shield. Its public hit, kill and pickup methods lower health, raise
 * score or add coins. A death drives a ragdoll, then a timed continue offer, then the results
 * screen. A new wave comes only when every spawn point is free and no bat remains. Progress can be
 * saved to and restored from encrypted player prefs, with separate keys for endless and campaign
 * play.
 */
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using Firebase.Analytics;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

/// <summary>
/// Most private state is filled by the Start coroutine. activeEnemies, availableSpawnIndexes and
/// loadSPIs are created there, so the spawn, kill and save methods depend on Start having run
/// first.
/// </summary>
public class GameManager : SingletonBehaviour<GameManager>
{
    /// <summary>
    /// Sprite arrays read with bowInt are indexed by the integer value of the current BowType, so
    /// their order must match that enum. The helmet, armor and shield arrays are likewise indexed
    /// by the integer value of their own enum.
    /// </summary>
    [SerializeField] private Sprite[] bowSprites;
    [SerializeField] private Sprite[] sadakSprites;
    [SerializeField] private SpriteRenderer sadakSR;
    [SerializeField] private Sprite[] helmetSprites;
    [SerializeField] private SpriteRenderer playerHelmetSR;
    [SerializeField] private Sprite[] armorSprites;
    [SerializeField] private SpriteRenderer playerArmorSR;
    [SerializeField] private Sprite[] shieldSprites;
    [SerializeField] private Sprite[] shieldImageNormalSprites;
    [SerializeField] private Sprite[] shieldImagePressedSprites;
    [SerializeField] private SpriteRenderer shieldSR;
    [SerializeField] private Color metalArrowColor;
    [SerializeField] private Color titaniumArrowColor;

    [SerializeField] private GameObject playerBow;
    [SerializeField] private Sprite[] arrowUpSprites;
    [SerializeField] private Sprite[] arrowRightSprites;
    [SerializeField] private Sprite[] bow1Sprites;
    [SerializeField] private Sprite[] bow2Sprites;
    [SerializeField] private Sprite[] bow3Sprites;
    [SerializeField] private Sprite[] bow4Sprites;
    [SerializeField] private GameObject shield;
    [SerializeField] private GameObject shieldTimer;
    [SerializeField] private GameObject shieldWaitWarning;
    /// <summary>
    /// Each index is one enemy slot. availableSpawnIndexes marks a slot free or taken, and
    /// EnemyBehaviour.SpawnPointIndex records which slot an enemy occupies.
    /// </summary>
    [SerializeField] private Transform[] spawnPoints;
    [SerializeField] private Transform[] potionSpawnPoints;
    [SerializeField] private float[] headShotSpeeds;
    [SerializeField] private float[] footShotSpeeds;
    [SerializeField] private GameObject continueScreen;
    [SerializeField] private Text continuePayCoinText;
    /// <summary>
    /// Starts at 3 when the continue offer opens and is lowered by Update every frame; reaching 0
    /// switches to the results screen.
    /// </summary>
    [SerializeField] private Slider continueSlider;
    [SerializeField] private GameObject continueVideoAdButton;
    [SerializeField] private GameObject continuePayCoinButton;
    [SerializeField] private GameObject x2CoinsScreen;
    [SerializeField] private Text x2CoinsText;
    [SerializeField] private GameObject gameoverScreen;
    [SerializeField] private Text totalKillsText;
    [SerializeField] private Text highScoreText;
    [SerializeField] private Text coinsEarnedText;
    [SerializeField] private Text timePlayedText;
    [SerializeField] private Text killCountText;
    [SerializeField] private Text countDownText;
    [SerializeField] private Text coinsText;
    [SerializeField] private Text diamondsText;
    [SerializeField] private Collider2D playerArrowColl;
    [SerializeField] private Collider2D enemyArrowColl;
    [SerializeField] private Slider playerHealthSlider;
    /// <summary>
    /// Screen-space target that coin cases fly to; _CoinCaseAnim converts its position to world
    /// space first.
    /// </summary>
    [SerializeField] private RectTransform coinPlace;
    [SerializeField] private RectTransform diamondPlace;
    [SerializeField] private Image shieldImage;
    [SerializeField] private Image shieldImage2;
    [SerializeField] private GameObject coinGainTextPrefab;


    /// <summary>
    /// Shield activations granted per spawn. Every spawn and every continue resets shieldUse to
    /// this value, or to 2 for the Templar character or with the ExtraShield item.
    /// </summary>
    private const int SEMI_PERMEABLE_SHIELD_ACTIVE_USE = 1;
    /// <summary>
    /// Seconds that _SadakAnimation hides the bow's arm, hand and arrow parts while the temporary
    /// start arrow shows.
    /// </summary>
    private float arrowStartAnimTime = 1f;

    private GameObject player;
    private GameObject enemyGreen, enemyYellow, enemyRed;
    private GameObject enemyJanissary, enemyBogatyr, enemyTemplar, enemyTemplarBoss, enemyTemplarBossBig;
    private GameObject enemyDragon, enemyBat;
    private GameObject enemyArrowStatePrefab;
    /// <summary>
    /// Indexed by the integer value of ArrowType. Start fills slots 0 to 2, and SetCurrentItems
    /// picks one by casting the current arrow type.
    /// </summary>
    private GameObject[] arrowPrefabs;
    /// <summary>
    /// Slots 0 to 3 are the bow objects that BowEmpty and BowPull1 to BowPull4 swap in as the draw
    /// advances. Slot 4 is the shielded pose used by BowPullShieldActive.
    /// </summary>
    private GameObject[] playerBowPrefabs;
    private GameObject playerBowChukonu;
    private GameObject playerStartArrow;
    private GameObject playerBowArrow;
    private GameObject playerHead;
    /// <summary>
    /// Slot 0 is the potion, slots 1 to 3 are the three coin cases, and slot 4 is the helmet.
    /// InstantiateGift and CreateNewHelmet read these fixed slots.
    /// </summary>
    private GameObject[] giftPrefabs;
    private GameObject arrowPrefab;
    /// <summary>
    /// The arrow currently waiting on the bow. Update replaces it once its ArrowMovement reports
    /// isThrown, and ChangeBowRotation keeps it at the bow's Arrow child.
    /// </summary>
    private GameObject activeArrow;
    private Sprite emptyBow, bow1, bow2, bow3, bow4;
    private Sprite shieldImageNormalSprite;
    private Sprite shieldImagePressedSprite;
    /// <summary>
    /// Shield activations left until the next spawn. Each touch that raises the shield spends one,
    /// and Update raises the shield only while this is above 0.
    /// </summary>
    private int shieldUse = SEMI_PERMEABLE_SHIELD_ACTIVE_USE;
    private float enemyAccuracyTime1 = 7f;
    private float enemyAccuracyTime2 = 15f;
    private Rigidbody2D lastShotEnemyPart;
    /// <summary>
    /// Body part hit last. _GameOver re-points it to the part with the same name on the ragdoll
    /// copy and gives that part an extra push.
    /// </summary>
    private Rigidbody2D lastShotPlayerPart;
    private Vector3 arrowStartPos;

    private float shieldStartTime;
    private bool isGameOver;
    private bool isGamePaused;
    private int playerHealth;
    /// <summary>
    /// Kills this run, held as ObscuredInt from the anti-cheat library. It converts implicitly
    /// wherever it is compared, saved or passed as an int.
    /// </summary>
    private ObscuredInt score;
    /// <summary>
    /// Free spawn point indexes. InstantiateEnemy removes one per enemy and _KillEnemy adds it
    /// back. A wave spawns only when the list again holds every index.
    /// </summary>
    private List<int> availableSpawnIndexes;
    private float enemyInstantiateTime;
    private CircleCollider2D shieldCollider;
    /// <summary>
    /// Objects of the current wave; replaced by a new list at each wave. Destroyed entries stay in
    /// the list and compare as null in Unity, which is why every reader tests an entry before using
    /// it.
    /// </summary>
    private List<GameObject> activeEnemies;
    /// <summary>
    /// Time.time at Start; used by the results play time and by the hours-played total in
    /// OnDestroy.
    /// </summary>
    private float playTimeStart;
    private GameObject playerCopy;
    /// <summary>
    /// Coins gained this run through CoinAdd. It is shown on the results screen and doubled by the
    /// rewarded-video offer.
    /// </summary>
    private int coinsEarned = 0;
    /// <summary>
    /// True only while a shield other than Permeable is up. A Permeable shield makes the shield
    /// object active but leaves this false.
    /// </summary>
    private bool isNonPermeableShieldActive;
    private GameObject shieldPS;
    /// <summary>
    /// Continues used this run. The coin price of the next continue is 250 times 2 to this power.
    /// It is kept as a float and saved with SetFloat.
    /// </summary>
    private float continueCnt;
    /// <summary>
    /// Spawn point indexes restored from a save. InstantiateEnemy takes them front first, before it
    /// uses any random index.
    /// </summary>
    private List<int> loadSPIs;
    /// <summary>
    /// Sound-effects setting read at the end of Start. A value of 0 mutes the flamed-arrow audio
    /// sources on new arrows and bows.
    /// </summary>
    private int sfxOn;
    /// <summary>
    /// Guards _JanissaryHealthRegenerate so only one copy runs. Every hit handler checks this flag
    /// before it starts another copy.
    /// </summary>
    private bool janissaryHealthRegenerating;
    /// <summary>
    /// Time of the last body or leg hit that counted. Both handlers ignore any hit that comes
    /// within 1 second of it.
    /// </summary>
    private float lastShotTime;
    /// <summary>
    /// Temporary arrow shown during the draw animation. _GameOver also destroys it, so it does not
    /// linger after death.
    /// </summary>
    private GameObject startArrow;

    #region Getters/Setters

    public GameObject ActiveArrow
    {
        get { return activeArrow; }
    }

    public GameObject Bow
    {
        get { return playerBow; }
    }

    public GameObject Shield
    {
        get { return shield; }
    }

    public GameObject ShieldWaitWarning
    {
        get { return shieldWaitWarning; }
    }

    public float[] HeadShotSpeeds
    {
        get { return headShotSpeeds; }
    }

    public float[] FootShotSpeeds
    {
        get { return footShotSpeeds; }
    }
    
    public bool IsGameOver
    {
        get { return isGameOver; }
        set { isGameOver = value; }
    }

    public bool IsGamePaused
    {
        get { return isGamePaused; }
        set { isGamePaused = value; }
    }

    public float EnemyInstantiateTime
    {
        get { return enemyInstantiateTime; }
    }

    public float ArrowStartAnimTime
    {
        get { return arrowStartAnimTime; }
    }

    public float EnemyAccuracyTime1
    {
        get { return enemyAccuracyTime1; }
    }

    public float EnemyAccuracyTime2
    {
        get { return enemyAccuracyTime2; }
    }

    /// <summary>
    /// Returns the live list rather than a copy, so changes made through this property affect
    /// spawning here.
    /// </summary>
    public List<int> AvailableSpawnIndexes
    {
        get { return availableSpawnIndexes; }
    }

    public bool IsNonPermeableShieldActive
    {
        get { return isNonPermeableShieldActive; }
    }

    public GameObject ContinueScreen
    {
        get { return continueScreen; }
    }

    public int CoinsEarned
    {
        get { return coinsEarned; }
    }

    public Text DiamondsText
    {
        get { return diamondsText; }
    }

    public RectTransform CoinPlace
    {
        get { return coinPlace; }
    }

    public RectTransform DiamondPlace
    {
        get { return diamondPlace; }
    }

    public GameObject GameoverScreen
    {
        get { return gameoverScreen; }
    }

    #endregion
    
    /// <summary>
    /// Caps the frame rate at 60. Tells 2D physics to ignore contacts between the player arrow
    /// collider and the enemy arrow collider, and between each of them and itself.
    /// </summary>
    private void OnEnable()
    {
        UnityEngine.Application.targetFrameRate = 60;
        Physics2D.IgnoreCollision(playerArrowColl, enemyArrowColl);
        Physics2D.IgnoreCollision(playerArrowColl, playerArrowColl);
        Physics2D.IgnoreCollision(enemyArrowColl, enemyArrowColl);
    }

    /// <summary>
    /// A coroutine, so it can pause play for the resume countdown before the first wave.
    /// SetCurrentItems must set arrowPrefab before its position becomes arrowStartPos for the first
    /// arrow. Any save is loaded before the first wave, so saved spawn points are used. The gift
    /// timer starts only after that wave.
    /// </summary>
    private IEnumerator Start()
    {
        player = GameObject.FindGameObjectWithTag("Player");
        enemyGreen = Resources.Load("Single/JointEnemyGreenLastNew") as GameObject;
        enemyYellow = Resources.Load("Single/JointEnemyYellowLastNew") as GameObject;
        enemyRed = Resources.Load("Single/JointEnemyRedLastNew") as GameObject;
        enemyJanissary = Resources.Load("Single/JointEnemyJanissary") as GameObject;
        enemyBogatyr = Resources.Load("Single/JointEnemyBogatyr") as GameObject;
        enemyTemplar = Resources.Load("Single/JointEnemyTemplar") as GameObject;
        enemyTemplarBoss = Resources.Load("Single/JointEnemyTemplarBoss") as GameObject;
        enemyTemplarBossBig = Resources.Load("Single/JointEnemyTemplarBossBig") as GameObject;
        enemyArrowStatePrefab = Resources.Load("Single/enemyArrowStatePrefab") as GameObject;
        arrowPrefabs = new GameObject[3];
        arrowPrefabs[0] = Resources.Load("Single/arrowNormal") as GameObject;
        arrowPrefabs[1] = Resources.Load("Single/arrowFlamedFrame") as GameObject;
        arrowPrefabs[2] = Resources.Load("Single/arrowStrongFrame") as GameObject;
        playerBowPrefabs = new GameObject[5];
        playerBowPrefabs[0] = Resources.Load("Single/PlayerBow") as GameObject;
        playerBowPrefabs[1] = Resources.Load("Single/PlayerBow2") as GameObject;
        playerBowPrefabs[2] = Resources.Load("Single/PlayerBow3") as GameObject;
        playerBowPrefabs[3] = Resources.Load("Single/PlayerBow4") as GameObject;
        playerBowPrefabs[4] = Resources.Load("Single/PlayerBowShieldActive") as GameObject;
        playerBowChukonu = Resources.Load("Single/PlayerBowChukonu") as GameObject;
        playerStartArrow = Resources.Load("Single/playerArrowStart") as GameObject;
        playerBowArrow = playerBow.transform.Find("Arrow").gameObject;
        playerHead = player.transform.Find("head").gameObject;
        giftPrefabs = new GameObject[5];
        giftPrefabs[0] = Resources.Load("Single/potion") as GameObject;
        giftPrefabs[1] = Resources.Load("Single/coinCase") as GameObject;
        giftPrefabs[2] = Resources.Load("Single/coinCaseBlue") as GameObject;
        giftPrefabs[3] = Resources.Load("Single/coinCaseRed") as GameObject;
        giftPrefabs[4] = Resources.Load("Single/helmet") as GameObject;

        coinsEarned = 0;
        playTimeStart = Time.time;
        activeEnemies = new List<GameObject>();
        SetCurrentItems();
        arrowStartPos = arrowPrefab.transform.position;
        InstantiatePlayerArrow();

        shieldCollider = shield.GetComponent<CircleCollider2D>();

        // Every spawn point starts free, so the first InstantiateActiveEnemies call sees a full
        // list and spawns a wave.
        availableSpawnIndexes = new List<int>();
        for (int i = 0; i < spawnPoints.Length; i++)
        {
            availableSpawnIndexes.Add(i);
        }

        score = 0;
        // Full health is 100, or 200 for the Bogatyr character. The slider's maximum is set to the
        // same value, and the potion and regeneration loops fill up to that maximum.
        playerHealth = 100;
        if (InventoryController.instance.CurrentCharacter == CharacterType.Bogatyr)
        {
            playerHealth = 200;
        }
        playerHealthSlider.maxValue = playerHealth;
        killCountText.text = "" + score;
        // Hides the kill counter at once; _KillCountAnim fades it in and out after each kill.
        LeanTween.alphaText(killCountText.rectTransform, 0f, 0f);
        int coinCount = EncryptedPlayerPrefs.GetInt("CoinCount", 0);
        coinsText.text = "" + coinCount;
        int diamondCount = EncryptedPlayerPrefs.GetInt("DiamondCount", 0);
        diamondsText.text = "" + diamondCount;
        continueCnt = 0;
        // A second shield button is shown when two shield uses per spawn are granted, under the
        // same Templar or ExtraShield rule the spawn methods apply.
        if (InventoryController.instance.CurrentCharacter == CharacterType.Templar ||
            InventoryController.instance.CurrentItems.Contains(ItemType.ExtraShield))
        {
            shieldImage2.gameObject.SetActive(true);
        }
        loadSPIs = new List<int>();

        // Campaign runs may resume a save, and for islands 0 to 2 they log a level start named by
        // island letter and level. For example, island 1 level 7 logs CampaignB_7.
        if (InventoryController.instance.CampaignMode)
        {
            int savedLevel = EncryptedPlayerPrefs.GetInt("StateCampaignLevel", -1);
            // Island 0 keeps its unlocked level under its own key, and the other islands share one
            // key. Both default to level 1.
            int unlockedLevel = EncryptedPlayerPrefs.GetInt(InventoryController.instance.CampaignIslandNo == 0 ? "Campaign_A_UnlockedLevel" : "CampaignUnlockedLevel", 1);
            int currLevel = InventoryController.instance.CampaignLevel;
            // A campaign save is resumed only for the highest unlocked level, and only when that
            // is the level and the island being played. Any other level starts fresh.
            if (savedLevel == unlockedLevel && savedLevel == currLevel &&
                EncryptedPlayerPrefs.GetInt("StateCampaignIsland", -1) == InventoryController.instance.CampaignIslandNo)
            {
                // State is loaded before the countdown. Play stays paused for 0.5 plus 2.5
                // seconds, matching the three one-second steps of _Anim321, and the campaign
                // slider is updated partway through so it shows the restored score.
                LoadStateCampaign();
                StartCoroutine(_Anim321());
                isGamePaused = true;
                yield return new WaitForSeconds(0.5f);
                if (InventoryController.instance.CampaignIslandNo == 0)
                {
                    CampaignAManager.instance.ChangeSliderValue(score);
                }
                else if (InventoryController.instance.CampaignIslandNo == 1)
                {
                    CampaignBManager.instance.ChangeSliderValue(score);
                }
                else if (InventoryController.instance.CampaignIslandNo == 2)
                {
                    CampaignCManager.instance.ChangeSliderValue(score);
                }
                yield return new WaitForSeconds(2.5f);
                isGamePaused = false;
            }

            if (InventoryController.instance.CampaignIslandNo == 0)
            {
                AnalyticsEvent.LevelStart("CampaignA_" + currLevel);
            }
            else if (InventoryController.instance.CampaignIslandNo == 1)
            {
                AnalyticsEvent.LevelStart("CampaignB_" + currLevel);
            }
            else if (InventoryController.instance.CampaignIslandNo == 2)
            {
                AnalyticsEvent.LevelStart("CampaignC_" + currLevel);
            }
        }
        else if (EncryptedPlayerPrefs.GetInt("StateReturn", 0) == 1)
        {
            // Endless resume: the countdown runs with play paused for 3 seconds, and only after
            // that is the state loaded, so restored enemy arrows appear as play restarts.
            StartCoroutine(_Anim321());
            isGamePaused = true;
            yield return new WaitForSeconds(3f);
            isGamePaused = false;
            LoadState();
            // The flag is cleared after loading, so a restart does not resume the same save again.
            // InstantiateEnemy uses the saved spawn points that LoadState put in loadSPIs.
            EncryptedPlayerPrefs.SetInt("StateReturn", 0);
        }

        // A character or item with regeneration starts healing at once, which matters when a
        // loaded save left health below full.
        if (InventoryController.instance.CurrentCharacter == CharacterType.Janissary ||
            InventoryController.instance.CurrentItems.Contains(ItemType.PhilosopherStone))
        {
            if (!janissaryHealthRegenerating)
            {
                StartCoroutine(_JanissaryHealthRegenerate());
            }
        }
        
        yield return null;
        InstantiateActiveEnemies();
        // Drops a gift every 10 seconds, the first after 10 seconds. _GameOver cancels this and
        // _ContinueGame starts it again.
        InvokeRepeating("InstantiateGift", 10f, 10f); // starttime  repeatrate

        sfxOn = EncryptedPlayerPrefs.GetInt("SFXOn", 1);
    }

    /// <summary>
    /// Each frame, copies playerHealth onto the health slider. After death it counts down the
    /// continue offer; otherwise it reads touches for the shield and replaces an arrow once it has
    /// been thrown.
    /// </summary>
    private void Update()
    {
        playerHealthSlider.value = playerHealth;
        if (isGameOver)
        {
            //auto click screen
            if (continueScreen.activeSelf)
            {
                // Because the slider starts at 3, the player has about 3 seconds of scaled game
                // time before the results screen replaces the offer.
                continueSlider.value -= Time.deltaTime;
                if (continueSlider.value <= 0f)
                {
                    continueScreen.SetActive(false);
                    GameOverScreenShow();
                }
            }
        }
        else
        {
            Touch[] touches = Input.touches;
            for (int i = 0; i < Input.touchCount; i++)
            {
                // Touches are tested in world space. Only touches with x greater than 0 affect the
                // shield, and a Began touch also needs a use left and no shield already showing.
                Vector2 touchPos = Camera.main.ScreenToWorldPoint(touches[i].position);
                if (touches[i].phase == TouchPhase.Began 
                    && touchPos.x > 0f 
                    && shieldUse > 0 
                    && !shield.activeSelf)
                {
                    if (!gameoverScreen.activeSelf 
                        && !UIMain.instance.IAPPanel.activeSelf 
                        && !UIMain.instance.PauseScreen.activeSelf 
                        && !UIMain.instance.CampFigtAgainProgressLostScreen.activeSelf 
                        && !UIMain.instance.CampBack2MapScreen.activeSelf 
                        && !UIMain.instance.InGameOfferScreen.activeSelf
                        && !UIMain.instance.InGamePotionScreen.activeSelf) // has to check all screens
                    {
                        // A touch with x above 7 and y above 3 is ignored for the shield, so it
                        // spends no use.
                        if (touchPos.x > 7f && touchPos.y > 3f)
                        {
                            // do not active shield
                        }
                        else
                        {
                            // With two uses, the first press marks the second button pressed as
                            // shieldUse goes from 2 to 1, and the next press marks the first
                            // button as it goes from 1 to 0. With one use, only the first button
                            // is involved.
                            shieldUse--;
                            if (InventoryController.instance.CurrentCharacter == CharacterType.Templar ||
                                InventoryController.instance.CurrentItems.Contains(ItemType.ExtraShield))
                            {
                                if (shieldUse > 0)
                                {
                                    shieldImage2.sprite = shieldImagePressedSprite;
                                }
                                else
                                {
                                    shieldImage.sprite = shieldImagePressedSprite;
                                }
                            }
                            else
                            {
                                shieldImage.sprite = shieldImagePressedSprite;
                            }
                            StartCoroutine(_ShieldActive());
                        }
                    }
                }
                else if (touches[i].phase == TouchPhase.Ended && touchPos.x > 0f)
                {
                    // On release, both buttons return to normal and the spent one is hidden. At 0
                    // uses the first button goes; with 1 use left the second goes. So with two
                    // uses, the first press and release hides the second button, and the next
                    // hides the first.
                    shieldImage.sprite = shieldImageNormalSprite;
                    shieldImage2.sprite = shieldImageNormalSprite;
                    if (shieldUse <= 0) // if dont have templar or extra shield upgrades
                    {
                        shieldImage.gameObject.SetActive(false);
                    }
                    else if (shieldUse == 1) // if have templar or extra shield upgrades, and is this the 2nd init
                    {
                        shieldImage2.gameObject.SetActive(false);
                    }
                }
            }

            // A fresh arrow is readied as soon as the current one reports isThrown, and never
            // after game over.
            if (!isGameOver && activeArrow != null && activeArrow.GetComponent<ArrowMovement>().isThrown)
            {
                InstantiatePlayerArrow();
            } // instantiate
        }
    }

    /// <summary>
    /// Applies the equipped arrow, bow, helmet, armor and shield to prefabs and sprites. Each
    /// sprite array is read at the integer value of its enum, so a type whose value is 2 reads slot
    /// 2. Start calls this before the first arrow exists, and it is public so equipment can be
    /// reapplied.
    /// </summary>
    public void SetCurrentItems()
    {
        //arrow
        arrowPrefab = arrowPrefabs[(int) ArrowType.Standard];
        int bowInt = 0;
        if (InventoryController.instance != null)
        {
            ArrowType ct = InventoryController.instance.CurrentArrow;
            arrowPrefab = arrowPrefabs[(int) ct];

            //bow
            BowType bt = InventoryController.instance.CurrentBow;
            // A Chukonu bow whose remaining time has dropped below 0 is handed back first. The bow
            // type is then read again, so the sprites follow whichever bow is current afterwards.
            if (bt == BowType.Chukonu &&
                InventoryController.instance.GetChukonuRemainingTime() < 0f)
            {
                InventoryController.instance.BowReturn(BowType.Chukonu);
                bt = InventoryController.instance.CurrentBow;
            }

            // bowInt stays 0 when no InventoryController exists, which selects the first sprite of
            // each bow array.
            bowInt = (int) bt;

            //helmet player
            HelmetType ht = InventoryController.instance.CurrentHelmet;
            playerHelmetSR.sprite = helmetSprites[(int) ht];

            //armor
            ArmorType at = InventoryController.instance.CurrentArmor;
            playerArmorSR.sprite = armorSprites[(int) at];
        }

        //bow
        playerBow.GetComponent<SpriteRenderer>().sprite = bowSprites[bowInt];
        if (playerBowArrow != null)
        {
            playerBowArrow.GetComponent<SpriteRenderer>().sprite = arrowUpSprites[bowInt];
        }
        // activeArrow is still null when Start calls this, so only later calls recolour an
        // existing arrow.
        if (activeArrow != null)
        {
            activeArrow.GetComponent<SpriteRenderer>().sprite = arrowRightSprites[bowInt];
        }
        sadakSR.sprite = sadakSprites[bowInt];
        if (InventoryController.instance.CurrentArrow == ArrowType.Flamed)
        {
            playerBow.transform.Find("Arrow").Find("fireAnim").gameObject.SetActive(true);
        }
        else if (InventoryController.instance.CurrentArrow == ArrowType.Strong)
        {
            playerBow.transform.Find("Arrow").Find("strongAnim").gameObject.SetActive(true);
        }
        // Caches the draw-stage sprites for BowEmpty and BowPull1 to BowPull4, which put them on
        // each new bow instance. emptyBow takes the same first-stage sprite as bow1.
        emptyBow = bow1Sprites[bowInt];
        bow1 = bow1Sprites[bowInt];
        bow2 = bow2Sprites[bowInt];
        bow3 = bow3Sprites[bowInt];
        bow4 = bow4Sprites[bowInt];

        //shield
        shieldSR.sprite = shieldSprites[(int) InventoryController.instance.CurrentShield];
        shieldImageNormalSprite = shieldImageNormalSprites[(int) InventoryController.instance.CurrentShield];
        shieldImagePressedSprite = shieldImagePressedSprites[(int) InventoryController.instance.CurrentShield];
        shieldImage.sprite = shieldImageNormalSprite;
        shieldImage2.sprite = shieldImageNormalSprite;
    }

    /// <summary>
    /// Builds a list of candidate gifts, picks one uniformly, and drops it above the enemy standing
    /// furthest right. The coin case tier rises with score: the plain case up to 25 kills, the blue
    /// case from 26 to 100, and the red case above 100.
    /// </summary>
    private void InstantiateGift()
    {
        GameObject pot = giftPrefabs[0];
        GameObject helmPre = giftPrefabs[4];
        GameObject coinPre = giftPrefabs[1]; // bronz
        if (score > 100)
        {
            coinPre = giftPrefabs[3]; // ruby
        }
        else if (score > 25)
        {
            coinPre = giftPrefabs[2]; //sapphire
        }

        List<GameObject> prefabs = new List<GameObject>();
        // With MedicinalHerbs, a hurt player always gets the potion. A player at full health gets
        // a coin case, or, with a bare head, a coin case or a helmet at even odds.
        if (InventoryController.instance.CurrentItems.Contains(ItemType.MedicinalHerbs))
        {
            // potion less weight
            if (playerHealth < 100
                || (InventoryController.instance.CurrentCharacter == CharacterType.Bogatyr &&
                    playerHealth < 200))
            {
                prefabs.Add(pot);
            }
            else
            {
                prefabs.Add(coinPre);
                // The helmet is offered only while the head transform has no children at all.
                if (playerHead.transform.childCount == 0)
                {
                    prefabs.Add(helmPre);
                }
            }
        }
        else
        {
            prefabs.Add(coinPre);
            if (playerHead.transform.childCount == 0)
            {
                prefabs.Add(helmPre);
            }

            // Without MedicinalHerbs, a hurt player has an 11 percent chance that the potion joins
            // the list. For example, when hurt with a helmet on, the list is a coin case plus
            // maybe the potion, so the potion drops about 0.11 times 0.5, roughly 5.5 percent of
            // the time.
            if (playerHealth < 100
                || (InventoryController.instance.CurrentCharacter == CharacterType.Bogatyr &&
                    playerHealth < 200))
            {
                if (Random.value < 0.11f)
                {
                    prefabs.Add(pot);
                }
            }
        }

        // The int overload of Random.Range excludes its upper bound, so every entry in the list
        // can be picked and no index falls past the end.
        GameObject prefab = prefabs[Random.Range(0, prefabs.Count)];

        // The drop point starts at x 2 and moves to any living enemy with a greater x. The gift
        // appears 2.7 above that point, so with no enemy beyond x 2 it lands at (2, 2.7).
        float giftX = 2f;
        float giftY = 0f;

        for (int i = 0; i < activeEnemies.Count; i++)
        {
            if (activeEnemies[i])
            {
                Vector3 ep = activeEnemies[i].transform.position;
                if (giftX < ep.x)
                {
                    giftX = ep.x;
                    giftY = ep.y;    
                }
            }
        }

        Vector3 pos = new Vector3(giftX, giftY + 2.7f, 0f);

        // On dragon levels the gift is placed at x -4 instead, keeping the y found by the enemy
        // search.
        if (InventoryController.instance.CampaignMode && 
            InventoryController.instance.DragonLevels.Contains(InventoryController.instance.CampaignLevel))
        {
            pos = new Vector3(-4f, giftY + 2.7f, 0f);
        }

        GameObject gift = Instantiate(prefab, pos, Quaternion.identity);
        // A dropped helmet shows the current helmet's sprite, found by the position of the current
        // type in AllHelmetTypes.
        if (gift.tag == "HelmetPrefab")
        {
            HelmetType hType = InventoryController.instance.CurrentHelmet;
            List<HelmetType> allHelmetTypes = InventoryController.instance.AllHelmetTypes;
            gift.GetComponent<SpriteRenderer>().sprite = helmetSprites[allHelmetTypes.IndexOf(hType)];
        }
    }

    /// <summary>
    /// Gives the player a new helmet directly; _ContinueGame calls this when the revived head has
    /// none. The gift prefab's first child is removed before the helmet is attached through
    /// PlayerShotHelmet.
    /// </summary>
    private void CreateNewHelmet()
    {
        GameObject helmet = Instantiate(giftPrefabs[4]);
        Destroy(helmet.transform.GetChild(0).gameObject);
        HelmetType hType = InventoryController.instance.CurrentHelmet;
        helmet.GetComponent<SpriteRenderer>().sprite = helmetSprites[(int) hType];
        PlayerShotHelmet(helmet);
    }

    #region player tag

    /// <summary>
    /// Attaches a helmet to the head at a fixed local offset and matches the head's rotation. The
    /// name "helmet" matters because _GameOver and _ContinueGame look the helmet up by that name.
    /// </summary>
    public void PlayerShotHelmet(GameObject h)
    {
        h.transform.SetParent(playerHead.transform);
        h.transform.localPosition = new Vector3(-0.1259998f, 0.366f, -1f);
        h.transform.rotation = playerHead.transform.rotation;
        h.name = "helmet";
        h.tag = "Helmet";
    }

    public void PlayerHealthPotion()
    {
        StartCoroutine(_PlayerHealthPotion());
    }

    /// <summary>
    /// Adds 1 health every 0.02 seconds up to the slider's maximum, so a refill from 50 to 100
    /// takes about 1 second.
    /// </summary>
    private IEnumerator _PlayerHealthPotion()
    {
        for (int i = playerHealth; i < playerHealthSlider.maxValue; i++)
        {
            playerHealth += 1;
            yield return new WaitForSeconds(0.02f);
        }
    }
    
    /// <summary>
    /// Adds 1 health every 0.09 seconds until health reaches the slider's maximum, so healing 50
    /// points takes about 4.5 seconds. It stops early once the game is over. The flag is cleared on
    /// either exit, so the next hit can start healing again.
    /// </summary>
    private IEnumerator _JanissaryHealthRegenerate()
    {
        janissaryHealthRegenerating = true;
        while (playerHealth < 100 || 
               (InventoryController.instance.CurrentCharacter == CharacterType.Bogatyr
                                         && playerHealth < 200))
        {
            for (int i = playerHealth; i < playerHealthSlider.maxValue; i++)
            {
                playerHealth += 1;
                yield return new WaitForSeconds(0.09f);
                if (isGameOver)
                {
                    janissaryHealthRegenerating = false;
                    yield break;
                }
            }
        }
        janissaryHealthRegenerating = false;
    }

    #endregion

    #region PlayerBody

    /// <summary>
    /// Runs the floating amount text and the fly-to-counter animation side by side. Both work out
    /// the same amount from the case's tag, so any change to the amounts has to be made in both.
    /// </summary>
    public void PlayerCoinCase(GameObject coin)
    {
        StartCoroutine(_CoinGainAnim(coin));
        StartCoroutine(_CoinCaseAnim(coin));
    }

    /// <summary>
    /// The collider is turned off first so the case stops taking hits while it flies to the coin
    /// counter for 0.7 seconds. Coins are added only when the flight ends. A case gives 25,
    /// CoinCaseBlue 50 and CoinCaseRed 150, doubled with Coin_Magnet, so a red case with the magnet
    /// gives 300.
    /// </summary>
    private IEnumerator _CoinCaseAnim(GameObject coin)
    {
        SoundController.instance.PlayCoinCaseHitSound();
        coin.GetComponent<PolygonCollider2D>().enabled = false;
        float coincaseanimTime = 0.7f;
        coin.transform.Find("timer").gameObject.SetActive(false);
        Vector3 ctp = Camera.main.ScreenToWorldPoint(coinPlace.position);
        LeanTween.move(coin, new Vector3(ctp.x, ctp.y, 0f), coincaseanimTime).setEaseInBack();
        LeanTween.alpha(coin, 0.2f, coincaseanimTime).setEaseInBack();
        yield return new WaitForSeconds(coincaseanimTime);
        int coinAmount = 25;
        if (coin.tag == "CoinCaseBlue")
        {
            coinAmount = 50;
        }
        else if (coin.tag == "CoinCaseRed")
        {
            coinAmount = 150;
        }
        if (InventoryController.instance.CurrentItems.Contains(ItemType.Coin_Magnet))
        {
            coinAmount *= 2;
        }
        CoinAdd(coinAmount);
        Destroy(coin);
        FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventEarnVirtualCurrency, "CoinCase", coinAmount);
    }

    private IEnumerator _CoinGainAnim(GameObject coin)
    {
        int coinAmount = 25;
        if (coin.tag == "CoinCaseBlue")
        {
            coinAmount = 50;
        }
        else if (coin.tag == "CoinCaseRed")
        {
            coinAmount = 150;
        }
        if (InventoryController.instance.CurrentItems.Contains(ItemType.Coin_Magnet))
        {
            coinAmount *= 2;
        }
        // The text grows from a scale of 0.1 to 1.5 over 0.5 seconds and is then destroyed; the z
        // scale of -6 is kept in both.
        GameObject txt = Instantiate(coinGainTextPrefab, coin.transform.position, Quaternion.identity);
        txt.GetComponent<TextMesh>().text = "" + coinAmount;
        txt.transform.localScale = new Vector3(0.1f, 0.1f, -6f);
        LeanTween.scale(txt, new Vector3(1.5f, 1.5f, -6f), 0.5f).setEaseOutBack();
        yield return new WaitForSeconds(0.5f);
        Destroy(txt);
    }

    /// <summary>
    /// Raises the shield for a set time, then removes it. It lasts 1.2 seconds by default, 2.2 for
    /// the Long shield and 1.5 for the Permeable one. Any shield other than Permeable also swaps in
    /// the shielded bow and sets isNonPermeableShieldActive; the bow pull and rotation methods
    /// leave the bow alone while such a shield is up.
    /// </summary>
    private IEnumerator _ShieldActive()
    {
        float protectionTime = 1.2f;
        // Each half is wrapped in a try/catch that only logs, so an error while raising the shield
        // still lets the coroutine wait and then take the shield down.
        try
        {
            SoundController.instance.PlayShieldActiveSound();
            if (InventoryController.instance.CurrentShield != ShieldType.Permeable)
            {
                BowPullShieldActive();
            }

            isNonPermeableShieldActive = true;
            shield.SetActive(true);
            shieldCollider.enabled = true;
            if (InventoryController.instance.CurrentShield == ShieldType.Long)
            {
                protectionTime = 2.2f;
            }
            else if (InventoryController.instance.CurrentShield == ShieldType.Permeable)
            {
                protectionTime = 1.5f;
                isNonPermeableShieldActive = false;
            }

            shieldTimer.SetActive(true);
            shieldTimer.GetComponent<ShieldTimer>().TimeLeft = protectionTime;
        }
        catch (System.Exception e)
        {
            Debug.Log(e.Message + e.StackTrace);
        }

        yield return new WaitForSeconds(protectionTime);


        try
        {
            // Destroy only takes effect at the end of the frame, so child indexes stay stable
            // during this loop. DetachChildren then empties the shield at once, so later checks
            // see no children.
            int n = shield.transform.childCount;
            for (int i = 0; i < n; i++)
            {
                Destroy(shield.transform.GetChild(i).gameObject);
            }

            shield.transform.DetachChildren();
            shieldCollider.enabled = false;
            shield.SetActive(false);
            shieldTimer.SetActive(false);
            shieldWaitWarning.SetActive(false);
            isNonPermeableShieldActive = false;
        }
        catch (System.Exception e)
        {
            Debug.Log(e.Message + e.StackTrace);
        }
    }

    /// <summary>
    /// Aims the bow using only the z and w parts of the given rotation, keeping it in the 2D plane.
    /// The head gets half the z part with the same w, so it turns by a smaller angle. The arrow is
    /// moved to the bow's Arrow child each time, which also follows a bow instance that a pull
    /// method has just replaced.
    /// </summary>
    public void ChangeBowRotation(Quaternion q)
    {
        if (!shield.activeSelf || InventoryController.instance.CurrentShield == ShieldType.Permeable)
        {
            playerBow.transform.rotation = new Quaternion(0f, 0f, q.z, q.w);
            playerHead.transform.rotation = new Quaternion(0f, 0f, q.z / 2f, q.w);
            activeArrow.transform.position = playerBow.transform.Find("Arrow").position;
        }
    }

    /// <summary>
    /// Readies the next arrow at arrowStartPos with the current bow's arrow sprite and starts the
    /// draw animation. When sound effects are off, a flamed arrow is muted together with the bow's
    /// fire audio.
    /// </summary>
    private void InstantiatePlayerArrow()
    {
        StartCoroutine(_SadakAnimation());
        activeArrow = Instantiate(arrowPrefab, arrowStartPos, Quaternion.identity);
        int bowInt = (int) InventoryController.instance.CurrentBow;
        activeArrow.GetComponent<SpriteRenderer>().sprite = arrowRightSprites[bowInt];
        if (InventoryController.instance.CurrentArrow == ArrowType.Flamed
            && sfxOn == 0)
        {
            activeArrow.GetComponent<AudioSource>().volume = 0f;
            playerBow.transform.Find("Arrow").Find("fireAnim").GetComponent<AudioSource>().volume = 0f;
        }
    }

    /// <summary>
    /// Shows a temporary start arrow and hides the bow's right arm, hand and arrow for
    /// arrowStartAnimTime. The parts are shown again only if the game is not over, because
    /// _GameOver hides the bow's children and they must stay hidden.
    /// </summary>
    private IEnumerator _SadakAnimation()
    {
        int bowInt = (int) InventoryController.instance.CurrentBow;
        startArrow = Instantiate(playerStartArrow);
        startArrow.transform.Find("arrow").GetComponent<SpriteRenderer>().sprite = arrowUpSprites[bowInt];

        playerBow.transform.Find("upperArmRight").gameObject.SetActive(false);
        playerBow.transform.Find("lowerArmRight").gameObject.SetActive(false);
        playerBow.transform.Find("handRight").gameObject.SetActive(false);
        playerBow.transform.Find("Arrow").gameObject.SetActive(false);

        yield return new WaitForSeconds(arrowStartAnimTime);
        Destroy(startArrow);

        if (!isGameOver)
        {
            playerBow.transform.Find("upperArmRight").gameObject.SetActive(true);
            playerBow.transform.Find("lowerArmRight").gameObject.SetActive(true);
            playerBow.transform.Find("handRight").gameObject.SetActive(true);
            playerBow.transform.Find("Arrow").gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Reads the saved coin total, adds n and writes it back, and also adds n to this run's
    /// coinsEarned. For example, 400 saved plus a 50 case stores 450 and raises coinsEarned by 50.
    /// </summary>
    public void CoinAdd(int n)
    {
        int cnt = EncryptedPlayerPrefs.GetInt("CoinCount", 0);
        cnt += n;
        coinsEarned += n;
        coinsText.text = "" + cnt;
        EncryptedPlayerPrefs.SetInt("CoinCount", cnt);
    }

    /// <summary>
    /// Does the same read, add and write for diamonds and plays a sound; diamonds do not count
    /// toward coinsEarned.
    /// </summary>
    public void DiamondAdd(int n)
    {
        int cnt = EncryptedPlayerPrefs.GetInt("DiamondCount", 0);
        cnt += n;
        diamondsText.text = "" + cnt;
        EncryptedPlayerPrefs.SetInt("DiamondCount", cnt);
        SoundController.instance.PlayDiamondBuy();
    }

    /// <summary>
    /// Subtracts from the saved total with no lower bound; ContinueGame checks the balance before
    /// calling this. coinsEarned is left unchanged.
    /// </summary>
    public void CoinRemove(int n)
    {
        int cnt = EncryptedPlayerPrefs.GetInt("CoinCount", 0);
        cnt -= n;
        coinsText.text = "" + cnt;
        EncryptedPlayerPrefs.SetInt("CoinCount", cnt);
    }

    #endregion

    #region PlayerHit

    /// <summary>
    /// A head hit costs 100, or 50 with Yorick_Skull. Only the Bogatyr character or the skull can
    /// survive it; anyone else goes to game over whatever health remains. For example, a Bogatyr at
    /// 200 drops to 100 and shows the headshot text, and a second head hit reaches 0. Head hits
    /// have no cooldown.
    /// </summary>
    public void HeadShotPlayer(Rigidbody2D rb)
    {
        if (InventoryController.instance.CurrentItems.Contains(ItemType.Yorick_Skull)) 
        {
            playerHealth -= 50;
        }
        else
        {
            playerHealth -= 100;
        }
        
        SoundController.instance.PlayHitHeadSound();
        lastShotPlayerPart = rb;
        if (InventoryController.instance.CurrentCharacter == CharacterType.Bogatyr ||
            InventoryController.instance.CurrentItems.Contains(ItemType.Yorick_Skull))
        {
            if (playerHealth <= 0)
            {
                StartCoroutine(_GameOver());
            }
            else
            {
                StartCoroutine(_HeadShotTextAnim(player));
                // After a hit that leaves the player alive, regeneration starts for the Janissary
                // character or with PhilosopherStone, unless it is already running. The other hit
                // handlers repeat this rule.
                if (InventoryController.instance.CurrentCharacter == CharacterType.Janissary ||
                    InventoryController.instance.CurrentItems.Contains(ItemType.PhilosopherStone))
                {
                    if (!janissaryHealthRegenerating)
                    {
                        StartCoroutine(_JanissaryHealthRegenerate());
                    }
                }
            }
        }
        else
        {
            StartCoroutine(_GameOver());
        }   
    }
    
    /// <summary>
    /// Body and leg hits share lastShotTime, so a hit less than 1 second after the last counted one
    /// is ignored. Hits at 5.0 and 5.6 seconds count once, and another at 6.1 counts. A body hit
    /// costs 50, or 25 with Mithril.
    /// </summary>
    public void BodyShotPlayer(Rigidbody2D rb)
    {
        float timeNow = Time.time;
        if (timeNow - lastShotTime < 1f)
        {
            return;
        }
        lastShotTime = timeNow;
        
        if (InventoryController.instance.CurrentItems.Contains(ItemType.Mithril))
        {
            playerHealth -= 25;
        }
        else
        {
            playerHealth -= 50;
        }
        
        SoundController.instance.PlayHitBodySound();
        lastShotPlayerPart = rb;
        if (playerHealth <= 0)
        {
            StartCoroutine(_GameOver());
        }
        else
        {
            if (InventoryController.instance.CurrentCharacter == CharacterType.Janissary ||
                InventoryController.instance.CurrentItems.Contains(ItemType.PhilosopherStone))
            {
                if (!janissaryHealthRegenerating)
                {
                    StartCoroutine(_JanissaryHealthRegenerate());
                }
            }
        }
    }

    public void LegShotPlayer(Rigidbody2D rb)
    {
        float timeNow = Time.time;
        if (timeNow - lastShotTime < 1f)
        {
            return;
        }
        lastShotTime = timeNow;
        
        // A leg hit costs 34, so a 100-health player survives two hits (66, then 32) and dies on
        // the third (-2).
        playerHealth -= 34;
        SoundController.instance.PlayHitLegSound();
        lastShotPlayerPart = rb;
        
        if (playerHealth <= 0)
        {
            StartCoroutine(_GameOver());
        }
        else
        {
            if (InventoryController.instance.CurrentCharacter == CharacterType.Janissary ||
                InventoryController.instance.CurrentItems.Contains(ItemType.PhilosopherStone))
            {
                if (!janissaryHealthRegenerating)
                {
                    StartCoroutine(_JanissaryHealthRegenerate());
                }
            }
        }
    }

    /// <summary>
    /// Any active shield, Permeable or not, blocks the flame. Otherwise each call costs 2 health,
    /// or 1 with TanningOil, with no cooldown, and records body1 as the part that gets the death
    /// push.
    /// </summary>
    public void DragonFlameCollide()
    {
        //make sure shield not activated
        if (shield.activeSelf)
        {
            //no kill no die
        }
        else
        {
            lastShotPlayerPart = player.transform.Find("body1").GetComponent<Rigidbody2D>();
            if (InventoryController.instance.CurrentItems.Contains(ItemType.TanningOil))
            {
                playerHealth -= 1;
            }
            else
            {
                playerHealth -= 2;
            }
            if (playerHealth <= 0)
            {
                StartCoroutine(_GameOver());
            }
            else
            {
                if (InventoryController.instance.CurrentCharacter == CharacterType.Janissary ||
                    InventoryController.instance.CurrentItems.Contains(ItemType.PhilosopherStone))
                {
                    if (!janissaryHealthRegenerating)
                    {
                        StartCoroutine(_JanissaryHealthRegenerate());
                    }
                }
            }
        }
    }

    /// <summary>
    /// Blocked by any active shield. Otherwise a bite costs 50 with no cooldown and records the
    /// head as the part hit.
    /// </summary>
    public void BatCollide()
    {
        //make sure shield not activated
        if (shield.activeSelf)
        {
            //no kill no die
        }
        else
        {
            playerHealth -= 50;
            lastShotPlayerPart = playerHead.GetComponent<Rigidbody2D>();
            SoundController.instance.PlayBatBiteSound();

            if (playerHealth <= 0)
            {
                StartCoroutine(_GameOver());
            }
            else
            {
                if (InventoryController.instance.CurrentCharacter == CharacterType.Janissary ||
                    InventoryController.instance.CurrentItems.Contains(ItemType.PhilosopherStone))
                {
                    if (!janissaryHealthRegenerating)
                    {
                        StartCoroutine(_JanissaryHealthRegenerate());
                    }
                }
            }
        }
    }

    #endregion

    #region Enemy

    /// <summary>
    /// Receives the dead enemy's spawn index, its kind and, for bats, how much of a kill it is
    /// worth. The bookkeeping runs as a coroutine because freeing the spawn point and asking for
    /// the next wave wait on delays.
    /// </summary>
    public void KillEnemy(int spawnIndex, string enemyKind, float bat2ManRatio)
    {
        StartCoroutine(_KillEnemy(spawnIndex, enemyKind, bat2ManRatio));
    }

    IEnumerator _KillEnemy(int spawnIndex, string enemyKind, float bat2ManRatio)
    {
        // In campaign play, a bat adds its ratio to the island manager's Bat2ManTotal; each time
        // the total reaches 1, a kill is scored and 1 is taken off. Two bats at 0.5 give 0.5 and
        // then 1.0, so the second one scores. Outside campaign play a bat scores nothing.
        if (enemyKind == "bat")
        {
            if (InventoryController.instance.CampaignMode)
            {
                if (InventoryController.instance.CampaignIslandNo == 0)
                {
                    CampaignAManager.instance.Bat2ManTotal += bat2ManRatio;
                    if (CampaignAManager.instance.Bat2ManTotal >= 1f)
                    {
                        score++;
                        CampaignAManager.instance.Bat2ManTotal--;
                    }
                }
                else if (InventoryController.instance.CampaignIslandNo == 1)
                {
                    CampaignBManager.instance.Bat2ManTotal += bat2ManRatio;
                    if (CampaignBManager.instance.Bat2ManTotal >= 1f)
                    {
                        score++;
                        CampaignBManager.instance.Bat2ManTotal--;
                    }
                }
                else if (InventoryController.instance.CampaignIslandNo == 2)
                {
                    CampaignCManager.instance.Bat2ManTotal += bat2ManRatio;
                    if (CampaignCManager.instance.Bat2ManTotal >= 1f)
                    {
                        score++;
                        CampaignCManager.instance.Bat2ManTotal--;
                    }
                }
            }
        }
        else
        {
            // Any other enemy always scores and counts toward total kills. When the score beats
            // the saved best kill streak, it becomes the new best and is reported to the
            // leaderboard.
            score++;
            InventoryController.instance.Add2SingleTotalKills(1);
            ObscuredInt maxKillStreak = EncryptedPlayerPrefs.GetInt("SingleMaxKillStreak", 0);
            if (score > maxKillStreak)
            {
                maxKillStreak = score;
                InventoryController.instance.SetSingleMaxKillStreak(maxKillStreak);
                GPGSController.instance.ReportScore2Leaderboard(maxKillStreak);
            }
        }
        
        // After 1 second the counter animates and the campaign slider updates. After another 1
        // second, or 3 on dragon levels, the spawn point is freed and the next wave is requested.
        // Bats hold no spawn point, so none is returned for them.
        yield return new WaitForSeconds(1f);
        StartCoroutine(_KillCountAnim());

        if (InventoryController.instance.CampaignMode)
        {
            if (InventoryController.instance.CampaignIslandNo == 0)
            {
                CampaignAManager.instance.ChangeSliderValue(score);
            }
            else if (InventoryController.instance.CampaignIslandNo == 1)
            {
                CampaignBManager.instance.ChangeSliderValue(score);
            }
            else if (InventoryController.instance.CampaignIslandNo == 2)
            {
                CampaignCManager.instance.ChangeSliderValue(score);
            }
        }
        if (InventoryController.instance.CampaignMode &&
            InventoryController.instance.DragonLevels.Contains(InventoryController.instance.CampaignLevel))
        {
            yield return new WaitForSeconds(3f);
        }
        else
        {
            yield return new WaitForSeconds(1f);
        }

        if (enemyKind != "bat")
        {
            // The Contains check keeps an index from being listed twice if the same spawn point is
            // freed more than once.
            if (!availableSpawnIndexes.Contains(spawnIndex))
            {
                availableSpawnIndexes.Add(spawnIndex);
            }
        }
        if (!isGameOver)
        {
            InstantiateActiveEnemies();
        }
    }

    /// <summary>
    /// Spawns a new wave only when every spawn point is free and no Bat-tagged object remains, so
    /// calls after kills that leave others standing have no effect. Campaign waves are left to the
    /// island's manager; endless waves are chosen from the score.
    /// </summary>
    private void InstantiateActiveEnemies()
    {
        if (availableSpawnIndexes.Count == spawnPoints.Length &&
            GameObject.FindGameObjectsWithTag("Bat").Length == 0)
        {
            activeEnemies = new List<GameObject>();

            if (InventoryController.instance.CampaignMode)
            {
                if (InventoryController.instance.CampaignIslandNo == 0)
                {
                    CampaignAManager.instance.InstantiateActiveEnemies(score);
                }
                else if (InventoryController.instance.CampaignIslandNo == 1)
                {
                    CampaignBManager.instance.InstantiateActiveEnemies(score);
                }
                else if (InventoryController.instance.CampaignIslandNo == 2)
                {
                    CampaignCManager.instance.InstantiateActiveEnemies(score);
                }
                return;
            }

            // From a score of 20 onward, the later music is requested on every endless wave.
            if (score >= 20)
            {
                BGMusicController.instance.SinglePlayerAfterLevel10Music();
            }
            
            // Endless waves by score: up to 5 gives one green, up to 12 one yellow, up to 20 one
            // red with a 20 percent bat, and later bands bring larger mixes of up to five reds.
            if (score <= 5) // to 5
            {
                    InstantiateEnemy(enemyGreen);
            }
            else if (score <= 12) // to 12
            {
                    InstantiateEnemy(enemyYellow);
            }
            else if (score <= 20)
            {
                    InstantiateEnemy(enemyRed);
                    if (Random.value <= 0.2f)
                    {
                        InstantiateBat(0f);
                    }
            }
            else if (score <= 40)
            {
                    InstantiateEnemy(enemyGreen);
                    InstantiateEnemy(enemyYellow);
                    if (Random.value <= 0.3f)
                    {
                        InstantiateBat(0f);
                    }
            }
            else if (score <= 70)
            {
                // randEnemy splits the 41 to 70 band: below 0.5 brings green, yellow and red; 0.5
                // to 0.8 brings yellow and red; anything higher brings one red.
                float randEnemy = Random.value;
                if (randEnemy < 0.5f)
                {
                    InstantiateEnemy(enemyGreen);
                    InstantiateEnemy(enemyYellow);
                    InstantiateEnemy(enemyRed);
                }
                else if (randEnemy < 0.8f)
                {
                    InstantiateEnemy(enemyYellow);
                    InstantiateEnemy(enemyRed);
                }
                else
                {
                    InstantiateEnemy(enemyRed);
                }
                if (Random.value <= 0.3f)
                {
                    InstantiateBat(0f);
                }
            }
            else if (score <= 100)
            {
                float randEnemy = Random.value;
                if (randEnemy < 0.5f)
                {
                    InstantiateEnemy(enemyRed);
                    InstantiateEnemy(enemyYellow);
                    InstantiateEnemy(enemyRed);
                }
                else
                {
                    InstantiateEnemy(enemyRed);
                    InstantiateEnemy(enemyRed);            
                }
                if (Random.value <= 0.5f)
                {
                    InstantiateBat(0f);
                }
            }
            else if (score <= 125)
            {
                InstantiateEnemy(enemyYellow);
                InstantiateEnemy(enemyYellow);            
                InstantiateEnemy(enemyRed);
                InstantiateEnemy(enemyRed);
                // The else branch draws a new random value, so two bats come with chance 0.7 times
                // 0.6, about 42 percent, and no bat about 28 percent.
                if (Random.value <= 0.3f) // bat
                {
                    InstantiateBat(0f);
                }
                else if (Random.value <= 0.6f) // 2 bats
                {
                    InstantiateBat(0f);
                    InstantiateBat(0f);
                }
            }
            else if (score <= 150)
            {
                InstantiateEnemy(enemyRed);
                InstantiateEnemy(enemyRed);            
                InstantiateEnemy(enemyRed);
                InstantiateEnemy(enemyRed);
                // The same double draw applies: one bat 20 percent, two bats 0.8 times 0.7, which
                // is 56 percent.
                if (Random.value <= 0.2f) // bat
                {
                    InstantiateBat(0f);
                }
                else if (Random.value <= 0.7f) // 2 bats
                {
                    InstantiateBat(0f);
                    InstantiateBat(0f);
                }
            }
            else if (score <= 250)
            {
                InstantiateEnemy(enemyYellow);
                InstantiateEnemy(enemyRed);            
                InstantiateEnemy(enemyRed);
                InstantiateEnemy(enemyRed);
                InstantiateEnemy(enemyRed);
                // Two bats 20 percent; three bats 0.8 times 0.5, which is 40 percent.
                if (Random.value <= 0.2f) // 2 bats
                {
                    InstantiateBat(0f);
                    InstantiateBat(0f);
                }
                else if (Random.value <= 0.5f) // 3 bats
                {
                    InstantiateBat(0f);
                    InstantiateBat(0f);
                    InstantiateBat(0f);
                }
            }
            else if (score > 250)
            {
                InstantiateEnemy(enemyRed);            
                InstantiateEnemy(enemyRed);
                InstantiateEnemy(enemyRed);
                InstantiateEnemy(enemyRed);
                InstantiateEnemy(enemyRed);
                // Two bats 20 percent; three bats 0.8 times 0.8, which is 64 percent.
                if (Random.value <= 0.2f) // 2 bats
                {
                    InstantiateBat(0f);
                    InstantiateBat(0f);
                }
                else if (Random.value <= 0.8f) // 3 bats
                {
                    InstantiateBat(0f);
                    InstantiateBat(0f);
                    InstantiateBat(0f);
                }
            }
        }
    }

    /// <summary>
    /// Shows the new score by growing the counter from 0.3 to full size over 0.5 seconds while
    /// fading it in, then fading it out over 0.3 seconds.
    /// </summary>
    IEnumerator _KillCountAnim()
    {
        killCountText.gameObject.transform.localScale = new Vector3(0.3f, 0.3f, 1f);
        killCountText.text = "" + score;
        LeanTween.alphaText(killCountText.rectTransform, 1f, 0.1f);
        LeanTween.scale(killCountText.gameObject, new Vector3(1f, 1f, 1f), 0.5f).setEaseOutQuart();
        yield return new WaitForSeconds(0.5f);
        LeanTween.alphaText(killCountText.rectTransform, 0f, 0.3f);
        yield return new WaitForSeconds(0.3f);
    }

    /// <summary>
    /// Spawns one enemy of the named type, or bats in its place. batChance depends on the island
    /// and level, and -1 means never, because Random.value is never below 0. On island 0, unlisted
    /// levels get -1; on the other islands, unlisted levels keep the default 0.2.
    /// </summary>
    public void InstantiateCampaignEnemy(string type)
    {
        float batChance = 0.2f;
        int cl = InventoryController.instance.CampaignLevel;
        if(InventoryController.instance.CampaignIslandNo == 0)
        {
            if (cl < 12 || cl == 16 || cl == 19 || cl == 22 || cl == 23 || cl == 26 || cl == 30)
            {
                batChance = -1f;
            }
            else if (cl == 15 || cl == 24 || cl == 25 || cl == 27)
            {
                batChance = 0.2f;
            }
            else if (cl == 12 || cl == 14)
            {
                batChance = 0.5f;
            }
            else if (cl == 13 || cl == 18)
            {
                batChance = 0.25f;
            }
            else if (cl == 28)
            {
                batChance = 0.1f;
            }
            else
            {
                batChance = -1f;
            }
        }
        else
        {
            if (cl == 2 || cl == 5 || cl == 7 || cl == 10 || cl == 11 || cl == 14 || cl == 15 || cl == 16 || cl == 20 ||
                cl == 23 || cl == 26 || cl == 28 || cl == 29 || cl == 30 || cl == 31 || cl == 32 || cl == 34 || 
                cl == 38 || cl == 41 || cl == 42 || cl == 43 || cl == 45 || 
                (cl > 46 && cl < 56) || cl == 57 || cl == 58 || cl == 60)
            {
                batChance = -1f;
            }
            else if (cl == 1 || cl == 3 || cl == 6 || cl == 8 || cl == 9 || cl == 8 || cl == 13 || cl == 17 || cl == 18 ||
                     cl == 21 || cl == 22 || cl == 24 || cl == 25 || cl == 27 || cl == 33 || cl == 35 || cl == 36 ||
                     cl == 39 || cl == 44 || cl == 46 || cl == 56 || cl == 59)
            {
                batChance = 0.2f;
            }
            else if (cl == 4)
            {
                batChance = 0.25f;
            }
            else if (cl == 12 || cl == 19 || cl == 40)
            {
                batChance = 0.3f;
            }
            else if (cl == 37)
            {
                batChance = 0.5f;
            }
        }

        // A green or yellow roll that comes up bat spawns one bat worth a full kill. A red one
        // spawns two bats worth half each, so both must die to score once.
        if(type == "green")
        {
            if(Random.value <= batChance)
            {
                InstantiateBat(1f);
            }
            else
            {
                InstantiateEnemy(enemyGreen);
            }
        }
        else if(type == "yellow")
        {
            if(Random.value <= batChance)
            {
                InstantiateBat(1f);
            }
            else
            {
                InstantiateEnemy(enemyYellow);
            }
        }
        else if(type == "red")
        {
            if(Random.value <= batChance)
            {
                InstantiateBat(0.5f);
                InstantiateBat(0.5f);
            }
            else
            {
                InstantiateEnemy(enemyRed);
            }
        }else if (type== "dragon")
        {
            InstantiateDragon();
        }else if(type== "bat")
        {
            InstantiateBat(1f);
        }else if(Random.value <= batChance)
        {
            // For any type not matched above, the bat roll is made before the named enemy is chosen.
            // Three bats at 0.34 each add up to a little over one kill.
            InstantiateBat(0.34f);
            InstantiateBat(0.34f);
            InstantiateBat(0.34f);
        }
        else if(type == "janissary")
        {
            InstantiateEnemy(enemyJanissary);
        }
        else if(type == "bogatyr")
        {
            InstantiateEnemy(enemyBogatyr);
        }
        else if(type == "templar")
        {
            InstantiateEnemy(enemyTemplar);
        }
        else if(type == "templarBoss")
        {
            InstantiateEnemy(enemyTemplarBoss);
        }
        else if(type == "templarBossBig")
        {
            InstantiateEnemy(enemyTemplarBossBig);
        }
    }

    /// <summary>
    /// Loads and spawns the dragon and marks spawn point 0 as taken, so InstantiateActiveEnemies
    /// sees a slot in use. Shield uses are refilled as for every other spawn.
    /// </summary>
    void InstantiateDragon()
    {
        enemyDragon = Resources.Load("Single/Dragon1") as GameObject;
        GameObject dragon = Instantiate(enemyDragon);
        activeEnemies.Add(dragon);
        availableSpawnIndexes.Remove(0);
        enemyInstantiateTime = Time.time;
        shieldUse = SEMI_PERMEABLE_SHIELD_ACTIVE_USE;
        if (InventoryController.instance.CurrentCharacter == CharacterType.Templar ||
            InventoryController.instance.CurrentItems.Contains(ItemType.ExtraShield))
        {
            shieldUse = 2;
            shieldImage2.gameObject.SetActive(true);
        }
        shieldImage.gameObject.SetActive(true);
        shield.SetActive(false);
        shieldCollider.enabled = false;
    }

    /// <summary>
    /// Bats take no spawn point. The ratio is stored on the bat so _KillEnemy can add it to the
    /// campaign tally.
    /// </summary>
    private void InstantiateBat(float bat2ManRatio)
    {
        enemyBat = Resources.Load("Single/Bat") as GameObject;
        GameObject bat = Instantiate(enemyBat);
        Debug.Log("bat2ManRatio: " + bat2ManRatio);
        bat.GetComponent<BatBehaviour>().Bat2ManRatio = bat2ManRatio;
        shieldUse = SEMI_PERMEABLE_SHIELD_ACTIVE_USE;
        if (InventoryController.instance.CurrentCharacter == CharacterType.Templar ||
            InventoryController.instance.CurrentItems.Contains(ItemType.ExtraShield))
        {
            shieldUse = 2;
            shieldImage2.gameObject.SetActive(true);
        }
        shieldImage.gameObject.SetActive(true);
        shield.SetActive(false);
        shieldCollider.enabled = false;
    }

    /// <summary>
    /// A random free index is drawn first and then replaced by the first saved index while any
    /// remain, so a restored game puts enemies back in their saved slots in saved order. The chosen
    /// slot is stored on the enemy and removed from the free list until _KillEnemy returns it.
    /// </summary>
    private void InstantiateEnemy(GameObject enemyPrefab)
    {
        int spawnPointIndex = GetRandomSpawnPointIndex();
        if (loadSPIs.Count > 0)
        {
            spawnPointIndex = loadSPIs[0];
            loadSPIs.RemoveAt(0);
        }
        Vector3 spawnPointPosition = spawnPoints[spawnPointIndex].position;
        GameObject enemy = Instantiate(enemyPrefab, spawnPointPosition, Quaternion.identity);
        activeEnemies.Add(enemy);
        enemy.GetComponent<EnemyBehaviour>().SpawnPointIndex = spawnPointIndex;
        availableSpawnIndexes.Remove(spawnPointIndex);
        enemyInstantiateTime = Time.time;
        // Every spawn resets the shield uses, shows the shield buttons and hides any shield still
        // up, so each arrival brings fresh shield charges.
        shieldUse = SEMI_PERMEABLE_SHIELD_ACTIVE_USE;
        if (InventoryController.instance.CurrentCharacter == CharacterType.Templar ||
            InventoryController.instance.CurrentItems.Contains(ItemType.ExtraShield))
        {
            shieldUse = 2;
            shieldImage2.gameObject.SetActive(true);
        }
        shieldImage.gameObject.SetActive(true);
        shield.SetActive(false);
        shieldCollider.enabled = false;
    }
    
    /// <summary>
    /// Picks uniformly among the free indexes; the int overload of Random.Range excludes its upper
    /// bound, so the position is inside a non-empty list.
    /// </summary>
    private int GetRandomSpawnPointIndex()
    {
        int index = Random.Range(0, availableSpawnIndexes.Count);
        return availableSpawnIndexes[index];
    }

    #endregion

    #region BowPull

    /// <summary>
    /// Replaces the bow with a fresh first-stage instance showing the empty sprite and resets the
    /// head's rotation. Like the pull methods, it does nothing while a non-Permeable shield is up.
    /// Each call destroys the old bow, so playerBow always names the newest instance.
    /// </summary>
    public void BowEmpty() // emptied
    {
        if (!shield.activeSelf || InventoryController.instance.CurrentShield == ShieldType.Permeable)
        {
            Destroy(playerBow);
            playerBow = Instantiate(playerBowPrefabs[0]);
            playerBow.GetComponent<SpriteRenderer>().sprite = emptyBow;
            int bowInt = (int) InventoryController.instance.CurrentBow;
            playerBow.transform.Find("Arrow").GetComponent<SpriteRenderer>().sprite = arrowUpSprites[bowInt];
            if (InventoryController.instance.CurrentArrow == ArrowType.Flamed)
            {
                playerBow.transform.Find("Arrow").Find("fireAnim").gameObject.SetActive(true);
                if (sfxOn == 0)
                {
                    playerBow.transform.Find("Arrow").Find("fireAnim").GetComponent<AudioSource>().volume = 0f;
                }
            }
            else if (InventoryController.instance.CurrentArrow == ArrowType.Strong)
            {
                playerBow.transform.Find("Arrow").Find("strongAnim").gameObject.SetActive(true);
            }
            playerHead.transform.rotation = Quaternion.identity;
        }
    }

    /// <summary>
    /// Draw stages replace the bow object rather than only its sprite. Stage 1 uses the first
    /// prefab, or the Chukonu prefab; stages 2 and 3 use the second and third prefabs, or the
    /// fourth for the Chukonu. Each new bow gets the stage sprite, the current arrow sprite and the
    /// flame or strong effect.
    /// </summary>
    public void BowPull1()
    {
        if (!shield.activeSelf || InventoryController.instance.CurrentShield == ShieldType.Permeable)
        {
            Destroy(playerBow);
            if (InventoryController.instance.CurrentBow == BowType.Chukonu)
            {
                playerBow = Instantiate(playerBowChukonu);
            }
            else
            {
                playerBow = Instantiate(playerBowPrefabs[0]);
            }
            playerBow.GetComponent<SpriteRenderer>().sprite = bow1;
            int bowInt = (int) InventoryController.instance.CurrentBow;
            playerBow.transform.Find("Arrow").GetComponent<SpriteRenderer>().sprite = arrowUpSprites[bowInt];
            if (InventoryController.instance.CurrentArrow == ArrowType.Flamed)
            {
                playerBow.transform.Find("Arrow").Find("fireAnim").gameObject.SetActive(true);
                if (sfxOn == 0)
                {
                    playerBow.transform.Find("Arrow").Find("fireAnim").GetComponent<AudioSource>().volume = 0f;
                }
            }
            else if (InventoryController.instance.CurrentArrow == ArrowType.Strong)
            {
                playerBow.transform.Find("Arrow").Find("strongAnim").gameObject.SetActive(true);
            }
        }
    }

    public void BowPull2()
    {
        if (!shield.activeSelf || InventoryController.instance.CurrentShield == ShieldType.Permeable)
        {
            Destroy(playerBow);
            if (InventoryController.instance.CurrentBow == BowType.Chukonu)
            {
                playerBow = Instantiate(playerBowPrefabs[3]);
            }
            else
            {
                playerBow = Instantiate(playerBowPrefabs[1]);
            }

            playerBow.GetComponent<SpriteRenderer>().sprite = bow2;
            int bowInt = (int) InventoryController.instance.CurrentBow;
            playerBow.transform.Find("Arrow").GetComponent<SpriteRenderer>().sprite = arrowUpSprites[bowInt];
            if (InventoryController.instance.CurrentArrow == ArrowType.Flamed)
            {
                playerBow.transform.Find("Arrow").Find("fireAnim").gameObject.SetActive(true);
                if (sfxOn == 0)
                {
                    playerBow.transform.Find("Arrow").Find("fireAnim").GetComponent<AudioSource>().volume = 0f;
                }
            }
            else if (InventoryController.instance.CurrentArrow == ArrowType.Strong)
            {
                playerBow.transform.Find("Arrow").Find("strongAnim").gameObject.SetActive(true);
            }
        }
    }

    public void BowPull3()
    {
        if (!shield.activeSelf || InventoryController.instance.CurrentShield == ShieldType.Permeable)
        {
            Destroy(playerBow);
            if (InventoryController.instance.CurrentBow == BowType.Chukonu)
            {
                playerBow = Instantiate(playerBowPrefabs[3]);
            }
            else
            {
                playerBow = Instantiate(playerBowPrefabs[2]);
            }

            playerBow.GetComponent<SpriteRenderer>().sprite = bow3;
            int bowInt = (int) InventoryController.instance.CurrentBow;
            playerBow.transform.Find("Arrow").GetComponent<SpriteRenderer>().sprite = arrowUpSprites[bowInt];
            if (InventoryController.instance.CurrentArrow == ArrowType.Flamed)
            {
                playerBow.transform.Find("Arrow").Find("fireAnim").gameObject.SetActive(true);
                if (sfxOn == 0)
                {
                    playerBow.transform.Find("Arrow").Find("fireAnim").GetComponent<AudioSource>().volume = 0f;
                }
            }
            else if (InventoryController.instance.CurrentArrow == ArrowType.Strong)
            {
                playerBow.transform.Find("Arrow").Find("strongAnim").gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Full draw, built from the fourth prefab for every bow type.
    /// </summary>
    public void BowPull4()
    {
        if (!shield.activeSelf || InventoryController.instance.CurrentShield == ShieldType.Permeable)
        {
            Destroy(playerBow);
            playerBow = Instantiate(playerBowPrefabs[3]);
            playerBow.GetComponent<SpriteRenderer>().sprite = bow4;
            int bowInt = (int) InventoryController.instance.CurrentBow;
            playerBow.transform.Find("Arrow").GetComponent<SpriteRenderer>().sprite = arrowUpSprites[bowInt];
            if (InventoryController.instance.CurrentArrow == ArrowType.Flamed)
            {
                playerBow.transform.Find("Arrow").Find("fireAnim").gameObject.SetActive(true);
                if (sfxOn == 0)
                {
                    playerBow.transform.Find("Arrow").Find("fireAnim").GetComponent<AudioSource>().volume = 0f;
                }
            }
            else if (InventoryController.instance.CurrentArrow == ArrowType.Strong)
            {
                playerBow.transform.Find("Arrow").Find("strongAnim").gameObject.SetActive(true);
            }
        }
    }
    
    /// <summary>
    /// Called by _ShieldActive for shields other than Permeable. It has no shield check because it
    /// builds the shielded pose itself, from the fifth prefab with the full-draw sprite.
    /// </summary>
    public void BowPullShieldActive()
    {
        Destroy(playerBow);
        playerBow = Instantiate(playerBowPrefabs[4]);
        playerBow.GetComponent<SpriteRenderer>().sprite = bow4;
        int bowInt = (int) InventoryController.instance.CurrentBow;
        playerBow.transform.Find("Arrow").GetComponent<SpriteRenderer>().sprite = arrowUpSprites[bowInt];
        if (InventoryController.instance.CurrentArrow == ArrowType.Flamed)
        {
            playerBow.transform.Find("Arrow").Find("fireAnim").gameObject.SetActive(true);
            if (sfxOn == 0)
            {
                playerBow.transform.Find("Arrow").Find("fireAnim").GetComponent<AudioSource>().volume = 0f;
            }
        }
        else if (InventoryController.instance.CurrentArrow == ArrowType.Strong)
        {
            playerBow.transform.Find("Arrow").Find("strongAnim").gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Pops the headshot label found under the given object, which is the live player after a
    /// survived head hit and the ragdoll copy on death, then hides it after 0.5 seconds.
    /// </summary>
    private IEnumerator _HeadShotTextAnim(GameObject go)
    {
        GameObject text = go.transform.Find("headshotText").gameObject;
        text.SetActive(true);
        text.transform.localScale = new Vector3(0f, 0f, 0f);
        LeanTween.scale(text, new Vector3(1f, 1f, 1f), 0.5f).setEaseOutBack();
        yield return new WaitForSeconds(0.5f);
        text.SetActive(false);
    }

    #endregion

    #region GameOver&Resume

    /// <summary>
    /// Shows 3, 2, 1 one second apart. Each part takes 0.7 plus 0.3 seconds, so the whole countdown
    /// lasts 3 seconds, matching the 3-second waits in Start and _ContinueGame.
    /// </summary>
    private IEnumerator _Anim321()
    {
        StartCoroutine(_Anim321Part("3"));
        yield return new WaitForSeconds(1f);
        StartCoroutine(_Anim321Part("2"));
        yield return new WaitForSeconds(1f);
        StartCoroutine(_Anim321Part("1"));
        yield return new WaitForSeconds(1f);
    }

    private IEnumerator _Anim321Part(string text)
    {
        countDownText.gameObject.transform.localScale = new Vector3(0.3f, 0.3f, 1f);
        countDownText.text = text;
        LeanTween.alphaText(countDownText.rectTransform, 1f, 0.1f);
        LeanTween.scale(countDownText.gameObject, new Vector3(1f, 1f, 1f), 0.7f).setEaseOutQuart();
        yield return new WaitForSeconds(0.7f);
        // The count sound plays when each number reaches full size, just before it fades.
        SoundController.instance.PlayCountDownSound();
        LeanTween.alphaText(countDownText.rectTransform, 0f, 0.3f);
        yield return new WaitForSeconds(0.3f);
    }

    /// <summary>
    /// Runs once per death, because the isGameOver check stops later hits from starting it again.
    /// It stops gifts, counts a death and swaps the player for a copy that falls apart as a
    /// ragdoll. After 2 seconds it destroys the copy and opens the continue offer. The real player
    /// is only hidden, so _ContinueGame can show it again.
    /// </summary>
    private IEnumerator _GameOver()
    {
        if (isGameOver)
        {
            yield break;
        }

        isGameOver = true;
        CancelInvoke("InstantiateGift");
        shield.SetActive(false);
        InventoryController.instance.Add2SingleTotalDeaths(1);
        playerCopy = Instantiate(player);
        player.SetActive(false);
        if (lastShotPlayerPart && lastShotPlayerPart.gameObject.name == "head")
        {
            StartCoroutine(_HeadShotTextAnim(playerCopy));
        }

        playerCopy.transform.Find("upperArmRight").gameObject.SetActive(true);
        playerCopy.transform.Find("lowerArmRight").gameObject.SetActive(true);
        playerCopy.transform.Find("handRight").gameObject.SetActive(true);
        playerCopy.transform.Find("upperArmLeft").gameObject.SetActive(true);
        playerCopy.transform.Find("lowerArmLeft").gameObject.SetActive(true);
        playerCopy.transform.Find("handLeft").gameObject.SetActive(true);
        for (int i = 0; i < playerBow.transform.childCount; i++)
        {
            playerBow.transform.GetChild(i).gameObject.SetActive(false);
        }

        // The bow is made dynamic so it drops along with the body.
        playerBow.GetComponent<Rigidbody2D>().isKinematic = false;
        Destroy(startArrow);
        SoundController.instance.PlayDeathPlayerSound();
        if (playerCopy.transform.Find("head").Find("helmet"))
        {
            playerCopy.transform.Find("head").Find("helmet").GetComponent<PolygonCollider2D>().enabled = false;
        }

        // Every rigid body in the copy becomes dynamic and is pushed left by 50 to 100. Bodies
        // tagged EnemyArrow are skipped, as is the helmet for the Bogatyr or with Glue. The part
        // hit last is found again by name on the copy, so the extra push of 800 lands on the copy
        // rather than on the hidden player.
        Rigidbody2D[] rbs = playerCopy.GetComponentsInChildren<Rigidbody2D>();
        for (int i = 0; i < rbs.Length; i++)
        {
            if (rbs[i].gameObject.tag != "EnemyArrow") 
                // frees player's flow, if a long-arrow in mid-air while player's dying 
            {
                if ((InventoryController.instance.CurrentCharacter == CharacterType.Bogatyr ||
                     InventoryController.instance.CurrentItems.Contains(ItemType.Glue))
                    && rbs[i].gameObject.name == "helmet")
                {
                    continue; // the helmet stays on
                }
                rbs[i].isKinematic = false;
                rbs[i].AddForce(new Vector2(Random.Range(-50f, -100f), 0f));
                if (lastShotPlayerPart && rbs[i].gameObject.name == lastShotPlayerPart.gameObject.name)
                {
                    lastShotPlayerPart = rbs[i];
                }
            }
        }

        lastShotPlayerPart.AddForce(new Vector2(-800f, 0f));
        // The body falls for 0.5 seconds, then the music goes off and the campaign or endless
        // defeat sound plays, then 1.5 seconds pass before the continue offer.
        yield return new WaitForSeconds(0.5f);
        BGMusicController.instance.VolumeOff();
        if (InventoryController.instance.CampaignMode)
        {
            SoundController.instance.PlayCampaignDefeatSound();
        }
        else
        {
            SoundController.instance.PlayDefeatSound();
        }
        yield return new WaitForSeconds(1.5f);
        Destroy(playerCopy);
        ContinueScreenActivate();
    }

    /// <summary>
    /// Opens the continue offer with 3 seconds on the slider. The price doubles with each continue
    /// used: 250, then 500, then 1000. After two continues, the video option is removed and the
    /// coin button is centred horizontally.
    /// </summary>
    public void ContinueScreenActivate()
    {
        continueScreen.SetActive(true);
        continueSlider.value = 3f;
        if (continueCnt > 1)
        {
            continueVideoAdButton.SetActive(false);
            Vector3 buttonPos = continuePayCoinButton.transform.localPosition;
            continuePayCoinButton.transform.localPosition = new Vector3(0f, buttonPos.y, buttonPos.z);
        }

        int payCoin = (int) (Mathf.Pow(2f, continueCnt) * 250f);
        continuePayCoinText.text = "" + payCoin;
    }

    /// <summary>
    /// Shows the final results. It closes the continue offer, hides the banner and discards any
    /// campaign save. It fills the result texts with localized labels and the current font. Play
    /// time counts from Start, including continues, and is shown as hours, minutes and seconds, so
    /// 3725 seconds reads 01:02:05.
    /// </summary>
    public void GameOverScreenShow()
    {
        continueScreen.SetActive(false);
        gameoverScreen.SetActive(true);
        AdmobController.instance.BannerHide();
        if (InventoryController.instance.CampaignMode)
        {
            UIMain.instance.DiscardCampaignState();
        }

        int playTime = (int) (Time.time - playTimeStart);
        System.TimeSpan t = System.TimeSpan.FromSeconds(playTime);

        string playTimeStr = string.Format("{0:D2}:{1:D2}:{2:D2}",
            t.Hours,
            t.Minutes,
            t.Seconds);

        // The best kill streak is read back from storage, so it already includes any new best that
        // _KillEnemy saved during the run.
        ObscuredInt maxKillStreak = EncryptedPlayerPrefs.GetInt("SingleMaxKillStreak", 0);

        GPGSController.instance.ReportScore2Leaderboard(maxKillStreak);

        //score
        totalKillsText.text = LocalizationManager.Instance.GetText("TOTAL_KILLS") + score;
        totalKillsText.font = LocalizationManager.Instance.GetFont();

        highScoreText.text = LocalizationManager.Instance.GetText("HIGHSCORE") + maxKillStreak;
        highScoreText.font = LocalizationManager.Instance.GetFont();

        //coin
        coinsEarnedText.text = LocalizationManager.Instance.GetText("COINS_EARNED") + coinsEarned;
        coinsEarnedText.font = LocalizationManager.Instance.GetFont();

        //play time
        timePlayedText.text = LocalizationManager.Instance.GetText("TIME_PLAYED") + playTimeStr;
        timePlayedText.font = LocalizationManager.Instance.GetFont();

        // Campaign failures are logged with the same island-letter naming as the level start in
        // Start.
        if (InventoryController.instance.CampaignMode)
        {
            int cl = InventoryController.instance.CampaignLevel;
            if (InventoryController.instance.CampaignIslandNo == 0)
            {
                AnalyticsEvent.LevelFail("CampaignA_" + cl);
            }
            else if (InventoryController.instance.CampaignIslandNo == 1)
            {
                AnalyticsEvent.LevelFail("CampaignB_" + cl);
            }
            else if (InventoryController.instance.CampaignIslandNo == 2)
            {
                AnalyticsEvent.LevelFail("CampaignC_" + cl);
            }
        }
    }
    
    public void ReplayKitStopRecording()
    {
    }

    /// <summary>
    /// Offers to double this run's coins by video, placing coinsEarned between two localized parts
    /// of the message.
    /// </summary>
    public void X2CoinsScreenShow()
    {
        continueScreen.SetActive(false);
        x2CoinsScreen.SetActive(true);
        x2CoinsText.text = LocalizationManager.Instance.GetText("WATCH_VIDEO_1") + coinsEarned +
                           LocalizationManager.Instance.GetText("WATCH_VIDEO_2");
        x2CoinsText.font = LocalizationManager.Instance.GetFont();
    }

    /// <summary>
    /// The video path counts the continue at once and starts the rewarded video; this path does not
    /// resume play itself, and ContinueGameAfterUnityAd resumes without counting again. The coin
    /// path compares the saved total with the price, then pays, counts and resumes. If the coins
    /// fall short, it opens the diamond offer for the price, and ContinueGameAfterDiamondPayment
    /// then counts and resumes.
    /// </summary>
    public void ContinueGame(bool videoAd)
    {
        ContinueScreen.SetActive(false);
        int coin = EncryptedPlayerPrefs.GetInt("CoinCount", 0);
        if (videoAd)
        {
            continueCnt++;
            IronSourceController.instance.ShowRewardedVideo(RewardedResult.Revive);
        }
        else
        {
            // With one continue used, the price is 2 times 250, which is 500. A player holding 450
            // coins is sent to the diamond offer instead.
            int coin4continue = (int) (Mathf.Pow(2f, continueCnt) * 250f);
            if (coin >= coin4continue)
            {
                CoinRemove(coin4continue);
                continueCnt++;
                StartCoroutine(_ContinueGame());
                FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventSpendVirtualCurrency, "Revive", coin4continue);
            }
            else
            {
                UIMain.instance.Diamonds4CoinsPopupShow(coin4continue);
            }
        }
    }

    /// <summary>
    /// Adds coinsEarned once more through CoinAdd, which also adds it to coinsEarned, so the
    /// results show the doubled figure. For example, 120 earned puts 120 more in the wallet and
    /// shows 240.
    /// </summary>
    public void GiveX2CoinsAfterUnityAd()
    {
        CoinAdd(coinsEarned);
        GameOverScreenShow();
    }

    public void ContinueGameAfterUnityAd()
    {
        StartCoroutine(_ContinueGame());
    }

    public void ContinueGameAfterDiamondPayment()
    {
        continueCnt++;
        StartCoroutine(_ContinueGame());
    }

    /// <summary>
    /// Revives the player after a 3-second countdown. It clears the game-over and pause flags,
    /// resets enemy arrows, shows the player again and removes enemy arrows and blood effects stuck
    /// to it. It then restores the bow, shield uses, gift timer, full health, helmet and music
    /// before asking for a wave.
    /// </summary>
    IEnumerator _ContinueGame()
    {
        continueScreen.SetActive(false);
        StartCoroutine(_Anim321());
        yield return new WaitForSeconds(3f);
        isGameOver = false;
        isGamePaused = false;
        ResetEnemyArrows();
        player.SetActive(true);
        // Only grandchildren of the player are checked, that is, objects parented to one of its
        // direct parts.
        for (int i = 0; i < player.transform.childCount; i++)
        {
            Transform t = player.transform.GetChild(i);
            if (t.childCount > 0)
            {
                for (int j = 0; j < t.childCount; j++)
                {
                    GameObject go = t.GetChild(j).gameObject;
                    if (go.tag == "EnemyArrow" || go.tag == "BloodPS")
                    {
                        Destroy(go);
                    }
                }
            }
        }
        BowEmpty();
        shieldUse = SEMI_PERMEABLE_SHIELD_ACTIVE_USE;
        if (InventoryController.instance.CurrentCharacter == CharacterType.Templar ||
            InventoryController.instance.CurrentItems.Contains(ItemType.ExtraShield))
        {
            shieldUse = 2;
            shieldImage2.gameObject.SetActive(true);
        }
        shield.SetActive(false);
        shieldImage.gameObject.SetActive(true);
        InvokeRepeating("InstantiateGift", 10f, 10f); // starttime  repeatrate
        // Health is set to full rather than to its value before death: 100, or 200 for the
        // Bogatyr.
        playerHealth = 100;
        if (InventoryController.instance.CurrentCharacter == CharacterType.Bogatyr)
        {
            playerHealth = 200;
        }
        playerHealthSlider.maxValue = playerHealth;
        if (!player.transform.Find("head").Find("helmet"))
        {
            CreateNewHelmet();
        }
        int musicOn = EncryptedPlayerPrefs.GetInt("MusicOn", 1);
        if (musicOn == 1)
        {
            BGMusicController.instance.VolumeOn();
        }

        // A wave appears here only if every spawn point is free; otherwise the enemies still
        // standing carry on.
        InstantiateActiveEnemies();
        if (EncryptedPlayerPrefs.GetInt("ShowAd", 0) == 1 &&
            FirebaseController.instance.GetBannerAdValue())
        {
            AdmobController.instance.BannerShow();
        }
    }

    /// <summary>
    /// Calls ResetEnemyArrow on each living wave member that has an EnemyBehaviour; destroyed
    /// entries and objects without the component are skipped.
    /// </summary>
    public void ResetEnemyArrows()
    {
        for (int i = 0; i < activeEnemies.Count; i++)
        {
            if (activeEnemies[i] && activeEnemies[i].GetComponent<EnemyBehaviour>())
            {
                activeEnemies[i].GetComponent<EnemyBehaviour>().ResetEnemyArrow();
            }
        }
    }

    /// <summary>
    /// Restores an endless run from the keys SaveState writes: score (1 if missing), health, coins
    /// earned and continues. It also loads the spawn points of living enemies into loadSPIs and
    /// rebuilds each in-flight enemy arrow with its position and velocity.
    /// </summary>
    private void LoadState()
    {
        score = EncryptedPlayerPrefs.GetInt("StateScore", 1);
        playerHealth = EncryptedPlayerPrefs.GetInt("StatePlayerHealth", 100);
        // Saved health is fitted to the character. A Bogatyr with exactly 100 is raised to 200,
        // and anyone else above 100 is cut to 100, while a Bogatyr saved at 150 keeps 150.
        if (InventoryController.instance.CurrentCharacter == CharacterType.Bogatyr)
        {
            if (playerHealth == 100)
            {
                playerHealth = 200;
            }
        }
        else
        {
            if (playerHealth > 100)
            {
                playerHealth = 100;
            }
        }
        coinsEarned = EncryptedPlayerPrefs.GetInt("StateCoinsEarned", 0);
        continueCnt = EncryptedPlayerPrefs.GetFloat("StateContCnt", 0f);

        int nE = EncryptedPlayerPrefs.GetInt("StateNumOfEnemies", 0);
        for (int i = 0; i < nE; i++)
        {
            int eSPI = EncryptedPlayerPrefs.GetInt("StateEnemy" + i + "SPI", 0);
            loadSPIs.Add(eSPI);
        }

        int nEA = EncryptedPlayerPrefs.GetInt("StateNumOfEnemyArrows", 0);
        for (int i = 0; i < nEA; i++)
        {
            float posX = EncryptedPlayerPrefs.GetFloat("StateEnemyArrow" + i + "PosX", 0f);
            float posY = EncryptedPlayerPrefs.GetFloat("StateEnemyArrow" + i + "PosY", 0f);
            float velX = EncryptedPlayerPrefs.GetFloat("StateEnemyArrow" + i + "VelX", 0f);
            float velY = EncryptedPlayerPrefs.GetFloat("StateEnemyArrow" + i + "VelY", 0f);
            // Restored arrows are placed at z 1, turned toward their velocity using only the z and
            // w parts of a LookRotation, and then given the saved velocity.
            Vector3 loadPos = new Vector3(posX, posY, 1f);
            Vector2 direction = new Vector2(velX, velY);
            Quaternion rotation = Quaternion.LookRotation(direction, transform.TransformDirection(Vector3.up));
            GameObject ea = Instantiate(enemyArrowStatePrefab, loadPos, new Quaternion(0f, 0f, rotation.z,
                rotation.w));
            ea.GetComponent<Rigidbody2D>().velocity = direction;
        }
    }

    /// <summary>
    /// Writes the endless run under State keys. Each count is written after its items, and readers
    /// loop only up to that count, so leftover higher-numbered keys from a larger earlier save are
    /// never read.
    /// </summary>
    public void SaveState()
    {
        EncryptedPlayerPrefs.SetInt("StateScore", score);
        EncryptedPlayerPrefs.SetInt("StatePlayerHealth", playerHealth);
        EncryptedPlayerPrefs.SetInt("StateCoinsEarned", coinsEarned);
        EncryptedPlayerPrefs.SetFloat("StateContCnt", continueCnt);
        int eCnt = 0;
        for (int i = 0; i < activeEnemies.Count; i++)
        {
            // Entries are stored in list order and read back in that order, so the first saved
            // enemy gets the first spawn point. Enemies already killed are skipped; eCnt keeps the
            // saved keys numbered with no gaps.
            if (activeEnemies[i])
            {
                int sPI = activeEnemies[i].GetComponent<EnemyBehaviour>().SpawnPointIndex;
                EncryptedPlayerPrefs.SetInt("StateEnemy" + eCnt + "SPI", sPI);
                eCnt++;
            }
        }
        EncryptedPlayerPrefs.SetInt("StateNumOfEnemies", eCnt);
        // Only enemy arrows whose body is not kinematic, meaning still flying, are saved.
        GameObject[] eas = GameObject.FindGameObjectsWithTag("EnemyArrow");
        Debug.Log("eas length:  " + eas.Length);
        int eaCnt = 0;
        for (int i = 0; i < eas.Length; i++)
        {
            Rigidbody2D ear = eas[i].GetComponent<Rigidbody2D>();
            if (!ear.isKinematic)
            {
                EncryptedPlayerPrefs.SetFloat("StateEnemyArrow" + eaCnt + "PosX", ear.transform.position.x);
                EncryptedPlayerPrefs.SetFloat("StateEnemyArrow" + eaCnt + "PosY", ear.transform.position.y);
                EncryptedPlayerPrefs.SetFloat("StateEnemyArrow" + eaCnt + "VelX", ear.velocity.x);
                EncryptedPlayerPrefs.SetFloat("StateEnemyArrow" + eaCnt + "VelY", ear.velocity.y);
                eaCnt++;
            }
        }

        Debug.Log("save cnt:  " + eaCnt);
        EncryptedPlayerPrefs.SetInt("StateNumOfEnemyArrows", eaCnt);
    }

    /////////CAMPAIGN/////////
    private void LoadStateCampaign()
    {
        // The campaign counterpart of LoadState under StateCampaign keys, with the same defaults,
        // health fitting and arrow restore. Start calls it only when the save matches the current
        // island and the highest unlocked level.
        score = EncryptedPlayerPrefs.GetInt("StateCampaignScore", 1);
        playerHealth = EncryptedPlayerPrefs.GetInt("StateCampaignPlayerHealth", 100);
        if (InventoryController.instance.CurrentCharacter == CharacterType.Bogatyr)
        {
            if (playerHealth == 100)
            {
                playerHealth = 200;
            }
        }
        else
        {
            if (playerHealth > 100)
            {
                playerHealth = 100;
            }
        }

        coinsEarned = EncryptedPlayerPrefs.GetInt("StateCampaignCoinsEarned", 0);
        continueCnt = EncryptedPlayerPrefs.GetFloat("StateCampaignContCnt", 0f);

        int nE = EncryptedPlayerPrefs.GetInt("StateCampaignNumOfEnemies", 0);
        for (int i = 0; i < nE; i++)
        {
            int eSPI = EncryptedPlayerPrefs.GetInt("StateCampaignEnemy" + i + "SPI", 0);
            loadSPIs.Add(eSPI);
        }

        int nEA = EncryptedPlayerPrefs.GetInt("StateCampaignNumOfEnemyArrows", 0);
        for (int i = 0; i < nEA; i++)
        {
            float posX = EncryptedPlayerPrefs.GetFloat("StateCampaignEnemyArrow" + i + "PosX", 0f);
            float posY = EncryptedPlayerPrefs.GetFloat("StateCampaignEnemyArrow" + i + "PosY", 0f);
            float velX = EncryptedPlayerPrefs.GetFloat("StateCampaignEnemyArrow" + i + "VelX", 0f);
            float velY = EncryptedPlayerPrefs.GetFloat("StateCampaignEnemyArrow" + i + "VelY", 0f);
            Vector3 loadPos = new Vector3(posX, posY, 1f);
            Vector2 direction = new Vector2(velX, velY);
            Quaternion rotation = Quaternion.LookRotation(direction, transform.TransformDirection(Vector3.up));
            GameObject ea = Instantiate(enemyArrowStatePrefab, loadPos, new Quaternion(0f, 0f, rotation.z,
                rotation.w));
            ea.GetComponent<Rigidbody2D>().velocity = direction;
        }
    }

    /// <summary>
    /// The campaign counterpart of SaveState under StateCampaign keys. It skips wave entries that
    /// are destroyed or have no EnemyBehaviour.
    /// </summary>
    public void SaveStateCampaign()
    {
        EncryptedPlayerPrefs.SetInt("StateCampaignScore", score);
        EncryptedPlayerPrefs.SetInt("StateCampaignPlayerHealth", playerHealth);
        EncryptedPlayerPrefs.SetInt("StateCampaignCoinsEarned", coinsEarned);
        EncryptedPlayerPrefs.SetFloat("StateCampaignContCnt", continueCnt);
        int eCnt = 0;
        for (int i = 0; i < activeEnemies.Count; i++)
        {
            if (activeEnemies[i] && activeEnemies[i].GetComponent<EnemyBehaviour>())
            {
                int sPI = activeEnemies[i].GetComponent<EnemyBehaviour>().SpawnPointIndex; 
                EncryptedPlayerPrefs.SetInt("StateCampaignEnemy" + eCnt + "SPI", sPI);
                eCnt++;
            }
        }

        EncryptedPlayerPrefs.SetInt("StateCampaignNumOfEnemies", eCnt);
        GameObject[] eas = GameObject.FindGameObjectsWithTag("EnemyArrow");
        Debug.Log("eas length:  " + eas.Length);
        int eaCnt = 0;
        for (int i = 0; i < eas.Length; i++)
        {
            Rigidbody2D ear = eas[i].GetComponent<Rigidbody2D>();
            if (!ear.isKinematic)
            {
                EncryptedPlayerPrefs.SetFloat("StateCampaignEnemyArrow" + eaCnt + "PosX", ear.transform.position.x);
                EncryptedPlayerPrefs.SetFloat("StateCampaignEnemyArrow" + eaCnt + "PosY", ear.transform.position.y);
                EncryptedPlayerPrefs.SetFloat("StateCampaignEnemyArrow" + eaCnt + "VelX", ear.velocity.x);
                EncryptedPlayerPrefs.SetFloat("StateCampaignEnemyArrow" + eaCnt + "VelY", ear.velocity.y);
                eaCnt++;
            }
        }

        Debug.Log("save cnt:  " + eaCnt);
        EncryptedPlayerPrefs.SetInt("StateCampaignNumOfEnemyArrows", eaCnt);
    }

    #endregion
    
    #region Destroy
    
    /// <summary>
    /// Turns music back on when the MusicOn setting is 1, reversing the VolumeOff from _GameOver
    /// when the scene ends.
    /// </summary>
    private void OnDestroy()
    {
        int musicOn = EncryptedPlayerPrefs.GetInt("MusicOn", 1);
        if (musicOn == 1)
        {
            BGMusicController.instance.VolumeOn();
        }
        
        // Play time is counted from the scene start and added once, when the scene closes.
        int playTime = (int) (Time.time - playTimeStart);
        InventoryController.instance.Add2HoursPlayed(playTime);
    }
    
    #endregion
}
