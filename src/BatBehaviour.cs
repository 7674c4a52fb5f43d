/*
 * Flies a bat enemy with LeanTween along random curved paths, from the right of the play area to
 * the left and then out past x = -11. A thrown arrow that is not the one on the bow kills it: the
 * kill is reported, the bat falls, and a +20 coin popup plays, doubled with the coin magnet. A bat
 * that finishes its flight is reported to GameManager.KillEnemy the same way and then removed. The
 * isDead flag, set by _Die, stops the flight coroutine between its steps.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class BatBehaviour : MonoBehaviour
{
    [SerializeField]
    private GameObject luckyDiamondPrefab;
    [SerializeField]
    private GameObject luckyCoinPrefab;
    [SerializeField]
    private Sprite diamondSprite;

    private Animator animator;
    private bool isDead;

    private float bat2ManRatio;
    public float Bat2ManRatio
    {
        get { return bat2ManRatio; }
        set { bat2ManRatio = value; }
    }

    void Start()
    {
        animator = gameObject.GetComponent<Animator>();
        // Each bat flaps at a random animation speed, so several bats do not move in step.
        animator.speed = UnityEngine.Random.Range(0.75f, 1.1f);

        // Mutes the bat's audio when the saved SFXOn setting is 0.
        int sfx = EncryptedPlayerPrefs.GetInt("SFXOn", 1);

        if (sfx == 0)
        {
            gameObject.GetComponent<AudioSource>().volume = 0;
        }

        StartCoroutine(_Movement());
    }

    IEnumerator _Movement()
    {
        // The start point is to the right, at x 7.5 to 9 and z = -5.
        Vector3 startPos = new Vector3(UnityEngine.Random.Range(7.5f, 9f), UnityEngine.Random.Range(-1f, 1f), -5f);
        transform.position = startPos;

        while (true)
        {
            if (isDead)
                yield break;

            float animTime = UnityEngine.Random.Range(5.5f, 9f);
            Vector3 p1 = new Vector3(UnityEngine.Random.Range(3f, 5f), UnityEngine.Random.Range(1f, 4f), -5f);
            Vector3 p2 = new Vector3(UnityEngine.Random.Range(-0.5f, 1.5f), UnityEngine.Random.Range(-1.5f, 0.5f), -5f);
            Vector3 p3 = new Vector3(UnityEngine.Random.Range(-1.5f, -3.5f), UnityEngine.Random.Range(1f, 4f), -5f);
            Vector3 p4 = new Vector3(UnityEngine.Random.Range(-6.8f, -6.0f), UnityEngine.Random.Range(-1.2f, -1f), -5f);

            // Eight points make two four-point Bézier curves, startPos to p2 and p2 to p4.
            // Repeating p1 and p3 makes each one the pair of control points that bends its curve.
            LTBezierPath ltPath = new LTBezierPath(new Vector3[] { startPos, p1, p1, p2, p2, p3, p3, p4, });
            LeanTween.move(this.gameObject, ltPath, animTime);

            // isDead is checked around each wait, so a bat killed mid-flight starts no new tween
            // and skips the end-of-flight report.
            if (isDead)
                yield break;

            yield return new WaitForSeconds(animTime);

            if (isDead)
                yield break;

            animTime = UnityEngine.Random.Range(2f, 3f);
            p1 = new Vector3(UnityEngine.Random.Range(-7.5f, -10f), UnityEngine.Random.Range(2f, 4f), -5f);
            p2 = new Vector3(UnityEngine.Random.Range(-11f, -13.5f), UnityEngine.Random.Range(-1.5f, 0.5f), -5f);

            // The second leg runs from p4 out to x -11 to -13.5 over 2 to 3 seconds.
            ltPath = new LTBezierPath(new Vector3[] { p4, p1, p1, p2, });
            LeanTween.move(this.gameObject, ltPath, animTime);

            if (isDead)
                yield break;

            yield return new WaitForSeconds(animTime);

            // The loop body runs once, and break ends the flight.
            break;
        }

        if (!isDead)
        {
            SingletonBehaviour<GameManager>.instance.KillEnemy(0, "bat", bat2ManRatio);
            Destroy(this.gameObject);
        }
    }

    void OnTriggerEnter2D(Collider2D coll)
    {
        if (coll.gameObject.tag == "Arrow")
        {
            // Only a flying arrow counts, and not the GameManager's active arrow, which is the one
            // still on the bow. A second hit cannot follow, because _Die turns off the collider.
            if (coll.gameObject.GetComponent<ArrowMovement>().isThrown && SingletonBehaviour<GameManager>.instance.ActiveArrow != coll.gameObject)
            {
                SingletonBehaviour<SoundController>.instance.PlayBatHitSound();
                SingletonBehaviour<GameManager>.instance.KillEnemy(0, "bat", bat2ManRatio);

                if (SingletonBehaviour<InventoryController>.instance.CurrentArrow != ArrowType.Strong)
                {
                    Destroy(coll.gameObject);
                }

                StartCoroutine(_Die());
            }
        }
        else if (!isDead && coll.gameObject.name == "head" && coll.transform.parent != null && coll.transform.parent.tag == "Player")
        {
            // A bat that reaches the player's head bites.
            SingletonBehaviour<GameManager>.instance.BatCollide();
        }
    }

    /// <summary>
    /// Shows the coin popup on the bat. Example: _Die passes 20 and the coin magnet doubles it to
    /// 40, which is below 1000, so the text grows for 0.5 s and then 40 coins are added; this ends
    /// before _Die destroys the bat at 1 s. Diamonds, or amounts of 1000 or more, take the
    /// lucky-shot path with a larger popup.
    /// </summary>
    IEnumerator _CoinGainAnim(GameObject go, bool isDiamond, int earnedCoin)
    {
        if (SingletonBehaviour<InventoryController>.instance.CurrentItems.Contains(ItemType.Coin_Magnet))
            earnedCoin *= 2;

        GameObject text = go.transform.Find("coinGainText").gameObject;

        if (isDiamond)
        {
            text.transform.Find("coinImage").GetComponent<SpriteRenderer>().sprite = diamondSprite;
        }

        text.GetComponent<TextMesh>().text = string.Empty + earnedCoin;
        text.SetActive(true);
        text.transform.localScale = new Vector3(0.1f, 0.1f, 0f);
        Vector3 newScale = new Vector3(1.5f, 1.5f, 0f);

        if (isDiamond || (earnedCoin >= 1000))
        {
            GameObject lsText = text.transform.Find("luckyShotText").gameObject;
            lsText.SetActive(true);

            if (isDiamond)
            {
                lsText.transform.localPosition = new Vector3(0, lsText.transform.localPosition.y, 0);
                text.GetComponent<TextMesh>().color = hexToColor("C2235D");
            }

            newScale = new Vector3(2f, 2f, 0f);

            LeanTween.scale(text, newScale, 1f).setEase(LeanTweenType.easeOutBack);

            yield return new WaitForSeconds(1f);

            // After 1 s, a separate coroutine flies a coin or diamond to its counter and adds the
            // amount when it lands.
            StartCoroutine(_LuckyShotAnim(isDiamond, text.transform.position, earnedCoin));
        }
        else
        {
            text.transform.Find("luckyShotText").gameObject.SetActive(false);

            LeanTween.scale(text, newScale, 0.5f).setEase(LeanTweenType.easeOutBack);

            yield return new WaitForSeconds(0.5f);

            SingletonBehaviour<GameManager>.instance.CoinAdd(earnedCoin);
        }

        text.SetActive(false);
    }

    IEnumerator _LuckyShotAnim(bool isDiamond, Vector3 startPos, int earnedCoin)
    {
        Vector3 targetPos = SingletonBehaviour<GameManager>.instance.CoinPlace.position;

        GameObject lucky;

        if (isDiamond)
        {
            lucky = Instantiate(luckyDiamondPrefab, startPos, Quaternion.identity);
            targetPos = SingletonBehaviour<GameManager>.instance.DiamondPlace.position;
        }
        else
        {
            lucky = Instantiate(luckyCoinPrefab, startPos, Quaternion.identity);
        }

        float flightTime = 0.7f;

        // The counter's transform position goes through ScreenToWorldPoint, and z is set to 0 for
        // the move.
        Vector3 ctp = Camera.main.ScreenToWorldPoint(targetPos);

        LeanTween.move(lucky, new Vector3(ctp.x, ctp.y, 0), flightTime).setEase(LeanTweenType.easeInBack);
        LeanTween.alpha(lucky, 0.2f, flightTime).setEase(LeanTweenType.easeInBack);

        yield return new WaitForSeconds(flightTime);

        if (isDiamond)
            SingletonBehaviour<GameManager>.instance.DiamondAdd(earnedCoin);
        else
            SingletonBehaviour<GameManager>.instance.CoinAdd(earnedCoin);

        Destroy(lucky);
    }

    /// <summary>
    /// Parses RRGGBB or RRGGBBAA hex, ignoring 0x and #. Alpha is 255 when only six digits are
    /// given, and fewer than six digits make Substring throw.
    /// </summary>
    public Color hexToColor(string hex)
    {
        hex = hex.Replace("0x", "");
        hex = hex.Replace("#", "");
        byte a = 255;
        byte r = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
        byte g = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
        byte b = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
        if (hex.Length == 8)
        {
            a = byte.Parse(hex.Substring(6, 2), NumberStyles.HexNumber);
        }
        return new Color32(r, g, b, a);
    }

    IEnumerator _Die()
    {
        isDead = true;

        // Cancelling the flight tweens first keeps them from fighting the fall. The collider is
        // turned off so no further arrow counts.
        LeanTween.cancel(this.gameObject);
        gameObject.GetComponent<PolygonCollider2D>().enabled = false;

        LeanTween.moveY(this.gameObject, -6f, 1f).setEase(LeanTweenType.easeInCubic);

        animator.enabled = false;

        StartCoroutine(_CoinGainAnim(gameObject, false, 20));

        yield return new WaitForSeconds(1f);

        Destroy(this.gameObject);
    }
}
