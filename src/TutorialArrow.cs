/*
 * Drives a tutorial arrow from the moment it appears invisible and kinematic until it is released
 * and flies under physics. While it is not thrown, Update turns pointer input on the left of the
 * screen into calls to Pointer. Pointer records where the drag began and aims the arrow along the
 * reverse of the drag. Once ArrowStartAnimTime has passed since Start, Pointer also reports the
 * pull stage to TutorialManager and SoundController. On release ThrowArrow makes the body dynamic,
 * pushes it along its facing and shows it; Update then keeps it pointed along its velocity until
 * it sticks in an enemy part or drops below y -6.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The tutorial's player arrow, ArrowMovementTraining against TutorialManager: a drag on the left
/// half sets aim and power and pulls the bow in stages; the release fires the arrow with physics.
/// The tutorial bow is the standard one, so no path is drawn.
/// </summary>
public class TutorialArrow : MonoBehaviour
{
    /// <summary>
    /// Drag start and latest drag point in world space, with z forced to 0; their distance times 20
    /// gives both the pull speed and the launch force.
    /// </summary>
    private Vector3 touchStartPos = Vector3.zero;
    private Vector3 touchEndPos = Vector3.zero;
    private Vector3 lookDir = Vector3.zero;
    /// <summary>
    /// maxSpeed and minSpeed (30 and 10) bound the pull speed and the launch force, and bow3Speed
    /// (20) splits the two middle pull stages.
    /// </summary>
    private float maxSpeed = 30.0f;
    private float bow3Speed = 20.0f;
    private float minSpeed = 10.0f;
    public bool isThrown = false;

    private Rigidbody2D rigidBody = null;
    private Collider2D colli = null;

    /// <summary>
    /// startTime and throwInterval gate the pull: until ArrowStartAnimTime seconds have passed
    /// since Start, a drag only aims and a release only empties the bow.
    /// </summary>
    private float startTime = 0f;
    private float throwInterval = 0f;
    /// <summary>
    /// Last pull stage reported, 0 before any, so the bow and sound change only when the stage
    /// does.
    /// </summary>
    private int bowState = 0;
    /// <summary>
    /// Stays 0 until a drag passes the gate, and while it is 0 Update does not turn the arrow.
    /// </summary>
    private float trajectorySpeed = 0f;

    private void OnEnable()
    {
        // Fades the arrow to fully transparent at once; ThrowArrow makes it opaque again.
        LeanTween.alpha(gameObject, 0.0f, 0.0f);
        rigidBody = GetComponent<Rigidbody2D>();
        // Kinematic, so gravity cannot move the arrow before the throw; Update also stops turning
        // a thrown arrow while its body is kinematic, as it is again after sticking in an enemy.
        rigidBody.isKinematic = true;
        rigidBody.velocity = Vector2.zero;
        colli = GetComponent<Collider2D>();
    }

    void Start()
    {
        throwInterval = TutorialManager.instance.ArrowStartAnimTime;
        startTime = Time.time;
        bowState = 0;
    }

    void Update()
    {
        if (transform.position.y < -6)
        {
            Destroy(this.gameObject);
        }

        // UITutorial pauses with Time.timeScale 0.
        if (Time.timeScale == 0f)
        {
            return;
        }

        if (!isThrown)
        {
            // Two or more touches: each touch on the left half; otherwise the mouse (or the one
            // touch) in the lower-left quarter, as in ArrowMovementTraining.
            if (Input.touchCount > 1)
            {
                foreach (Touch t in Input.touches)
                {
                    Vector3 _wp = Camera.main.ScreenToWorldPoint(t.position);
                    if (!isThrown && _wp.x < 0.0f && !EventSystem.current.IsPointerOverGameObject(t.fingerId))
                    {
                        Pointer(t.phase == TouchPhase.Began, t.phase == TouchPhase.Ended, t.phase == TouchPhase.Moved, _wp);
                    }
                }
            }
            else
            {
                Vector3 _wp = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                if (_wp.x < 0.0f && _wp.y < 0.0f && !EventSystem.current.IsPointerOverGameObject())
                {
                    Pointer(Input.GetMouseButtonDown(0), Input.GetMouseButtonUp(0), Input.GetMouseButton(0), _wp);
                }
            }
        }
        else
        {
            // After the throw the facing follows the velocity, so the arrow tips down as it falls.
            lookDir = rigidBody.velocity;
        }

        if (lookDir == Vector3.zero || (!isThrown && trajectorySpeed == 0) || (isThrown && rigidBody.isKinematic))
        {
            return;
        }
        // The drag direction is the forward axis, and only the z and w parts are kept, so the
        // result is used as a turn about z alone.
        Quaternion _qDir = Quaternion.LookRotation(lookDir, transform.TransformDirection(Vector3.up));
        Quaternion _rotation = new Quaternion(0.0f, 0.0f, _qDir.z, _qDir.w);
        if (isThrown)
        {
            transform.rotation = _rotation;
        }
        else if ((_rotation.eulerAngles.z >= 0 && _rotation.eulerAngles.z < 85) || (_rotation.eulerAngles.z > 275 && _rotation.eulerAngles.z <= 360))
        {
            // Aiming stays within 85 degrees of the horizontal.
            transform.rotation = _rotation;
            // Outside the allowed range both the arrow and the bow keep their last rotation.
            TutorialManager.instance.ChangeBowRotation(_rotation);
        }
    }

    private void Pointer(bool began, bool ended, bool moved, Vector3 _wp)
    {
        if (began)
        {
            touchStartPos = new Vector3(_wp.x, _wp.y, 0.0f);
        }
        else if (ended)
        {
            // A release before the arrow is nocked only empties the bow.
            if (Time.time - startTime > throwInterval)
            {
                touchEndPos = new Vector3(_wp.x, _wp.y, 0.0f);
                ThrowArrow();
            }
            else
            {
                TutorialManager.instance.BowEmpty();
            }
        }
        else if (moved)
        {
            touchEndPos = new Vector3(_wp.x, _wp.y, 0.0f);
            // The aim is the reverse of the drag, and directions with x <= 0 are dropped so the
            // arrow never faces backwards. For example, start (-2,0) and drag to (-4,1) give
            // (0.89,-0.45), which is kept.
            Vector3 _lookDir = (touchStartPos - touchEndPos).normalized;
            if (_lookDir.x > 0.0f)
            {
                lookDir = _lookDir;
            }
            if (Time.time - startTime > throwInterval)
            {
                TutorialManager.instance.Stretched();
                // For example, a drag of 0.8 gives 16, so trajectorySpeed is 16 and the stage is
                // 2. A drag of 2 gives 40, which clamps to 30 and is stage 4.
                float _speed = Vector3.Distance(touchStartPos, touchEndPos) * 20.0f;
                trajectorySpeed = Mathf.Clamp(_speed, minSpeed, maxSpeed);
                // Stages: up to minSpeed 1, up to bow3Speed 2, up to maxSpeed 3, beyond 4; the
                // bow and the sound change once per stage.
                int _state = _speed > maxSpeed ? 4 : _speed > bow3Speed ? 3 : _speed > minSpeed ? 2 : 1;
                if (_state != bowState)
                {
                    bowState = _state;
                    if (_state == 4)
                    {
                        TutorialManager.instance.BowPull4();
                        SoundController.instance.PlayYayGerme4Sound(0.0f);
                    }
                    else if (_state == 3)
                    {
                        TutorialManager.instance.BowPull3();
                        SoundController.instance.PlayYayGerme3Sound(0.0f);
                    }
                    else if (_state == 2)
                    {
                        TutorialManager.instance.BowPull2();
                        SoundController.instance.PlayYayGerme2Sound(0.0f);
                    }
                    else
                    {
                        TutorialManager.instance.BowPull1();
                        SoundController.instance.PlayYayGerme1Sound(0.0f);
                    }
                }
            }
        }
    }

    void OnTriggerEnter2D(Collider2D coll)
    {
        // Hits on EnemyBow and Platform leave the arrow flying.
        if (coll.tag == "EnemyBow" || coll.tag == "Platform")
            return;
        // The arrow sticks in the enemy part it hits.
        if (coll.transform.parent != null && coll.transform.parent.tag == "Enemy")
        {
            // Stopping the body, parenting it to the hit part and disabling its collider make the
            // arrow move with that part and register no further hits.
            rigidBody.isKinematic = true;
            rigidBody.velocity = Vector2.zero;
            transform.SetParent(coll.transform);
            colli.enabled = false;
        }
    }

    void ThrowArrow()
    {
        // Uses the same distance times 20, clamped to 10..30, as the pull; for example, a drag of
        // 1.2 gives 24. ForceMode2D.Force applies this for one physics step, so the launch speed
        // also depends on the body's mass and the step length.
        float mag = Mathf.Clamp(Vector3.Distance(touchStartPos, touchEndPos) * 20.0f, minSpeed, maxSpeed);
        rigidBody.isKinematic = false;
        rigidBody.AddForce(transform.right * mag, ForceMode2D.Force);
        SoundController.instance.PlayArrowThrowSound(0.0f);
        isThrown = true;
        LeanTween.alpha(gameObject, 1.0f, 0.0f);
        TutorialManager.instance.BowEmpty();
    }
}
