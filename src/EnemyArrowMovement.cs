using UnityEngine;

/// <summary>
/// An enemy's arrow. Nocked by its EnemyBehaviour, it waits its time, then flies at the speed its
/// enemy aims with, until it hits the player's head, body or legs, the player's helmet or the
/// raised shield. The state prefab (a saved arrow in flight) has isThrown set and flies at once.
/// </summary>
public class EnemyArrowMovement : MonoBehaviour
{
    [SerializeField] private GameObject bloodParticleSystem;
    [SerializeField] private Transform tipOfArrow;

    private Rigidbody2D rigidBody;
    private Collider2D colli;
    public bool isThrown;

    private float startTime;
    private float waitTime;
    private GameObject enemyGO;

    public float WaitTime
    {
        set { waitTime = value; }
    }

    public GameObject EnemyGO
    {
        set { enemyGO = value; }
        get { return enemyGO; }
    }

    void OnEnable()
    {
        rigidBody = GetComponent<Rigidbody2D>();
        // A nocked arrow is hidden and held still until ThrowArrow.
        if (!isThrown)
        {
            LeanTween.alpha(gameObject, 0f, 0f);
        }
        rigidBody.isKinematic = !isThrown;
        rigidBody.velocity = Vector2.zero;

        colli = GetComponent<Collider2D>();
    }

    void Start()
    {
        startTime = Time.time;
    }

    void Update()
    {
        if (isThrown)
        {
            if (!rigidBody.isKinematic)
            {
                Quaternion q = Quaternion.LookRotation(rigidBody.velocity, transform.TransformDirection(Vector3.up));
                transform.rotation = new Quaternion(0, 0, q.z, q.w);
                if (transform.position.y < -6f)
                {
                    Destroy(gameObject);
                }
            }
            return;
        }

        // A nocked arrow goes with its enemy.
        if (!EnemyGO)
        {
            Destroy(gameObject);
            return;
        }

        // While the game is paused or over the wait does not run on.
        if (GameManager.instance.IsGamePaused || GameManager.instance.IsGameOver)
        {
            startTime += Time.deltaTime;
        }
        else if (Time.time - startTime > waitTime)
        {
            ThrowArrow();
        }
    }

    void OnTriggerEnter2D(Collider2D coll)
    {
        if (!isThrown || rigidBody.isKinematic)
        {
            return;
        }

        if (coll.tag == "Shield")
        {
            // Stuck to the shield, the arrow is destroyed when _ShieldActive clears its children.
            SoundController.instance.PlayArrowCrackSound();
            Stick(coll.transform);
        }
        else if (coll.tag == "Helmet" && coll.transform.parent != null && coll.transform.parent.parent != null
                 && coll.transform.parent.parent.tag == "Player")
        {
            // The player's helmet takes the shot and falls off, unless a Bogatyr wears it or Glue
            // holds it.
            SoundController.instance.PlayHelmetDownSound();
            Destroy(gameObject);
            if (InventoryController.instance.CurrentCharacter != CharacterType.Bogatyr &&
                !InventoryController.instance.CurrentItems.Contains(ItemType.Glue))
            {
                coll.transform.SetParent(null);
                coll.GetComponent<PolygonCollider2D>().enabled = false;
                Rigidbody2D rb = coll.GetComponent<Rigidbody2D>();
                rb.isKinematic = false;
                rb.AddForce(new Vector2(-100f, 0f));
            }
        }
        else if (coll.transform.parent != null && coll.transform.parent.tag == "Player")
        {
            Stick(coll.transform);
            GameObject go = Instantiate(bloodParticleSystem, tipOfArrow.position, Quaternion.Euler(new Vector3(0, 90, 0)));
            SoundController.instance.PlayBloodSquirtSound();
            go.transform.SetParent(coll.transform);

            Rigidbody2D part = coll.GetComponent<Rigidbody2D>();
            if (coll.name == "head")
            {
                GameManager.instance.HeadShotPlayer(part);
            }
            else if (coll.name.StartsWith("leg"))
            {
                GameManager.instance.LegShotPlayer(part);
            }
            else
            {
                GameManager.instance.BodyShotPlayer(part);
            }
        }
    }

    void Stick(Transform t)
    {
        rigidBody.isKinematic = true;
        rigidBody.velocity = Vector2.zero;
        colli.enabled = false;
        transform.SetParent(t);
    }

    void ThrowArrow()
    {
        // Up and to the left at 45 degrees, at the speed the enemy aims with.
        Vector2 arrowDir = new Vector2(-0.7071f, 0.7071f);
        float speed = EnemyGO.GetComponent<EnemyBehaviour>().AimSpeed();
        rigidBody.isKinematic = false;
        rigidBody.AddForce(arrowDir * speed, ForceMode2D.Impulse);
        SoundController.instance.PlayArrowThrowSound();
        LeanTween.alpha(gameObject, 1f, 0f);
        isThrown = true;
    }
}
