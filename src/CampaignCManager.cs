using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Campaign of island 2 (map C, levels 31 to 60) in SingleMain: picks each wave of the played level, moves the
/// level's progress slider with the score and ends the level in victory at its kill goal. All three
/// island managers sit in SingleMain; only the one of the played island works.
/// </summary>
public class CampaignCManager : SingletonBehaviour<CampaignCManager>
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
        if (!InventoryController.instance.CampaignMode || InventoryController.instance.CampaignIslandNo != 2)
        {
            levelSlider.gameObject.SetActive(false);
            return;
        }
        levelSlider.minValue = 0;
        levelSlider.maxValue = LevelKills();
        levelSlider.value = 0;
    }

    /// <summary>Kills that win a level: 11 on level 31, one more on each level after; 3 dragons on a dragon level.</summary>
    private int LevelKills()
    {
        if (InventoryController.instance.DragonLevels.Contains(InventoryController.instance.CampaignLevel))
        {
            return 3;
        }
        return InventoryController.instance.CampaignLevel - 20;
    }

    #region Waves

    /// <summary>
    /// Spawns the next wave: one enemy at first, then up to three as the kills pass a third and two
    /// thirds of the goal, never more than the kills still missing. The kinds harden every five
    /// levels and take turns within the wave. On a dragon level each wave is one dragon.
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
        if (InventoryController.instance.DragonLevels.Contains(level))
        {
            kinds = new string[] { "dragon" };
        }
        else if (level <= 35)
        {
            kinds = new string[] { "red", "janissary", "bogatyr" };
        }
        else if (level <= 40)
        {
            kinds = new string[] { "janissary", "bogatyr", "templar" };
        }
        else if (level <= 45)
        {
            kinds = new string[] { "bogatyr", "templar", "templarBoss" };
        }
        else
        {
            kinds = new string[] { "templar", "templarBoss", "templarBossBig" };
        }
        int maxWave = kinds[0] == "dragon" ? 1 : 3;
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
