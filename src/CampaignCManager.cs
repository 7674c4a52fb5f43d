/// <summary>
/// Campaign of island 2 (map C, levels 31 to 60, the same unlocked key as map B): 11 kills win level
/// 31, one more each level after, up to three enemies a wave; a dragon level is three dragons, one a
/// wave.
/// </summary>
public class CampaignCManager : CampaignManager<CampaignCManager>
{
    protected override int IslandNo { get { return 2; } }

    protected override string UnlockedLevelKey { get { return "CampaignUnlockedLevel"; } }

    protected override int LevelKills()
    {
        if (InventoryController.instance.DragonLevels.Contains(InventoryController.instance.CampaignLevel))
        {
            return 3;
        }
        return InventoryController.instance.CampaignLevel - 20;
    }

    protected override string[] WaveKinds(int level)
    {
        if (InventoryController.instance.DragonLevels.Contains(level))
        {
            return new string[] { "dragon" };
        }
        if (level <= 35)
        {
            return new string[] { "red", "janissary", "bogatyr" };
        }
        if (level <= 40)
        {
            return new string[] { "janissary", "bogatyr", "templar" };
        }
        if (level <= 45)
        {
            return new string[] { "bogatyr", "templar", "templarBoss" };
        }
        return new string[] { "templar", "templarBoss", "templarBossBig" };
    }

    protected override int MaxWave(int level)
    {
        return InventoryController.instance.DragonLevels.Contains(level) ? 1 : 3;
    }
}
