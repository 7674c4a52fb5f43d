/*
 * Runs the shop screen. It reads coin and diamond balances from EncryptedPlayerPrefs, marks which
 * characters, bows, helmets, armours, arrows, shields and items are owned and equipped, and
 * handles the buy, try and equip buttons. Each buy handler looks up a fixed price and scales it by
 * a GameOfWhales special-offer factor. It then spends coins or diamonds through CoinRemove or
 * DiamondRemove, records the purchase in InventoryController, equips the item and logs analytics.
 * A coin shortfall stores the pending item in the diamond4Coin fields and opens a popup, which
 * ButtonDiamond4CoinsPopupYes later completes with diamonds; a diamond shortfall opens the in-app
 * purchase panel. Try buttons store a trial item and a tab index in InventoryController before
 * loading Training, and Start reopens that tab when the shop loads again.
 */
using System;
using System.Collections.Generic;
using Firebase.Analytics;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Derives from SingletonBehaviour&lt;UIShop&gt;, the same base through which InventoryController
/// and SoundController expose their shared instance. All scene references come from the serialized
/// fields at the end of the class.
/// </summary>
public class UIShop : SingletonBehaviour<UIShop>
{
	public UIShop()
	{
	}

	/// <summary>
	/// Fills both balance labels from the stored counts, using 0 when a key is absent, and syncs
	/// the owned and equipped markers before any button can be pressed.
	/// </summary>
	private void Start()
	{
		this.coinsText.text = string.Empty + EncryptedPlayerPrefs.GetInt("CoinCount", 0);
		this.diamondsText.text = string.Empty + EncryptedPlayerPrefs.GetInt("DiamondCount", 0);
		this.CheckOwnedItems();
		// The Try buttons set ShopReturnCategory to the tab index they came from. A value of 0
		// skips this call, so the character tab falls back to whatever tab the scene starts with.
		// Example: after ButtonTryHelmet the value is 2, so the helmet tab opens.
		if (SingletonBehaviour<InventoryController>.instance.ShopReturnCategory > 0)
		{
			this.ButtonContainers(SingletonBehaviour<InventoryController>.instance.ShopReturnCategory);
		}
	}

	/// <summary>
	/// Polled each frame. It handles the Escape key and, while the Chukonu bow is owned, keeps its
	/// countdown label current.
	/// </summary>
	private void Update()
	{
		// Escape closes the topmost overlay first: the IAP panel, then the diamond popup. It
		// leaves for MainMenu only when neither overlay is open.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			if (this.iAPPanel.activeSelf)
			{
				this.ButtonIAPDone();
			}
			else if (this.diamonds4CoinsPopup.activeSelf)
			{
				this.ButtonDiamond4CoinsPopupCross();
			}
			else
			{
				SceneManager.LoadScene("MainMenu");
			}
		}
		// The remaining time is fetched from InventoryController on every frame rather than kept
		// locally, so the label follows whatever that controller reports.
		if (SingletonBehaviour<InventoryController>.instance.OwnedBows.Contains(BowType.Chukonu))
		{
			this.chukonuTimeRemaining = SingletonBehaviour<InventoryController>.instance.GetChukonuRemainingTime();
			// The font is fetched again every frame, so the label follows the current localization
			// font.
			this.chukonuText.font = LocalizationManager.Instance.GetFont();
			if (this.chukonuTimeRemaining > 0.0)
			{
				// The seconds are split into hours, minutes and seconds, each padded to two
				// digits. For example, 7384.6 seconds shows as 02:03:04. TimeSpan.Hours only
				// covers 0 to 23, so whole days are not part of the text.
				TimeSpan timeSpan = TimeSpan.FromSeconds(this.chukonuTimeRemaining);
				this.chukonuText.text = LocalizationManager.Instance.GetText("CHUKONU_REMAINING_TIME") 
				                        + "\n" + timeSpan.Hours.ToString("00") 
				                        + ":" + timeSpan.Minutes.ToString("00") 
				                        + ":" + timeSpan.Seconds.ToString("00");
				this.chukonuTimeRemaining -= Time.deltaTime;
			}
			else
			{
				// Once the time reaches zero or below, the bow is handed back through BowReturn
				// and the markers are rebuilt, so the bow's buy and try buttons can show again.
				// The expired text then replaces the countdown.
				SingletonBehaviour<InventoryController>.instance.BowReturn(BowType.Chukonu);
				this.CheckOwnedItems();
				this.chukonuText.text = LocalizationManager.Instance.GetText("CHUKONU_EXP");
			}
		}
	}

	/// <summary>
	/// Rebuilds the buy, try and tick state of every category from InventoryController's lists. It
	/// is called from Start and again when the Chukonu expires. UI slot i - 1 belongs to list entry
	/// i, so index 0 of each All* list has no slot.
	/// </summary>
	private void CheckOwnedItems()
	{
		List<CharacterType> allCharacterTypes = SingletonBehaviour<InventoryController>.instance.AllCharacterTypes;
		List<CharacterType> ownedCharacters = SingletonBehaviour<InventoryController>.instance.OwnedCharacters;
		// The loop starts at 1, so the first character type is never shown in the shop rows.
		for (int i = 1; i < allCharacterTypes.Count; i++)
		{
			if (ownedCharacters.Contains(allCharacterTypes[i]))
			{
				this.buyCharacterButtons[i - 1].gameObject.SetActive(false);
				this.tryCharacterButtons[i - 1].SetActive(false);
				this.characterTicks[i - 1].SetActive(true);
				// Only the equipped character's marker switches to the tick look. Other owned
				// characters keep whatever look the scene or an earlier reset gave them.
				if (SingletonBehaviour<InventoryController>.instance.CurrentCharacter == allCharacterTypes[i])
				{
					this.characterTicks[i - 1].GetComponent<Image>().sprite = this.tickSprite;
					this.characterTicks[i - 1].GetComponent<RectTransform>().sizeDelta = new Vector2(126f, 126f);
					this.characterTicks[i - 1].transform.Find("EquipText").gameObject.SetActive(false);
				}
			}
			else 
			{
				// An unowned character gets its buy and try buttons back and loses its marker.
				this.buyCharacterButtons[i - 1].gameObject.SetActive(true);
				this.tryCharacterButtons[i - 1].SetActive(true);
				this.characterTicks[i - 1].SetActive(false);
			}
		}
		List<BowType> allBowTypes = SingletonBehaviour<InventoryController>.instance.AllBowTypes;
		List<BowType> ownedBows = SingletonBehaviour<InventoryController>.instance.OwnedBows;
		// The last three bow types are left out. With ten bow types in the list, j runs from 1 to
		// 6.
		for (int j = 1; j < allBowTypes.Count - 3; j++)
		{
			if (ownedBows.Contains(allBowTypes[j]))
			{
				this.buyBowButtons[j - 1].gameObject.SetActive(false);
				this.tryBowButtons[j - 1].SetActive(false);
				this.bowTicks[j - 1].SetActive(true);
				if (SingletonBehaviour<InventoryController>.instance.CurrentBow == allBowTypes[j])
				{
					this.bowTicks[j - 1].GetComponent<Image>().sprite = this.tickSprite;
					this.bowTicks[j - 1].GetComponent<RectTransform>().sizeDelta = new Vector2(126f, 126f);
					this.bowTicks[j - 1].transform.Find("EquipText").gameObject.SetActive(false);
				}
			}
			else 
			{
				// This branch is what lets an expired Chukonu show its buy and try buttons again
				// after Update calls CheckOwnedItems.
				this.buyBowButtons[j - 1].gameObject.SetActive(true);
				this.tryBowButtons[j - 1].SetActive(true);
				this.bowTicks[j - 1].SetActive(false);
			}
		}
		// Helmets, like armours, arrows, shields and items below, have no else branch, so unowned
		// entries keep their scene state. The last three helmet types are skipped, as with bows.
		List<HelmetType> allHelmetTypes = SingletonBehaviour<InventoryController>.instance.AllHelmetTypes;
		List<HelmetType> ownedHelmets = SingletonBehaviour<InventoryController>.instance.OwnedHelmets;
		for (int k = 1; k < allHelmetTypes.Count - 3; k++)
		{
			if (ownedHelmets.Contains(allHelmetTypes[k]))
			{
				this.buyHelmetButtons[k - 1].gameObject.SetActive(false);
				this.tryHelmetButtons[k - 1].SetActive(false);
				this.helmetTicks[k - 1].SetActive(true);
				if (SingletonBehaviour<InventoryController>.instance.CurrentHelmet == allHelmetTypes[k])
				{
					this.helmetTicks[k - 1].GetComponent<Image>().sprite = this.tickSprite;
					this.helmetTicks[k - 1].GetComponent<RectTransform>().sizeDelta = new Vector2(126f, 126f);
					this.helmetTicks[k - 1].transform.Find("EquipText").gameObject.SetActive(false);
				}
			}
		}
		// Armours use the same bounds as helmets: index 0 and the last three types get no slot.
		List<ArmorType> allArmorTypes = SingletonBehaviour<InventoryController>.instance.AllArmorTypes;
		List<ArmorType> ownedArmors = SingletonBehaviour<InventoryController>.instance.OwnedArmors;
		for (int l = 1; l < allArmorTypes.Count - 3; l++)
		{
			if (ownedArmors.Contains(allArmorTypes[l]))
			{
				this.buyArmorButtons[l - 1].gameObject.SetActive(false);
				this.tryArmorButtons[l - 1].SetActive(false);
				this.armorTicks[l - 1].SetActive(true);
				if (SingletonBehaviour<InventoryController>.instance.CurrentArmor == allArmorTypes[l])
				{
					this.armorTicks[l - 1].GetComponent<Image>().sprite = this.tickSprite;
					this.armorTicks[l - 1].GetComponent<RectTransform>().sizeDelta = new Vector2(126f, 126f);
					this.armorTicks[l - 1].transform.Find("EquipText").gameObject.SetActive(false);
				}
			}
		}
		// Arrows and shields cover every type after index 0, with no types excluded at the end.
		List<ArrowType> allArrowTypes = SingletonBehaviour<InventoryController>.instance.AllArrowTypes;
		List<ArrowType> ownedArrows = SingletonBehaviour<InventoryController>.instance.OwnedArrows;
		for (int m = 1; m < allArrowTypes.Count; m++)
		{
			if (ownedArrows.Contains(allArrowTypes[m]))
			{
				this.buyArrowPowerButtons[m - 1].gameObject.SetActive(false);
				this.tryArrowButtons[m - 1].SetActive(false);
				this.arrowTicks[m - 1].SetActive(true);
				if (SingletonBehaviour<InventoryController>.instance.CurrentArrow == allArrowTypes[m])
				{
					this.arrowTicks[m - 1].GetComponent<Image>().sprite = this.tickSprite;
					this.arrowTicks[m - 1].GetComponent<RectTransform>().sizeDelta = new Vector2(126f, 126f);
					this.arrowTicks[m - 1].transform.Find("EquipText").gameObject.SetActive(false);
				}
			}
		}
		List<ShieldType> allShieldTypes = SingletonBehaviour<InventoryController>.instance.AllShieldTypes;
		List<ShieldType> ownedShields = SingletonBehaviour<InventoryController>.instance.OwnedShields;
		for (int n = 1; n < allShieldTypes.Count; n++)
		{
			if (ownedShields.Contains(allShieldTypes[n]))
			{
				this.buyShieldButtons[n - 1].gameObject.SetActive(false);
				this.tryShieldButtons[n - 1].SetActive(false);
				this.shieldTicks[n - 1].SetActive(true);
				if (SingletonBehaviour<InventoryController>.instance.CurrentShield == allShieldTypes[n])
				{
					this.shieldTicks[n - 1].GetComponent<Image>().sprite = this.tickSprite;
					this.shieldTicks[n - 1].GetComponent<RectTransform>().sizeDelta = new Vector2(126f, 126f);
					this.shieldTicks[n - 1].transform.Find("EquipText").gameObject.SetActive(false);
				}
			}
		}
		List<ItemType> allItemTypes = SingletonBehaviour<InventoryController>.instance.AllItemTypes;
		List<ItemType> ownedItems = SingletonBehaviour<InventoryController>.instance.OwnedItems;
		// When OwnedItems is null, all item markers are left as they are. ButtonBuyItem guards
		// against null the same way.
		if (ownedItems != null)
		{
			for (int i = 1; i < allItemTypes.Count; i++)
			{
				if (ownedItems.Contains(allItemTypes[i]))
				{
					this.buyItemButtons[i - 1].gameObject.SetActive(false);
					this.tryItemButtons[i - 1].SetActive(false);
					this.itemTicks[i - 1].SetActive(true);
					// Several items can be equipped at the same time, so the check tests
					// membership in CurrentItems instead of comparing against one current value.
					if (SingletonBehaviour<InventoryController>.instance.CurrentItems.Contains(allItemTypes[i]))
					{
						this.itemTicks[i - 1].GetComponent<Image>().sprite = this.tickSprite;
						this.itemTicks[i - 1].GetComponent<RectTransform>().sizeDelta = new Vector2(126f, 126f);
						this.itemTicks[i - 1].transform.Find("EquipText").gameObject.SetActive(false);
					}
				}
			}
		}
	}

	/// <summary>
	/// Plays the click sound and loads the MainMenu scene with no other cleanup, the same exit that
	/// Escape takes.
	/// </summary>
	public void ButtonHome()
	{
		SingletonBehaviour<SoundController>.instance.PlayButtonClickSound(0f);
		SceneManager.LoadScene("MainMenu");
	}

	/// <summary>
	/// Shows one category tab and its container, and gives its button the active sprite. The Start
	/// method and the tab buttons both call it.
	/// </summary>
	public void ButtonContainers(int activeIndex)
	{
		SingletonBehaviour<SoundController>.instance.PlayButtonClickSound(0f);
		// containers, buttonSRs, buttonSpritesPassive and buttonSpritesActive are parallel arrays
		// indexed by tab. The loop bound comes from containers, so the other three arrays need at
		// least as many entries, and activeIndex must be below that length.
		for (int i = 0; i < this.containers.Length; i++)
		{
			this.buttonSRs[i].sprite = this.buttonSpritesPassive[i];
			this.containers[i].SetActive(false);
		}
		this.buttonSRs[activeIndex].sprite = this.buttonSpritesActive[activeIndex];
		this.containers[activeIndex].SetActive(true);
	}

	/// <summary>
	/// Buys a character. It prices it, applies any offer, and returns without charge if the
	/// character is already owned. Otherwise it spends the right currency, records and equips the
	/// character, and reports the spend. A shortfall leads either to the diamond popup or to the
	/// IAP panel.
	/// </summary>
	public void ButtonBuyCharacter(int typeInt)
	{
		CharacterType characterType = (CharacterType)typeInt;
		int num = 0;
		// Janissary and Bogatyr cost 1000 diamonds and Templar costs 500000 coins, as the currency
		// test below shows. Any other value keeps a price of 0.
		switch (characterType)
		{
		case CharacterType.Janissary:
		case CharacterType.Bogatyr:
			num = 1000;
			break;
		case CharacterType.Templar:
			num = 500000;
			break;
		}
		// The offer is looked up by the enum name. A price factor scales the price and the int
		// cast truncates it: for example, 99 × 0.5 = 49.5 becomes 49.
		SpecialOffer specialOffer = GameOfWhales.Instance.GetSpecialOffer(characterType.ToString());
		if (specialOffer != null && specialOffer.HasPriceFactor())
		{
			num = (int)((float)num * specialOffer.priceFactor);
		}
		// Ownership is checked after pricing. Pressing buy on an owned character does nothing and
		// charges nothing.
		if (SingletonBehaviour<InventoryController>.instance.OwnedCharacters.Contains(characterType))
		{
			return;
		}
		// Each side tests the type before spending, so only one currency is touched. When
		// CoinRemove or DiamondRemove returns false, the balance stays unchanged.
		if ((characterType == CharacterType.Templar && this.CoinRemove(num)) 
		    || (characterType != CharacterType.Templar && this.DiamondRemove(num)))
		{
			SingletonBehaviour<SoundController>.instance.PlayBuyItemSound(0f);
			SingletonBehaviour<InventoryController>.instance.CharacterBought(characterType);
			// typeInt - 1 maps the enum value to its UI slot, the same mapping CheckOwnedItems
			// uses.
			this.buyCharacterButtons[typeInt - 1].gameObject.SetActive(false);
			this.tryCharacterButtons[typeInt - 1].SetActive(false);
			this.characterTicks[typeInt - 1].SetActive(true);
			// Buying also equips. This plays a click sound after the buy sound and resets the
			// character, bow, helmet and armour markers.
			this.ButtonEquipCharacter(typeInt);
			if (characterType == CharacterType.Templar)
			{
				// The spend is reported as a negative amount of the currency paid plus one unit of
				// the item, tagged "shop". The amount is the discounted price.
				GameOfWhales.Instance.Converting(new Dictionary<string, long>{
					{
						"coins",
						(long)(-(long)num)
					},
					{
						characterType.ToString(),
						1L
					}
				}, "shop");
			} 
			else
			{
				GameOfWhales.Instance.Converting(new Dictionary<string, long>{
					{
						"diamonds",
						(long)(-(long)num)
					},
					{
						characterType.ToString(),
						1L
					}
				}, "shop");
			}
			// Needs a SpecialOfferCharacter in the loaded scene. FindObjectOfType returns null
			// otherwise, and the call then throws before the Firebase events run.
			UnityEngine.Object.FindObjectOfType<SpecialOfferCharacter>().CheckGoWSpecialOffers();
			FirebaseAnalytics.LogEvent("Buy_" + characterType.ToString());
			// Logs the price actually charged, after any offer factor.
			FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventSpendVirtualCurrency, "Buy_" + characterType.ToString(), (long)num);
		}
		else if (characterType == CharacterType.Templar)
		{
			// Only the coin-priced Templar falls back to the diamond popup. The coin price is
			// converted at 250 coins per diamond, rounded up, so 500000 coins asks for 2000
			// diamonds.
			SingletonBehaviour<SoundController>.instance.PlayNotHaveEnoughCoin4ItemSound(0f);
			this.diamonds4CoinsPopup.SetActive(true);
			this.diamond4CoinDcnt = Mathf.CeilToInt((float)num / 250f);
			// The pending category and enum value are kept in fields so that
			// ButtonDiamond4CoinsPopupYes can finish this purchase later.
			this.diamond4CoinItemTypeString = "Character";
			this.diamond4CoinItemTypeInt = typeInt;
			// The popup needs a child path Button/Text. Transform.Find returns null for a missing
			// name, and the chained call would then throw.
			this.diamonds4CoinsPopup.transform.Find("Button").Find("Text").GetComponent<Text>().text = string.Empty + this.diamond4CoinDcnt;
		}
		else
		{
			// A diamond-priced character the player cannot afford opens the in-app purchase panel.
			this.ButtonIAP();
		}
	}

	/// <summary>
	/// Buys a bow. The flow matches ButtonBuyCharacter, except that the Chukonu is the
	/// diamond-priced case. Buying the Chukonu also stores the moment it was bought.
	/// </summary>
	public void ButtonBuyBow(int typeInt)
	{
		BowType bowType = (BowType)typeInt;
		int num = 0;
		// The Chukonu costs 40 diamonds. Every other listed bow is priced in coins, rising from
		// 1000 for Bow1 to 200000 for ElvisBow. An unlisted value keeps a price of 0.
		switch (bowType)
		{
		case BowType.Chukonu:
			num = 40;
			break;
		case BowType.Bow1:
			num = 1000;
			break;
		case BowType.Bow2:
			num = 3000;
			break;
		case BowType.Bow3:
			num = 10000;
			break;
		case BowType.Bow4:
			num = 50000;
			break;
		case BowType.Bow5:
			num = 100000;
			break;
		case BowType.SorcererBow:
			num = 150000;
			break;
		case BowType.ElvisBow:
			num = 200000;
			break;
		}
		SpecialOffer specialOffer = GameOfWhales.Instance.GetSpecialOffer(bowType.ToString());
		if (specialOffer != null && specialOffer.HasPriceFactor())
		{
			num = (int)((float)num * specialOffer.priceFactor);
		}
		if (SingletonBehaviour<InventoryController>.instance.OwnedBows.Contains(bowType))
		{
			return;
		}
		if ((bowType == BowType.Chukonu && this.DiamondRemove(num)) 
		    || (bowType != BowType.Chukonu && this.CoinRemove(num)))
		{
			SingletonBehaviour<SoundController>.instance.PlayBuyItemSound(0f);
			SingletonBehaviour<InventoryController>.instance.BowBought(bowType);
			this.buyBowButtons[typeInt - 1].gameObject.SetActive(false);
			this.tryBowButtons[typeInt - 1].SetActive(false);
			this.bowTicks[typeInt - 1].SetActive(true);
			this.ButtonEquipBow(typeInt);
			// Stores the purchase moment as local time in the form
			// year,month,day,hour,minute,second, without zero padding, under the key
			// ChukonuStartTime.
			if (bowType == BowType.Chukonu)
			{
				DateTime now = DateTime.Now;
				string value = string.Concat(new object[]
				{
					now.Year,
					",",
					now.Month,
					",",
					now.Day,
					",",
					now.Hour,
					",",
					now.Minute,
					",",
					now.Second
				});
				EncryptedPlayerPrefs.SetString("ChukonuStartTime", value);
				// This fixed English label lasts only until the next Update frame. That frame
				// replaces it with the localized countdown once the bow is in OwnedBows.
				this.chukonuText.text = "Remaining time\n02:00:00";
			}
			// Coin bows report a negative coin amount. The Chukonu reports diamonds.
			if (bowType != BowType.Chukonu)
			{
				GameOfWhales.Instance.Converting(new Dictionary<string, long>{
					{
						"coins",
						(long)(-(long)num)
					},
					{
						bowType.ToString(),
						1L
					}
				}, "shop");
			}
			else
			{
				GameOfWhales.Instance.Converting(new Dictionary<string, long>{
					{
						"diamonds",
						(long)(-(long)num)
					},
					{
						bowType.ToString(),
						1L
					}
				}, "shop");
			}
			// Needs a SpecialOfferBow in the scene, for the same reason as the character case.
			UnityEngine.Object.FindObjectOfType<SpecialOfferBow>().CheckGoWSpecialOffers();
			FirebaseAnalytics.LogEvent("Buy_" + bowType.ToString());
			FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventSpendVirtualCurrency, "Buy_" + bowType.ToString(), (long)num);
		}
		else if (bowType != BowType.Chukonu)
		{
			// Coin bows fall back to the diamond popup. For example, Bow3 at 10000 coins needs
			// ceil(10000 / 250) = 40 diamonds, and Bow1 at 1000 coins needs 4.
			SingletonBehaviour<SoundController>.instance.PlayNotHaveEnoughCoin4ItemSound(0f);
			this.diamonds4CoinsPopup.SetActive(true);
			this.diamond4CoinDcnt = Mathf.CeilToInt((float)num / 250f);
			this.diamond4CoinItemTypeString = "Bow";
			this.diamond4CoinItemTypeInt = typeInt;
			this.diamonds4CoinsPopup.transform.Find("Button").Find("Text").GetComponent<Text>().text = string.Empty + this.diamond4CoinDcnt;
		}
		else
		{
			// A Chukonu the player cannot afford opens the IAP panel instead of the popup.
			this.ButtonIAP();
		}
	}

	/// <summary>
	/// Buys a helmet. Helmets are priced only in coins, so a shortfall always goes to the diamond
	/// popup, never to the IAP panel.
	/// </summary>
	public void ButtonBuyHelmet(int typeInt)
	{
		HelmetType helmetType = (HelmetType)typeInt;
		int num = 0;
		// Prices do not rise with declaration order. TopHat costs 200000, while the later Sombrero
		// and FootballHelmet cost 100000.
		switch (helmetType)
		{
		case HelmetType.Helmet1:
			num = 1000;
			break;
		case HelmetType.Helmet2:
			num = 3000;
			break;
		case HelmetType.Helmet3:
			num = 10000;
			break;
		case HelmetType.Helmet4:
			num = 25000;
			break;
		case HelmetType.Helmet5:
			num = 50000;
			break;
		case HelmetType.SorcererHat:
			num = 75000;
			break;
		case HelmetType.ElvisWig:
			num = 150000;
			break;
		case HelmetType.TopHat:
			num = 200000;
			break;
		case HelmetType.Sombrero:
			num = 100000;
			break;
		case HelmetType.GreenHat:
			num = 125000;
			break;
		case HelmetType.FootballHelmet:
			num = 100000;
			break;
		}
		SpecialOffer specialOffer = GameOfWhales.Instance.GetSpecialOffer(helmetType.ToString());
		if (specialOffer != null && specialOffer.HasPriceFactor())
		{
			num = (int)((float)num * specialOffer.priceFactor);
		}
		if (SingletonBehaviour<InventoryController>.instance.OwnedHelmets.Contains(helmetType))
		{
			return;
		}
		// With a single currency, no type test is needed before CoinRemove.
		if (this.CoinRemove(num))
		{
			SingletonBehaviour<SoundController>.instance.PlayBuyItemSound(0f);
			SingletonBehaviour<InventoryController>.instance.HelmetBought(helmetType);
			this.buyHelmetButtons[typeInt - 1].gameObject.SetActive(false);
			this.tryHelmetButtons[typeInt - 1].SetActive(false);
			this.helmetTicks[typeInt - 1].SetActive(true);
			this.ButtonEquipHelmet(typeInt);
			GameOfWhales.Instance.Converting(new Dictionary<string, long>{
				{
					"coins",
					(long)(-(long)num)
				},
				{
					helmetType.ToString(),
					1L
				}
			}, "shop");
			// Needs a SpecialOfferHelmet in the scene.
			UnityEngine.Object.FindObjectOfType<SpecialOfferHelmet>().CheckGoWSpecialOffers();
			FirebaseAnalytics.LogEvent("Buy_" + helmetType.ToString());
			FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventSpendVirtualCurrency, "Buy_" + helmetType.ToString(), (long)num);
		}
		else
		{
			SingletonBehaviour<SoundController>.instance.PlayNotHaveEnoughCoin4ItemSound(0f);
			this.diamonds4CoinsPopup.SetActive(true);
			// For example, Helmet4 at 25000 coins offers 100 diamonds, and SorcererHat at 75000
			// coins offers 300.
			this.diamond4CoinDcnt = Mathf.CeilToInt((float)num / 250f);
			this.diamond4CoinItemTypeString = "Helmet";
			this.diamond4CoinItemTypeInt = typeInt;
			this.diamonds4CoinsPopup.transform.Find("Button").Find("Text").GetComponent<Text>().text = string.Empty + this.diamond4CoinDcnt;
		}
	}

	/// <summary>
	/// Buys an armour. Armours are coin-only, so the flow is the same as for helmets, with
	/// ArmorType prices from 1000 to 200000.
	/// </summary>
	public void ButtonBuyArmor(int typeInt)
	{
		ArmorType armorType = (ArmorType)typeInt;
		int num = 0;
		switch (armorType)
		{
		case ArmorType.Armor1:
			num = 1000;
			break;
		case ArmorType.Armor2:
			num = 3000;
			break;
		case ArmorType.Armor3:
			num = 10000;
			break;
		case ArmorType.Armor4:
			num = 50000;
			break;
		case ArmorType.Armor5:
			num = 100000;
			break;
		case ArmorType.SorcererArmor:
			num = 150000;
			break;
		case ArmorType.ElvisArmor:
			num = 200000;
			break;
		}
		SpecialOffer specialOffer = GameOfWhales.Instance.GetSpecialOffer(armorType.ToString());
		if (specialOffer != null && specialOffer.HasPriceFactor())
		{
			num = (int)((float)num * specialOffer.priceFactor);
		}
		if (SingletonBehaviour<InventoryController>.instance.OwnedArmors.Contains(armorType))
		{
			return;
		}
		// CoinRemove deducts the coins, updates the label and adds to the spent tally in one step.
		// The steps after it assume the coins are already gone.
		if (this.CoinRemove(num))
		{
			SingletonBehaviour<SoundController>.instance.PlayBuyItemSound(0f);
			SingletonBehaviour<InventoryController>.instance.ArmorBought(armorType);
			this.buyArmorButtons[typeInt - 1].gameObject.SetActive(false);
			this.tryArmorButtons[typeInt - 1].SetActive(false);
			this.armorTicks[typeInt - 1].SetActive(true);
			this.ButtonEquipArmor(typeInt);
			GameOfWhales.Instance.Converting(new Dictionary<string, long>{
				{
					"coins",
					(long)(-(long)num)
				},
				{
					armorType.ToString(),
					1L
				}
			}, "shop");
			// Needs a SpecialOfferArmor in the scene.
			UnityEngine.Object.FindObjectOfType<SpecialOfferArmor>().CheckGoWSpecialOffers();
			FirebaseAnalytics.LogEvent("Buy_" + armorType.ToString());
			FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventSpendVirtualCurrency, "Buy_" + armorType.ToString(), (long)num);
		}
		else
		{
			SingletonBehaviour<SoundController>.instance.PlayNotHaveEnoughCoin4ItemSound(0f);
			this.diamonds4CoinsPopup.SetActive(true);
			// Armor2 at 3000 coins, for example, offers ceil(3000 / 250) = 12 diamonds. An offer
			// factor is applied before this, so a halved price also halves the diamond cost.
			this.diamond4CoinDcnt = Mathf.CeilToInt((float)num / 250f);
			this.diamond4CoinItemTypeString = "Armor";
			this.diamond4CoinItemTypeInt = typeInt;
			this.diamonds4CoinsPopup.transform.Find("Button").Find("Text").GetComponent<Text>().text = string.Empty + this.diamond4CoinDcnt;
		}
	}

	/// <summary>
	/// Buys an arrow type with coins only: Flamed costs 150000 and Strong 250000. Its UI slot is
	/// its enum value minus one.
	/// </summary>
	public void ButtonBuyArrowPower(int typeInt)
	{
		ArrowType arrowType = (ArrowType)typeInt;
		int num = 0;
		switch (arrowType)
		{
		case ArrowType.Flamed:
			num = 150000;
			break;
		case ArrowType.Strong:
			num = 250000;
			break;
		}
		SpecialOffer specialOffer = GameOfWhales.Instance.GetSpecialOffer(arrowType.ToString());
		if (specialOffer != null && specialOffer.HasPriceFactor())
		{
			num = (int)((float)num * specialOffer.priceFactor);
		}
		if (SingletonBehaviour<InventoryController>.instance.OwnedArrows.Contains(arrowType))
		{
			return;
		}
		if (this.CoinRemove(num))
		{
			SingletonBehaviour<SoundController>.instance.PlayBuyItemSound(0f);
			SingletonBehaviour<InventoryController>.instance.ArrowBought(arrowType);
			this.buyArrowPowerButtons[typeInt - 1].gameObject.SetActive(false);
			this.tryArrowButtons[typeInt - 1].SetActive(false);
			this.arrowTicks[typeInt - 1].SetActive(true);
			// Equipping an arrow does not take the character off, unlike bows, helmets and
			// armours.
			this.ButtonEquipArrow(typeInt);
			GameOfWhales.Instance.Converting(new Dictionary<string, long>{
				{
					"coins",
					(long)(-(long)num)
				},
				{
					arrowType.ToString(),
					1L
				}
			}, "shop");
			// Needs a SpecialOfferArrow in the scene.
			UnityEngine.Object.FindObjectOfType<SpecialOfferArrow>().CheckGoWSpecialOffers();
			FirebaseAnalytics.LogEvent("Buy_" + arrowType.ToString());
			FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventSpendVirtualCurrency, "Buy_" + arrowType.ToString(), (long)num);
		}
		else
		{
			SingletonBehaviour<SoundController>.instance.PlayNotHaveEnoughCoin4ItemSound(0f);
			this.diamonds4CoinsPopup.SetActive(true);
			// Flamed at 150000 coins offers 600 diamonds. Strong at 250000 offers 1000.
			this.diamond4CoinDcnt = Mathf.CeilToInt((float)num / 250f);
			this.diamond4CoinItemTypeString = "Arrow";
			this.diamond4CoinItemTypeInt = typeInt;
			this.diamonds4CoinsPopup.transform.Find("Button").Find("Text").GetComponent<Text>().text = string.Empty + this.diamond4CoinDcnt;
		}
	}

	/// <summary>
	/// Buys a shield with coins only: Long costs 150000 and Permeable 250000. The same pricing,
	/// offer, ownership and fallback steps apply as for arrows.
	/// </summary>
	public void ButtonBuyShield(int typeInt)
	{
		ShieldType shieldType = (ShieldType)typeInt;
		int num = 0;
		switch (shieldType)
		{
		case ShieldType.Long:
			num = 150000;
			break;
		case ShieldType.Permeable:
			num = 250000;
			break;
		}
		SpecialOffer specialOffer = GameOfWhales.Instance.GetSpecialOffer(shieldType.ToString());
		if (specialOffer != null && specialOffer.HasPriceFactor())
		{
			num = (int)((float)num * specialOffer.priceFactor);
		}
		if (SingletonBehaviour<InventoryController>.instance.OwnedShields.Contains(shieldType))
		{
			return;
		}
		if (this.CoinRemove(num))
		{
			SingletonBehaviour<SoundController>.instance.PlayBuyItemSound(0f);
			SingletonBehaviour<InventoryController>.instance.ShieldBought(shieldType);
			this.buyShieldButtons[typeInt - 1].gameObject.SetActive(false);
			this.tryShieldButtons[typeInt - 1].SetActive(false);
			this.shieldTicks[typeInt - 1].SetActive(true);
			// Shields, like arrows, leave the equipped character as it is.
			this.ButtonEquipShield(typeInt);
			GameOfWhales.Instance.Converting(new Dictionary<string, long>{
				{
					"coins",
					(long)(-(long)num)
				},
				{
					shieldType.ToString(),
					1L
				}
			}, "shop");
			// Needs a SpecialOfferShield in the scene.
			UnityEngine.Object.FindObjectOfType<SpecialOfferShield>().CheckGoWSpecialOffers();
			FirebaseAnalytics.LogEvent("Buy_" + shieldType.ToString());
			FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventSpendVirtualCurrency, "Buy_" + shieldType.ToString(), (long)num);
		}
		else
		{
			SingletonBehaviour<SoundController>.instance.PlayNotHaveEnoughCoin4ItemSound(0f);
			this.diamonds4CoinsPopup.SetActive(true);
			this.diamond4CoinDcnt = Mathf.CeilToInt((float)num / 250f);
			this.diamond4CoinItemTypeString = "Shield";
			this.diamond4CoinItemTypeInt = typeInt;
			this.diamonds4CoinsPopup.transform.Find("Button").Find("Text").GetComponent<Text>().text = string.Empty + this.diamond4CoinDcnt;
		}
	}

	/// <summary>
	/// Buys an item. flag marks diamond-priced items, and that flag alone decides the currency, the
	/// analytics currency and whether a shortfall opens the popup or the IAP panel.
	/// </summary>
	public void ButtonBuyItem(int typeInt)
	{
		ItemType itemType = (ItemType)typeInt;
		bool flag = false;
		int num = 0;
		// flag is set for PhilosopherStone, Coin_Magnet, HawkEye, RedHerring, Mithril, ExtraShield
		// and Glue, which are priced in diamonds. The rest are priced in coins. An unlisted value
		// keeps price 0 and is treated as coin-priced.
		switch (itemType)
		{
		case ItemType.PhilosopherStone:
			num = 1200;
			flag = true;
			break;
		case ItemType.Yorick_Skull:
			num = 700000;
			break;
		case ItemType.Coin_Magnet:
			num = 450;
			flag = true;
			break;
		case ItemType.FourLeafClover:
			num = 800000;
			break;
		case ItemType.HawkEye:
			num = 800;
			flag = true;
			break;
		case ItemType.BlackArrow:
			num = 1000000;
			break;
		case ItemType.TanningOil:
			num = 500000;
			break;
		case ItemType.RedHerring:
			num = 99;
			flag = true;
			break;
		case ItemType.Mithril:
			num = 500;
			flag = true;
			break;
		case ItemType.ExtraShield:
			num = 800;
			flag = true;
			break;
		case ItemType.MedicinalHerbs:
			num = 700000;
			break;
		case ItemType.Glue:
			num = 400;
			flag = true;
			break;
		}
		SpecialOffer specialOffer = GameOfWhales.Instance.GetSpecialOffer(itemType.ToString());
		if (specialOffer != null && specialOffer.HasPriceFactor())
		{
			num = (int)((float)num * specialOffer.priceFactor);
		}
		// The null guard means a missing OwnedItems list does not block the purchase. ItemBought
		// handles the list from there.
		if (SingletonBehaviour<InventoryController>.instance.OwnedItems != null && SingletonBehaviour<InventoryController>.instance.OwnedItems.Contains(itemType))
		{
			return;
		}
		if ((flag && this.DiamondRemove(num)) || (!flag && this.CoinRemove(num)))
		{
			SingletonBehaviour<SoundController>.instance.PlayBuyItemSound(0f);
			SingletonBehaviour<InventoryController>.instance.ItemBought(itemType);
			this.buyItemButtons[typeInt - 1].gameObject.SetActive(false);
			this.tryItemButtons[typeInt - 1].SetActive(false);
			this.itemTicks[typeInt - 1].SetActive(true);
			// ButtonEquipItem adds the item to CurrentItems and then redraws the tick of every
			// equipped item.
			this.ButtonEquipItem(typeInt);
			if (!flag)
			{
				GameOfWhales.Instance.Converting(new Dictionary<string, long>{
					{
						"coins",
						(long)(-(long)num)
					},
					{
						itemType.ToString(),
						1L
					}
				}, "shop");
			}
			else
			{
				GameOfWhales.Instance.Converting(new Dictionary<string, long>{
					{
						"diamonds",
						(long)(-(long)num)
					},
					{
						itemType.ToString(),
						1L
					}
				}, "shop");
			}
			// Needs a SpecialOfferItem in the scene.
			UnityEngine.Object.FindObjectOfType<SpecialOfferItem>().CheckGoWSpecialOffers();
			FirebaseAnalytics.LogEvent("Buy_" + itemType.ToString());
			FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventSpendVirtualCurrency, "Buy_" + itemType.ToString(), (long)num);
		}
		else if (!flag)
		{
			// A coin item such as TanningOil at 500000 coins offers ceil(500000 / 250) = 2000
			// diamonds. BlackArrow at 1000000 coins offers 4000.
			SingletonBehaviour<SoundController>.instance.PlayNotHaveEnoughCoin4ItemSound(0f);
			this.diamonds4CoinsPopup.SetActive(true);
			this.diamond4CoinDcnt = Mathf.CeilToInt((float)num / 250f);
			this.diamond4CoinItemTypeString = "Item";
			this.diamond4CoinItemTypeInt = typeInt;
			this.diamonds4CoinsPopup.transform.Find("Button").Find("Text").GetComponent<Text>().text = string.Empty + this.diamond4CoinDcnt;
		}
		else
		{
			// A diamond-priced item the player cannot afford opens the IAP panel.
			this.ButtonIAP();
		}
	}

	/// <summary>
	/// Completes the purchase stored by the last coin shortfall. It spends diamond4CoinDcnt
	/// diamonds, then dispatches on the stored category string to the matching Bought call, UI slot
	/// and equip method. The pending fields are not cleared, so they hold the last item until
	/// another shortfall overwrites them.
	/// </summary>
	public void ButtonDiamond4CoinsPopupYes()
	{
		if (this.DiamondRemove(this.diamond4CoinDcnt))
		{
			SingletonBehaviour<SoundController>.instance.PlayBuyItemSound(0f);
			string text = this.diamond4CoinItemTypeString;
			// The strings match those stored by the Buy methods. A string that matches no case
			// runs no branch before the popup closes.
			switch (text)
			{
			case "Character":
				SingletonBehaviour<InventoryController>.instance.CharacterBought((CharacterType)this.diamond4CoinItemTypeInt);
				this.buyCharacterButtons[this.diamond4CoinItemTypeInt - 1].gameObject.SetActive(false);
				this.tryCharacterButtons[this.diamond4CoinItemTypeInt - 1].SetActive(false);
				this.characterTicks[this.diamond4CoinItemTypeInt - 1].SetActive(true);
				this.ButtonEquipCharacter(this.diamond4CoinItemTypeInt);
				FirebaseAnalytics.LogEvent("Buy_" + ((CharacterType)this.diamond4CoinItemTypeInt).ToString());
				// The Firebase amount here is the number of diamonds paid, not the coin price.
				FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventSpendVirtualCurrency, "Buy_" + ((CharacterType)this.diamond4CoinItemTypeInt).ToString(), (long)this.diamond4CoinDcnt);
				break;
			case "Bow":
				// A bow bought this way skips the Chukonu start-time step. Only coin bows reach
				// the popup, so the Chukonu never takes this path.
				SingletonBehaviour<InventoryController>.instance.BowBought((BowType)this.diamond4CoinItemTypeInt);
				this.buyBowButtons[this.diamond4CoinItemTypeInt - 1].gameObject.SetActive(false);
				this.tryBowButtons[this.diamond4CoinItemTypeInt - 1].SetActive(false);
				this.bowTicks[this.diamond4CoinItemTypeInt - 1].SetActive(true);
				this.ButtonEquipBow(this.diamond4CoinItemTypeInt);
				FirebaseAnalytics.LogEvent("Buy_" + ((BowType)this.diamond4CoinItemTypeInt).ToString());
				FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventSpendVirtualCurrency, "Buy_" + ((BowType)this.diamond4CoinItemTypeInt).ToString(), (long)this.diamond4CoinDcnt);
				break;
			case "Helmet":
				SingletonBehaviour<InventoryController>.instance.HelmetBought((HelmetType)this.diamond4CoinItemTypeInt);
				this.buyHelmetButtons[this.diamond4CoinItemTypeInt - 1].gameObject.SetActive(false);
				this.tryHelmetButtons[this.diamond4CoinItemTypeInt - 1].SetActive(false);
				this.helmetTicks[this.diamond4CoinItemTypeInt - 1].SetActive(true);
				this.ButtonEquipHelmet(this.diamond4CoinItemTypeInt);
				FirebaseAnalytics.LogEvent("Buy_" + ((HelmetType)this.diamond4CoinItemTypeInt).ToString());
				FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventSpendVirtualCurrency, "Buy_" + ((HelmetType)this.diamond4CoinItemTypeInt).ToString(), (long)this.diamond4CoinDcnt);
				break;
			case "Armor":
				SingletonBehaviour<InventoryController>.instance.ArmorBought((ArmorType)this.diamond4CoinItemTypeInt);
				this.buyArmorButtons[this.diamond4CoinItemTypeInt - 1].gameObject.SetActive(false);
				this.tryArmorButtons[this.diamond4CoinItemTypeInt - 1].SetActive(false);
				this.armorTicks[this.diamond4CoinItemTypeInt - 1].SetActive(true);
				this.ButtonEquipArmor(this.diamond4CoinItemTypeInt);
				FirebaseAnalytics.LogEvent("Buy_" + ((ArmorType)this.diamond4CoinItemTypeInt).ToString());
				FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventSpendVirtualCurrency, "Buy_" + ((ArmorType)this.diamond4CoinItemTypeInt).ToString(), (long)this.diamond4CoinDcnt);
				break;
			case "Arrow":
				SingletonBehaviour<InventoryController>.instance.ArrowBought((ArrowType)this.diamond4CoinItemTypeInt);
				this.buyArrowPowerButtons[this.diamond4CoinItemTypeInt - 1].gameObject.SetActive(false);
				this.tryArrowButtons[this.diamond4CoinItemTypeInt - 1].SetActive(false);
				this.arrowTicks[this.diamond4CoinItemTypeInt - 1].SetActive(true);
				this.ButtonEquipArrow(this.diamond4CoinItemTypeInt);
				FirebaseAnalytics.LogEvent("Buy_" + ((ArrowType)this.diamond4CoinItemTypeInt).ToString());
				FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventSpendVirtualCurrency, "Buy_" + ((ArrowType)this.diamond4CoinItemTypeInt).ToString(), (long)this.diamond4CoinDcnt);
				break;
			case "Shield":
				SingletonBehaviour<InventoryController>.instance.ShieldBought((ShieldType)this.diamond4CoinItemTypeInt);
				this.buyShieldButtons[this.diamond4CoinItemTypeInt - 1].gameObject.SetActive(false);
				this.tryShieldButtons[this.diamond4CoinItemTypeInt - 1].SetActive(false);
				this.shieldTicks[this.diamond4CoinItemTypeInt - 1].SetActive(true);
				this.ButtonEquipShield(this.diamond4CoinItemTypeInt);
				FirebaseAnalytics.LogEvent("Buy_" + ((ShieldType)this.diamond4CoinItemTypeInt).ToString());
				FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventSpendVirtualCurrency, "Buy_" + ((ShieldType)this.diamond4CoinItemTypeInt).ToString(), (long)this.diamond4CoinDcnt);
				break;
			case "Item":
				SingletonBehaviour<InventoryController>.instance.ItemBought((ItemType)this.diamond4CoinItemTypeInt);
				this.buyItemButtons[this.diamond4CoinItemTypeInt - 1].gameObject.SetActive(false);
				this.tryItemButtons[this.diamond4CoinItemTypeInt - 1].SetActive(false);
				this.itemTicks[this.diamond4CoinItemTypeInt - 1].SetActive(true);
				this.ButtonEquipItem(this.diamond4CoinItemTypeInt);
				FirebaseAnalytics.LogEvent("Buy_" + ((ItemType)this.diamond4CoinItemTypeInt).ToString());
				FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventSpendVirtualCurrency, "Buy_" + ((ItemType)this.diamond4CoinItemTypeInt).ToString(), (long)this.diamond4CoinDcnt);
				break;
			}
			// The popup closes only on success. On failure it stays open beneath the IAP panel,
			// which Escape closes first.
			this.ButtonDiamond4CoinsPopupCross();
		}
		else
		{
			this.ButtonIAP();
		}
	}

	public void ButtonDiamond4CoinsPopupCross()
	{
		this.diamonds4CoinsPopup.SetActive(false);
	}

	/// <summary>
	/// Each Try button clears every trial slot first, so only the one item chosen is tried. It then
	/// records the tab to return to and loads Training.
	/// </summary>
	public void ButtonTryCharacter(int typeInt)
	{
		this.ResetAllTryItems();
		SingletonBehaviour<InventoryController>.instance.TryCharacter = (CharacterType)typeInt;
		// Return categories 0 to 6 match the tab indices used by ButtonContainers. Start skips 0,
		// so trying a character returns to the scene's starting tab.
		SingletonBehaviour<InventoryController>.instance.ShopReturnCategory = 0;
		SceneManager.LoadScene("Training");
	}

	public void ButtonTryBow(int typeInt)
	{
		this.ResetAllTryItems();
		SingletonBehaviour<InventoryController>.instance.TryBow = (BowType)typeInt;
		SingletonBehaviour<InventoryController>.instance.ShopReturnCategory = 1;
		SceneManager.LoadScene("Training");
	}

	public void ButtonTryHelmet(int typeInt)
	{
		this.ResetAllTryItems();
		SingletonBehaviour<InventoryController>.instance.TryHelmet = (HelmetType)typeInt;
		SingletonBehaviour<InventoryController>.instance.ShopReturnCategory = 2;
		SceneManager.LoadScene("Training");
	}

	public void ButtonTryArmor(int typeInt)
	{
		this.ResetAllTryItems();
		SingletonBehaviour<InventoryController>.instance.TryArmor = (ArmorType)typeInt;
		SingletonBehaviour<InventoryController>.instance.ShopReturnCategory = 3;
		SceneManager.LoadScene("Training");
	}

	public void ButtonTryArrow(int typeInt)
	{
		this.ResetAllTryItems();
		SingletonBehaviour<InventoryController>.instance.TryArrow = (ArrowType)typeInt;
		SingletonBehaviour<InventoryController>.instance.ShopReturnCategory = 4;
		SceneManager.LoadScene("Training");
	}

	public void ButtonTryShield(int typeInt)
	{
		this.ResetAllTryItems();
		SingletonBehaviour<InventoryController>.instance.TryShield = (ShieldType)typeInt;
		SingletonBehaviour<InventoryController>.instance.ShopReturnCategory = 5;
		SceneManager.LoadScene("Training");
	}

	public void ButtonTryItem(int typeInt)
	{
		this.ResetAllTryItems();
		SingletonBehaviour<InventoryController>.instance.TryItem = (ItemType)typeInt;
		SingletonBehaviour<InventoryController>.instance.ShopReturnCategory = 6;
		SceneManager.LoadScene("Training");
	}

	/// <summary>
	/// Sets each trial slot back to Standard, or to None for items. These are the values the trial
	/// fields take when nothing is being tried.
	/// </summary>
	private void ResetAllTryItems()
	{
		SingletonBehaviour<InventoryController>.instance.TryCharacter = CharacterType.Standard;
		SingletonBehaviour<InventoryController>.instance.TryBow = BowType.Standard;
		SingletonBehaviour<InventoryController>.instance.TryHelmet = HelmetType.Standard;
		SingletonBehaviour<InventoryController>.instance.TryArmor = ArmorType.Standard;
		SingletonBehaviour<InventoryController>.instance.TryArrow = ArrowType.Standard;
		SingletonBehaviour<InventoryController>.instance.TryShield = ShieldType.Standard;
		SingletonBehaviour<InventoryController>.instance.TryItem = ItemType.None;
	}

	/// <summary>
	/// Equips a character. It resets the character, bow, helmet and armour markers but ticks only
	/// the character, so the bow, helmet and armour rows then show equip buttons.
	/// </summary>
	public void ButtonEquipCharacter(int typeInt)
	{
		SingletonBehaviour<SoundController>.instance.PlayButtonClickSound(0f);
		SingletonBehaviour<InventoryController>.instance.SetCurrentCharacter((CharacterType)typeInt);
		this.ResetEquipButtons("character");
		this.ResetEquipButtons("bow");
		this.ResetEquipButtons("helmet");
		this.ResetEquipButtons("armor");
		this.characterTicks[typeInt - 1].GetComponent<Image>().sprite = this.tickSprite;
		this.characterTicks[typeInt - 1].GetComponent<RectTransform>().sizeDelta = new Vector2(126f, 126f);
		this.characterTicks[typeInt - 1].transform.Find("EquipText").gameObject.SetActive(false);
	}

	/// <summary>
	/// The character row is reset only when the character is taken off. A Chukonu therefore leaves
	/// the character's tick in place.
	/// </summary>
	public void ButtonEquipBow(int typeInt)
	{
		// A bow other than the Chukonu, a helmet or an armour takes the character off, as in UIProfile.
		if ((BowType)typeInt != BowType.Chukonu)
		{
			this.TakeOffCharacter();
			this.ResetEquipButtons("character");
		}
		SingletonBehaviour<InventoryController>.instance.SetCurrentBow((BowType)typeInt);
		SingletonBehaviour<SoundController>.instance.PlayButtonClickSound(0f);
		this.ResetEquipButtons("bow");
		this.bowTicks[typeInt - 1].GetComponent<Image>().sprite = this.tickSprite;
		this.bowTicks[typeInt - 1].GetComponent<RectTransform>().sizeDelta = new Vector2(126f, 126f);
		this.bowTicks[typeInt - 1].transform.Find("EquipText").gameObject.SetActive(false);
	}

	/// <summary>
	/// Equipping a helmet always takes the character off and clears the character row's tick. This
	/// keeps the marker in step with the Standard character now set.
	/// </summary>
	public void ButtonEquipHelmet(int typeInt)
	{
		this.TakeOffCharacter();
		SingletonBehaviour<InventoryController>.instance.SetCurrentHelmet((HelmetType)typeInt);
		SingletonBehaviour<SoundController>.instance.PlayButtonClickSound(0f);
		this.ResetEquipButtons("helmet");
		this.ResetEquipButtons("character");
		this.helmetTicks[typeInt - 1].GetComponent<Image>().sprite = this.tickSprite;
		this.helmetTicks[typeInt - 1].GetComponent<RectTransform>().sizeDelta = new Vector2(126f, 126f);
		this.helmetTicks[typeInt - 1].transform.Find("EquipText").gameObject.SetActive(false);
	}

	/// <summary>
	/// Armour follows the same order as helmets: take the character off, set the armour, then
	/// redraw the armour and character rows.
	/// </summary>
	public void ButtonEquipArmor(int typeInt)
	{
		this.TakeOffCharacter();
		SingletonBehaviour<InventoryController>.instance.SetCurrentArmor((ArmorType)typeInt);
		SingletonBehaviour<SoundController>.instance.PlayButtonClickSound(0f);
		this.ResetEquipButtons("armor");
		this.ResetEquipButtons("character");
		this.armorTicks[typeInt - 1].GetComponent<Image>().sprite = this.tickSprite;
		this.armorTicks[typeInt - 1].GetComponent<RectTransform>().sizeDelta = new Vector2(126f, 126f);
		this.armorTicks[typeInt - 1].transform.Find("EquipText").gameObject.SetActive(false);
	}

	/// <summary>
	/// Calls SetCurrentCharacter only when a character other than Standard is equipped.
	/// </summary>
	private void TakeOffCharacter()
	{
		if (SingletonBehaviour<InventoryController>.instance.CurrentCharacter != CharacterType.Standard)
		{
			SingletonBehaviour<InventoryController>.instance.SetCurrentCharacter(CharacterType.Standard);
		}
	}

	/// <summary>
	/// Arrows and shields have no link to the character, so only their own row is reset and ticked.
	/// </summary>
	public void ButtonEquipArrow(int typeInt)
	{
		SingletonBehaviour<InventoryController>.instance.SetCurrentArrow((ArrowType)typeInt);
		SingletonBehaviour<SoundController>.instance.PlayButtonClickSound(0f);
		this.ResetEquipButtons("arrow");
		this.arrowTicks[typeInt - 1].GetComponent<Image>().sprite = this.tickSprite;
		this.arrowTicks[typeInt - 1].GetComponent<RectTransform>().sizeDelta = new Vector2(126f, 126f);
		this.arrowTicks[typeInt - 1].transform.Find("EquipText").gameObject.SetActive(false);
	}

	public void ButtonEquipShield(int typeInt)
	{
		SingletonBehaviour<InventoryController>.instance.SetCurrentShield((ShieldType)typeInt);
		SingletonBehaviour<SoundController>.instance.PlayButtonClickSound(0f);
		this.ResetEquipButtons("shield");
		this.shieldTicks[typeInt - 1].GetComponent<Image>().sprite = this.tickSprite;
		this.shieldTicks[typeInt - 1].GetComponent<RectTransform>().sizeDelta = new Vector2(126f, 126f);
		this.shieldTicks[typeInt - 1].transform.Find("EquipText").gameObject.SetActive(false);
	}

	/// <summary>
	/// Equips an item without removing the others. SetCurrentItem updates CurrentItems, and the
	/// loop then ticks every entry in it.
	/// </summary>
	public void ButtonEquipItem(int typeInt)
	{
		SingletonBehaviour<InventoryController>.instance.SetCurrentItem((ItemType)typeInt);
		SingletonBehaviour<SoundController>.instance.PlayButtonClickSound(0f);
		this.ResetEquipButtons("item");
		List<ItemType> currentItems = SingletonBehaviour<InventoryController>.instance.CurrentItems;
		for (int i = 0; i < currentItems.Count; i++)
		{
			if (currentItems[i] != ItemType.None)
			{
				// The item's enum value minus one is its tick slot, matching buyItemButtons. None
				// entries are skipped before the subtraction.
				this.itemTicks[(int)(currentItems[i] - 1)].GetComponent<Image>().sprite = this.tickSprite;
				this.itemTicks[(int)(currentItems[i] - 1)].GetComponent<RectTransform>().sizeDelta = new Vector2(126f, 126f);
				this.itemTicks[(int)(currentItems[i] - 1)].transform.Find("EquipText").gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Turns every marker in one category back into the wide equip look: equipSprite at 321×98 with
	/// EquipText shown. The equip methods then shrink the chosen marker to the 126×126 tick. A type
	/// string matching no case changes nothing.
	/// </summary>
	private void ResetEquipButtons(string type)
	{
		switch (type)
		{
		case "character":
			for (int i = 0; i < this.characterTicks.Length; i++)
			{
				this.characterTicks[i].GetComponent<Image>().sprite = this.equipSprite;
				this.characterTicks[i].GetComponent<RectTransform>().sizeDelta = new Vector2(321f, 98f);
				this.characterTicks[i].transform.Find("EquipText").gameObject.SetActive(true);
			}
			break;
		case "bow":
			for (int j = 0; j < this.bowTicks.Length; j++)
			{
				this.bowTicks[j].GetComponent<Image>().sprite = this.equipSprite;
				this.bowTicks[j].GetComponent<RectTransform>().sizeDelta = new Vector2(321f, 98f);
				this.bowTicks[j].transform.Find("EquipText").gameObject.SetActive(true);
			}
			break;
		case "helmet":
			for (int k = 0; k < this.helmetTicks.Length; k++)
			{
				this.helmetTicks[k].GetComponent<Image>().sprite = this.equipSprite;
				this.helmetTicks[k].GetComponent<RectTransform>().sizeDelta = new Vector2(321f, 98f);
				this.helmetTicks[k].transform.Find("EquipText").gameObject.SetActive(true);
			}
			break;
		case "armor":
			for (int l = 0; l < this.armorTicks.Length; l++)
			{
				this.armorTicks[l].GetComponent<Image>().sprite = this.equipSprite;
				this.armorTicks[l].GetComponent<RectTransform>().sizeDelta = new Vector2(321f, 98f);
				this.armorTicks[l].transform.Find("EquipText").gameObject.SetActive(true);
			}
			break;
		case "arrow":
			for (int m = 0; m < this.arrowTicks.Length; m++)
			{
				this.arrowTicks[m].GetComponent<Image>().sprite = this.equipSprite;
				this.arrowTicks[m].GetComponent<RectTransform>().sizeDelta = new Vector2(321f, 98f);
				this.arrowTicks[m].transform.Find("EquipText").gameObject.SetActive(true);
			}
			break;
		case "shield":
			for (int n = 0; n < this.shieldTicks.Length; n++)
			{
				this.shieldTicks[n].GetComponent<Image>().sprite = this.equipSprite;
				this.shieldTicks[n].GetComponent<RectTransform>().sizeDelta = new Vector2(321f, 98f);
				this.shieldTicks[n].transform.Find("EquipText").gameObject.SetActive(true);
			}
			break;
		case "item":
			for (int i = 0; i < this.itemTicks.Length; i++)
			{
				this.itemTicks[i].GetComponent<Image>().sprite = this.equipSprite;
				this.itemTicks[i].GetComponent<RectTransform>().sizeDelta = new Vector2(321f, 98f);
				this.itemTicks[i].transform.Find("EquipText").gameObject.SetActive(true);
			}
			break;
		}
	}

	/// <summary>
	/// Opens the in-app purchase panel. The Buy methods call this on a diamond shortfall, and so
	/// does the popup's Yes button when the player cannot afford it.
	/// </summary>
	public void ButtonIAP()
	{
		SingletonBehaviour<SoundController>.instance.PlayButtonClickSound(0f);
		this.iAPPanel.SetActive(true);
	}

	/// <summary>
	/// Closes the IAP panel. Escape calls it first whenever the panel is open.
	/// </summary>
	public void ButtonIAPDone()
	{
		SingletonBehaviour<SoundController>.instance.PlayButtonClickSound(0f);
		this.iAPPanel.SetActive(false);
	}

	/// <summary>
	/// Forwards to IronSourceController, which shows the offer wall.
	/// </summary>
	public void ButtonOfferWall()
	{
		SingletonBehaviour<IronSourceController>.instance.ShowOfferWall();
	}

	/// <summary>
	/// Credits coins. It reads the stored balance, adds n, then updates the label and the store.
	/// The method is public so that other components can grant coins.
	/// </summary>
	public void CoinAdd(int n)
	{
		int coinCount = EncryptedPlayerPrefs.GetInt("CoinCount", 0);
		coinCount += n;
		this.coinsText.text = string.Empty + coinCount;
		EncryptedPlayerPrefs.SetInt("CoinCount", coinCount);
	}

	/// <summary>
	/// Succeeds only when the stored balance covers n. On success it updates the label and the
	/// store and adds n to InventoryController's spent tally. On failure nothing changes. Example:
	/// with 1200 coins, n = 1000 leaves 200 and returns true, while n = 3000 returns false.
	/// </summary>
	public bool CoinRemove(int n)
	{
		int num = EncryptedPlayerPrefs.GetInt("CoinCount", 0);
		if (num >= n)
		{
			num -= n;
			this.coinsText.text = string.Empty + num;
			EncryptedPlayerPrefs.SetInt("CoinCount", num);
			SingletonBehaviour<InventoryController>.instance.Add2CoinsSpent(n);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Works like CoinRemove but plays the diamond-spend sound and keeps no spent tally. For
	/// example, with 30 diamonds, n = 40 returns false and the Chukonu path opens the IAP panel.
	/// </summary>
	private bool DiamondRemove(int n)
	{
		int num = EncryptedPlayerPrefs.GetInt("DiamondCount", 0);
		if (num >= n)
		{
			num -= n;
			EncryptedPlayerPrefs.SetInt("DiamondCount", num);
			this.diamondsText.text = string.Empty + num;
			SingletonBehaviour<SoundController>.instance.PlayDiamondSpend(0f);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Credits diamonds, updates the label and the store, and plays the diamond-buy sound.
	/// </summary>
	public void DiamondAdd(int n)
	{
		int diamondCount = EncryptedPlayerPrefs.GetInt("DiamondCount", 0);
		diamondCount += n;
		this.diamondsText.text = string.Empty + diamondCount;
		EncryptedPlayerPrefs.SetInt("DiamondCount", diamondCount);
		SingletonBehaviour<SoundController>.instance.PlayDiamondBuy(0f);
	}

	[SerializeField]
	private GameObject iAPPanel;

	[SerializeField]
	private GameObject diamonds4CoinsPopup;

	[SerializeField]
	private Text coinsText;

	[SerializeField]
	private Text diamondsText;

	/// <summary>
	/// Tab button images, indexed like containers and both sprite arrays.
	/// </summary>
	[SerializeField]
	private Image[] buttonSRs;

	[SerializeField]
	private Sprite[] buttonSpritesPassive;

	[SerializeField]
	private Sprite[] buttonSpritesActive;

	[SerializeField]
	private GameObject[] containers;

	/// <summary>
	/// Buy buttons, try buttons and tick markers are parallel per category. Slot i belongs to the
	/// enum value i + 1.
	/// </summary>
	[SerializeField]
	private Button[] buyCharacterButtons;

	[SerializeField]
	private GameObject[] tryCharacterButtons;

	/// <summary>
	/// Each tick object has two looks: the equip look (equipSprite, 321×98, EquipText shown) and
	/// the equipped look (tickSprite, 126×126, EquipText hidden).
	/// </summary>
	[SerializeField]
	private GameObject[] characterTicks;

	[SerializeField]
	private Button[] buyBowButtons;

	[SerializeField]
	private GameObject[] tryBowButtons;

	[SerializeField]
	private GameObject[] bowTicks;

	/// <summary>
	/// Countdown label for the Chukonu, written by Update every frame while the bow is owned.
	/// </summary>
	[SerializeField]
	private Text chukonuText;

	[SerializeField]
	private Button[] buyHelmetButtons;

	[SerializeField]
	private GameObject[] tryHelmetButtons;

	[SerializeField]
	private GameObject[] helmetTicks;

	[SerializeField]
	private Button[] buyArmorButtons;

	[SerializeField]
	private GameObject[] tryArmorButtons;

	[SerializeField]
	private GameObject[] armorTicks;

	[SerializeField]
	private Button[] buyArrowPowerButtons;

	[SerializeField]
	private GameObject[] tryArrowButtons;

	[SerializeField]
	private GameObject[] arrowTicks;

	[SerializeField]
	private Button[] buyShieldButtons;

	[SerializeField]
	private GameObject[] tryShieldButtons;

	[SerializeField]
	private GameObject[] shieldTicks;

	[SerializeField]
	private Button[] buyItemButtons;

	[SerializeField]
	private GameObject[] tryItemButtons;

	[SerializeField]
	private GameObject[] itemTicks;

	/// <summary>
	/// The sprite for the equipped marker. equipSprite below is the one for an owned but unequipped
	/// marker.
	/// </summary>
	[SerializeField]
	private Sprite tickSprite;

	[SerializeField]
	private Sprite equipSprite;

	/// <summary>
	/// Pending popup purchase, set by a coin shortfall and read by ButtonDiamond4CoinsPopupYes. It
	/// holds one of Character, Bow, Helmet, Armor, Arrow, Shield or Item.
	/// </summary>
	private string diamond4CoinItemTypeString;

	/// <summary>
	/// Enum value of the pending item, which also gives its UI slot as the value minus one.
	/// </summary>
	private int diamond4CoinItemTypeInt;

	/// <summary>
	/// Diamond price of the pending purchase, ceil(coins / 250). For example, 1000 coins gives 4.
	/// </summary>
	private int diamond4CoinDcnt;

	/// <summary>
	/// Seconds left on the Chukonu, fetched from InventoryController at the start of every Update
	/// frame while the bow is owned.
	/// </summary>
	private double chukonuTimeRemaining;
}
