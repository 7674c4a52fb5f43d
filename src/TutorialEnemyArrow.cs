/*
 * Drives one enemy arrow in the tutorial. On enable it is hidden and kinematic. From Start it
 * waits a random one to four seconds, asks its TutorialEnemy to play the bow animation
 * throwAnimTime before the throw, then turns on physics, pushes itself up and to the left and
 * fades in. In flight it turns along its velocity. Hitting a child of the Player stops it and
 * spawns blood there, while hitting a Shield sticks it to the shield and tells TutorialManager the
 * shield was used. When not in free flight it destroys itself below y -6 or once its enemy is
 * gone.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialEnemyArrow : MonoBehaviour
{
    [SerializeField] private GameObject bloodParticleSystem;
    [SerializeField] private Transform tipOfArrow;

    private Rigidbody2D rigidBody;
    private Collider2D colli;
    /// <summary>
    /// Direction the arrow points toward; a zero vector leaves the current rotation untouched.
    /// </summary>
    private Vector3 lookDir = Vector3.zero;
    public bool isThrown;

    private float startTime;
    /// <summary>
    /// Seconds after startTime before the throw, drawn once in Start; the bow animation is timed
    /// against it.
    /// </summary>
    private float randomWaitTime;
    private float throwAnimTime;
    /// <summary>
    /// ThrowArrow uses this plus 0.5 as the force magnitude.
    /// </summary>
    private float headShotSpeed = 26f;
    private float footShotSpeed = 23.3f;
    private GameObject enemyGO;

    /// <summary>
    /// Keeps PlayBowAnim to a single call per waiting period; ThrowArrow clears it.
    /// </summary>
    private bool isBowAnimPlaying;

    public float ThrowAnimTime {
        set { throwAnimTime = value; }
        get { return throwAnimTime; }
    }

    public float HeadShotSpeed {
        set { headShotSpeed = value; }
        get { return headShotSpeed; }
    }

    public float FootShotSpeed {
        set { footShotSpeed = value; }
        get { return footShotSpeed; }
    }

    public GameObject EnemyGO {
        set { enemyGO = value; }
        get { return enemyGO; }
    }

    void OnEnable()
    {
        // Alpha goes to 0 instantly so the arrow stays invisible until ThrowArrow fades it back
        // in.
        LeanTween.alpha(this.gameObject, 0f, 0); 

        rigidBody = GetComponent<Rigidbody2D>();
        // Kinematic keeps gravity from moving the arrow before it is thrown.
        rigidBody.isKinematic = true;
        rigidBody.velocity = Vector2.zero;

        colli = GetComponent<Collider2D>();
    }

    void Start()
    {
        isBowAnimPlaying = false;

        startTime = Time.time;
        randomWaitTime = Random.Range(1f, 4f);
    }

    void Update()
    {
        // Free flight only turns the arrow; the early return also skips the removal check below.
        if (!rigidBody.isKinematic && isThrown) {
            // Rotate to face the arrow's velocity.
            Quaternion q = Quaternion.LookRotation(rigidBody.velocity, transform.TransformDirection(Vector3.up));
            // Only the z and w parts are kept, so the arrow turns about the z axis alone.
            transform.rotation = new Quaternion(0, 0, q.z, q.w);
            return;
        }

        // The negated EnemyGO uses Unity's object truth test, which is true when unassigned or
        // destroyed.
        if (transform.position.y < -6f || !EnemyGO) {
            Destroy(gameObject);
            return;
        }

        if (!isThrown) {
            lookDir = new Vector3(-0.5f, 0.5f);

            float elapsed = Time.time - startTime;
            // Example: randomWaitTime 3 and throwAnimTime 1 start the bow animation once elapsed
            // passes 2 and throw once it passes 3; if throwAnimTime is larger than the wait, the
            // animation starts on the first frame.
            if (elapsed > randomWaitTime) {
                ThrowArrow();
            } else if (elapsed > (randomWaitTime - throwAnimTime) && !isBowAnimPlaying) {
                isBowAnimPlaying = true;

                EnemyGO.GetComponent<TutorialEnemy>().PlayBowAnim();
            }
        }
        else {
            // After a hit the velocity is zero, so lookDir is zero and the arrow keeps the angle
            // it hit at.
            lookDir = rigidBody.velocity;
        }

        if (lookDir != Vector3.zero) {
            // Rotate to face the look direction.
            Quaternion q = Quaternion.LookRotation(lookDir, transform.TransformDirection(Vector3.up));
            transform.rotation = new Quaternion(0, 0, q.z, q.w);
        }
    }

    void OnTriggerEnter2D(Collider2D coll)
    {
        // Player body parts carry no tag of their own, so the parent's tag is tested, with the
        // null check first.
        if (coll.transform.parent != null && coll.transform.parent.tag == "Player")
        {
            rigidBody.isKinematic = true;
            rigidBody.velocity = Vector2.zero;
            colli.enabled = false;

            GameObject blood = Instantiate(bloodParticleSystem, tipOfArrow.position, Quaternion.Euler(new Vector3(0, 90, 0)));
            SoundController.instance.PlayBloodSquirtSound(0f);
            // Parenting the blood to the hit part makes it follow that part as it moves.
            blood.transform.SetParent(coll.transform);
        }
        else if (coll.tag == "Shield")
        {
            SoundController.instance.PlayArrowCrackSound(0f);
            rigidBody.isKinematic = true;
            rigidBody.velocity = Vector2.zero;
            // Sticking to the shield means the arrow is destroyed with the shield's other children
            // when TutorialManager's shield period ends.
            transform.SetParent(coll.transform);

            TutorialManager.instance.ShieldUsed();
        }
    }

    void ThrowArrow() {
        // (-0.5, 0.5) points up and to the left; with the default 26 the force is (-13.25, 13.25),
        // applied in one call.
        Vector2 arrowDir = new Vector2(-0.5f, 0.5f);
        float arrowThrowSpeed = HeadShotSpeed + 0.5f;
        rigidBody.isKinematic = false;
        rigidBody.AddForce(arrowDir * arrowThrowSpeed, ForceMode2D.Force);
        SoundController.instance.PlayArrowThrowSound(0f);
        LeanTween.alpha(this.gameObject, 1f, 0f);
        isThrown = true;
        isBowAnimPlaying = false;
    }
}
