/*
 * Runs the profile screen: it previews the player's equipped gear, shows saved statistics, and
 * lets the player change equipment and buy extra item slots. On Start it copies the current
 * choices from InventoryController into the sprite renderers and item slots, then fills the
 * statistics texts from EncryptedPlayerPrefs through LocalizationManager. Each equipment button
 * writes its choice back to InventoryController and swaps the matching preview sprites, so the
 * preview and the stored inventory change together. Item slots depend on the stored
 * "ActiveItemsCount"; a new slot costs coins, or diamonds through a popup when the coins are
 * short.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UIProfile : SingletonBehaviour<UIProfile> {
	// IAP panel objects
	[SerializeField] private GameObject iAPPanel;
	// statistics
	[SerializeField] private Text CoinsSpentText;
	[SerializeField] private Text HoursPlayedText;
	[SerializeField] private Text SingleMaxKillText;
	[SerializeField] private Text SingleTotalKillText;
	[SerializeField] private Text SingleTotalDeathsText;
	[SerializeField] private Text SingleKillDeathRatioText;
	[SerializeField] private Text MultiTotalKillText;
	[SerializeField] private Text MultiTotalDeathsText;
	[SerializeField] private Text MultiKillDeathRatioText;
	// category images
	[SerializeField] private Image[] categoryImages;
	[SerializeField] private Sprite catNormalSprite;
	[SerializeField] private Sprite catPressedSprite;
	[SerializeField] private GameObject [] catContainers;
	// button images
	[SerializeField] private Image[] buttonImages;
	[SerializeField] private Sprite[] normalSprites;
	[SerializeField] private Sprite[] pressedSprites;
	//container objects
	[SerializeField] private GameObject [] containers;
	// arrow attributes
	[SerializeField] private GameObject arrowFireAnim;
	[SerializeField] private GameObject arrowStrongAnim;
	// character related objects
	[SerializeField] private SpriteRenderer arrowSR;
	/// <summary>
	/// Indexed by the bow value in GetCurrentItems and ButtonBows, and by index + 8 in
	/// ButtonCharacters, so it must also hold entries beyond the bow range for characters.
	/// </summary>
	[SerializeField] private Sprite[] arrowSprites;
	[SerializeField] private SpriteRenderer bowSR;
	[SerializeField] private Sprite[] bowSprites;
	[SerializeField] private SpriteRenderer sadakSR;
	[SerializeField] private Sprite[] sadakSprites;
	[SerializeField] private SpriteRenderer helmetSR;
	[SerializeField] private Sprite[] helmetSprites;
	[SerializeField] private SpriteRenderer armorSR;
	[SerializeField] private Sprite[] armorSprites;
	[SerializeField] private SpriteRenderer shieldSR;
	[SerializeField] private Sprite[] shieldSprites;
	// item related objects
	[SerializeField] private Image[] ownedItemImages;
	[SerializeField] private Image[] currentItemImages;
	[SerializeField] private GameObject[] itemAddButtons;
	/// <summary>
	/// Indexed by the item value; element 0 is the sprite SetItemSlots gives an empty open slot.
	/// </summary>
	[SerializeField] private Sprite[] itemSprites;
	// diamond for coins
	[SerializeField] private GameObject diamonds4CoinsPopup;
	private string diamond4CoinItemTypeString;
	/// <summary>
	/// Written by ItemPlaceAdd and read by the popup's Yes button, so that button uses the count
	/// from the last failed coin purchase.
	/// </summary>
	private int diamond4CoinDcnt;

	public Sprite[] ArrowSprites {
		get {
			return arrowSprites;
		}
	}

	void Start () {
		GetCurrentItems ();
		SetStatistics ();
	}

	/// <summary>
	/// One Escape press closes an open IAP panel; only when that panel is closed does Escape leave
	/// for the main menu.
	/// </summary>
	void Update () {
		// back button functionality
		if (Input.GetKeyDown (KeyCode.Escape)) {
			if (iAPPanel.activeSelf) {
				ButtonIAPDone ();
			} else {
				// load main menu
				SceneManager.LoadScene ("MainMenu");
			}
		}
	}

	// get the current items
	private void GetCurrentItems () {
		// bow related
		int spriteIndex = (int)InventoryController.instance.CurrentBow;
		// Bow, arrow and sadak share one index, so their three sprite arrays must be aligned.
		bowSR.sprite = bowSprites [spriteIndex];
		arrowSR.sprite = arrowSprites [spriteIndex];
		sadakSR.sprite = sadakSprites [spriteIndex];

		// helmet
		spriteIndex = (int)InventoryController.instance.CurrentHelmet;
		helmetSR.sprite = helmetSprites [spriteIndex];

		// armor
		spriteIndex = (int)InventoryController.instance.CurrentArmor;
		armorSR.sprite = armorSprites [spriteIndex];


		// shield related
		spriteIndex = (int)InventoryController.instance.CurrentShield;
		shieldSR.sprite = shieldSprites [spriteIndex];

		List<ItemType> owned = InventoryController.instance.OwnedItems;
		// Only owned items are touched: their image becomes fully white and their button is
		// enabled. Every other owned-item image keeps its scene state.
		for (int i = 0; i < owned.Count; i++) {
			int itemIndex = (int)owned [i];
			ownedItemImages [itemIndex - 1].color = Color.white;
			ownedItemImages [itemIndex - 1].GetComponent<Button> ().enabled = true;
		}
		// set the item slots according to the current items
		SetItemSlots ();


		// arrow power
		ArrowType arrowPower = InventoryController.instance.CurrentArrow;
		// Only Flamed and Strong have an animation object; nothing is switched off here, so both
		// begin in their scene state.
		if ( arrowPower == ArrowType.Flamed) {
			arrowFireAnim.SetActive (true);
		} else if (arrowPower == ArrowType.Strong ) {
			arrowStrongAnim.SetActive (true);
		}
	}

	// set the item slots according to current items
	private void SetItemSlots () {
		// Each slot i pairs with add button i - 1; slot 0 has none. A filled slot shows its item.
		// An empty slot below slotsCount shows itemSprites[0]. The slot at exactly slotsCount is
		// shown with its add button active, and later slots are hidden. Example: slotsCount 2 with
		// one item gives slot 0 filled, slot 1 empty, slot 2 with add button 1 active, and slots 3
		// and up hidden.
		List<ItemType> currentItems = InventoryController.instance.CurrentItems;
		int slotsCount = EncryptedPlayerPrefs.GetInt ("ActiveItemsCount", 1);

		for (int i = 0; i < currentItemImages.Length; i++) {
			if (currentItems.Count > i) {
				int itemIndex = (int)currentItems [i];
				currentItemImages [i].sprite = itemSprites [itemIndex];
				currentItemImages [i].GetComponent<Button> ().enabled = true;
				if (i > 0) {
					itemAddButtons [i - 1].SetActive (false);
				}
			} else {
				if (i < slotsCount) {
					currentItemImages [i].gameObject.SetActive (true);
					currentItemImages [i].sprite = itemSprites [0];
					if (i > 0) {
						itemAddButtons [i - 1].SetActive (false);
					}
				} else if (i == slotsCount) {
					currentItemImages [i].gameObject.SetActive (true);
					if (i > 0) {
						itemAddButtons [i - 1].SetActive (true);
					}
				} else {
					currentItemImages [i].gameObject.SetActive (false);
					if (i > 0) {
						itemAddButtons [i - 1].SetActive (false);
					}
				}
			}
		}
	}

	// set the statistics according to saved stats
	private void SetStatistics () {
		int coinsSpent = EncryptedPlayerPrefs.GetInt ("CoinsSpent", 0);
		CoinsSpentText.text = LocalizationManager.Instance.GetText("COINS_SPENT") + coinsSpent;
		CoinsSpentText.font = LocalizationManager.Instance.GetFont ();
		// hours played
		int secondsPlayed = EncryptedPlayerPrefs.GetInt ("HoursPlayed", 0);
		// The stored value is in seconds; the hours are the total hours, so 90061 seconds shows as
		// 25:01:01.
		System.TimeSpan time = System.TimeSpan.FromSeconds(secondsPlayed);
		string timeText = string.Format("{0:D2}:{1:D2}:{2:D2}", (int)time.TotalHours, time.Minutes, time.Seconds);
		HoursPlayedText.text = LocalizationManager.Instance.GetText("HOURS_PLAYED") + timeText;
		HoursPlayedText.font = LocalizationManager.Instance.GetFont ();
		// single player kills and deaths
		int maxKillStreak = EncryptedPlayerPrefs.GetInt ("SingleMaxKillStreak", 0);
		SingleMaxKillText.text = LocalizationManager.Instance.GetText("MAX_KILL_STREAK") + maxKillStreak;
		SingleMaxKillText.font = LocalizationManager.Instance.GetFont ();
		int singleKills = EncryptedPlayerPrefs.GetInt ("SingleTotalKills", 0);
		SingleTotalKillText.text = LocalizationManager.Instance.GetText("TOTAL_KILLS") + singleKills;
		SingleTotalKillText.font = LocalizationManager.Instance.GetFont ();
		int singleDeaths = EncryptedPlayerPrefs.GetInt ("SingleTotalDeaths", 0);
		SingleTotalDeathsText.text = LocalizationManager.Instance.GetText("TOTAL_DEATHS") + singleDeaths;
		SingleTotalDeathsText.font = LocalizationManager.Instance.GetFont ();
		int singleRatio = 0;
		// An integer percentage of kills over kills plus deaths, truncated: 7 kills and 3 deaths
		// give 70, 2 and 1 give 66. The guard shows 0% when both are zero instead of dividing by
		// zero.
		if (singleKills + singleDeaths != 0) {
			singleRatio = (100 * singleKills) / (singleKills + singleDeaths);
		}
		SingleKillDeathRatioText.text = LocalizationManager.Instance.GetText("SUCCESS_RATE") + singleRatio + "%";
		SingleKillDeathRatioText.font = LocalizationManager.Instance.GetFont ();
		// multi-player kills and deaths
		int multiKills = EncryptedPlayerPrefs.GetInt ("MultiTotalKills", 0);
		MultiTotalKillText.text = LocalizationManager.Instance.GetText("TOTAL_KILLS") + multiKills;
		MultiTotalKillText.font = LocalizationManager.Instance.GetFont ();
		int multiDeaths = EncryptedPlayerPrefs.GetInt ("MultiTotalDeaths", 0);
		MultiTotalDeathsText.text = LocalizationManager.Instance.GetText("TOTAL_DEATHS") + multiDeaths;
		MultiTotalDeathsText.font = LocalizationManager.Instance.GetFont ();
		int multiRatio = 0;
		if (multiKills + multiDeaths != 0) {
			multiRatio = (100 * multiKills) / (multiKills + multiDeaths);
		}
		MultiKillDeathRatioText.text = LocalizationManager.Instance.GetText("SUCCESS_RATE") + multiRatio + "%";
		MultiKillDeathRatioText.font = LocalizationManager.Instance.GetFont ();
	}


	//// BUTTONS ////

	// home button
	public void ButtonHome () {
		// load main menu
		SceneManager.LoadScene ("MainMenu");
		// play sound 
		SoundController.instance.PlayButtonClickSound (0.0f);
	}

	// IAP button
	public void ButtonIAP () {
		iAPPanel.SetActive (true);
	}

	// IAP done button
	public void ButtonIAPDone () {
		SoundController.instance.PlayButtonClickSound (0.0f);
		iAPPanel.SetActive (false);
	}



	// category buttons
	public void ButtonCategories (int index) {
		SoundController.instance.PlayButtonClickSound (0.0f);
		// Resets every category to the normal sprite and white text, then highlights only the
		// chosen one; each category image needs a child named "Text".
		for (int i = 0; i < catContainers.Length; i++) {
			catContainers [i].SetActive (false);
			categoryImages [i].sprite = catNormalSprite;
			categoryImages [i].transform.Find ("Text").GetComponent<Text> ().color = Color.white;
		}

		catContainers [index].SetActive (true);
		categoryImages [index].sprite = catPressedSprite;
		categoryImages [index].transform.Find ("Text").GetComponent<Text> ().color = Color.black;
	}


	// container buttons
	public void ButtonContainers (int activeIndex) {
		for (int i = 0; i < containers.Length; i++) {
			
			containers [i].SetActive (false);
			buttonImages [i].sprite = normalSprites [i];
		}

		GameObject container = containers [activeIndex];
		container.SetActive (true);
		buttonImages [activeIndex].sprite = pressedSprites [activeIndex];
		// go throug the container and if character is not owned then make it blank
		for (int i = 0; i < container.transform.childCount; i++) {
			GameObject child = container.transform.GetChild (i).gameObject;
			bool notOwned = false;
			// Container index chooses the owned list: 0 characters, 1 bows, 2 helmets, 3 armors, 4
			// arrows, 5 shields. Any other index marks nothing as not owned.
			switch (activeIndex) {
			case 0:
				if (!InventoryController.instance.OwnedCharacters.Contains ((CharacterType)i)) {
					notOwned = true;
				}
				break;
			case 1:
				if (!InventoryController.instance.OwnedBows.Contains ((BowType)i)) {
					notOwned = true;
				}
				break;
			case 2:
				if (!InventoryController.instance.OwnedHelmets.Contains ((HelmetType)i)) {
					notOwned = true;
				}
				break;
			case 3:
				if (!InventoryController.instance.OwnedArmors.Contains ((ArmorType)i)) {
					notOwned = true;
				}
				break;
			case 4:
				if (!InventoryController.instance.OwnedArrows.Contains ((ArrowType)i)) {
					notOwned = true;
				}
				break;
			case 5:
				if (!InventoryController.instance.OwnedShields.Contains ((ShieldType)i)) {
					notOwned = true;
				}
				break;
			}

			// Not-owned children lose their button and fade to 0.2 alpha; owned children are left
			// as they are.
			if (notOwned) 
			{
				child.GetComponent<Button> ().enabled = false;
				child.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.2f);
			}

		}

		SoundController.instance.PlayButtonClickSound (0.0f);
	}


	// characters buttons will be placed under container 1
	public void ButtonCharacters(int index){
		// Index 0 puts element 0 back into each preview part. Any other character uses fixed
		// offsets: character 1 takes bow, arrow and sadak 9, armor 8 and helmet 12. The shield
		// sprite is not changed.
		if (index == 0) {
			bowSR.sprite = bowSprites [0];
			arrowSR.sprite = arrowSprites [0];
			sadakSR.sprite = sadakSprites [0];
			armorSR.sprite = armorSprites [0];
			helmetSR.sprite = helmetSprites [0];
		} else {
			bowSR.sprite = bowSprites [index + 8];
			arrowSR.sprite = arrowSprites [index + 8];
			sadakSR.sprite = sadakSprites [index + 8];
			armorSR.sprite = armorSprites [index + 7];
			helmetSR.sprite = helmetSprites [index + 11];
		}

		InventoryController.instance.SetCurrentCharacter ((CharacterType)index);
		SoundController.instance.PlayButtonClickSound (0.0f);
	}

	// bow buttons will be placed under container 2
	public void ButtonBows(int index){
		// Bow 8 may stay on a non-Standard character; any other bow first resets the character to
		// Standard. That reset also shows element 0 for armor and helmet in the preview, but it
		// does not change the stored helmet or armor.
		if (index != 8 && InventoryController.instance.CurrentCharacter != CharacterType.Standard) {
			// we will need to set current character to none
			ButtonCharacters (0);
		}
		bowSR.sprite = bowSprites [index];
		arrowSR.sprite = arrowSprites [index];
		sadakSR.sprite = sadakSprites [index];
		InventoryController.instance.SetCurrentBow ((BowType)index);
		SoundController.instance.PlayButtonClickSound (0.0f);
	}

	// helmet buttons will be placed under container 3
	public void ButtonHelmets(int index){
		// Resets the character first, so the chosen helmet sprite replaces the element 0 sprite
		// the reset just set.
		if (InventoryController.instance.CurrentCharacter != CharacterType.Standard) {
			// we will need to set current character to none
			ButtonCharacters (0);
		}
		helmetSR.sprite = helmetSprites [index];
		InventoryController.instance.SetCurrentHelmet ((HelmetType)index);
		SoundController.instance.PlayButtonClickSound (0.0f);
	}

	// armor buttons wiill be placed under container 4
	public void ButtonArmors(int index){
		if (InventoryController.instance.CurrentCharacter != CharacterType.Standard) {
			// we will need to set current character to none
			ButtonCharacters (0);
		}
		armorSR.sprite = armorSprites [index];
		InventoryController.instance.SetCurrentArmor ((ArmorType)index);
		SoundController.instance.PlayButtonClickSound (0.0f);
	}

	// arrow power buttons will be placed under container 5
	public void ButtonArrowPowers(int index){
		InventoryController.instance.SetCurrentArrow ((ArrowType)index);
		SoundController.instance.PlayButtonClickSound (0.0f);

		// Index 1 shows only the fire animation, index 2 only the strong one, and any other index
		// hides both.
		if (index == 1) {
			arrowFireAnim.SetActive (true);
		} else {
			arrowFireAnim.SetActive (false);
		}
		if (index == 2) {
			arrowStrongAnim.SetActive (true);
		} else {
			arrowStrongAnim.SetActive (false);
		}
	}

	// shield buttons will be placed under container 6
	public void ButtonShields(int index){
		// Shields skip the character reset, since ButtonCharacters never changes the shield
		// sprite.
		shieldSR.sprite = shieldSprites [index];
		InventoryController.instance.SetCurrentShield ((ShieldType)index);
		SoundController.instance.PlayButtonClickSound (0.0f);
	}

	// item place add button
	public void ItemPlaceAdd (int coin) {

		// if there is not enough empty slot or play does not have enough money then return
		int slotsCount = EncryptedPlayerPrefs.GetInt ("ActiveItemsCount", 1);
		Debug.Log ("ActiveItemsCount: " + slotsCount);
		// At six slots the purchase is ignored with no sound. Below six, coins are tried first and
		// diamonds are offered only if that fails.
		if (slotsCount < 6 ) {
			// first try to remove the coins from the character
			if (CoinRemove (coin)) {
				// play buy sound
				SoundController.instance.PlayBuyItemSound (0.0f);
				ItemPlaceAdded ();
			} else {
				// play the not enough coin sound
				SoundController.instance.PlayNotHaveEnoughCoin4ItemSound (0.0f);
				// ask the user to buy the extra coin needed
				diamond4CoinDcnt = Mathf.CeilToInt ((float)coin / 250);
				// The diamond price covers the full coin price at 250 coins per diamond, rounded
				// up: 600 coins gives 2.4, which becomes 3. It is not based on the shortfall. The
				// count appears on the popup's Button/Text child.
				this.diamonds4CoinsPopup.SetActive (true);
				this.diamonds4CoinsPopup.transform.Find ("Button").Find ("Text").GetComponent<Text> ().text = "" + diamond4CoinDcnt;
			}
		}
	}

	// Buy diamonds for coins popup Yes button event for item 
	public void ButtonDiamond4CoinsPopupYes () {
		SoundController.instance.PlayButtonClickSound (0.0f);

		// On success the slot is added and the popup closes. On failure the popup stays open and
		// the IAP panel opens over it.
		if (DiamondRemove (this.diamond4CoinDcnt)) {
			ItemPlaceAdded ();
			ButtonDiamond4CoinsPopupCross ();
		} else {
			SoundController.instance.PlayNotHaveEnoughCoin4ItemSound (0.0f);
			ButtonIAP ();
		}
	}

	// owned items button
	public void ButtonOwnedItems(int index){
		SoundController.instance.PlayButtonClickSound (0.0f);
		InventoryController.instance.SetCurrentItem ((ItemType)index);
		// Slots are redrawn at once, so the chosen item shows in the first free place that
		// SetItemSlots finds.
		SetItemSlots ();
	}

	// current items button
	public void ButtonCurrentItems (int index) {
		SoundController.instance.PlayButtonClickSound (0.0f);

		List<ItemType> currentItems = InventoryController.instance.CurrentItems;
		// Tapping a slot at or past the equipped count only plays the click sound.
		if (index < currentItems.Count) {
			InventoryController.instance.RemoveCurrentItem (currentItems [index]);
			SetItemSlots ();
		}
	}

	private void ItemPlaceAdded () {
		int slotsCount = EncryptedPlayerPrefs.GetInt ("ActiveItemsCount", 1);
		// slotsCount keeps the value from before this increment, and the slot steps below use that
		// old value.
		EncryptedPlayerPrefs.SetInt ("ActiveItemsCount", slotsCount + 1);
		
		// Example with an old count of 2: the count becomes 3, slot 3 is shown, add button 1 is
		// hidden and add button 2, which belongs to slot 3, is shown. This matches what
		// SetItemSlots draws. With an old count of 5, only the last add button is hidden.
		if (slotsCount < 5) {
			// then add new slot
			currentItemImages [slotsCount + 1].gameObject.SetActive (true);
			itemAddButtons [slotsCount - 1].SetActive (false);
			itemAddButtons [slotsCount].SetActive (true);
		} else {
			itemAddButtons [4].SetActive (false);
		}

		// set one owned item
		List<ItemType> owned = InventoryController.instance.OwnedItems;
		List<ItemType> current = InventoryController.instance.CurrentItems;
		// Puts the first owned item not yet equipped into the new slot; if every owned item is
		// already equipped, the slot stays empty.
		for (int i = 0; i < owned.Count; i++) {
			if (!current.Contains (owned [i])) {
				InventoryController.instance.SetCurrentItem (owned [i]);
				// The position is read from current after SetCurrentItem, so the lookup depends on
				// current being the list that SetCurrentItem changes.
				int slotIndex = current.IndexOf (owned [i]);
				currentItemImages [slotIndex].sprite = itemSprites[(int)owned[i]];
				break;
			}
		}
	}

	// diamon4 coin popup cross
	public void ButtonDiamond4CoinsPopupCross () {
		this.diamonds4CoinsPopup.SetActive (false);
	}


	// COINS //
	public bool CoinRemove (int n) {
		int c = EncryptedPlayerPrefs.GetInt ("CoinCount", 0);
		// Spends only when the balance covers n, and the amount is added to the coins-spent total;
		// on false the balance is unchanged.
		if (c >= n) {
			c -= n;
			EncryptedPlayerPrefs.SetInt ("CoinCount", c);
			InventoryController.instance.Add2CoinsSpent (n);
			return true;
		}
		return false;
	}

	private bool DiamondRemove(int n){
		int d = EncryptedPlayerPrefs.GetInt ("DiamondCount", 0);
		// Same check as CoinRemove for diamonds, but it plays the diamond sound and records no
		// spent total.
		if (d >= n) {
			d = d - n;
			EncryptedPlayerPrefs.SetInt ("DiamondCount", d);
			SoundController.instance.PlayDiamondSpend (0.0f);
			return true;
		}
		return false;
	}

}
