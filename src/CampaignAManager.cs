using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Campaign of island 0 (map A) in SingleMain: picks each wave of the played level, moves the
/// level's progress slider with the score and ends the level in victory at its kill goal. All three
/// island managers sit in SingleMain; only the one of the played island works.
/// </summary>
public class CampaignAManager : SingletonBehaviour<CampaignAManager>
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
        if (!InventoryController.instance.CampaignMode || InventoryController.instance.CampaignIslandNo != 0)
        {
            levelSlider.gameObject.SetActive(false);
            return;
        }
        levelSlider.minValue = 0;
        levelSlider.maxValue = LevelKills();
        levelSlider.value = 0;
    }

    /// <summary>Kills that win a level: 6 on level 1, one more on each level after.</summary>
    private int LevelKills()
    {
        return 5 + InventoryController.instance.CampaignLevel;
    }

    #region Waves

    /// <summary>
    /// Spawns the next wave: one enemy at first, up to two from level 6 and three from level 16 as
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
            kinds = new string[] { "green" };
        }
        else if (level <= 10)
        {
            kinds = new string[] { "green", "yellow" };
        }
        else if (level <= 15)
        {
            kinds = new string[] { "yellow", "red" };
        }
        else if (level <= 20)
        {
            kinds = new string[] { "yellow", "red", "janissary" };
        }
        else if (level <= 25)
        {
            kinds = new string[] { "red", "janissary", "bogatyr" };
        }
        else
        {
            kinds = new string[] { "red", "bogatyr", "templar" };
        }
        int maxWave = level <= 5 ? 1 : (level <= 15 ? 2 : 3);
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

    /// <summary>Opens the next town of map A when the highest unlocked level was won, then goes back to the map.</summary>
    public void LevelPassed()
    {
        int level = InventoryController.instance.CampaignLevel;
        if (level >= EncryptedPlayerPrefs.GetInt("Campaign_A_UnlockedLevel", 1))
        {
            EncryptedPlayerPrefs.SetInt("Campaign_A_UnlockedLevel", level + 1);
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
