/*
 * Drives one training arrow from aiming to flight. Until it is thrown, Update turns a drag on the
 * left of the screen into an aim direction and a speed. It then rotates the arrow and bow, steps
 * the bow pull animation and sound through four bands, and redraws a dotted path made of short
 * LineRenderer segments. Releasing after the start delay calls ThrowArrow, which clears the path,
 * makes the body dynamic and pushes it forward; a Chukonu bow also spawns two delayed clones. In
 * flight the arrow turns with its velocity, sticks to enemy parts unless it is Strong, and
 * destroys itself below y = -6.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class ArrowMovementTraining : MonoBehaviour
{
    public Transform TipOfArrow { get { return tipOfArrow; } }

    [SerializeField]
    private Transform tipOfArrow;

    [SerializeField]
    LineRenderer lineRenderer = null;
    [SerializeField]
    Material currentLineMaterial = null;
    [SerializeField]
    GameObject trajectoryPrefab = null;

    /// <summary>
    /// Drag start and current point in world space with z forced to 0; the aim vector is start
    /// minus end, so pulling back aims forward.
    /// </summary>
    private Vector3 touchStartPos = Vector3.zero;
    private Vector3 touchEndPos = Vector3.zero;
    /// <summary>
    /// Aim direction while aiming; after the throw Update overwrites it each frame with the body's
    /// velocity so the sprite faces along its flight.
    /// </summary>
    private Vector3 lookDir = Vector3.zero;
    /// <summary>
    /// Speed bands for the drag: above maxSpeed is pull 4 and clamped to 30, above bow3Speed is
    /// pull 3, above minSpeed is pull 2, and anything else is pull 1 and raised to 10.
    /// </summary>
    private float maxSpeed = 30.0f;
    private float bow3Speed = 20.0f;
    private float minSpeed = 10.0f;
    /// <summary>
    /// Set once the arrow is launched; it switches Update from reading input to following velocity,
    /// and clones made by Instantiate before it is set start out false.
    /// </summary>
    public bool isThrown = false;

    private Rigidbody2D rigidBody = null;
    private Collider2D colli = null;

    private List<LineRenderer> lrList;

    /// <summary>
    /// Throws and speed updates are refused until throwInterval, the manager's ArrowStartAnimTime,
    /// has passed since Start.
    /// </summary>
    private float startTime = 0f;
    private float throwInterval = 0f;

    private GameObject flamePS = null;

    //bowStates
    //bow 4
    //bow 3
    //bow 2
    //bow 1
    private int bowState = 0;

    /// <summary>
    /// Stays 0 until the first drag after the start delay, which keeps Update from rotating the
    /// arrow or drawing a path before then.
    /// </summary>
    private float trajectorySpeed = 0f;


    private void OnEnable()
    {
        // Zero duration makes the fade instant, so the arrow stays invisible until a throw sets
        // alpha back to 1.
        LeanTween.alpha(gameObject, 0.0f, 0.0f);
        rigidBody = GetComponent<Rigidbody2D>();
        // Kinematic with no velocity so gravity does not move the arrow while it is aimed; every
        // enable, including a clone's, resets this.
        rigidBody.isKinematic = true;
        rigidBody.velocity = Vector2.zero;         
        colli = GetComponent<Collider2D>();
    }

    // Use this for initialization
    void Start()
    {
        lineRenderer.useWorldSpace = true;
        lineRenderer.SetWidth(0.02f, 0.02f);
        lineRenderer.material = currentLineMaterial;
        lrList = new List<LineRenderer>();
        throwInterval = TrainingManager.instance.ArrowStartAnimTime;
        startTime = Time.time;
        bowState = 0;
    }

    // Update is called once per frame
    void Update()
    {
        // Destroy is deferred, so the rest of this frame's Update still runs.
        if (transform.position.y < -6)
        {
            Destroy(this.gameObject);
        }

        // While paused, input is ignored and a thrown arrow's rotation is not updated.
        if (TrainingManager.instance.IsGamePaused)
        {
            return;
        }

        if (!isThrown)
        {
            // With more than one touch each touch is handled on its own; with zero or one the
            // mouse API is read instead.
            if (Input.touchCount > 1)
            {
                Touch[] _touchList = Input.touches;
                for (int i = 0; i < Input.touchCount; i++)
                {
                    Vector3 _wp = Camera.main.ScreenToWorldPoint(_touchList[i].position);
                    // Only touches on the left half (world x below 0) that are not over a UI
                    // element count.
                    if (_touchList[i].phase == TouchPhase.Began && _wp.x < 0.0f && !EventSystem.current.IsPointerOverGameObject(_touchList[i].fingerId))
                    {
                        touchStartPos = new Vector3(_wp.x, _wp.y, 0.0f);
                    }
                    else if (_touchList[i].phase == TouchPhase.Ended && _wp.x < 0.0f && !EventSystem.current.IsPointerOverGameObject(_touchList[i].fingerId))
                    {
                        // Releasing too early or while the non-permeable shield is up does not
                        // throw; the bow is shown empty instead.
                        if (Time.time - startTime > throwInterval && !TrainingManager.instance.IsNonPermeableShieldActive)
                        {
                            touchEndPos = new Vector3(_wp.x, _wp.y, 0.0f);
                            ThrowArrow();
                            // Stop at the first throw so later touches in the same frame cannot
                            // throw again.
                            break;
                        }
                        else
                        {
                            TrainingManager.instance.BowEmpty();
                        }
                    }
                    else if (_touchList[i].phase == TouchPhase.Moved && _wp.x < 0.0f && !EventSystem.current.IsPointerOverGameObject(_touchList[i].fingerId))
                    {
                        touchEndPos = new Vector3(_wp.x, _wp.y, 0.0f);
                        // Example: start (-3,-1) and current (-4,-1.5) give an aim of about
                        // (0.89,0.45); an aim with x at or below 0 points backwards and is
                        // ignored, keeping the last one.
                        Vector3 _lookDir = (touchStartPos - touchEndPos).normalized;
                        if (_lookDir.x > 0.0f)
                        {
                            lookDir = _lookDir;
                        }
                        if (Time.time - startTime > throwInterval)
                        {
                            // Drag length times 20: a 1.2 unit drag gives 24, which lands in pull
                            // band 3; 0.3 gives 6, raised to 10 in band 1; 2 gives 40, clamped to
                            // 30 in band 4.
                            trajectorySpeed = Vector3.Distance(touchStartPos, touchEndPos) * 20.0f;

                            if (trajectorySpeed > maxSpeed)
                            {
                                // bowState gates these calls so the pull animation and sound fire
                                // once when the band changes, not every frame; starting at 0 makes
                                // the first band always fire.
                                if (bowState != 4)
                                {
                                    TrainingManager.instance.BowPull4();
                                    SoundController.instance.PlayYayGerme4Sound(0.0f);
                                    bowState = 4;
                                }
                                trajectorySpeed = maxSpeed;

                            }
                            else if (trajectorySpeed > bow3Speed)
                            {
                                if (bowState != 3)
                                {
                                    TrainingManager.instance.BowPull3();
                                    SoundController.instance.PlayYayGerme3Sound(0.0f);
                                    bowState = 3;
                                }
                            }
                            else if (trajectorySpeed > minSpeed)
                            {
                                if (bowState != 2)
                                {
                                    TrainingManager.instance.BowPull2();
                                    SoundController.instance.PlayYayGerme2Sound(0.0f);
                                    bowState = 2;
                                }
                            }
                            else
                            {
                                if (bowState != 1)
                                {
                                    TrainingManager.instance.BowPull1();
                                    SoundController.instance.PlayYayGerme1Sound(0.0f);
                                    bowState = 1;
                                }
                                trajectorySpeed = minSpeed;
                            }
                        }
                    }
                }
            }
            else
            {
                // Mouse input counts only in the lower-left quarter (x and y below 0), and the
                // held-button case below does not check for UI.
                Vector3 _wp = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                if (Input.GetMouseButtonDown(0) && _wp.x < 0.0f && _wp.y < 0.0f && !EventSystem.current.IsPointerOverGameObject())
                {
                    touchStartPos = new Vector3(_wp.x, _wp.y, 0.0f);
                }
                else if (Input.GetMouseButtonUp(0) && _wp.x < 0.0f && _wp.y < 0.0f && !EventSystem.current.IsPointerOverGameObject())
                {
                    if (Time.time - startTime > throwInterval && !TrainingManager.instance.IsNonPermeableShieldActive)
                    {
                        touchEndPos = new Vector3(_wp.x, _wp.y, 0.0f);
                        ThrowArrow();
                    }
                    else
                    {
                        TrainingManager.instance.BowEmpty();
                    }
                }
                else if (Input.GetMouseButton(0) && _wp.x < 0.0f && _wp.y < 0.0f)
                {
                    touchEndPos = new Vector3(_wp.x, _wp.y, 0.0f);
                    Vector3 _lookDir = (touchStartPos - touchEndPos).normalized;
                    if (_lookDir.x > 0.0f)
                    {
                        lookDir = _lookDir;
                    }
                    if (Time.time - startTime > throwInterval)
                    {
                        trajectorySpeed = Vector3.Distance(touchStartPos, touchEndPos) * 20.0f;

                        // Chukonu always shows full pull and a full-speed path.
                        if(TrainingManager.instance.CurrentBow == BowType.Chukonu)
                        {
                            trajectorySpeed = maxSpeed + 1.0f;
                        }

                        if (trajectorySpeed > maxSpeed)
                        {
                            if (bowState != 4)
                            {
                                TrainingManager.instance.BowPull4();
                                SoundController.instance.PlayYayGerme4Sound(0.0f);
                                bowState = 4;
                            }
                            trajectorySpeed = maxSpeed;

                        }
                        else if (trajectorySpeed > bow3Speed)
                        {
                            if (bowState != 3)
                            {
                                TrainingManager.instance.BowPull3();
                                SoundController.instance.PlayYayGerme3Sound(0.0f);
                                bowState = 3;
                            }
                        }
                        else if (trajectorySpeed > minSpeed)
                        {
                            if (bowState != 2)
                            {
                                TrainingManager.instance.BowPull2();
                                SoundController.instance.PlayYayGerme2Sound(0.0f);
                                bowState = 2;
                            }
                        }
                        else
                        {
                            if (bowState != 1)
                            {
                                TrainingManager.instance.BowPull1();
                                SoundController.instance.PlayYayGerme1Sound(0.0f);
                                bowState = 1;
                            }
                            trajectorySpeed = minSpeed;
                        }
                    }
                }
            }
        }
        else
        {
            // Rigidbody2D velocity is a Vector2; it becomes a Vector3 with z = 0.
            lookDir = rigidBody.velocity;
        }

        if (isThrown)
        {
            if (!rigidBody.isKinematic && lookDir != Vector3.zero)
            {
                // Only the z and w parts of a look rotation toward the flight direction are kept,
                // so the arrow turns only about the screen's z axis.
                Quaternion _qDir = Quaternion.LookRotation(lookDir, transform.TransformDirection(Vector3.up));
                transform.rotation = new Quaternion(0.0f, 0.0f, _qDir.z, _qDir.w);
            }
        }
        else
        {
            if (lookDir != Vector3.zero && trajectorySpeed != 0)
            {
                Quaternion _qDir = Quaternion.LookRotation(lookDir, transform.TransformDirection(Vector3.up));
                Quaternion _rotation = new Quaternion(0.0f, 0.0f, _qDir.z, _qDir.w);
                // Aim is accepted only while the z angle is under 85 degrees or over 275, that is
                // within 85 degrees of horizontal either way; outside that the arrow, bow and path
                // keep their last state.
                if ((_rotation.eulerAngles.z >= 0 && _rotation.eulerAngles.z < 85) || (_rotation.eulerAngles.z > 275 && _rotation.eulerAngles.z <= 360))
                {
                    transform.rotation = _rotation;
                    TrainingManager.instance.ChangeBowRotation(_rotation);
                    // The path's start velocity is lookDir * trajectorySpeed / 50 / 0.0347: at
                    // full speed 30 this is 0.6 / 0.0347, about 17.3 units per second.
                    float _timestep = 0.0347f;
                    float _maxDistance = 2.3f;
                    // The path is drawn only when no shield is up or the shield is permeable;
                    // otherwise a short warning flashes, started again each frame the aim stays in
                    // range.
                    if (!TrainingManager.instance.Shield.activeSelf || TrainingManager.instance.CurrentShield == ShieldType.Permeable)
                    {
                        // The first matching case sets the path length: Bow3 2.3 units, Bow4 4.6,
                        // Bow5, SorcererBow and ElvisBow 6.9, the HawkEye item 9.2, and the
                        // Janissary, Bogatyr and Templar characters 5.75; with none of these no
                        // new path is plotted.
                        if (TrainingManager.instance.CurrentBow == BowType.Bow3)
                        {
                            PlotTrajectory(transform.position, lookDir * trajectorySpeed / 50f / _timestep, 0.05f, _maxDistance);
                        }
                        else if (TrainingManager.instance.CurrentBow == BowType.Bow4)
                        {
                            PlotTrajectory(transform.position, lookDir * trajectorySpeed / 50f / _timestep, 0.05f, 2 * _maxDistance);
                        }
                        else if (TrainingManager.instance.CurrentBow == BowType.Bow5 || TrainingManager.instance.CurrentBow == BowType.SorcererBow || TrainingManager.instance.CurrentBow == BowType.ElvisBow)
                        {
                            PlotTrajectory(transform.position, lookDir * trajectorySpeed / 50f / _timestep, 0.05f, 3 * _maxDistance);
                        }
                        else if (TrainingManager.instance.CurrentItem == ItemType.HawkEye)
                        {
                            PlotTrajectory(transform.position, lookDir * trajectorySpeed / 50f / _timestep, 0.05f, 4 * _maxDistance);
                        }
                        else if (TrainingManager.instance.CurrentCharacter == CharacterType.Janissary ||
                            TrainingManager.instance.CurrentCharacter == CharacterType.Bogatyr ||
                            TrainingManager.instance.CurrentCharacter == CharacterType.Templar)
                        {
                            PlotTrajectory(transform.position, lookDir * trajectorySpeed / 50f / _timestep, 0.05f, 2.5f * _maxDistance);
                        }
                    }
                    else
                    {
                        StartCoroutine(_ShieldWaitWarning());
                    }                    
                }
            }
        }
    }

    /// <summary>
    /// Shows the shield warning for 0.4 seconds, then hides it.
    /// </summary>
    IEnumerator _ShieldWaitWarning()
    {
        TrainingManager.instance.ShieldWaitWarning.SetActive(true);
        yield return new WaitForSeconds(0.4f);
        TrainingManager.instance.ShieldWaitWarning.SetActive(false);
    }

    void OnTriggerEnter2D(Collider2D coll)
    {
        // Enemy bows and platforms are passed through without effect.
        if (coll.tag == "EnemyBow" || coll.tag == "Platform")
            return;
        if (coll.transform.parent != null && coll.transform.parent.tag == "Enemy")
        {
            // Non-Strong arrows stick: the body stops, the arrow is parented to the hit part so it
            // moves with it, and its collider is disabled so no further triggers fire. Strong
            // arrows keep flying and only play a sound.
            if (TrainingManager.instance.CurrentArrow != ArrowType.Strong)
            {
                rigidBody.isKinematic = true;
                rigidBody.velocity = Vector2.zero;
                transform.SetParent(coll.transform);
                colli.enabled = false;
            }
            else
            {
                SoundController.instance.PlayArrowPenetrateSound(0.0f);
            }            
        }
    }

    void ThrowArrow()
    {
        // The launch direction is the arrow's own facing, set by the last accepted aim rotation,
        // not lookDir.
        Vector3 _dir = transform.right;
        // Same drag length times 20 as the aim, clamped to 10..30: a 0.3 unit drag launches at 10
        // and a 2 unit drag at 30.
        float mag = Vector3.Distance(touchStartPos, touchEndPos) * 20.0f;
        if (mag > maxSpeed)
        {
            mag = maxSpeed;
        }
        else if (mag < minSpeed)
        {
            mag = minSpeed;
        }
        // Made dynamic before the clones below are created; each clone's OnEnable makes its own
        // body kinematic again until its delayed launch.
        rigidBody.isKinematic = false;
        RemoveTrajectoryLines();
        if (TrainingManager.instance.CurrentBow == BowType.Chukonu)
        {
            for (int i = 0; i < 2; i++)
            {
                // Each clone copies the current rotation and is launched at a random offset from
                // maxSpeed, faster for the first and 3 to 6 slower for the second, after 0.2 and
                // 0.4 seconds.
                GameObject _arrow = Instantiate(this.gameObject);
                float _velocityDiff = Random.Range(-6.0f, -3.0f);
                if (i == 0)
                {
                    _velocityDiff = Random.Range(6.0f, 3.0f);
                }
                _arrow.GetComponent<ArrowMovementTraining>().ThrowArrowChukonu(maxSpeed + _velocityDiff, 0.2f * (i + 1));
            }
            // The original always launches at maxSpeed, whatever the drag length.
            rigidBody.AddForce(_dir * maxSpeed, ForceMode2D.Force);
        }
        else
        {
            rigidBody.AddForce(_dir * mag, ForceMode2D.Force);
        }

        // Any arrow type other than Standard and Flamed plays the strong sound.
        if(TrainingManager.instance.CurrentArrow == ArrowType.Standard)
        {
            SoundController.instance.PlayArrowThrowSound(0.0f);
        }
        else if (TrainingManager.instance.CurrentArrow == ArrowType.Flamed)
        {
            SoundController.instance.PlayArrowThrowFlamedSound(0.0f);
        }
        else
        {
            SoundController.instance.PlayArrowThrowStrongSound(0.0f);
        }
        isThrown = true;
        LeanTween.alpha(gameObject, 1.0f, 0.0f);

        TrainingManager.instance.BowEmpty();
    }

    public void ThrowArrowChukonu(float speed, float waitTime)
    {
        StartCoroutine(_ThrowArrowChu(speed, waitTime));
    }

    /// <summary>
    /// Launches a clone after waitTime along its own facing and only then makes it visible.
    /// </summary>
    IEnumerator _ThrowArrowChu(float speed, float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        Vector3 _dir = transform.right;
        rigidBody.isKinematic = false;
        rigidBody.AddForce(_dir * speed, ForceMode2D.Force);
        isThrown = true;
        LeanTween.alpha(gameObject, 1.0f, 0.0f);
    }

    public Vector3 PlotTrajectoryAtTime(Vector3 start, Vector3 startVelocity, float time)
    {
        // Position under constant acceleration, start + v t + g t^2 / 2, using the 3D
        // Physics.gravity.
        return start + (startVelocity * time) + Physics.gravity * time * time * 0.5f;
    }

    public void PlotTrajectory(Vector3 start, Vector3 startVelocity, float timestep, float maxDistance)
    {
        int _index = 1;
        RemoveTrajectoryLines();
        lrList = new List<LineRenderer>();
        Vector3 _startPos = start;
        // Samples every timestep seconds and stops at the first point farther than maxDistance in
        // a straight line from start. Example: 17.3 units per second to the right with 0.05 steps
        // gives points near x 0.86 and 1.73; the next, near 2.59, exceeds 2.3, so two segments are
        // drawn.
        for (int i = 1; ; i++)
        {
            Vector3 _currentPos = PlotTrajectoryAtTime(start, startVelocity, timestep * i);
            if (Vector3.Distance(start, _currentPos) > maxDistance)
                break;
            _index++;
            // Each segment is its own GameObject with a LineRenderer, joined end to start with the
            // previous one.
            LineRenderer _lr = CreateAndGetLine();
            lrList.Add(_lr);
            _lr.SetVertexCount(2);
            _lr.SetPosition(0, _startPos);
            _lr.SetPosition(1, _currentPos);
            // Scaling the texture by 12 repeats per unit of length keeps the dash pattern the same
            // size on segments of any length.
            _lr.material.mainTextureScale = new Vector2(Vector3.Distance(_startPos, _currentPos) * 12.0f, 1.0f);
            _startPos = _currentPos;
        }
    }

    void RemoveTrajectoryLines()
    {
        // Destroys the line objects and the material copies that PlotTrajectory's reads gave
        // them, but does not clear the list; callers replace lrList afterwards.
        for (int i = 0; i < lrList.Count; i++)
        {
            Destroy(lrList[i].material);
            Destroy(lrList[i].gameObject);
        }
    }

    LineRenderer CreateAndGetLine()
    {
        // Line objects are created at the arrow's position but are not parented to it.
        GameObject _lineObject = new GameObject();
        _lineObject.transform.position = this.transform.position;
        LineRenderer _lr = _lineObject.AddComponent<LineRenderer>();
        _lr.SetWidth(0.08f, 0.08f);
        _lr.material = currentLineMaterial;

        return _lr;
    }
}
