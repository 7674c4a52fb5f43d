using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// On a passed town's "Slider{n}" of a campaign map: fills the slider over the town's coin interval
/// (the Town{n}StartTime and Town{n}TimeInterval keys the map writes, local time like the map) and
/// then shows the town's coin popup "Coin{n}" with its reward. A town with auto collect pays on the
/// opening of the map instead, through AutoCollectedCoins, and starts again.
/// </summary>
public class RewardTimer : MonoBehaviour
{
    [SerializeField] private int coinReward = 100;

    private int townNo;
    private string keyPrefix;
    private DateTime startTime;
    private float interval;
    private int autoCollectedCoins;

    public int AutoCollectedCoins
    {
        get { return autoCollectedCoins; }
    }

    private void OnEnable()
    {
        townNo = int.Parse(gameObject.name.Substring("Slider".Length));
        // Map A keeps its towns under "Campaign_A_...", maps B and C under "Campaign...".
        keyPrefix = SingletonBehaviour<UICampaignMapA>.instance ? "Campaign_A_" : "Campaign";
        // A town passed since the last visit has no timer yet: it starts now.
        if (EncryptedPlayerPrefs.GetString(keyPrefix + "Town" + townNo + "StartTime", "") == "")
        {
            ResetTimer();
        }
        ReadTimer();
    }

    private void Start()
    {
        if (SecondsPassed() >= interval && EncryptedPlayerPrefs.GetInt(keyPrefix + "AutoCollectLevel" + townNo, 0) == 1)
        {
            autoCollectedCoins = coinReward;
            ResetTimer();
            ReadTimer();
        }
    }

    private void Update()
    {
        double passed = SecondsPassed();
        GetComponent<Slider>().value = (float)(passed / interval);
        if (passed >= interval)
        {
            Transform coin = transform.parent.Find("Coin" + townNo);
            coin.Find("Text").GetComponent<Text>().text = "" + coinReward;
            coin.gameObject.SetActive(true);
            gameObject.SetActive(false);
        }
    }

    private void ReadTimer()
    {
        // The map writes the start as "year,month,day,hour,minute,second" with no zero padding.
        string[] fields = EncryptedPlayerPrefs.GetString(keyPrefix + "Town" + townNo + "StartTime", "").Split(',');
        startTime = new DateTime(int.Parse(fields[0]), int.Parse(fields[1]), int.Parse(fields[2]), int.Parse(fields[3]), int.Parse(fields[4]), int.Parse(fields[5]));
        interval = EncryptedPlayerPrefs.GetFloat(keyPrefix + "Town" + townNo + "TimeInterval", 21600f);
    }

    private double SecondsPassed()
    {
        return (DateTime.Now - startTime).TotalSeconds;
    }

    /// <summary>The map hides the coin popup, writes a new start time and interval and shows the slider.</summary>
    private void ResetTimer()
    {
        if (SingletonBehaviour<UICampaignMapA>.instance)
        {
            SingletonBehaviour<UICampaignMapA>.instance.ResetCoinTimer(townNo);
        }
        else if (SingletonBehaviour<UICampaignMapB>.instance)
        {
            SingletonBehaviour<UICampaignMapB>.instance.ResetCoinTimer(townNo);
        }
        else
        {
            SingletonBehaviour<UICampaignMapC>.instance.ResetCoinTimer(townNo);
        }
    }
}
