/// <summary>
/// What a rewarded video pays for; IronSourceController hands the reward to the screen that asked.
/// </summary>
public enum RewardedResult
{
    Revive, SingleX2Coins, CampaignX2Coins, InGamePotion, InGameBow, InGameArrow, InGameShield, AutoCollectX2, DailyRewardX2
}
