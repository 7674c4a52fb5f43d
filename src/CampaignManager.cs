using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An island's campaign in SingleMain: picks each wave of the played level, moves the level's
/// progress slider with the score and ends the level in victory at its kill goal. All three island
/// managers sit in SingleMain; only the one of the played island works.
/// </summary>
public abstract class CampaignManager<T> : SingletonBehaviour<T> where T : CampaignManager<T>
{
    [SerializeField] private Slider levelSlider;
    [SerializeField] private GameObject victoryScreen;
    [SerializeField] private Text victoryText;

    private bool isVictory;
    private float bat2ManTotal;

    #region Getters/Setters

    /// <summary>Bat kills add their Bat2ManRatio here; GameManager scores a man at each whole one.</summary>
    public float Bat2ManTotal
    {
        get { return bat2ManTotal; }
        set { bat2ManTotal = value; }
    }

    #endregion

    private void Start()
    {
        if (!InventoryController.instance.CampaignMode || InventoryController.instance.CampaignIslandNo != IslandNo)
        {
            levelSlider.gameObject.SetActive(false);
            return;
        }
        levelSlider.minValue = 0;
        levelSlider.maxValue = LevelKills();
        levelSlider.value = 0;
    }

    /// <summary>The island's number (InventoryController.CampaignIslandNo).</summary>
    protected abstract int IslandNo { get; }

    /// <summary>The saved key of the island's highest unlocked level, the one its map reads.</summary>
    protected abstract string UnlockedLevelKey { get; }

    /// <summary>Kills that win the played level.</summary>
    protected abstract int LevelKills();

    /// <summary>The enemy kinds of a level, taking turns within a wave.</summary>
    protected abstract string[] WaveKinds(int level);

    /// <summary>The most enemies a wave of this level holds.</summary>
    protected abstract int MaxWave(int level);

    #region Waves

    /// <summary>
    /// Spawns the next wave: one enemy at first, more as the kills pass a third and two thirds of
    /// the goal, up to the level's most, never more than the kills still missing.
    /// </summary>
    public void InstantiateActiveEnemies(int score)
    {
        if (isVictory)
        {
            return;
        }
        int level = InventoryController.instance.CampaignLevel;
        int kills = LevelKills();
        string[] kinds = WaveKinds(level);
        int maxWave = MaxWave(level);
        int wave = Mathf.Min(Mathf.Min(1 + score * 3 / kills, maxWave), kills - score);
        for (int i = 0; i < wave; i++)
        {
            GameManager.instance.InstantiateCampaignEnemy(kinds[(score + i) % kinds.Length]);
        }
    }

    #endregion

    #region Progress

    public void ChangeSliderValue(int score)
    {
        levelSlider.maxValue = LevelKills();
        levelSlider.value = score;
        if (score >= LevelKills() && !isVictory)
        {
            Victory();
        }
    }

    /// <summary>
    /// Ends the match won: IsGameOver stops the next wave and the player's death, and the victory
    /// screen offers the coins earned once more for a video (UIMain's victory buttons).
    /// </summary>
    private void Victory()
    {
        isVictory = true;
        GameManager.instance.IsGameOver = true;
        victoryScreen.SetActive(true);
        victoryText.text = LocalizationManager.Instance.GetText("WATCH_VIDEO_1") + GameManager.instance.CoinsEarned + LocalizationManager.Instance.GetText("WATCH_VIDEO_2");
        victoryText.font = LocalizationManager.Instance.GetFont();
    }

    /// <summary>Opens the island's next town when the highest unlocked level was won, then goes back to the map.</summary>
    public void LevelPassed()
    {
        int level = InventoryController.instance.CampaignLevel;
        if (level >= EncryptedPlayerPrefs.GetInt(UnlockedLevelKey, 1))
        {
            EncryptedPlayerPrefs.SetInt(UnlockedLevelKey, level + 1);
        }
        UIMain.instance.Back2CampaignMap();
    }

    public void GiveX2CoinsAfterUnityAd()
    {
        GameManager.instance.CoinAdd(GameManager.instance.CoinsEarned);
        LevelPassed();
    }

    #endregion
}
