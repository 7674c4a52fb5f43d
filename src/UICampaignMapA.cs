/*
 * Runs the campaign map screen for island A. On start it reads the saved coin, diamond and
 * unlocked-level values, scrolls the map toward the current town, finds each town's child objects
 * by name and sets which towns can be played. Tapping a town does one of three things: it collects
 * a ready coin reward, opens a replay popup with an auto-collect upgrade, or sets the campaign
 * fields on InventoryController and loads a battle scene. Coins and diamonds are read from
 * EncryptedPlayerPrefs, changed and written back each time, and the on-screen labels are refreshed
 * in the same step. The per-town arrays are indexed by town number starting at 1, so SetVariables
 * must run before anything that uses them.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Firebase.Analytics;

public class UICampaignMapA : SingletonBehaviour<UICampaignMapA> {
	[SerializeField]
	private ScrollRect scrollRect;
	[SerializeField]
	private GameObject fightAgainPopup;
	[SerializeField]
	private GameObject autoCollectButton;
	[SerializeField]
	private GameObject autoCollectTick;
	[SerializeField]
	private GameObject autoCollectInfoPopup;
	[SerializeField]
	private GameObject autoColCoinsPopup;
	[SerializeField]
	private Text autoColCoinsPopupText;
	[SerializeField]
	private Text coinText;
	[SerializeField]
	private Text diamondsText;
	[SerializeField]
	private GameObject coinPrefab;
	[SerializeField]
	private RectTransform coinPlace;
	[SerializeField]
	private GameObject diamondPrefab;
	[SerializeField]
	private RectTransform diamondPlace;
	[SerializeField]
	private GameObject iAPPanel;
	[SerializeField]
	private GameObject ratePanel;

	private GameObject[] towns;
	private GameObject[] townCoinPopup;
	private GameObject[] townSliders;
	private GameObject[] nextTownImage;
	private GameObject[] magnetImage;

	/// <summary>
	/// Starts at 30 and is replaced in SetVariables by the tagged town count plus one, so the
	/// scroll logic in Start still sees 30.
	/// </summary>
	private int townCount = 30;
	/// <summary>
	/// Town picked in the replay popup, read later by ButtonFightAgainYes and ButtonAutoCollectYes.
	/// </summary>
	private int fightAgainLevel = 1;
	/// <summary>
	/// Sum set by _CheckAutoCollectTotal, then granted once by the OK button or doubled after a
	/// rewarded video.
	/// </summary>
	private int totalAutoCollCoins;

	void Start () {
		int coinCount = EncryptedPlayerPrefs.GetInt ("CoinCount", 0);
		coinText.text = "" + coinCount;
		int diamonds = EncryptedPlayerPrefs.GetInt ("DiamondCount", 0);
		diamondsText.text = "" + diamonds;

		int unlockedLevel = EncryptedPlayerPrefs.GetInt ("Campaign_A_UnlockedLevel", 1);
		// Levels 1 to 3 pin the map to the left edge, and levels above 26 (30 minus 4) pin it to
		// the right. Between those, a growing offset is used, for example level 12 gives (12 - 2)
		// / 30, about 0.33.
		if (unlockedLevel < 4) {
			scrollRect.horizontalNormalizedPosition = 0f;
		}
		else if (unlockedLevel > townCount - 4) {
			scrollRect.horizontalNormalizedPosition = 1f;
		}
		else if (unlockedLevel <= 10) {
			scrollRect.horizontalNormalizedPosition = (unlockedLevel - 3f) / 30f;
		}
		else if (unlockedLevel <= 15) {
			scrollRect.horizontalNormalizedPosition = (unlockedLevel - 2f) / 30f;
		}
		else if (unlockedLevel <= 20) {
			scrollRect.horizontalNormalizedPosition = (unlockedLevel - 1f) / 30f;
		}
		else {
			scrollRect.horizontalNormalizedPosition = (unlockedLevel / 30f);
		}

		// InitializeLevels indexes the arrays that SetVariables allocates, so this order is
		// required.
		SetVariables ();
		InitializeLevels ();

		// The totals are summed only after a delay inside the coroutine, so this call returns at
		// once.
		StartCoroutine (_CheckAutoCollectTotal ());
		RateCheck ();
	}

	private void Update () {
		// Escape closes the open popup in a fixed priority order, and only returns to the island
		// screen when no popup is showing.
		if (Input.GetKeyDown (KeyCode.Escape)) {
			if (autoColCoinsPopup.activeSelf) {
				ButtonAutoColCoinsPopupOK ();
			}
			else if (fightAgainPopup.activeSelf) {
				ButtonFightAgainNo ();
			}
			else if (iAPPanel.activeSelf) {
				ButtonIAPDone ();
			}
			else if (ratePanel.activeSelf) {
				ratePanel.GetComponent<RatePopupScript> ().ButtonRatePopupLater ();
			}
			else {
				ButtonHome ();
			}
		}
	}

	/// <summary>
	/// Shows the rate panel when the last completed level (unlocked level minus one) equals any of
	/// the three levels from FirebaseController. A stored ShowRatePanel of -1 turns this off. For
	/// example, unlocked level 6 checks against 5.
	/// </summary>
	private void RateCheck () {
		ratePanel.SetActive (false);
		int unlockedLevel = EncryptedPlayerPrefs.GetInt ("Campaign_A_UnlockedLevel", 1);
		int showRate = EncryptedPlayerPrefs.GetInt ("ShowRatePanel", 0);
		if (showRate != -1) {
			if (unlockedLevel - 1 == FirebaseController.instance.GetRateScreenShow1Level () ||
				unlockedLevel - 1 == FirebaseController.instance.GetRateScreenShow2Level () ||
				unlockedLevel - 1 == FirebaseController.instance.GetRateScreenShow3Level ()) {
				ratePanel.SetActive (true);
			}
		}
	}

	public void ButtonHome () {
		SoundController.instance.PlayButtonClickSound (0f);
		SceneManager.LoadScene ("CampaignIsland");
	}

	private void SetVariables () {
		// The extra slot leaves index 0 empty so town i sits at index i: 30 tagged towns give
		// arrays of length 31. Each "Town-i" object and its children "Coin i", "Slider i",
		// "NextTownImage i" and "MagnetImage i" must exist, or the lookup throws.
		townCount = GameObject.FindGameObjectsWithTag ("Town").Length + 1;
		towns = new GameObject[townCount];
		townCoinPopup = new GameObject[townCount];
		townSliders = new GameObject[townCount];
		nextTownImage = new GameObject[townCount];
		magnetImage = new GameObject[townCount];
		for (int i = 1; i < townCount; i++) {
			GameObject town = GameObject.Find ("Town-" + i);
			towns[i] = town;
			townCoinPopup [i] = town.transform.Find ("Coin" + i).gameObject;
			townSliders [i] = town.transform.Find ("Slider" + i).gameObject;
			nextTownImage [i] = town.transform.Find ("NextTownImage" + i).gameObject;
			magnetImage [i] = town.transform.Find ("MagnetImage" + i).gameObject;
		}
	}

	private void InitializeLevels () {
		int unlockedLevel = EncryptedPlayerPrefs.GetInt ("Campaign_A_UnlockedLevel", 1);
		Debug.Log ("unlocked level: " + unlockedLevel);
		// Towns below the unlocked level count as beaten and show their slider. The unlocked town
		// shows the next-town marker. Higher towns get a disabled button. Any reachable town whose
		// auto-collect flag is 1 shows the magnet image.
		for (int i = 1; i < towns.Length; i++) {
			if (i <= unlockedLevel) {
				towns [i].GetComponent<Button> ().interactable = true;
				if (i < unlockedLevel) {
					townSliders [i].SetActive (true);
					nextTownImage [i].SetActive (false);
				}
				else {
					nextTownImage [i].SetActive (true);
				}
				int autoCollectLevel = EncryptedPlayerPrefs.GetInt ("Campaign_A_AutoCollectLevel" + i, 0);
				if (autoCollectLevel == 1) {
					magnetImage [i].SetActive (true);
				}
			}
			else {
				towns [i].GetComponent<Button> ().interactable = false;
				nextTownImage [i].SetActive (false);
			}
		}
	}

	private IEnumerator _CheckAutoCollectTotal () {
		yield return new WaitForSeconds (1.5f);
		totalAutoCollCoins = 0;
		// Index 0 is never filled, and Unity's null check on the element skips it. Inactive timers
		// are included through the true argument.
		for (int i = 0; i < townSliders.Length; i++) {
			if (townSliders [i]) {
				totalAutoCollCoins += townSliders [i].GetComponentInChildren<RewardTimer> (true).AutoCollectedCoins;
			}
		}
		// The popup appears only for a positive sum. The amount is placed between two localized
		// text pieces.
		if (totalAutoCollCoins > 0) {
			autoColCoinsPopup.SetActive (true);
			autoColCoinsPopupText.text = LocalizationManager.Instance.GetText ("AUTO_COLLECT_MESSAGE_1") + totalAutoCollCoins + LocalizationManager.Instance.GetText ("AUTO_COLLECT_MESSAGE_2");
			autoColCoinsPopupText.font = LocalizationManager.Instance.GetFont ();
		}
	}

	/// <summary>
	/// Grants the sum once, and the coin flies from the popup text toward the coin counter.
	/// </summary>
	public void ButtonAutoColCoinsPopupOK () {
		CoinAdd (totalAutoCollCoins);
		StartCoroutine (_CoinAddAnim (autoColCoinsPopupText.transform.position));
		autoColCoinsPopup.SetActive (false);
	}

	public void ButtonAutoColCoinsPopupCollectX2 () {
		SingletonBehaviour<IronSourceController>.instance.ShowRewardedVideo (RewardedResult.AutoCollectX2);
	}

	/// <summary>
	/// Runs after the rewarded video and grants double the sum, for example 150 becomes 300.
	/// </summary>
	public void AutoColCoinsX2VideoWatched () {
		CoinAdd (totalAutoCollCoins * 2);
		StartCoroutine (_CoinAddAnim (autoColCoinsPopupText.transform.position));
		autoColCoinsPopup.SetActive (false);
	}

	public void ButtonLevel (int levelNo) {
		if (townCoinPopup [levelNo].activeSelf) {
			// An active coin popup means the reward is ready. The amount is parsed from its Text
			// child, so that label must hold a plain integer or int.Parse throws.
			int coins = int.Parse (townCoinPopup [levelNo].transform.Find ("Text").GetComponent<Text> ().text);
			CoinAdd (coins);
			StartCoroutine (_CoinAddAnim (levelNo));
			ResetCoinTimer (levelNo);
		}
		else {
			int unlockedLevel = EncryptedPlayerPrefs.GetInt ("Campaign_A_UnlockedLevel", 1);
			// A level below the unlocked one is already beaten, so the replay popup opens and the
			// auto-collect controls show whether this town's flag is set.
			if (levelNo < unlockedLevel) {
				fightAgainPopup.SetActive (true);
				fightAgainLevel = levelNo;
				int showAutoCollect = EncryptedPlayerPrefs.GetInt ("Campaign_A_AutoCollectLevel" + levelNo, 0);
				if (showAutoCollect == 1) {
					autoCollectTick.SetActive (true);
					autoCollectButton.SetActive (false);
				}
				else {
					autoCollectTick.SetActive (false);
					autoCollectButton.SetActive (true);
				}
			}
			else {
				// Island A is index 0. Level 1 goes to the tutorial scene until TutorialFinished
				// is no longer 0.
				InventoryController.instance.CampaignMode = true;
				InventoryController.instance.CampaignIslandNo = 0;
				InventoryController.instance.CampaignLevel = levelNo;
				if(levelNo == 1 && EncryptedPlayerPrefs.GetInt("TutorialFinished", 0) == 0) {
					SceneManager.LoadScene("Tutorial");
				}
				else {
					SceneManager.LoadScene("SingleMain");
				}
			}
		}
	}

	public void ButtonIAP () {
		SoundController.instance.PlayButtonClickSound (0f);
		iAPPanel.SetActive (true);
	}

	public void ButtonIAPDone () {
		SoundController.instance.PlayButtonClickSound (0f);
		iAPPanel.SetActive (false);
	}

	public void ButtonFightAgainYes () {
		fightAgainPopup.SetActive (false);
		InventoryController.instance.CampaignMode = true;
		InventoryController.instance.CampaignIslandNo = 0;
		InventoryController.instance.CampaignLevel = fightAgainLevel;
		SceneManager.LoadScene ("SingleMain");
	}

	public void ButtonFightAgainNo () {
		fightAgainPopup.SetActive (false);
	}

	public void ButtonAutoCollectYes () {
		// Costs 25 diamonds. If the balance is too low, nothing is stored and the purchase panel
		// opens instead.
		if (DiamondRemove(25)) {
			EncryptedPlayerPrefs.SetInt ("Campaign_A_AutoCollectLevel" + fightAgainLevel, 1);
			autoCollectTick.SetActive (true);
			autoCollectButton.SetActive (false);
			magnetImage[fightAgainLevel].SetActive (true);
		}
		else {
			ButtonIAP ();
		}
	}

	public void ButtonAutoCollectInfo () {
		autoCollectInfoPopup.SetActive (true);
	}

	public void ButtonAutoCollectInfoCross () {
		autoCollectInfoPopup.SetActive (false);
	}

	/// <summary>
	/// Hides the ready popup, stores a new start time and interval for the town, and shows its
	/// slider again so the timer restarts.
	/// </summary>
	public void ResetCoinTimer (int townNo) {
		townCoinPopup [townNo].SetActive (false);
		SetLevelStartTime (townNo);
		SetLevelPassedTime (townNo);
		townSliders [townNo].SetActive (true);
	}

	public void SetLevelPassedTime (int townNo) {
		// Random.value lies in [0, 1], which gives a 10% chance of 4 hours, a 10% chance of 8
		// hours and otherwise 6 hours. The interval is stored in seconds, so 6 hours is 21600.
		float newPassedTime = 6f * 60f * 60f; // 6 hours
		float rnd = Random.value;
		if (rnd < 0.1f) {
			newPassedTime = 4f * 60f * 60f; // 4 hours
		}
		else if (rnd > 0.9f) {
			newPassedTime = 8f * 60f * 60f; // 8 hours
		}
		EncryptedPlayerPrefs.SetFloat ("Campaign_A_Town" + townNo + "TimeInterval", newPassedTime);
	}

	private void SetLevelStartTime (int townNo) {
		System.DateTime time = System.DateTime.Now;
		// Local time is saved as comma-separated year, month, day, hour, minute and second with no
		// zero padding, so any reader must split on commas and parse each number.
		string timeStr = time.Year + "," + time.Month + "," + time.Day + "," + time.Hour + "," + time.Minute + "," + time.Second;
		EncryptedPlayerPrefs.SetString ("Campaign_A_Town" + townNo + "StartTime", timeStr);
	}

	public void CoinAddAnim (int reward, int levelNo) {
		CoinAdd (reward);
		StartCoroutine (_CoinAddAnim (levelNo));
	}

	/// <summary>
	/// Starts the coin at the town's popup, flies it over 0.7 seconds to the coin counter while
	/// fading to alpha 0.2, then destroys it.
	/// </summary>
	private IEnumerator _CoinAddAnim (int levelNo) {
		SoundController.instance.PlayMapCollectCoin (0f);
		GameObject coin = Instantiate (coinPrefab, GameObject.FindGameObjectWithTag ("Canvas").transform, false);
		coin.transform.position = townCoinPopup [levelNo].transform.position;
		float coincaseanimTime = 0.7f;
		Vector3 ctp = coinPlace.position;
		LeanTween.move (coin, new Vector3 (ctp.x, ctp.y, 0f), coincaseanimTime).setEaseInBack ();
		LeanTween.alpha (coin.GetComponent<RectTransform> (), 0.2f, coincaseanimTime).setEaseInBack ();
		yield return new WaitForSeconds (coincaseanimTime);
		Destroy (coin);
	}

	/// <summary>
	/// Same flight, but starting from a given world position and reparented under the Canvas.
	/// </summary>
	private IEnumerator _CoinAddAnim (Vector3 pos) {
		SoundController.instance.PlayMapCollectCoin (0f);
		GameObject coin = Instantiate (coinPrefab, pos, Quaternion.identity);
		coin.transform.SetParent (GameObject.FindGameObjectWithTag ("Canvas").transform, false);
		float coincaseanimTime = 0.7f;
		Vector3 ctp = coinPlace.position;
		LeanTween.move (coin, new Vector3 (ctp.x, ctp.y, 0f), coincaseanimTime).setEaseInBack ();
		LeanTween.alpha (coin.GetComponent<RectTransform> (), 0.2f, coincaseanimTime).setEaseInBack ();
		yield return new WaitForSeconds (coincaseanimTime);
		Destroy (coin);
	}

	/// <summary>
	/// Same flight as the coin overloads, using the diamond prefab and ending at the diamond
	/// counter.
	/// </summary>
	private IEnumerator _DiamondAddAnim (Vector3 pos) {
		SoundController.instance.PlayMapCollectCoin (0f);
		GameObject diamond = Instantiate (diamondPrefab, pos, Quaternion.identity);
		diamond.transform.SetParent (GameObject.FindGameObjectWithTag ("Canvas").transform, false);
		float coincaseanimTime = 0.7f;
		Vector3 ctp = diamondPlace.position;
		LeanTween.move (diamond, new Vector3 (ctp.x, ctp.y, 0f), coincaseanimTime).setEaseInBack ();
		LeanTween.alpha (diamond.GetComponent<RectTransform> (), 0.2f, coincaseanimTime).setEaseInBack ();
		yield return new WaitForSeconds (coincaseanimTime);
		Destroy (diamond);
	}

	/// <summary>
	/// Reads the balance, adds n, updates the label, saves it and logs an earn-currency analytics
	/// event with n.
	/// </summary>
	private void CoinAdd (int n) {
		int coinCount = EncryptedPlayerPrefs.GetInt ("CoinCount", 0);
		coinCount += n;
		coinText.text = "" + coinCount;
		EncryptedPlayerPrefs.SetInt ("CoinCount", coinCount);
		FirebaseAnalytics.LogEvent (FirebaseAnalytics.EventEarnVirtualCurrency,
			"MapA_Coin",
			n);
	}

	public void DiamondAdd (int n) {
		int diamond = EncryptedPlayerPrefs.GetInt ("DiamondCount", 0);
		diamond += n;
		diamondsText.text = "" + diamond;
		EncryptedPlayerPrefs.SetInt ("DiamondCount", diamond);
		FirebaseAnalytics.LogEvent (FirebaseAnalytics.EventEarnVirtualCurrency,
			"MapA_Diamond",
			n);
	}

	/// <summary>
	/// Only deducts when the balance covers n. Otherwise it returns false and leaves the stored
	/// value and label unchanged.
	/// </summary>
	private bool DiamondRemove (int n) {
		int diamond = EncryptedPlayerPrefs.GetInt ("DiamondCount", 0);
		if (diamond >= n) {
			diamond -= n;
			EncryptedPlayerPrefs.SetInt ("DiamondCount", diamond);
			diamondsText.text = "" + diamond;
			SoundController.instance.PlayDiamondSpend (0f);
			return true;
		}
		else {
			return false;
		}
	}

	void OnDestroy () {
		// Saves the map scroll position on InventoryController when this screen is destroyed.
		InventoryController.instance.HorizontalNormalizedPositionA = scrollRect.horizontalNormalizedPosition;
	}
}
