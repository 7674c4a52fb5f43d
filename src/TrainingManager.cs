/*
 * Start loads the bow prefabs from Resources, dresses the player from the Current properties,
 * shows zero hits and nocks the first arrow. Each frame, Update handles Escape, turns touches into
 * shield use, and nocks a fresh arrow once the active one is thrown. The bow pose is changed by
 * swapping the playerBow instance through SwapBow or BowPullShieldActive. SwapBow refuses while a
 * non-permeable shield is up, so the shield and the bow stages share the shield's active state.
 * The Current properties merge InventoryController's tried and equipped items, and every sprite
 * lookup depends on them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The training range the shop's Try buttons open: the player wears the tried item over the
/// equipped set, shoots ArrowMovementTraining arrows at a target whose head, body and leg hits
/// are counted, can raise the shield, and goes back to the shop tab he came from.
/// </summary>
public class TrainingManager : SingletonBehaviour<TrainingManager>
{
    /// <summary>
    /// Each sprite array is indexed by its enum's int value, so the array order must follow the
    /// enum order.
    /// </summary>
    [SerializeField] private Sprite[] bowSprites;
    [SerializeField] private Sprite[] helmetSprites;
    [SerializeField] private SpriteRenderer playerHelmetSR;
    [SerializeField] private Sprite[] armorSprites;
    [SerializeField] private SpriteRenderer playerArmorSR;
    [SerializeField] private Sprite[] shieldSprites;
    [SerializeField] private SpriteRenderer shieldSR;

    [SerializeField] private GameObject playerBow;
    [SerializeField] private GameObject arrowPrefab;
    [SerializeField] private GameObject playerArrowStart;
    [SerializeField] private GameObject shield;
    [SerializeField] private GameObject shieldTimer;
    [SerializeField] private GameObject shieldWaitWarning;
    [SerializeField] private GameObject pauseScreen;
    [SerializeField] private Text headShotsText;
    [SerializeField] private Text bodyShotsText;
    [SerializeField] private Text legShotsText;

    /// <summary>
    /// Seconds that _SadakAnimation hides the draw arm and arrow after a new arrow is nocked.
    /// </summary>
    private float arrowStartAnimTime = 1f;

    private GameObject player;
    private GameObject playerHead;
    /// <summary>
    /// Slots 0–3 hold the draw stages from empty to full, and slot 4 holds the pose used while the
    /// shield is up.
    /// </summary>
    private GameObject[] playerBowPrefabs;
    private GameObject playerBowChukonu;
    /// <summary>
    /// The arrow that Update polls. It is replaced as soon as it is thrown.
    /// </summary>
    private GameObject activeArrow;
    private GameObject startArrow;
    private Vector3 arrowStartPos;
    private CircleCollider2D shieldCollider;
    private bool isGamePaused;
    /// <summary>
    /// This stays true only while a shield other than Permeable is up.
    /// </summary>
    private bool isNonPermeableShieldActive;
    private int headShots;
    private int bodyShots;
    private int legShots;

    #region Getters/Setters

    public GameObject Shield
    {
        get { return shield; }
    }

    public GameObject ShieldWaitWarning
    {
        get { return shieldWaitWarning; }
    }

    public bool IsGamePaused
    {
        get { return isGamePaused; }
    }

    public float ArrowStartAnimTime
    {
        get { return arrowStartAnimTime; }
    }

    public bool IsNonPermeableShieldActive
    {
        get { return isNonPermeableShieldActive; }
    }

    // UIShop sets the tried slot and resets every other one to its first value (Standard or None),
    // so a slot at its first value shows the equipped item.
    public CharacterType CurrentCharacter
    {
        get { return Tried(InventoryController.instance.TryCharacter, InventoryController.instance.CurrentCharacter); }
    }

    public BowType CurrentBow
    {
        get { return Tried(InventoryController.instance.TryBow, InventoryController.instance.CurrentBow); }
    }

    public HelmetType CurrentHelmet
    {
        get { return Tried(InventoryController.instance.TryHelmet, InventoryController.instance.CurrentHelmet); }
    }

    public ArmorType CurrentArmor
    {
        get { return Tried(InventoryController.instance.TryArmor, InventoryController.instance.CurrentArmor); }
    }

    public ArrowType CurrentArrow
    {
        get { return Tried(InventoryController.instance.TryArrow, InventoryController.instance.CurrentArrow); }
    }

    public ShieldType CurrentShield
    {
        get { return Tried(InventoryController.instance.TryShield, InventoryController.instance.CurrentShield); }
    }

    // The range shows one item: the tried one, else an equipped HawkEye, the only item whose
    // effect (the longer path) shows here.
    public ItemType CurrentItem
    {
        get
        {
            bool hawkEye = InventoryController.instance.CurrentItems.Contains(ItemType.HawkEye);
            return Tried(InventoryController.instance.TryItem, hawkEye ? ItemType.HawkEye : ItemType.None);
        }
    }

    #endregion

    /// <summary>
    /// default(T) is the enum's zero value. For example, if TryBow is zero, the equipped CurrentBow
    /// is returned; any other tried value wins.
    /// </summary>
    private static T Tried<T>(T tried, T equipped)
    {
        return EqualityComparer<T>.Default.Equals(tried, default(T)) ? equipped : tried;
    }

    void Start()
    {
        player = GameObject.FindGameObjectWithTag("Player");
        playerHead = player.transform.Find("head").gameObject;
        playerBowPrefabs = new GameObject[5];
        playerBowPrefabs[0] = Resources.Load("Single/PlayerBow") as GameObject;
        playerBowPrefabs[1] = Resources.Load("Single/PlayerBow2") as GameObject;
        playerBowPrefabs[2] = Resources.Load("Single/PlayerBow3") as GameObject;
        playerBowPrefabs[3] = Resources.Load("Single/PlayerBow4") as GameObject;
        playerBowPrefabs[4] = Resources.Load("Single/PlayerBowShieldActive") as GameObject;
        playerBowChukonu = Resources.Load("Single/PlayerBowChukonu") as GameObject;
        shieldCollider = shield.GetComponent<CircleCollider2D>();

        // At this point playerBow is still the scene object. Later swaps destroy it and put an
        // instantiated prefab in its place.
        ShowCurrentItems(playerBow);
        playerHelmetSR.sprite = helmetSprites[(int) CurrentHelmet];
        playerArmorSR.sprite = armorSprites[(int) CurrentArmor];
        shieldSR.sprite = shieldSprites[(int) CurrentShield];
        ShowHits();

        // The prefab's own position is the nocking point for every arrow created later.
        arrowStartPos = arrowPrefab.transform.position;
        InstantiatePlayerArrow();
    }

    /// <summary>
    /// Escape is checked before the pause test, so the back button also works while paused.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            ButtonBack();
        }

        if (isGamePaused)
        {
            return;
        }

        Touch[] touches = Input.touches;
        for (int i = 0; i < Input.touchCount; i++)
        {
            Vector2 touchPos = Camera.main.ScreenToWorldPoint(touches[i].position);
            // As in the battle, a touch on the right half raises the shield, except in the
            // top-right corner (x > 7, y > 3) left for the buttons there. The range has no limit
            // on shield uses.
            if (touches[i].phase == TouchPhase.Began && touchPos.x > 0f && !shield.activeSelf && !(touchPos.x > 7f && touchPos.y > 3f))
            {
                // The shield only starts on a fresh touch, and not while one is already up, so
                // holding a finger down gives one activation.
                StartCoroutine(_ShieldActive());
            }
        }

        // A new arrow is nocked as soon as the current one is thrown.
        if (activeArrow.GetComponent<ArrowMovementTraining>().isThrown)
        {
            InstantiatePlayerArrow();
        }
    }

    #region Buttons

    public void ButtonPause()
    {
        SoundController.instance.PlayButtonClickSound();
        // A timeScale of 0 also freezes every WaitForSeconds here, so shield and draw timers
        // resume where they stopped.
        isGamePaused = !isGamePaused;
        pauseScreen.SetActive(isGamePaused);
        Time.timeScale = isGamePaused ? 0f : 1f;
    }

    public void ButtonBack()
    {
        SoundController.instance.PlayButtonClickSound();
        // InventoryController.ShopReturnCategory, set by the Try button, reopens the shop on the
        // tab of the tried item.
        SceneManager.LoadScene("Shop");
    }

    #endregion

    #region Hits

    /// <summary>
    /// HeadShot, BodyShot and LegShot each add one to their own counter, play their hit sound, and
    /// rewrite all three counters.
    /// </summary>
    public void HeadShot()
    {
        headShots++;
        SoundController.instance.PlayHitHeadSound();
        ShowHits();
    }

    public void BodyShot()
    {
        bodyShots++;
        SoundController.instance.PlayHitBodySound();
        ShowHits();
    }

    public void LegShot()
    {
        legShots++;
        SoundController.instance.PlayHitLegSound();
        ShowHits();
    }

    private void ShowHits()
    {
        headShotsText.text = "" + headShots;
        bodyShotsText.text = "" + bodyShots;
        legShotsText.text = "" + legShots;
    }

    #endregion

    #region Shield

    /// <summary>
    /// The shield lasts 2.2 s for Long, 1.5 s for Permeable, and 1.2 s for any other type. A
    /// Permeable shield leaves the bow free to aim and clears isNonPermeableShieldActive straight
    /// away.
    /// </summary>
    private IEnumerator _ShieldActive()
    {
        float protectionTime = 1.2f;
        // If setup throws, the error is logged and the coroutine still waits and tears the shield
        // down.
        try
        {
            SoundController.instance.PlayShieldActiveSound();
            // Every shield except Permeable locks the bow into its shield pose.
            if (CurrentShield != ShieldType.Permeable)
            {
                BowPullShieldActive();
            }

            isNonPermeableShieldActive = true;
            shield.SetActive(true);
            shieldCollider.enabled = true;
            if (CurrentShield == ShieldType.Long)
            {
                protectionTime = 2.2f;
            }
            else if (CurrentShield == ShieldType.Permeable)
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

        // This is scaled time, so pausing makes the shield last longer in real seconds.
        yield return new WaitForSeconds(protectionTime);

        try
        {
            // Destroy takes effect only at the end of the frame. DetachChildren is still needed so
            // the shield has no children left right away. Reading the count first keeps the loop
            // bound fixed.
            int childCount = shield.transform.childCount;
            for (int i = 0; i < childCount; i++)
            {
                Destroy(shield.transform.GetChild(i).gameObject);
            }

            shield.transform.DetachChildren();
            shieldCollider.enabled = false;
            shield.SetActive(false);
            shieldTimer.SetActive(false);
            shieldWaitWarning.SetActive(false);
            // The bow keeps its shield pose after this until the next BowPull or BowEmpty call
            // swaps it.
            isNonPermeableShieldActive = false;
        }
        catch (System.Exception e)
        {
            Debug.Log(e.Message + e.StackTrace);
        }
    }

    #endregion

    #region BowPull

    /// <summary>
    /// Only the z and w parts are kept, so the bow turns only in the 2D plane. The head takes half
    /// the z part for a smaller tilt, and the arrow is moved onto the bow's Arrow child. Aiming is
    /// ignored while a non-permeable shield holds the shield pose.
    /// </summary>
    public void ChangeBowRotation(Quaternion q)
    {
        if (!shield.activeSelf || CurrentShield == ShieldType.Permeable)
        {
            playerBow.transform.rotation = new Quaternion(0f, 0f, q.z, q.w);
            playerHead.transform.rotation = new Quaternion(0f, 0f, q.z / 2f, q.w);
            activeArrow.transform.position = playerBow.transform.Find("Arrow").position;
        }
    }

    /// <summary>
    /// The head is straightened only when the swap really happened, so it stays as it is while the
    /// shield blocks swapping.
    /// </summary>
    public void BowEmpty()
    {
        if (SwapBow(playerBowPrefabs[0]))
        {
            playerHead.transform.rotation = Quaternion.identity;
        }
    }

    /// <summary>
    /// A Chukonu bow has its own first stage, then jumps straight to the full-draw prefab in stages
    /// 2 and 3.
    /// </summary>
    public void BowPull1()
    {
        SwapBow(CurrentBow == BowType.Chukonu ? playerBowChukonu : playerBowPrefabs[0]);
    }

    public void BowPull2()
    {
        SwapBow(CurrentBow == BowType.Chukonu ? playerBowPrefabs[3] : playerBowPrefabs[1]);
    }

    public void BowPull3()
    {
        SwapBow(CurrentBow == BowType.Chukonu ? playerBowPrefabs[3] : playerBowPrefabs[2]);
    }

    public void BowPull4()
    {
        SwapBow(playerBowPrefabs[3]);
    }

    private void BowPullShieldActive()
    {
        Destroy(playerBow);
        playerBow = Instantiate(playerBowPrefabs[4]);
        ShowCurrentItems(playerBow);
    }

    /// <summary>
    /// Puts up the bow of the next draw stage, as GameManager does; the bow keeps its shield pose
    /// while a non-permeable shield is up.
    /// </summary>
    private bool SwapBow(GameObject prefab)
    {
        if (shield.activeSelf && CurrentShield != ShieldType.Permeable)
        {
            return false;
        }
        Destroy(playerBow);
        playerBow = Instantiate(prefab);
        ShowCurrentItems(playerBow);
        return true;
    }

    /// <summary>
    /// Every bow instance gets the current bow sprite. A flaming or strong arrow only switches its
    /// effect on, so the prefab decides the default.
    /// </summary>
    private void ShowCurrentItems(GameObject bow)
    {
        bow.GetComponent<SpriteRenderer>().sprite = bowSprites[(int) CurrentBow];
        if (CurrentArrow == ArrowType.Flamed)
        {
            bow.transform.Find("Arrow").Find("fireAnim").gameObject.SetActive(true);
        }
        else if (CurrentArrow == ArrowType.Strong)
        {
            bow.transform.Find("Arrow").Find("strongAnim").gameObject.SetActive(true);
        }
    }

    private void InstantiatePlayerArrow()
    {
        // The draw animation starts with the arrow, which hides the hand and arrow on the bow that
        // is up at that moment.
        StartCoroutine(_SadakAnimation());
        activeArrow = Instantiate(arrowPrefab, arrowStartPos, Quaternion.identity);
    }

    private IEnumerator _SadakAnimation()
    {
        startArrow = Instantiate(playerArrowStart);
        playerBow.transform.Find("upperArmRight").gameObject.SetActive(false);
        playerBow.transform.Find("lowerArmRight").gameObject.SetActive(false);
        playerBow.transform.Find("handRight").gameObject.SetActive(false);
        playerBow.transform.Find("Arrow").gameObject.SetActive(false);
        // playerBow is read again after the wait, so the hidden parts come back on whichever bow
        // is up by then.
        yield return new WaitForSeconds(arrowStartAnimTime);
        Destroy(startArrow);
        playerBow.transform.Find("upperArmRight").gameObject.SetActive(true);
        playerBow.transform.Find("lowerArmRight").gameObject.SetActive(true);
        playerBow.transform.Find("handRight").gameObject.SetActive(true);
        playerBow.transform.Find("Arrow").gameObject.SetActive(true);
    }

    #endregion

    private void OnDestroy()
    {
        // Leaving while paused must not freeze the shop.
        Time.timeScale = 1f;
    }
}
