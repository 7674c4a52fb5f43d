using UnityEngine;

/// <summary>
/// The tutorial's enemy. It keeps one TutorialEnemyArrow nocked, which flies at the player after
/// its own random wait; the bow animation starts throwAnimTime before each shot. A head shot kills
/// it: the body drops and is removed after 2 s.
/// </summary>
public class TutorialEnemy : MonoBehaviour
{
    [SerializeField] private GameObject enemyArrowPrefab;
    [SerializeField] private Transform arrowPlace;
    [SerializeField] private Animator bowAnimator;
    [SerializeField] private float throwAnimTime = 0.5f;
    [SerializeField] private float headShotSpeed = 26f;

    private TutorialEnemyArrow activeArrow;
    private bool isDead;

    void Start()
    {
        InstantiateEnemyArrow();
    }

    void Update()
    {
        // A new arrow is nocked as soon as the last one flies.
        if (!isDead && activeArrow.isThrown)
        {
            InstantiateEnemyArrow();
        }
    }

    private void InstantiateEnemyArrow()
    {
        GameObject go = Instantiate(enemyArrowPrefab, arrowPlace.position, Quaternion.identity);
        activeArrow = go.GetComponent<TutorialEnemyArrow>();
        // Without EnemyGO the arrow removes itself on its first frame.
        activeArrow.EnemyGO = gameObject;
        activeArrow.ThrowAnimTime = throwAnimTime;
        activeArrow.HeadShotSpeed = headShotSpeed;
    }

    public void PlayBowAnim()
    {
        bowAnimator.Play("BowPull", 0, 0f);
    }

    public void HeadShotEnemy(Rigidbody2D part, ArrowType arrow)
    {
        if (isDead)
        {
            return;
        }
        isDead = true;
        SoundController.instance.PlayHitHeadSound();

        // The nocked arrow goes with its archer; one already flying keeps going.
        if (!activeArrow.isThrown)
        {
            Destroy(activeArrow.gameObject);
        }

        // The body parts stop being held in place and fall; the hit part is knocked back.
        foreach (Rigidbody2D rb in GetComponentsInChildren<Rigidbody2D>())
        {
            rb.isKinematic = false;
        }
        part.AddForce(new Vector2(2f, 1f), ForceMode2D.Impulse);
        Destroy(gameObject, 2f);
    }
}
