using System.Collections;
using UnityEngine;

/// <summary>
/// A ground enemy at its spawn point. It keeps an EnemyArrowMovement arrow nocked and aims it at
/// the player, better the longer its wave lasts. Its head collider has no Rigidbody2D of its own,
/// so an arrow entering the head reaches this script through the enemy's body; the other parts
/// carry their own bodies. A player arrow in the head kills it.
/// </summary>
public class EnemyBehaviour : MonoBehaviour
{
    [SerializeField] private EnemyType type;
    [SerializeField] private GameObject enemyArrowPrefab;
    [SerializeField] private Transform arrowPlace;

    private int spawnPointIndex;
    private GameObject enemyArrow;
    private bool isDead;

    #region Getters/Setters

    public int SpawnPointIndex
    {
        get { return spawnPointIndex; }
        set { spawnPointIndex = value; }
    }

    public EnemyType Type
    {
        get { return type; }
    }

    #endregion

    void Update()
    {
        // A new arrow is nocked as soon as the last one is thrown.
        if (!isDead && (!enemyArrow || enemyArrow.GetComponent<EnemyArrowMovement>().isThrown))
        {
            enemyArrow = Instantiate(enemyArrowPrefab, arrowPlace.position, Quaternion.identity);
            EnemyArrowMovement eam = enemyArrow.GetComponent<EnemyArrowMovement>();
            eam.EnemyGO = gameObject;
            // 1 to 4 s before each shot; a RedHerring distracts the enemy for twice as long.
            float wait = Random.Range(1f, 4f);
            if (InventoryController.instance.CurrentItems.Contains(ItemType.RedHerring))
            {
                wait *= 2f;
            }
            eam.WaitTime = wait;
        }
    }

    /// <summary>
    /// The shot speed from this spawn point: until EnemyAccuracyTime1 of the wave anything from
    /// well short to well over, until EnemyAccuracyTime2 between the feet and the head, then the
    /// head. With a FourLeafClover the enemy's aim improves half as fast.
    /// </summary>
    public float AimSpeed()
    {
        GameManager gm = GameManager.instance;
        float head = gm.HeadShotSpeeds[spawnPointIndex];
        float foot = gm.FootShotSpeeds[spawnPointIndex];
        float t = Time.time - gm.EnemyInstantiateTime;
        if (InventoryController.instance.CurrentItems.Contains(ItemType.FourLeafClover))
        {
            t /= 2f;
        }

        if (t > gm.EnemyAccuracyTime2)
        {
            return head;
        }
        if (t > gm.EnemyAccuracyTime1)
        {
            return Random.Range(foot, head);
        }
        return Random.Range(2f * foot - head, 2f * head - foot);
    }

    /// <summary>
    /// Drops the nocked arrow; the next one is nocked with a fresh wait (after a continue).
    /// </summary>
    public void ResetEnemyArrow()
    {
        if (enemyArrow && !enemyArrow.GetComponent<EnemyArrowMovement>().isThrown)
        {
            Destroy(enemyArrow);
        }
        enemyArrow = null;
    }

    void OnTriggerEnter2D(Collider2D coll)
    {
        if (!isDead && coll.tag == "Arrow")
        {
            StartCoroutine(_Die());
        }
    }

    private IEnumerator _Die()
    {
        isDead = true;
        ResetEnemyArrow();
        SingletonBehaviour<GameManager>.instance.KillEnemy(spawnPointIndex, type.ToString(), 0f);

        GameObject text = transform.Find("headshotText").gameObject;
        text.SetActive(true);
        text.transform.localScale = Vector3.zero;
        LeanTween.scale(text, Vector3.one, 0.5f).setEaseOutBack();

        // The body falls back and is removed before GameManager frees the spawn point.
        Rigidbody2D rb = GetComponent<Rigidbody2D>();
        rb.isKinematic = false;
        rb.AddForce(new Vector2(3f, 2f), ForceMode2D.Impulse);
        yield return new WaitForSeconds(0.5f);
        text.SetActive(false);
        yield return new WaitForSeconds(1f);
        Destroy(gameObject);
    }
}
