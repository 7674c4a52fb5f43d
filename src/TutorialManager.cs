/*
 * Runs the tutorial scene as a singleton. Start launches Tutorial1, which flashes the left half of
 * the screen and loops a hand hint until the mouse button is released. It then chains into
 * UseShield, which spawns an enemy after two seconds, flashes the right half and pulses the hand
 * until ShieldUsed is called. Update turns mouse and touch input into the touched, streched, aim
 * and shoot flags, spawns a fresh player arrow once the current TutorialArrow is thrown, and
 * starts the shield on a right-side touch. The shield coroutine swaps in the shield bow and keeps
 * the shield up for 1.2 seconds, then destroys everything stuck to it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TutorialManager : SingletonBehaviour<TutorialManager>
{
    [SerializeField] private GameObject player;
    [SerializeField] private GameObject playerBow;
    [SerializeField] private GameObject arrowPrefab;
    [SerializeField] private GameObject playerArrowStart;

    [SerializeField] private GameObject shield;
    [SerializeField] private GameObject shieldTimer;
    [SerializeField] private GameObject shieldWaitWarning;
    [SerializeField] private Image shieldImage;
    [SerializeField] private Sprite shieldImageNormalSprite;
    [SerializeField] private Sprite shieldImagePressedSprite;
    [SerializeField] private GameObject enemyPrefab;
    [SerializeField] private Transform enemySpawnPoint;

    [SerializeField] private GameObject overlayUI;
    [SerializeField] private GameObject popupLeft;
    [SerializeField] private GameObject popupShooting;
    [SerializeField] private GameObject popupRight;
    [SerializeField] private GameObject popupBlocking;
    [SerializeField] private GameObject popupReady;
    [SerializeField] private GameObject hand;
    [SerializeField] private Sprite[] handSprites;
    [SerializeField] private GameObject leftHalf;
    [SerializeField] private GameObject rightHalf;

    /// <summary>
    /// The loaded player arrow; Update checks its TutorialArrow each frame and replaces it once
    /// thrown.
    /// </summary>
    private GameObject activeArrow;
    private Vector3 arrowStartPos;
    private GameObject[] playerBowPrefabs;
    private GameObject playerHead;
    private GameObject startArrow;
    private CircleCollider2D shieldCollider;

    /// <summary>
    /// Seconds the bow's right arm and arrow stay hidden during _SadakAnimation.
    /// </summary>
    private float arrowStartAnimTime = 1f;
    /// <summary>
    /// Ends the hand loop in Tutorial1; Update sets it on any mouse release.
    /// </summary>
    private bool done = false;
    private bool touched = false;
    private bool streched = false;
    private bool aim = false;
    private bool shoot = false;
    private bool readyToStrech = false;
    private bool readyToAim = false;
    private bool readyToShoot = false;
    private bool ready4Headshot = false;
    private bool ready2UseShield = false;
    private bool shieldUsed = false;
    private Vector3 touchPos;

    public bool Ready4Headshot {
        get { return ready4Headshot; }
    }

    public float ArrowStartAnimTime {
        get { return arrowStartAnimTime; }
    }

    void Start()
    {
        StartCoroutine(Tutorial1());

        // Every player arrow spawns where the prefab itself sits; this must be read before
        // InstantiatePlayerArrow runs.
        arrowStartPos = arrowPrefab.transform.position;

        // Slots 0 to 3 hold the draw levels 1 to 4 and slot 4 the shield bow; BowEmpty and
        // BowPull1 both use slot 0.
        playerBowPrefabs = new GameObject[5];
        playerBowPrefabs[0] = Resources.Load("Single/PlayerBow") as GameObject;
        playerBowPrefabs[1] = Resources.Load("Single/PlayerBow2") as GameObject;
        playerBowPrefabs[2] = Resources.Load("Single/PlayerBow3") as GameObject;
        playerBowPrefabs[3] = Resources.Load("Single/PlayerBow4") as GameObject;
        playerBowPrefabs[4] = Resources.Load("Single/PlayerBowShieldActive") as GameObject;

        // Requires a child named head on the player.
        playerHead = player.transform.Find("head").gameObject;
        shieldCollider = shield.GetComponent<CircleCollider2D>();

        // Also starts _SadakAnimation, which needs playerBow already assigned.
        InstantiatePlayerArrow();
    }

    void Update()
    {
        Vector3 pointerPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        // Only a press at world x below 0 counts, and touched stays true once set.
        if (!touched && Input.GetMouseButtonDown(0) && pointerPos.x < 0f) {
            touchPos = pointerPos;
            touched = true;
        }

        if (touched && streched && readyToAim) {
            // Aiming starts once the pointer has left the press position or the first touch
            // reports movement.
            if (pointerPos != touchPos || (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Moved)) {
                aim = true;
            }
        }

        // A shot needs the whole chain: touched, streched, aim and readyToShoot, then a release.
        if (touched && streched && aim && readyToShoot && Input.GetMouseButtonUp(0)) {
            shoot = true;
        }

        if (Input.GetMouseButtonUp(0))
        {
            done = true;
        }

        // Once UseShield sets ready2UseShield, any press counts as using the shield, even if no
        // arrow is blocked.
        if (ready2UseShield && Input.GetMouseButtonDown(0))
        {
            ShieldUsed();
        }

        // The new arrow is not thrown, so this spawns only one arrow per throw.
        if (activeArrow.GetComponent<TutorialArrow>().isThrown) {
            InstantiatePlayerArrow();
        }

        Touch[] myTouches = Input.touches;
        for (int i = 0; i < Input.touchCount; i++) {
            Vector2 touchWorldPos = Camera.main.ScreenToWorldPoint(myTouches[i].position);
            if (myTouches[i].phase == TouchPhase.Began) {
                // Example: a touch at (8, 4) is in the top-right corner and ignored, while (8, 2)
                // starts the shield; an active shield or the ready popup also blocks it.
                if (touchWorldPos.x > 0f && !shield.activeSelf) { // Touched right side
                    bool touchedTopRightCorner = (touchWorldPos.x > 7f && touchWorldPos.y > 3f);
                    if (!touchedTopRightCorner && !popupReady.activeSelf)
                    {
                        shieldImage.sprite = shieldImagePressedSprite;
                        StartCoroutine(_ShieldActive());
                    }
                }
            } else if (myTouches[i].phase == TouchPhase.Ended) {
                // Any touch ending on the right restores the normal shield button sprite.
                if (touchWorldPos.x > 0f) { // Touched right side
                    shieldImage.sprite = shieldImageNormalSprite;
                }
            }
        }
    }

    /// <summary>
    /// C# forbids a yield inside a try that has a catch, so setup and teardown get separate try
    /// blocks; a failed setup is logged and the teardown still runs.
    /// </summary>
    private IEnumerator _ShieldActive() 
    {
        float protectionTime = 1.2f;
        try {
            SoundController.instance.PlayShieldActiveSound(0f);

            BowPullShieldActive();

            shield.SetActive(true);
            shieldCollider.enabled = true;

            shieldTimer.SetActive(true);
            // The on-screen timer counts down the same 1.2 seconds the coroutine waits.
            shieldTimer.GetComponent<ShieldTimer>().TimeLeft = protectionTime;
        } catch (System.Exception ex) {
            Debug.Log(ex.Message + ex.StackTrace);
        }

        yield return new WaitForSeconds(protectionTime);

        try {
            // Destroy waits until the end of the frame, so child indices stay valid in the loop;
            // DetachChildren then empties the shield at once.
            int numItems = shield.transform.childCount;
            for (int i = 0; i < numItems; i++) {
                Destroy(shield.transform.GetChild(i).gameObject);
            }
            shield.transform.DetachChildren();
            shieldCollider.enabled = false;
            shield.SetActive(false);
            shieldTimer.SetActive(false);
            shieldWaitWarning.SetActive(false);
        } catch (System.Exception ex) {
            Debug.Log(ex.Message + ex.StackTrace);
        }
    }

    /// <summary>
    /// Needs a child named Arrow on playerBow and an existing activeArrow.
    /// </summary>
    public void ChangeBowRotation(Quaternion q)
    {
        // Only z and w are kept, turning the bow about the z axis alone.
        playerBow.transform.rotation = new Quaternion(0f, 0f, q.z, q.w);

        // Set the rotation of the shooter's head proportional to the bow's rotation.
        playerHead.transform.rotation = new Quaternion(0, 0, (q.z / 2), q.w);

        // Set the position of the activeArrow equal to the positionof the bow arrow.
        activeArrow.transform.position = playerBow.transform.Find("Arrow").position;
    }

    /// <summary>
    /// Each new arrow starts unrotated at arrowStartPos while the bow plays its loading animation.
    /// </summary>
    void InstantiatePlayerArrow()
    {
        StartCoroutine(_SadakAnimation());
        activeArrow = Instantiate(arrowPrefab, arrowStartPos, Quaternion.identity);
    }

    /**
     * Set the bow back to "full", because the arrow was loaded again.
     */
    public void BowEmpty() {
        Destroy(playerBow);
        // The old bow is removed at the end of the frame while playerBow points at the new one at
        // once; the new bow uses the prefab's own position and rotation, and the head is reset to
        // match.
        playerBow = Instantiate(playerBowPrefabs[0]);
        playerHead.transform.rotation = Quaternion.identity;
    }
    
    /**
     * Swap to the level 1 bow.
     */
    public void BowPull1() {
        Destroy(playerBow);
        playerBow = Instantiate(playerBowPrefabs[0]);
        playerHead.transform.rotation = Quaternion.identity;
    }

    /**
     * Swap to the level 2 bow.
     */
    public void BowPull2() {
        Destroy(playerBow);
        playerBow = Instantiate(playerBowPrefabs[1]);
        playerHead.transform.rotation = Quaternion.identity;
    }

    /**
     * Swap to the level 3 bow.
     */
    public void BowPull3() {
        Destroy(playerBow);
        playerBow = Instantiate(playerBowPrefabs[2]);
        playerHead.transform.rotation = Quaternion.identity;
    }

    /**
     * Swap to the level 4 bow.
     */
    public void BowPull4() {
        Destroy(playerBow);
        playerBow = Instantiate(playerBowPrefabs[3]);
        playerHead.transform.rotation = Quaternion.identity;
    }

    /**
     * Swap to the bow used for the shield.
     */
    public void BowPullShieldActive() {
        Destroy(playerBow);
        playerBow = Instantiate(playerBowPrefabs[4]);
        playerHead.transform.rotation = Quaternion.identity;
    }

    /// <summary>
    /// Hides the right arm and arrow while a playerArrowStart instance plays. The restore looks up
    /// playerBow again after the wait, so if the bow was swapped meanwhile, the new bow's parts are
    /// the ones shown.
    /// </summary>
    private IEnumerator _SadakAnimation()
    {
        startArrow = Instantiate(playerArrowStart);
        playerBow.transform.Find("upperArmRight").gameObject.SetActive(false);
        playerBow.transform.Find("lowerArmRight").gameObject.SetActive(false);
        playerBow.transform.Find("handRight").gameObject.SetActive(false);
        playerBow.transform.Find("Arrow").gameObject.SetActive(false);
        yield return new WaitForSeconds(arrowStartAnimTime);
        Destroy(startArrow);
        playerBow.transform.Find("upperArmRight").gameObject.SetActive(true);
        playerBow.transform.Find("lowerArmRight").gameObject.SetActive(true);
        playerBow.transform.Find("handRight").gameObject.SetActive(true);
        playerBow.transform.Find("Arrow").gameObject.SetActive(true);
    }

    private IEnumerator InstantiateEnemy()
    {
        yield return new WaitForSeconds(2f);
        // Spawns the tutorial enemy two seconds after being started.
        Instantiate(enemyPrefab, enemySpawnPoint.position, Quaternion.identity);
    }

    /// <summary>
    /// Called from outside; marks the bow as stretched only after a left-side press and once
    /// readyToStrech is set.
    /// </summary>
    public void Stretched()
    {
        if (touched && readyToStrech)
        {
            streched = true;
        }
    }

    private IEnumerator Tutorial1()
    {
        hand.SetActive(false);
        // Two flashes of 0.5 s on and 1 s off, about 3 s in all.
        for (int i = 0; i < 2; i++) {
            // Show left side of the screen.
            leftHalf.SetActive(true);
            yield return new WaitForSeconds(0.5f);
            leftHalf.SetActive(false);
            yield return new WaitForSeconds(1f);
        }

        popupLeft.SetActive(false);
        overlayUI.SetActive(false);

        popupShooting.SetActive(true);
        hand.SetActive(true);

        Vector3 startPos = hand.transform.position;
        // Each pass lasts 2.6 s and done is tested only between passes, so the hand finishes its
        // current pass first.
        while (!done) {
            hand.transform.position = startPos;
            LeanTween.move(hand.GetComponent<RectTransform>(), new Vector3(-750f, -300f, 0f), 0.7f);
            yield return new WaitForSeconds(0.8f);
            LeanTween.move(hand.GetComponent<RectTransform>(), new Vector3(-750f, -200f, 0f), 0.7f);
            yield return new WaitForSeconds(0.8f);
            LeanTween.move(hand.GetComponent<RectTransform>(), new Vector3(-750f, -400f, 0f), 0.9f);
            yield return new WaitForSeconds(1f);
        }

        popupShooting.SetActive(false);
        StartCoroutine(UseShield());
    }

    private IEnumerator UseShield()
    {
        // Started before the flashes, so the enemy appears two seconds into the three-second flash
        // sequence.
        StartCoroutine(InstantiateEnemy());

        popupRight.SetActive(true);
        overlayUI.SetActive(true);
        hand.SetActive(false);
        for (int i = 0; i < 2; i++) {
            // Show right side of the screen.
            rightHalf.SetActive(true);
            yield return new WaitForSeconds(0.5f);
            rightHalf.SetActive(false);
            yield return new WaitForSeconds(1f);
        }

        popupRight.SetActive(false);
        overlayUI.SetActive(false);

        ready2UseShield = true;
        popupBlocking.SetActive(true);
        hand.SetActive(true);
        // A zero duration moves the hand to the shield button immediately.
        LeanTween.move(hand.GetComponent<RectTransform>(), new Vector3(400f, -200f, 0f), 0f);
        // One pulse grows the hand to full size over 0.2 s, holds, then shrinks it to 0.8 over 0.5
        // s, 1.5 s per cycle.
        while(!shieldUsed)
        {
            LeanTween.scale(hand.GetComponent<RectTransform>(), Vector2.one, 0.2f);
            yield return new WaitForSeconds(1f);
            LeanTween.scale(hand.GetComponent<RectTransform>(), new Vector2(0.8f, 0.8f), 0.5f);
            yield return new WaitForSeconds(0.5f);
        }

        hand.SetActive(false);
    }

    /// <summary>
    /// May run several times, from an arrow hitting the shield or from any press; each call sets
    /// the same state. The ready popup it shows also blocks further shield touches in Update.
    /// </summary>
    public void ShieldUsed()
    {
        shieldUsed = true;
        popupBlocking.SetActive(false);
        popupReady.SetActive(true);
    }
}
