using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Campaign of island 1 (map B, levels 1 to 30) in SingleMain: picks each wave of the played level, moves the
/// level's progress slider with the score and ends the level in victory at its kill goal. All three
/// island managers sit in SingleMain; only the one of the played island works.
/// </summary>
public class CampaignBManager : SingletonBehaviour<CampaignBManager>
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
        if (!InventoryController.instance.CampaignMode || InventoryController.instance.CampaignIslandNo != 1)
        {
            levelSlider.gameObject.SetActive(false);
            return;
        }
        levelSlider.minValue = 0;
        levelSlider.maxValue = LevelKills();
        levelSlider.value = 0;
    }

    /// <summary>Kills that win a level: 9 on level 1, one more on each level after.</summary>
    private int LevelKills()
    {
        return 8 + InventoryController.instance.CampaignLevel;
    }

    #region Waves

    /// <summary>
    /// Spawns the next wave: one enemy at first, up to two from level 4 and three from level 13 as
    /// the kills pass a third and two thirds of the goal, never more than the kills still missing.
    /// The kinds harden every five levels and take turns within the wave.
    /// </summary>
    public void InstantiateActiveEnemies(int score)
    {
        if (isVictory)
        {
            return;
        }
        int level = InventoryController.instance.CampaignLevel;
        int kills = LevelKills();
        string[] kinds;
        if (level <= 5)
        {
            kinds = new string[] { "green", "yellow" };
        }
        else if (level <= 10)
        {
            kinds = new string[] { "yellow", "red" };
        }
        else if (level <= 15)
        {
            kinds = new string[] { "red", "janissary" };
        }
        else if (level <= 20)
        {
            kinds = new string[] { "red", "janissary", "bogatyr" };
        }
        else if (level <= 25)
        {
            kinds = new string[] { "janissary", "bogatyr", "templar" };
        }
        else
        {
            kinds = new string[] { "bogatyr", "templar", "templarBoss" };
        }
        int maxWave = level <= 3 ? 1 : (level <= 12 ? 2 : 3);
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

    /// <summary>Opens the next town of maps B and C when the highest unlocked level was won, then goes back to the map.</summary>
    public void LevelPassed()
    {
        int level = InventoryController.instance.CampaignLevel;
        if (level >= EncryptedPlayerPrefs.GetInt("CampaignUnlockedLevel", 1))
        {
            EncryptedPlayerPrefs.SetInt("CampaignUnlockedLevel", level + 1);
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
