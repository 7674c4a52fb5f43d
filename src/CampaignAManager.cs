/// <summary>
/// Campaign of island 0 (map A): 6 kills win level 1, one more each level after; one enemy a wave
/// up to level 5, two up to level 15, then three; the kinds harden every five levels.
/// </summary>
public class CampaignAManager : CampaignManager<CampaignAManager>
{
    protected override int IslandNo { get { return 0; } }

    protected override string UnlockedLevelKey { get { return "Campaign_A_UnlockedLevel"; } }

    protected override int LevelKills()
    {
        return 5 + InventoryController.instance.CampaignLevel;
    }

    protected override string[] WaveKinds(int level)
    {
        if (level <= 5)
        {
            return new string[] { "green" };
        }
        if (level <= 10)
        {
            return new string[] { "green", "yellow" };
        }
        if (level <= 15)
        {
            return new string[] { "yellow", "red" };
        }
        if (level <= 20)
        {
            return new string[] { "yellow", "red", "janissary" };
        }
        if (level <= 25)
        {
            return new string[] { "red", "janissary", "bogatyr" };
        }
        return new string[] { "red", "bogatyr", "templar" };
    }

    protected override int MaxWave(int level)
    {
        return level <= 5 ? 1 : (level <= 15 ? 2 : 3);
    }
}
