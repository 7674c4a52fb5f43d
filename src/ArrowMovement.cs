/*
 * Drives a single arrow from aiming through flight to impact. While the arrow rests on the bow,
 * Update reads multi-touch or mouse input in the left half of the screen. It turns the drag from
 * the press point to the current point into an aim direction and a pull strength, rotates the
 * arrow and the bow, and draws a dotted preview arc built from many LineRenderer segments.
 * Releasing after the start delay calls ThrowArrow, which fires the rigidbody with an impulse and
 * marks the arrow as thrown; from then on Update turns it to follow its velocity. OnTriggerEnter2D
 * decides what each hit does, and Strong arrows pass through most targets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class ArrowMovement : MonoBehaviour
{
    [SerializeField]
    private GameObject bloodParticleSystem;
    [SerializeField]
    private Transform tipOfArrow;
    [SerializeField]
    private GameObject trajectoryPrefab;
    [SerializeField]
    private GameObject trajectoryPoint;
    [SerializeField]
    private Material currentLineMaterial;

    public Transform TipOfArrow
    {
        get { return this.tipOfArrow; }
    }

    /// <summary>
    /// Aim direction: while aiming, the normalized vector from the current drag point back to the
    /// press point; once thrown, the rigidbody velocity. Zero means there is no aim yet, and the
    /// rotation code skips it.
    /// </summary>
    private Vector3 lookDir = Vector3.zero;
    private Vector3 touchStartPos;
    private Vector3 touchEndPos;
	private Rigidbody2D rigidBody;
    private Collider2D colli;
    public bool isThrown;

    /// <summary>
    /// Pull strength thresholds in impulse units: above 30 is bow stage 4 and is clamped to 30,
    /// above 20 is stage 3, above 10 is stage 2, and anything up to 10 is stage 1 and is raised to
    /// 10.
    /// </summary>
    private float maxSpeed = 30f;
    private float bow3Speed = 20f;
    private float minSpeed = 10f;

    private List<LineRenderer> lrList;
    /// <summary>
    /// Time of Start. Together with throwInterval it keeps the arrow from being aimed or released
    /// until the start animation time has passed.
    /// </summary>
    private float startTime;

    private float throwInterval;

    /// <summary>
    /// Last bow pull stage shown, 0 before any drag. The pull animation and sound play only when
    /// the stage changes, not on every frame of a held drag.
    /// </summary>
    private int bowState;

    /// <summary>
    /// Clamped pull strength from the drag, used for the preview arc. It stays 0 until the start
    /// delay has passed, which keeps the aiming rotation and the preview off until then.
    /// </summary>
    private float trajectorySpeed;

    /// <summary>
    /// Force touch mode, read from the saved FTOn setting. When it is set and the device reports
    /// pressure, ThrowArrow takes its speed from touchPressure instead of the drag length.
    /// </summary>
    private bool isFTOn;
    private float touchPressure;

    /// <summary>
    /// Each time the arrow is enabled it becomes fully transparent at once and is held still as a
    /// kinematic body, so it sits invisible on the bow until ThrowArrow reveals and launches it.
    /// </summary>
    void OnEnable()
    {
        LeanTween.alpha(gameObject, 0f, 0f);
        rigidBody = GetComponent<Rigidbody2D>();
        rigidBody.isKinematic = true;
        rigidBody.velocity = Vector2.zero;

        colli = GetComponent<Collider2D>();
    }

	void Start ()
    {
        lrList = new List<LineRenderer>();

        // The delay before this arrow can be aimed or released comes from the GameManager's arrow
        // start animation time.
        throwInterval = SingletonBehaviour<GameManager>.instance.ArrowStartAnimTime;

        this.startTime = Time.time;

        bowState = 0;

        GenerateUniqueName();

        isFTOn = EncryptedPlayerPrefs.GetInt("FTOn", 0) == 1 ? true : false;
	}

	/// <summary>
	/// Handles input only while the arrow is unthrown; the touch and mouse branches share the same
	/// screen rules and pull stages. Afterwards, a thrown arrow turns along its velocity, and an
	/// unthrown one turns toward the aim and redraws the preview.
	/// </summary>
	void Update()
    {
        // While the game is over, paused or frozen, input is ignored and only a flying arrow keeps
        // facing along its velocity.
        if (SingletonBehaviour<GameManager>.instance.IsGameOver || SingletonBehaviour<GameManager>.instance.IsGamePaused || Time.timeScale == 0f)
        {
            if (!rigidBody.isKinematic && isThrown)
            {
                Quaternion t = Quaternion.LookRotation(rigidBody.velocity, transform.TransformDirection(Vector3.up));
                transform.rotation = new Quaternion(0, 0, t.z, t.w);
            }

            return;
        }

        // An arrow that falls below y = -6 is removed. Destroy takes effect after this frame, so
        // the rest of Update still runs once.
        if (transform.position.y < -6)
        {
            Destroy(this.gameObject);
        }

        if (!isThrown)
        {
            // With two or more fingers down, each touch is checked on its own. Otherwise the mouse
            // branch handles input, including a single touch when Unity maps it to the mouse.
            if (Input.touchCount > 1)
            {
                Touch[] touches = Input.touches;

                for (int i = 0; i < Input.touchCount; i++)
                {
                    Vector3 pos = Camera.main.ScreenToWorldPoint(touches[i].position);

                    // Only presses in the left half of the screen count, except the top-left
                    // corner where x < -3.5 and y > 3.
                    if (touches[i].phase == TouchPhase.Began && pos.x < 0)
                    {
                        if (!(pos.x < -3.5f && pos.y > 3f))
                            touchStartPos = new Vector3(pos.x, pos.y, 0);
                    }
                    else if (touches[i].phase == TouchPhase.Ended && pos.x < 0)
                    {
                        if (!(pos.x < -3.5f && pos.y > 3f))
                        {
                            if (!EventSystem.current.IsPointerOverGameObject(touches[i].fingerId))
                            {
                                // A release fires only once the start delay has passed and no
                                // non-permeable shield is up; otherwise, unless the game is over,
                                // the bow is shown empty. After a throw the loop stops, so no
                                // other touch acts on this arrow in the same frame.
                                if ((Time.time - this.startTime > throwInterval) && (!SingletonBehaviour<GameManager>.instance.IsNonPermeableShieldActive))
                                {
                                    touchEndPos = new Vector3(pos.x, pos.y, 0);
                                    ThrowArrow();
                                    break;
                                }
                                else if (!SingletonBehaviour<GameManager>.instance.IsGameOver)
                                {
                                    SingletonBehaviour<GameManager>.instance.BowEmpty();
                                }
                            }
                        }
                    }
                    else if (touches[i].phase == TouchPhase.Moved)
                    {
                        if (pos.x < 0)
                        {
                            if (!(pos.x < -3.5f && pos.y > 3f))
                            {
                                touchEndPos = new Vector3(pos.x, pos.y, 0);
                                touchPressure = touches[i].pressure;

                                // The aim points from the drag point back toward the press point,
                                // as when drawing a bowstring, and is kept only if it points right
                                // (positive x). Example: a press at (-2, 0) dragged to (-3, -1)
                                // gives an aim of (0.71, 0.71), up and to the right.
                                Vector3 aim = (touchStartPos - touchEndPos).normalized;
                                if (aim.x > 0)
                                    lookDir = aim;

                                if ((Time.time - this.startTime > throwInterval))
                                {
                                    // Pull strength is the drag length times 20. Example: a 1.2
                                    // unit drag gives 24, which is above 20 and at most 30, so it
                                    // is stage 3 with no clamp.
                                    trajectorySpeed = Vector3.Distance(this.touchStartPos, this.touchEndPos) * 20;

                                    if (trajectorySpeed > maxSpeed)
                                    {
                                        if (!SingletonBehaviour<GameManager>.instance.IsGameOver && this.bowState != 4)
                                        {
                                            SingletonBehaviour<GameManager>.instance.BowPull4();
                                            SingletonBehaviour<SoundController>.instance.PlayYayGerme4Sound();
                                            this.bowState = 4;
                                        }

                                        trajectorySpeed = maxSpeed;
                                    }
                                    else if (trajectorySpeed > bow3Speed)
                                    {
                                        if (!SingletonBehaviour<GameManager>.instance.IsGameOver && this.bowState != 3)
                                        {
                                            SingletonBehaviour<GameManager>.instance.BowPull3();
                                            SingletonBehaviour<SoundController>.instance.PlayYayGerme3Sound();
                                            this.bowState = 3;
                                        }
                                    }
                                    else if (trajectorySpeed > minSpeed)
                                    {
                                        if (!SingletonBehaviour<GameManager>.instance.IsGameOver && this.bowState != 2)
                                        {
                                            SingletonBehaviour<GameManager>.instance.BowPull2();
                                            SingletonBehaviour<SoundController>.instance.PlayYayGerme2Sound();
                                            this.bowState = 2;
                                        }
                                    }
                                    else
                                    {
                                        if (!SingletonBehaviour<GameManager>.instance.IsGameOver && this.bowState != 1)
                                        {
                                            SingletonBehaviour<GameManager>.instance.BowPull1();
                                            SingletonBehaviour<SoundController>.instance.PlayYayGerme1Sound();
                                            this.bowState = 1;
                                        }

                                        trajectorySpeed = minSpeed;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                Vector3 pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);

                if (Input.GetMouseButtonDown(0) && pos.x < 0)
                {
                    if (!(pos.x < -3.5f && pos.y > 3f))
                        touchStartPos = new Vector3(pos.x, pos.y, 0);
                }
                else if (Input.GetMouseButtonUp(0) && pos.x < 0)
                {
                    if (!(pos.x < -3.5f && pos.y > 3f))
                    {
                        if (!EventSystem.current.IsPointerOverGameObject())
                        {
                            if ((Time.time - this.startTime > throwInterval) && (!SingletonBehaviour<GameManager>.instance.IsNonPermeableShieldActive))
                            {
                                touchEndPos = new Vector3(pos.x, pos.y, 0);
                                ThrowArrow();
                            }
                            else if (!SingletonBehaviour<GameManager>.instance.IsGameOver)
                            {
                                SingletonBehaviour<GameManager>.instance.BowEmpty();
                            }
                        }
                    }
                }
                else if (Input.GetMouseButton(0))
                {
                    if (pos.x < 0)
                    {
                        if (!(pos.x < -3.5f && pos.y > 3f))
                        {
                            touchEndPos = new Vector3(pos.x, pos.y, 0);
                            if (Input.touchCount > 0)
                                touchPressure = Input.GetTouch(0).pressure;

                            Vector3 aim = (touchStartPos - touchEndPos).normalized;
                            if (aim.x > 0)
                                lookDir = aim;

                            if ((Time.time - this.startTime > throwInterval) )
                            {
                                trajectorySpeed = Vector3.Distance(this.touchStartPos, this.touchEndPos) * 20;

                                // The Chukonu always reads as a full pull: maxSpeed + 1 lands in
                                // stage 4 and is clamped back to 30. This override exists only in
                                // the mouse branch.
                                if (SingletonBehaviour<InventoryController>.instance.CurrentBow == BowType.Chukonu)
                                    trajectorySpeed = maxSpeed + 1f;

                                if (trajectorySpeed > maxSpeed)
                                {
                                    if (!SingletonBehaviour<GameManager>.instance.IsGameOver && this.bowState != 4)
                                    {
                                        SingletonBehaviour<GameManager>.instance.BowPull4();
                                        SingletonBehaviour<SoundController>.instance.PlayYayGerme4Sound();
                                        this.bowState = 4;
                                    }

                                    trajectorySpeed = maxSpeed;
                                }
                                else if (trajectorySpeed > bow3Speed)
                                {
                                    if (!SingletonBehaviour<GameManager>.instance.IsGameOver && this.bowState != 3)
                                    {
                                        SingletonBehaviour<GameManager>.instance.BowPull3();
                                        SingletonBehaviour<SoundController>.instance.PlayYayGerme3Sound();
                                        this.bowState = 3;
                                    }
                                }
                                else if (trajectorySpeed > minSpeed)
                                {
                                    if (!SingletonBehaviour<GameManager>.instance.IsGameOver && this.bowState != 2)
                                    {
                                        SingletonBehaviour<GameManager>.instance.BowPull2();
                                        SingletonBehaviour<SoundController>.instance.PlayYayGerme2Sound();
                                        this.bowState = 2;
                                    }
                                }
                                else
                                {
                                    if (!SingletonBehaviour<GameManager>.instance.IsGameOver && this.bowState != 1)
                                    {
                                        SingletonBehaviour<GameManager>.instance.BowPull1();
                                        SingletonBehaviour<SoundController>.instance.PlayYayGerme1Sound();
                                        this.bowState = 1;
                                    }

                                    trajectorySpeed = minSpeed;
                                }
                            }
                        }
                    }
                }
            }
        }
        else
        {
            // Once thrown, the aim follows the rigidbody velocity so the arrow points where it
            // flies.
            lookDir = rigidBody.velocity;
        }

        if (isThrown)
        {
            if (!rigidBody.isKinematic && lookDir != Vector3.zero)
            {
                // LookRotation turns the direction into a 3D rotation. Keeping only its z and w
                // parts leaves a turn about the screen's z axis.
                Quaternion t = Quaternion.LookRotation(lookDir, transform.TransformDirection(Vector3.up));
                transform.rotation = new Quaternion(0, 0, t.z, t.w);
            }
        }
        else if (lookDir != Vector3.zero && trajectorySpeed != 0)
        {
            Quaternion t = Quaternion.LookRotation(lookDir, transform.TransformDirection(Vector3.up));
            Quaternion newRot = new Quaternion(0, 0, t.z, t.w);

            // The aim is used only while it stays within 85 degrees of pointing right, that is z
            // in [0, 85) or (275, 360]. Outside that range the arrow, the bow and the preview keep
            // their last state.
            if ((newRot.eulerAngles.z >= 0 && newRot.eulerAngles.z < 85) || (newRot.eulerAngles.z > 275 && newRot.eulerAngles.z <= 360))
            {
                transform.rotation = newRot;
                SingletonBehaviour<GameManager>.instance.ChangeBowRotation(newRot);

                // The preview launch velocity is lookDir * trajectorySpeed / 50 / 0.0347. Example:
                // a full pull of 30 gives 30 / 50 / 0.0347 ≈ 17.3 units per second along lookDir.
                // The preview's reach is a multiple of 2.3 units chosen below.
                float plotSpeedDivisor = 0.0347f;
                float pathLengthStep = 2.3f;

                // The preview is drawn only when no shield is up or the shield is permeable;
                // otherwise the shield wait warning shows. The first matching case sets the reach:
                // Bow3 ×1, Bow4 ×2, Bow5, SorcererBow or ElvisBow ×3, HawkEye ×4, then Janissary,
                // Bogatyr or Templar ×2.5. When none match, no preview is drawn and the old lines
                // stay.
                if (!SingletonBehaviour<GameManager>.instance.Shield.activeSelf || (SingletonBehaviour<InventoryController>.instance.CurrentShield == ShieldType.Permeable))
                {
                    if (SingletonBehaviour<InventoryController>.instance.CurrentBow == BowType.Bow3)
                        this.PlotTrajectory(transform.position, lookDir * trajectorySpeed / 50 / plotSpeedDivisor, 0.05f, pathLengthStep);
                    else if (SingletonBehaviour<InventoryController>.instance.CurrentBow == BowType.Bow4)
                        this.PlotTrajectory(transform.position, lookDir * trajectorySpeed / 50 / plotSpeedDivisor, 0.05f, (2 * pathLengthStep));
                    else if (SingletonBehaviour<InventoryController>.instance.CurrentBow == BowType.Bow5 || SingletonBehaviour<InventoryController>.instance.CurrentBow == BowType.SorcererBow || SingletonBehaviour<InventoryController>.instance.CurrentBow == BowType.ElvisBow)
                        this.PlotTrajectory(transform.position, lookDir * trajectorySpeed / 50 / plotSpeedDivisor, 0.05f, (3 * pathLengthStep));
                    else if (SingletonBehaviour<InventoryController>.instance.CurrentItems.Contains(ItemType.HawkEye))
                        PlotTrajectory(transform.position, lookDir * trajectorySpeed / 50 / plotSpeedDivisor, 0.05f, (4 * pathLengthStep));
                    else if (SingletonBehaviour<InventoryController>.instance.CurrentCharacter == CharacterType.Janissary || SingletonBehaviour<InventoryController>.instance.CurrentCharacter == CharacterType.Bogatyr || SingletonBehaviour<InventoryController>.instance.CurrentCharacter == CharacterType.Templar)
                        this.PlotTrajectory(transform.position, lookDir * trajectorySpeed / 50 / plotSpeedDivisor, 0.05f, (2.5f * pathLengthStep));
                }
                else
                {
                    SingletonBehaviour<GameManager>.instance.ShieldWaitWarning.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Decides what a hit does. Hits on enemy bows and platforms are ignored. Strong arrows pass
    /// through most things, while other arrows are used up or stick.
    /// </summary>
    void OnTriggerEnter2D(Collider2D coll)
    {

        if (coll.tag != "EnemyBow" && coll.tag != "Platform")
        {
            // A non-Strong arrow that hits a helmet knocks it off, unless the enemy two levels up
            // is a Bogatyr. The arrow is destroyed, the helmet is detached, its collider is turned
            // off, and it becomes a dynamic body pushed to the right.
            if (coll.tag == "Helmet" && SingletonBehaviour<InventoryController>.instance.CurrentArrow != ArrowType.Strong && coll.transform.parent.parent.GetComponent<EnemyBehaviour>().Type != EnemyType.Bogatyr)
            {
                SingletonBehaviour<SoundController>.instance.PlayHelmetDownSound();
                Destroy(this.gameObject);

                // Detaching the helmet here also stops the Enemy-parent check below from matching
                // it, so a knocked-off helmet draws no blood.
                coll.transform.SetParent(null);
                Rigidbody2D rb = coll.GetComponent<Rigidbody2D>();
                coll.GetComponent<PolygonCollider2D>().enabled = false;
                rb.isKinematic = false;
                rb.AddForce(new Vector2(100f, 0));
            }

            if (coll.transform.parent != null && coll.transform.parent.tag == "Enemy")
            {
                // A non-Strong arrow sticks in the enemy: it stops, becomes kinematic, is parented
                // to the part it hit so it moves with it, and its collider is turned off so it
                // hits nothing else. A Strong arrow sticks only in a dragon on a campaign dragon
                // level and otherwise flies on.
                if ((SingletonBehaviour<InventoryController>.instance.CurrentArrow != ArrowType.Strong) || (SingletonBehaviour<InventoryController>.instance.CampaignMode && (SingletonBehaviour<InventoryController>.instance.DragonLevels.Contains(SingletonBehaviour<InventoryController>.instance.CampaignLevel)) && coll.transform.parent.GetComponent<DragonBehaviour>()))
                {
                    rigidBody.isKinematic = true;
                    rigidBody.velocity = Vector2.zero;

                    this.transform.SetParent(coll.transform);
                    colli.enabled = false;
                }
                else
                {
                    SingletonBehaviour<SoundController>.instance.PlayArrowPenetrateSound();
                }

                // Blood spawns at the arrow tip and is parented to the hit part so it follows the
                // enemy.
                GameObject blood = Instantiate(bloodParticleSystem, tipOfArrow.position, Quaternion.Euler(0, 270, 0));
                SingletonBehaviour<SoundController>.instance.PlayBloodSquirtSound();
                blood.transform.SetParent(coll.transform);
            }
            else if (coll.tag == "HealthPotion")
            {
                Destroy(coll.gameObject);
                SingletonBehaviour<SoundController>.instance.PlayPotionShatterSound();
                SingletonBehaviour<GameManager>.instance.PlayerHealthPotion();

                // Pickups are shot open, and the arrow is spent unless it is Strong.
                if (SingletonBehaviour<InventoryController>.instance.CurrentArrow != ArrowType.Strong)
                    Destroy(this.gameObject);
            }
            else if (coll.tag == "CoinCase" || coll.tag == "CoinCaseBlue" || coll.tag == "CoinCaseRed")
            {
                SingletonBehaviour<GameManager>.instance.PlayerCoinCase(coll.gameObject);

                if (SingletonBehaviour<InventoryController>.instance.CurrentArrow != ArrowType.Strong)
                    Destroy(this.gameObject);
            }
            else if (coll.tag == "HelmetPrefab")
            {
                // Removes the helmet prefab's first child and leaves the arrow flying.
                Destroy(coll.transform.GetChild(0).gameObject);
                SingletonBehaviour<GameManager>.instance.PlayerShotHelmet(coll.gameObject);
            }
        }
    }

    /// <summary>
    /// Launches the arrow along its facing (transform.right), which Update has already turned
    /// toward the aim. The preview lines are cleared and the rigidbody is made dynamic before the
    /// impulse, so the force applies. The bow is then shown empty.
    /// </summary>
    private void ThrowArrow()
    {
        Vector3 dir = transform.right;
        // The release speed is clamped to [10, 30]. With force touch on and supported, the speed
        // is the pressure of the aiming touch, as last read while it was held, times 10 instead,
        // before the same clamp.
        float speed = Vector3.Distance(this.touchStartPos, this.touchEndPos) * 20;

        if (Input.touchPressureSupported && isFTOn)
            speed = this.touchPressure * 10;

        if (speed > maxSpeed)
            speed = maxSpeed;
        else if (speed < minSpeed)
            speed = minSpeed;

        rigidBody.isKinematic = false;
        RemoveTrajectoryLines();

        if (SingletonBehaviour<InventoryController>.instance.CurrentBow == BowType.Chukonu)
        {
            // The Chukonu clones this arrow twice. The clones fire after 0.2 s and 0.4 s along
            // their own facing, one 3-6 faster and one 3-6 slower than this arrow, which fires at
            // once at maxSpeed.
            for (int i = 0; i < 2; i++)
            {
                GameObject clone = Instantiate(gameObject);
                float angle = UnityEngine.Random.Range(-6f, -3f);

                if (i == 0)
                    angle = UnityEngine.Random.Range(6f, 3f);

                clone.GetComponent<ArrowMovement>().ThrowArrowChukonu(maxSpeed + angle, 0.2f * (i + 1));
            }

            // ForceMode2D.Impulse applies the whole push in one step, so the arrow leaves at full
            // speed instead of accelerating.
            rigidBody.AddForce(dir * maxSpeed, ForceMode2D.Impulse);
        }
        else
        {
            rigidBody.AddForce(dir * speed, ForceMode2D.Impulse);
        }

        // The throw sound follows the arrow type: Standard and Flamed each have their own, and any
        // other type uses the strong sound.
        if (SingletonBehaviour<InventoryController>.instance.CurrentArrow == ArrowType.Standard)
            SingletonBehaviour<SoundController>.instance.PlayArrowThrowSound();
        else if (SingletonBehaviour<InventoryController>.instance.CurrentArrow == ArrowType.Flamed)
            SingletonBehaviour<SoundController>.instance.PlayArrowThrowFlamedSound();
        else
            SingletonBehaviour<SoundController>.instance.PlayArrowThrowStrongSound();

        this.isThrown = true;

        // The arrow, hidden since OnEnable, becomes fully visible at once on release.
        LeanTween.alpha(gameObject, 1f, 0f);

        SingletonBehaviour<GameManager>.instance.BowEmpty();
    }

    /// <summary>
    /// Fires a clone made by ThrowArrow after waitTime seconds at the given speed; the coroutine is
    /// what staggers the shots.
    /// </summary>
    public void ThrowArrowChukonu(float speed, float waitTime)
    {
        StartCoroutine(_ThrowArrowChu(speed, waitTime));
    }

    /// <summary>
    /// Repeats ThrowArrow's release without the sound, the preview cleanup or the clamp. The facing
    /// is read after the wait, so it matches the clone's rotation at that moment.
    /// </summary>
    IEnumerator _ThrowArrowChu(float speed, float waitTime)
    {
        yield return new WaitForSeconds(waitTime);

        Vector3 dir = this.transform.right;

        rigidBody.isKinematic = false;
        rigidBody.AddForce(dir * speed, ForceMode2D.Impulse);
        this.isThrown = true;

        LeanTween.alpha(this.gameObject, 1f, 0f);
    }

    void GenerateUniqueName()
    {
        // Gives each arrow a random name of the form Arrow_<number>AA<number>. Names can repeat,
        // but rarely.
        gameObject.name = "Arrow_" + UnityEngine.Random.Range(1.1f, 100.1f) + "AA" + UnityEngine.Random.value;
    }

    /// <summary>
    /// Position after time t under constant gravity: start + v·t + ½·g·t², using the 3D
    /// Physics.gravity. Example: v = (10, 10, 0), g = (0, -9.81, 0) and t = 0.5 give start + (5,
    /// 3.77, 0).
    /// </summary>
    public Vector3 PlotTrajectoryAtTime(Vector3 start, Vector3 startVelocity, float time)
    {
        return start + startVelocity * time + Physics.gravity * time * time * 0.5f;
    }

    /// <summary>
    /// Replaces the preview with a chain of segments, one LineRenderer each, sampling the curve
    /// every timestep seconds from index 1. It stops at the first sample whose straight-line
    /// distance from start exceeds maxDistance, so maxDistance caps the reach of the arc, not its
    /// length along the curve.
    /// </summary>
    public void PlotTrajectory(Vector3 start, Vector3 startVelocity, float timestep, float maxDistance)
    {
        RemoveTrajectoryLines();
        lrList = new List<LineRenderer>();

        Vector3 prev = start;
        Vector3 next;

        int index = 1;

        while (true)
        {
            float time = timestep * index;
            next = PlotTrajectoryAtTime(start, startVelocity, time);

            float length = Vector3.Distance(start, next);

            if (length > maxDistance)
                break;

            LineRenderer r = CreateAndGetLine();
            lrList.Add(r);

            r.SetVertexCount(2);
            r.SetPosition(0, prev);
            r.SetPosition(1, next);

            float lineLength = Vector3.Distance(prev, next);

            // The texture tiles 12 times per unit of segment length, which keeps the dash pattern
            // at the same density on short and long segments.
            r.material.mainTextureScale = new Vector2((lineLength * 12f), 1);

            prev = next;

            index++;
        }
    }

    /// <summary>
    /// Destroys each preview segment that still exists; the truth test skips lines Unity has
    /// already destroyed. The list itself is left as is, and PlotTrajectory replaces it.
    /// </summary>
    void RemoveTrajectoryLines()
    {
        for (int i = 0; i < lrList.Count; i++)
        {
            if (lrList[i])
            {
                // PlotTrajectory's read of material gave the line its own copy, which goes with it.
                Destroy(lrList[i].material);
                Destroy(lrList[i].gameObject);
            }
        }
    }

    /// <summary>
    /// Makes one preview segment on its own new GameObject, 0.08 units wide, with the shared line
    /// material assigned.
    /// </summary>
    LineRenderer CreateAndGetLine()
    {
        GameObject g = new GameObject();
        g.transform.position = transform.position;
        LineRenderer r = g.AddComponent<LineRenderer>();
        r.SetWidth(0.08f, 0.08f);
        r.material = currentLineMaterial;

        return r;
    }

    /// <summary>
    /// Clears the preview when the arrow goes, so its segments do not stay in the scene.
    /// </summary>
    void OnDestroy()
    {
        RemoveTrajectoryLines();
    }
}
