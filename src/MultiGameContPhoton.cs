/*
 * Runs one side of a match. Start reads the bot flag and the player name, starts a round, and then
 * either feeds the bot's name and items in directly or sends this side's items and asks for the
 * other side's position and name. Every frame, Update moves both arrow lists forward and then
 * handles mouse aiming, but only while the round runs and the enemy name is known. Arrows stay in
 * playerArrows or enemyArrows until they fall or hit, and in shotArrows until the next round
 * destroys them. RoundOver records the result and shows the game over screen. StartRound resets
 * everything once both sides have accepted a rematch.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Runs a two-player match in MultiMain. Both sides exchange start positions, names and equipped
/// items by RPC and bow states by serialization; the shooter judges its own arrows, so a kill is
/// told to the other side (PlayerKilled) and ends the round for both. A rematch starts when both
/// agree. Against a bot the bot plays the other side here and nothing is sent.
/// </summary>
public class MultiGameContPhoton : SingletonBehaviourPhoton<MultiGameContPhoton>
{
    /// <summary>
    /// SceneTable fills these fields by name, so renaming one breaks the scene.
    /// </summary>
    [SerializeField] private MultiSerializerScript serializer;
    [SerializeField] private Transform player;
    [SerializeField] private Transform enemy;
    [SerializeField] private SpriteRenderer playerBowSR;
    [SerializeField] private SpriteRenderer enemyBowSR;
    [SerializeField] private Sprite[] bowPullSprites;
    [SerializeField] private SpriteRenderer enemyHelmetSR;
    [SerializeField] private SpriteRenderer enemyArmorSR;
    [SerializeField] private Sprite[] helmetSprites;
    [SerializeField] private Sprite[] armorSprites;
    [SerializeField] private GameObject arrowPrefab;
    [SerializeField] private Text playerNameText;
    [SerializeField] private Text enemyNameText;
    [SerializeField] private Text scoreText;
    [SerializeField] private GameObject gameOverScreen;
    [SerializeField] private GameObject winSign;
    [SerializeField] private GameObject loseSign;
    [SerializeField] private GameObject enemyRematchSign;
    [SerializeField] private GameObject enemyLeftSign;
    [SerializeField] private Button rematchButton;

    // Pull speeds as ArrowMovement uses them: drag length x 20, clamped to [10, 30].
    private const float MIN_SPEED = 10f;
    private const float BOW3_SPEED = 20f;
    private const float MAX_SPEED = 30f;
    /// <summary>
    /// An arrow hits a part when its position is within 0.5 units of that part's position.
    /// </summary>
    private const float HIT_RADIUS = 0.5f;
    // Damage per part as GameManager takes it from the player: head 100, body 50, legs 34.
    private static readonly string[] hitParts = { "head", "body", "legs" };
    /// <summary>
    /// Health starts at 100, so one head hit kills, two body hits kill, and three leg hits deal
    /// 102.
    /// </summary>
    private static readonly int[] hitDamages = { 100, 50, 34 };

    /// <summary>
    /// Both bow states range over 0 to 4 and index bowPullSprites.
    /// </summary>
    private byte bowState;
    private byte enemyBowState;
    private bool isGameOver;
    private bool isGamePaused = true;
    private bool playWithBot;
    private bool aiming;
    private string playerName;
    private string enemyName;
    private int[] enemyItems;
    private Vector3 startPos;
    private Vector3 touchStartPos;
    private int playerHealth;
    private int enemyHealth;
    private int roundKills;
    private int roundDeaths;
    private bool rematchAccepted;
    private bool enemyRematchAccepted;
    /// <summary>
    /// The two flight lists hold only arrows still moving. shotArrows keeps every arrow of the
    /// round for cleanup.
    /// </summary>
    private List<Rigidbody2D> playerArrows = new List<Rigidbody2D>();
    private List<Rigidbody2D> enemyArrows = new List<Rigidbody2D>();
    private List<GameObject> shotArrows = new List<GameObject>();

    #region Getters/Setters

    public byte BowState
    {
        get { return bowState; }
    }

    public bool IsGameOver
    {
        get { return isGameOver; }
    }

    // Paused until the enemy's name has arrived: no aiming and no bow states sent before.
    public bool IsGamePaused
    {
        get { return isGamePaused; }
    }

    #endregion

    private void Start()
    {
        // LobyPhoton stops the message queue before it loads this scene, so that nothing arrives
        // before the scene's photon views exist; the match runs it again here.
        PhotonNetwork.isMessageQueueRunning = true;
        playWithBot = InventoryController.instance.MultiPlayWithBot;
        // The name defaults to "Player" when none has been saved.
        playerName = EncryptedPlayerPrefs.GetString("MultiPlayerName", "Player");
        playerNameText.text = playerName;
        // StartRound runs before any exchange, so startPos is already set when the other side's
        // request is answered through PosAndNameReqReceived.
        StartRound();
        if (playWithBot)
        {
            // Setting the name first unpauses the match against the bot at once.
            SetEnemyName(InventoryController.instance.MultiEnemyName);
            EnemyCurrentItemsListReceived(InventoryController.instance.MultiBotItems);
        }
        else
        {
            // Items are sent in the order bow, helmet, armor, arrow, shield, the order
            // EnemyCurrentItemsListReceived reads.
            serializer.SendCurrentItemsRPC(new int[] {
                (int) InventoryController.instance.CurrentBow, (int) InventoryController.instance.CurrentHelmet,
                (int) InventoryController.instance.CurrentArmor, (int) InventoryController.instance.CurrentArrow,
                (int) InventoryController.instance.CurrentShield });
            serializer.SendPosAndNameRequestRPC();
        }
    }

    private void StartRound()
    {
        // This stops the previous round's bot coroutine, so a rematch never runs two bots.
        StopAllCoroutines();
        foreach (GameObject arrow in shotArrows)
        {
            Destroy(arrow);
        }
        shotArrows.Clear();
        playerArrows.Clear();
        enemyArrows.Clear();
        isGameOver = false;
        rematchAccepted = false;
        enemyRematchAccepted = false;
        gameOverScreen.SetActive(false);
        enemyRematchSign.SetActive(false);
        playerHealth = 100;
        enemyHealth = 100;
        // Both bows return to state 0, the resting sprite.
        BowPull(0);
        BowPullEnemy(0);
        // Each side stands somewhere on its own (left) half and sees the other mirrored.
        startPos = new Vector3(Random.Range(-7f, -5f), Random.Range(-3f, 0f), 0f);
        player.position = startPos;
        if (playWithBot)
        {
            SetEnemyStartPosition(new Vector3(Random.Range(-7f, -5f), Random.Range(-3f, 0f), 0f));
            StartCoroutine(_BotPlay());
        }
        else if (enemyName != null)
        {
            // a rematch: the other side already knows the name, but not the new place
            serializer.SendPlayerPosAndNAmeRPC(startPos, playerName);
        }
    }

    private void Update()
    {
        // The arrows are updated before the pause check, so arrows in flight still land after a
        // round ends.
        CheckArrows(playerArrows, enemy, true);
        CheckArrows(enemyArrows, player, false);
        if (isGameOver || isGamePaused)
        {
            return;
        }

        // Aiming as ArrowMovement does it: press on the left half, drag back, release to shoot.
        Vector3 pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        pos.z = 0f;
        // A press counts only on the left half of the world (x < 0), the player's side.
        if (Input.GetMouseButtonDown(0) && pos.x < 0f)
        {
            touchStartPos = pos;
            aiming = true;
        }
        else if (Input.GetMouseButtonUp(0) && aiming)
        {
            aiming = false;
            Vector3 dir = (touchStartPos - pos).normalized;
            // The drag length is multiplied by 20 and clamped. A drag of 1.2 gives 24, 0.3 gives 6
            // and is raised to 10, and 2 gives 40 and is lowered to 30.
            float speed = Mathf.Clamp(Vector3.Distance(touchStartPos, pos) * 20f, MIN_SPEED, MAX_SPEED);
            BowPull(0);
            // Only a drag that points right, towards the enemy, fires.
            if (dir.x > 0f)
            {
                Shoot(playerBowSR.transform.position, dir * speed, playerArrows);
            }
        }
        else if (Input.GetMouseButton(0) && aiming)
        {
            float speed = Vector3.Distance(touchStartPos, pos) * 20f;
            // Thresholds: 8 gives state 1, 15 gives 2, 25 gives 3, and 35 gives 4.
            byte state = (byte) (speed > MAX_SPEED ? 4 : speed > BOW3_SPEED ? 3 : speed > MIN_SPEED ? 2 : 1);
            // BowPull runs only when the state changes, so each pull sound plays once per step.
            if (state != bowState)
            {
                BowPull(state);
            }
            Vector3 dir = touchStartPos - pos;
            if (dir.x > 0f)
            {
                playerBowSR.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg);
            }
        }
    }

    #region Arrows

    private void Shoot(Vector3 from, Vector2 force, List<Rigidbody2D> arrows)
    {
        GameObject arrow = Instantiate(arrowPrefab, from, Quaternion.identity);
        Rigidbody2D rb = arrow.GetComponent<Rigidbody2D>();
        // The prefab is kinematic, so each copy is made dynamic before the impulse.
        rb.isKinematic = false;
        rb.AddForce(force, ForceMode2D.Impulse);
        arrows.Add(rb);
        shotArrows.Add(arrow);
        SoundController.instance.PlayArrowThrowSound();
    }

    // The shooter's side judges its arrows: an arrow near a part of the target hits that part.
    private void CheckArrows(List<Rigidbody2D> arrows, Transform target, bool byPlayer)
    {
        // The list is walked backwards so that RemoveAt does not skip the next arrow.
        for (int i = arrows.Count - 1; i >= 0; i--)
        {
            Rigidbody2D rb = arrows[i];
            // An arrow that falls below y = -6 is destroyed and dropped from the flight list.
            if (rb.transform.position.y < -6f)
            {
                Destroy(rb.gameObject);
                arrows.RemoveAt(i);
                continue;
            }
            // Each arrow is turned to face its velocity.
            rb.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(rb.velocity.y, rb.velocity.x) * Mathf.Rad2Deg);
            for (int p = 0; p < hitParts.Length; p++)
            {
                // The target must have children named head, body and legs; parts are tested in
                // that order, and the first one within range takes the hit.
                Transform part = target.Find(hitParts[p]);
                if (Vector2.Distance(rb.transform.position, part.position) < HIT_RADIUS)
                {
                    // the arrow sticks in the part it hit
                    rb.isKinematic = true;
                    rb.velocity = Vector2.zero;
                    // The arrow is parented to the part so it moves with the figure. It stays in
                    // shotArrows for StartRound to remove.
                    rb.transform.SetParent(part);
                    arrows.RemoveAt(i);
                    ArrowHit(byPlayer, hitDamages[p]);
                    break;
                }
            }
        }
    }

    private void ArrowHit(bool byPlayer, int damage)
    {
        // Hits after the round has ended deal no damage.
        if (isGameOver)
        {
            return;
        }
        SoundController.instance.PlayBloodSquirtSound();
        if (byPlayer)
        {
            enemyHealth -= damage;
            if (enemyHealth <= 0)
            {
                // Only the shooter's side reports the kill; the other side learns of it through
                // PlayerKilled.
                if (!playWithBot)
                {
                    serializer.SendPlayerKilledRPC();
                }
                RoundOver(true);
            }
        }
        else
        {
            // Only the bot fills enemyArrows, so this branch runs against the bot. Online deaths
            // arrive through PlayerKilled.
            playerHealth -= damage;
            if (playerHealth <= 0)
            {
                PlayerKilled();
            }
        }
    }

    #endregion

    #region BowPull

    private void BowPull(byte state)
    {
        bowState = state;
        // The state must stay in 0 to 4 to fit the five sprites.
        playerBowSR.sprite = bowPullSprites[state];
        if (state == 1)
        {
            SoundController.instance.PlayYayGerme1Sound();
        }
        else if (state == 2)
        {
            SoundController.instance.PlayYayGerme2Sound();
        }
        else if (state == 3)
        {
            SoundController.instance.PlayYayGerme3Sound();
        }
        else if (state == 4)
        {
            SoundController.instance.PlayYayGerme4Sound();
        }
    }

    private void BowPullEnemy(byte state)
    {
        enemyBowState = state;
        enemyBowSR.sprite = bowPullSprites[state];
    }

    /// <summary>
    /// These public entry points set the enemy's bow state without playing the pull sounds.
    /// </summary>
    public void BowPullEnemy1()
    {
        BowPullEnemy(1);
    }

    public void BowPullEnemy2()
    {
        BowPullEnemy(2);
    }

    public void BowPullEnemy3()
    {
        BowPullEnemy(3);
    }

    public void BowPullEnemy4()
    {
        BowPullEnemy(4);
    }

    #endregion

    #region Bot

    // The bot waits, pulls its bow through the four states and shoots at the player's body with
    // a small aiming error, until the round is over.
    private IEnumerator _BotPlay()
    {
        while (!isGameOver)
        {
            yield return new WaitForSeconds(Random.Range(1.5f, 3f));
            // Each state is shown for 0.25 s, so a full pull takes one second.
            for (byte s = 1; s <= 4; s++)
            {
                BowPullEnemy(s);
                yield return new WaitForSeconds(0.25f);
            }
            // The round may end during the waits, so the check is repeated before shooting.
            if (isGameOver)
            {
                break;
            }
            Vector3 from = enemyBowSR.transform.position;
            Vector3 to = player.Find("body").position;
            // The enemy stands on the right, so dx is positive as the horizontal distance to the
            // player's body, and dy is the height of the body above the bow.
            float dx = from.x - to.x;
            float dy = to.y - from.y;
            float v = MAX_SPEED * Random.Range(0.6f, 1f);
            // g is the positive downward acceleration of the arrow prefab.
            float g = -Physics2D.gravity.y * arrowPrefab.GetComponent<Rigidbody2D>().gravityScale;
            // This is the projectile angle formula for a launch speed v. For v = 30, g = 9.81, dx
            // = 12 and dy = 0, disc is about 796142 and the flat solution is about 3.8 degrees.
            float disc = v * v * v * v - g * (g * dx * dx + 2f * dy * v * v);
            // A negative disc means the speed cannot reach the body, so the bot fires at 45
            // degrees. The minus-sqrt root picks the flatter of the two arcs.
            float angle = disc < 0f ? Mathf.PI / 4f : Mathf.Atan2(v * v - Mathf.Sqrt(disc), g * dx);
            // A random error of up to 2 degrees either way.
            angle += Random.Range(-2f, 2f) * Mathf.Deg2Rad;
            BowPullEnemy(0);
            // The x component is negated so the shot flies left, towards the player.
            Shoot(from, new Vector2(-Mathf.Cos(angle), Mathf.Sin(angle)) * v, enemyArrows);
        }
    }

    /// <summary>
    /// Called by name through Invoke from ButtonRematch.
    /// </summary>
    private void BotRematch()
    {
        ReceivedRematchRPC(true);
    }

    #endregion

    #region RPC

    public void PosAndNameReqReceived()
    {
        serializer.SendPlayerPosAndNAmeRPC(startPos, playerName);
    }

    public void SetEnemyStartPosition(Vector3 pos)
    {
        // The other side's position is mirrored, so it stands on the right here.
        enemy.position = new Vector3(-pos.x, pos.y, pos.z);
    }

    public void SetEnemyName(string eName)
    {
        enemyName = eName;
        enemyNameText.text = eName;
        // The enemy name arriving ends the pause that blocks aiming.
        isGamePaused = false;
    }

    // Items in the order bow, helmet, armor, arrow, shield (as the bot's items are drawn).
    public void EnemyCurrentItemsListReceived(int[] items)
    {
        enemyItems = items;
        // items[1] selects the helmet sprite and items[2] the armor sprite.
        enemyHelmetSR.sprite = helmetSprites[items[1]];
        enemyArmorSR.sprite = armorSprites[items[2]];
    }

    // The other side's arrow killed the player, or the bot's did here.
    public void PlayerKilled()
    {
        // The check ignores a second kill report for a round that has already ended.
        if (!isGameOver)
        {
            RoundOver(false);
        }
    }

    public void ReceivedRematchRPC(bool accept)
    {
        if (accept)
        {
            enemyRematchAccepted = true;
            enemyRematchSign.SetActive(true);
            // If this side has already accepted, the rematch starts now.
            CheckRematch();
        }
        else
        {
            // A refusal means the other side has left, so the rematch button is disabled for good.
            enemyLeftSign.SetActive(true);
            rematchButton.interactable = false;
        }
    }

    #endregion

    #region GameOver&Rematch

    private void RoundOver(bool won)
    {
        // Stops aiming and resets the bow, so a drag in progress neither shoots nor keeps its pull
        // sprite.
        isGameOver = true;
        aiming = false;
        BowPull(0);
        if (won)
        {
            roundKills++;
            // Lifetime totals are added and the saved total is reported to the matching
            // leaderboard; roundKills and roundDeaths count only this match.
            InventoryController.instance.Add2MultiTotalKills(1);
            GPGSController.instance.ReportScore2MultiKillLeaderboard(EncryptedPlayerPrefs.GetInt("MultiTotalKills", 0));
            SoundController.instance.PlayHitHeadSound();
        }
        else
        {
            roundDeaths++;
            InventoryController.instance.Add2MultiTotalDeaths(1);
            GPGSController.instance.ReportScore2MultiDeathLeaderboard(EncryptedPlayerPrefs.GetInt("MultiTotalDeaths", 0));
            SoundController.instance.PlayDeathPlayerSound();
        }
        // the kill share in percent, as the profile shows it
        int kills = EncryptedPlayerPrefs.GetInt("MultiTotalKills", 0);
        int deaths = EncryptedPlayerPrefs.GetInt("MultiTotalDeaths", 0);
        // With 3 kills and 1 death the report is 300 / 4 = 75.
        GPGSController.instance.ReportScore2MultiKDLeaderboard((100 * kills) / (kills + deaths));
        scoreText.text = roundKills + " - " + roundDeaths;
        winSign.SetActive(won);
        loseSign.SetActive(!won);
        gameOverScreen.SetActive(true);
    }

    public void ButtonRematch()
    {
        // A click counts only once, and only after the round has ended.
        if (!isGameOver || rematchAccepted)
        {
            return;
        }
        rematchAccepted = true;
        if (playWithBot)
        {
            // The bot accepts after 1 to 3 seconds.
            Invoke("BotRematch", Random.Range(1f, 3f));
        }
        else
        {
            serializer.SendRematchRPC(true);
        }
        // If the enemy has already accepted, the round restarts right away.
        CheckRematch();
    }

    private void CheckRematch()
    {
        if (isGameOver && rematchAccepted && enemyRematchAccepted)
        {
            StartRound();
        }
    }

    public void ButtonHome()
    {
        if (!playWithBot)
        {
            // Sending false makes the other side show enemyLeftSign and disable its rematch
            // button.
            serializer.SendRematchRPC(false);
        }
        PhotonNetwork.Disconnect();
        SceneManager.LoadScene("MainMenu");
    }

    #endregion
}
