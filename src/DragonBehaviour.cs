using System.Collections;
using UnityEngine;

/// <summary>
/// The dragon of the campaign's dragon levels. It breathes fire every few seconds; each frame the
/// flame touches the player costs health through GameManager.DragonFlameCollide. Its head and
/// flame colliders have no bodies of their own, so their contacts reach this script. It takes
/// several arrows to kill; a BlackArrow slays it with one.
/// </summary>
public class DragonBehaviour : MonoBehaviour
{
    [SerializeField] private GameObject fire;
    [SerializeField] private int health = 10;

    private Animator animator;
    private bool isDead;
    private bool isBurning;

    void Start()
    {
        animator = GetComponent<Animator>();
        PlayDragonAnim();
        StartCoroutine(_BreatheFire());
    }

    public void PlayDragonAnim()
    {
        animator.Play("DragonFly");
    }

    private IEnumerator _BreatheFire()
    {
        while (!isDead)
        {
            yield return new WaitForSeconds(Random.Range(3f, 5f));
            if (isDead || GameManager.instance.IsGamePaused || GameManager.instance.IsGameOver)
            {
                continue;
            }
            fire.SetActive(true);
            yield return new WaitForSeconds(1.5f);
            fire.SetActive(false);
            isBurning = false;
        }
    }

    void Update()
    {
        if (isBurning && fire.activeSelf && !GameManager.instance.IsGameOver)
        {
            GameManager.instance.DragonFlameCollide();
        }
    }

    void OnTriggerEnter2D(Collider2D coll)
    {
        if (coll.transform.parent != null && coll.transform.parent.tag == "Player")
        {
            isBurning = fire.activeSelf;
        }
        else if (!isDead && coll.tag == "Arrow")
        {
            health--;
            if (InventoryController.instance.CurrentItems.Contains(ItemType.BlackArrow))
            {
                health = 0;
            }
            if (health <= 0)
            {
                isDead = true;
                fire.SetActive(false);
                // The dragon takes spawn point 0.
                GameManager.instance.KillEnemy(0, "dragon", 0f);
                Rigidbody2D rb = GetComponent<Rigidbody2D>();
                rb.isKinematic = false;
                Destroy(gameObject, 2f);
            }
        }
    }
}
