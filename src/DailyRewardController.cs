/*
 * Runs a daily login reward: it compares today's online day-of-year with a stored day and streak,
 * opens a popup previewing four days, and later grants coins and diamonds. Start calls
 * ShowPopupIfNeeded, which calls ShowDailyRewardScreen. That screen sets coinReward and
 * diamondReward, which the grant coroutine reads later. Collecting goes through a button handler
 * or a rewarded-video callback into _ButtonGiveDailyReward. That coroutine plays fly-in
 * animations, adds the amounts to EncryptedPlayerPrefs (doubled after a video), logs an analytics
 * event and hides the popup.
 */
using System.Collections;
using System.Collections.Generic;
using Firebase.Analytics;
using UnityEngine;
using UnityEngine.UI;

public class DailyRewardController : SingletonBehaviour<DailyRewardController> {

	[SerializeField] private GameObject dailyRewardPopup;

	[SerializeField] private Text coinText;
	[SerializeField] private Text diamondsText;
	[SerializeField] private Text[] dayTexts;
	[SerializeField] private Text[] coinRewardTexts;
	[SerializeField] private Text[] diamondRewardTexts;

	[SerializeField] GameObject coinPrefab;
	[SerializeField] GameObject diamondPrefab;
	[SerializeField] RectTransform startPlace;
	[SerializeField] RectTransform coinPlace;
	[SerializeField] RectTransform diamondPlace;

	private int coinReward;
	private int diamondReward;

	/// <summary>
	/// Set by either button, so only the first tap starts a grant or a video.
	/// </summary>
	private bool collectButtonPressed = false;

	public GameObject DailyRewardPopup {
		get { return dailyRewardPopup; }
	}

	private void Start() {
		// The popup opens on its own only when IsPromoteNumberDifferent is false.
		// ShowPopupIfNeeded is public, so it can also be called later.
		if (!SingletonBehaviour<OwnAdController>.instance.IsPromoteNumberDifferent) {
			ShowPopupIfNeeded();
		}
	}

	public void ShowPopupIfNeeded() {
		// DailyRewardShow is cleared at the end of this method, so the checks below run at most
		// once while it stays false.
		if (SingletonBehaviour<InventoryController>.instance.DailyRewardShow == false) {
			return;
		}

		// MinValue means no online time was available. The method returns without touching stored
		// state or the flag.
		System.DateTime currentTime = SingletonBehaviour<TimeManager>.instance.GetOnlineDateTime();
		if (currentTime == System.DateTime.MinValue) {
			return;
		}

		int curTimeDOY = currentTime.DayOfYear;
		// If nothing is stored, both values default to 0. A first run on day-of-year 1 then takes
		// the next-day branch (1 - 0 == 1) with reward day 0 + 1 = 1. Any other first day resets
		// to day 1, so the result is the same.
		int lastTimeDOY = EncryptedPlayerPrefs.GetInt("DR_LastDOY", 0);
		int lastRewardDay = EncryptedPlayerPrefs.GetInt("DR_LastRewardDay", 0);

		// Examples: a stored 365 or 366 with today 1 counts as the next day across the year end. A
		// stored 100 with today 103 breaks the streak and restarts at day 1.
		if (curTimeDOY == lastTimeDOY) {
			// Same day, do nothing
		} else if (curTimeDOY - lastTimeDOY == 1 || (curTimeDOY == 1 && (lastTimeDOY == 365 || lastTimeDOY == 366))) {
			// Succeeding days, give next reward
			ShowDailyRewardScreen(lastRewardDay + 1);
			EncryptedPlayerPrefs.SetInt("DR_LastDOY", curTimeDOY);
			EncryptedPlayerPrefs.SetInt("DR_LastRewardDay", lastRewardDay + 1);
		} else {
			// Reset cycle, give day1 reward
			ShowDailyRewardScreen(1);
			EncryptedPlayerPrefs.SetInt("DR_LastDOY", curTimeDOY);
			EncryptedPlayerPrefs.SetInt("DR_LastRewardDay", 1);
		}

		SingletonBehaviour<InventoryController>.instance.DailyRewardShow = false;
	}

	private void ShowDailyRewardScreen(int day) {
		dailyRewardPopup.SetActive(true);

		// The popup shows today plus the next three days. Each Text array must hold at least four
		// elements.
		int day2 = day + 1;
		int day3 = day + 2;
		int day4 = day + 3;

		dayTexts[0].text = LocalizationManager.Instance.GetText("DAY") + " " + day;
		dayTexts[0].font = LocalizationManager.Instance.GetFont();
		dayTexts[1].text = LocalizationManager.Instance.GetText("DAY") + " " + day2;
		dayTexts[1].font = LocalizationManager.Instance.GetFont();
		dayTexts[2].text = LocalizationManager.Instance.GetText("DAY") + " " + day3;
		dayTexts[2].font = LocalizationManager.Instance.GetFont();
		dayTexts[3].text = LocalizationManager.Instance.GetText("DAY") + " " + day4;
		dayTexts[3].font = LocalizationManager.Instance.GetFont();

		// These two fields are what the grant coroutine adds later, doubled for the video path.
		coinReward = GetRewardCoinCount(day);
		diamondReward = GetRewardDiamondCount(day);

		coinRewardTexts[0].text = coinReward + "";
		coinRewardTexts[0].font = LocalizationManager.Instance.GetFont();
		coinRewardTexts[1].text = GetRewardCoinCount(day + 1) + "";
		coinRewardTexts[1].font = LocalizationManager.Instance.GetFont();
		coinRewardTexts[2].text = GetRewardCoinCount(day + 2) + "";
		coinRewardTexts[2].font = LocalizationManager.Instance.GetFont();
		coinRewardTexts[3].text = GetRewardCoinCount(day + 3) + "";
		coinRewardTexts[3].font = LocalizationManager.Instance.GetFont();

		diamondRewardTexts[0].text = diamondReward + "";
		diamondRewardTexts[0].font = LocalizationManager.Instance.GetFont();
		diamondRewardTexts[1].text = GetRewardDiamondCount(day + 1) + "";
		diamondRewardTexts[1].font = LocalizationManager.Instance.GetFont();
		diamondRewardTexts[2].text = GetRewardDiamondCount(day + 2) + "";
		diamondRewardTexts[2].font = LocalizationManager.Instance.GetFont();
		diamondRewardTexts[3].text = GetRewardDiamondCount(day + 3) + "";
		diamondRewardTexts[3].font = LocalizationManager.Instance.GetFont();
	}

	/// <summary>
	/// Day 3 gives 3000 and day 14 gives 14000. From day 15 on it stays at 15000.
	/// </summary>
	private int GetRewardCoinCount(int day) {
		if (day < 15) {
			return day * 1000;
		}

		return 15000;
	}

	/// <summary>
	/// Day 1 gives 2 and day 7 gives 8. From day 8 on it stays capped at 8.
	/// </summary>
	private int GetRewardDiamondCount(int day) {
		if (day < 8) {
			return day + 1;
		}

		return 8;
	}

	public void ButtonGiveDailyReward() {
		if (!collectButtonPressed) {
			collectButtonPressed = true;
			StartCoroutine(_ButtonGiveDailyReward(false));
		}
	}

	public void Buttonx2Reward() {
		// The flag is set before the video plays, so repeated taps do nothing. The grant then
		// waits for one of the two public methods below.
		if (!collectButtonPressed && SingletonBehaviour<IronSourceController>.instance.IsRewardedVideoAvailable) {
			collectButtonPressed = true;
			SingletonBehaviour<IronSourceController>.instance.ShowRewardedVideo(RewardedResult.DailyRewardX2);
		}
	}

	public void GiveRewardAfterVideoCancelled() {
		StartCoroutine(_ButtonGiveDailyReward(false));
	}

	public void GiveX2RewardAfterVideo() {
		StartCoroutine(_ButtonGiveDailyReward(true));
	}

	private IEnumerator _ButtonGiveDailyReward(bool x2) {
		// Only today's labels show the doubled numbers before the animation.
		if (x2) {
			coinRewardTexts[0].text = (coinReward * 2) + "";
			diamondRewardTexts[0].text = (diamondReward * 2) + "";
		}

		// Timeline: a 0.5 s pause, then the 0.7 s flights. The currency is added as they land, and
		// the popup hides 0.8 s later, about 2 s in total.
		yield return new WaitForSeconds(0.5f);

		StartCoroutine(_CoinAddAnim());
		StartCoroutine(_DiamondAddAnim());

		yield return new WaitForSeconds(0.7f);

		if (x2) {
			CoinAdd(coinReward * 2);
			DiamondAdd(diamondReward * 2);
		} else {
			CoinAdd(coinReward);
			DiamondAdd(diamondReward);
		}

		FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventEarnVirtualCurrency, "DailyReward", diamondReward);

		yield return new WaitForSeconds(0.8f);

		dailyRewardPopup.SetActive(false);
	}

	/// <summary>
	/// Read, add, then write back. For example, 2500 stored plus a 3000 reward stores 5500 and
	/// updates the label.
	/// </summary>
	private void CoinAdd(int n) {
		int coinCount = EncryptedPlayerPrefs.GetInt("CoinCount", 0);
		coinCount += n;
		coinText.text = string.Empty + coinCount;
		EncryptedPlayerPrefs.SetInt("CoinCount", coinCount);
	}

	public void DiamondAdd(int n) {
		int diamondCount = EncryptedPlayerPrefs.GetInt("DiamondCount", 0);
		diamondCount += n;
		diamondsText.text = string.Empty + diamondCount;
		EncryptedPlayerPrefs.SetInt("DiamondCount", diamondCount);
	}

	private IEnumerator _CoinAddAnim() {
		SingletonBehaviour<SoundController>.instance.PlayMapCollectCoin(0f);

		// The copy is parented without keeping its prefab world position, then placed at
		// startPlace.
		GameObject coin = Instantiate(coinPrefab, GameObject.FindGameObjectWithTag("Canvas").transform, false);
		coin.transform.position = startPlace.position;

		float flightTime = 0.7f;

		Vector3 target = coinPlace.position;
		// The move and the fade to alpha 0.2 share flightTime, so the copy is destroyed just as it
		// arrives.
		LeanTween.move(coin, new Vector3(target.x, target.y, 0f), flightTime).setEaseInBack();
		LeanTween.alpha(coin.GetComponent<RectTransform>(), 0.2f, flightTime).setEaseInBack();

		yield return new WaitForSeconds(flightTime);

		Destroy(coin);
	}

	/// <summary>
	/// Same as the coin animation, but it flies to diamondPlace.
	/// </summary>
	private IEnumerator _DiamondAddAnim() {
		SingletonBehaviour<SoundController>.instance.PlayMapCollectCoin(0f);

		GameObject diamond = Instantiate(diamondPrefab, GameObject.FindGameObjectWithTag("Canvas").transform, false);
		diamond.transform.position = startPlace.position;

		float flightTime = 0.7f;

		Vector3 target = diamondPlace.position;
		LeanTween.move(diamond, new Vector3(target.x, target.y, 0f), flightTime).setEaseInBack();
		LeanTween.alpha(diamond.GetComponent<RectTransform>(), 0.2f, flightTime).setEaseInBack();

		yield return new WaitForSeconds(flightTime);

		Destroy(diamond);
	}
}
