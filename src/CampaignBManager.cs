/// <summary>
/// Campaign of island 1 (map B, levels 1 to 30): 9 kills win level 1, one more each level after;
/// one enemy a wave up to level 3, two up to level 12, then three; the kinds harden every five
/// levels.
/// </summary>
public class CampaignBManager : CampaignManager<CampaignBManager>
{
    protected override int IslandNo { get { return 1; } }

    protected override string UnlockedLevelKey { get { return "CampaignUnlockedLevel"; } }

    protected override int LevelKills()
    {
        return 8 + InventoryController.instance.CampaignLevel;
    }

    protected override string[] WaveKinds(int level)
    {
        if (level <= 5)
        {
            return new string[] { "green", "yellow" };
        }
        if (level <= 10)
        {
            return new string[] { "yellow", "red" };
        }
        if (level <= 15)
        {
            return new string[] { "red", "janissary" };
        }
        if (level <= 20)
        {
            return new string[] { "red", "janissary", "bogatyr" };
        }
        if (level <= 25)
        {
            return new string[] { "janissary", "bogatyr", "templar" };
        }
        return new string[] { "bogatyr", "templar", "templarBoss" };
    }

    protected override int MaxWave(int level)
    {
        return level <= 3 ? 1 : (level <= 12 ? 2 : 3);
    }
}
