/*
 * Keeps the player's inventory for the whole session: the catalogue of every character, arrow,
 * bow, helmet, armor, shield and item type, the part the player owns, and what is equipped. On
 * Start it rebuilds the owned lists and equipped values from EncryptedPlayerPrefs and then grants
 * the Standard set, so the owned lists exist before any Bought or SetCurrent call. Buying adds to
 * an owned list, stores a flag of 1 under the enum name and equips the new piece, while equipping
 * saves the value under a Current key. Characters with fixed gear tie the bow, armor and helmet
 * choice to the character choice. It also carries multiplayer, campaign and menu values across
 * scenes and adds to stored play statistics.
 */
using System.Collections.Generic;
using UnityEngine;

public class InventoryController : SingletonBehaviour<InventoryController>
{
    #region VARIABLES

    /// <summary>
    /// The catalogue lists drive GetOwnedItems. Only types listed here are read back as owned at
    /// start, each looked up by its enum name, so a type left out of these lists is not restored
    /// after a restart even if it was bought.
    /// </summary>
    private List<CharacterType> allCharacterTypes = new List<CharacterType>() { CharacterType.Standard, CharacterType.Janissary, CharacterType.Bogatyr, CharacterType.Templar };
    private List<ArrowType> allArrowTypes = new List<ArrowType>() { ArrowType.Standard, ArrowType.Flamed, ArrowType.Strong };
    private List<BowType> allBowTypes = new List<BowType>() {
        BowType.Standard, BowType.Bow1, BowType.Bow2, BowType.Bow3, BowType.Bow4, BowType.Bow5, BowType.SorcererBow,
        BowType.ElvisBow, BowType.Chukonu, BowType.Janissary, BowType.Bogatyr, BowType.Templar
    };
    private List<HelmetType> allHelmetTypes = new List<HelmetType>() {
        HelmetType.Standard, HelmetType.Helmet1, HelmetType.Helmet2, HelmetType.Helmet3, HelmetType.Helmet4, HelmetType.Helmet5,
        HelmetType.SorcererHat, HelmetType.ElvisWig, HelmetType.TopHat, HelmetType.Sombrero, HelmetType.GreenHat, HelmetType.FootballHelmet,
        HelmetType.Janissary, HelmetType.Bogatyr, HelmetType.Templar
    };
    private List<ArmorType> allArmorTypes = new List<ArmorType>() {
        ArmorType.Standard, ArmorType.Armor1, ArmorType.Armor2, ArmorType.Armor3, ArmorType.Armor4,
        ArmorType.Armor5, ArmorType.SorcererArmor, ArmorType.ElvisArmor, ArmorType.Janissary, ArmorType.Bogatyr, ArmorType.Templar
    };
    private List<ShieldType> allShieldTypes = new List<ShieldType>() { ShieldType.Standard, ShieldType.Long, ShieldType.Permeable };
    /// <summary>
    /// Includes ItemType.None, which SetCurrentItem treats as an empty equipped slot to fill in
    /// place.
    /// </summary>
    private List<ItemType> allItemTypes = new List<ItemType>() {
        ItemType.None, ItemType.PhilosopherStone, ItemType.Yorick_Skull, ItemType.Coin_Magnet, ItemType.FourLeafClover,
        ItemType.HawkEye, ItemType.BlackArrow, ItemType.TanningOil, ItemType.RedHerring, ItemType.Mithril, ItemType.ExtraShield,
        ItemType.MedicinalHerbs, ItemType.Glue
    };

    /// <summary>
    /// Equipped values, loaded from the Current keys. Each SetCurrent method writes them back at
    /// once, while the InGame setters change them for this session only.
    /// </summary>
    private CharacterType currentCharacter;
    private ArrowType currentArrow;
    private BowType currentBow;
    private HelmetType currentHelmet;
    private ArmorType currentArmor;
    private ShieldType currentShield;
    /// <summary>
    /// Equipped items in slot order. Slot i is stored under CurrentItem plus i, and
    /// CurrentItemCount says how many slots are read back on start.
    /// </summary>
    private List<ItemType> currentItems;

    /// <summary>
    /// Held for other code through the Try properties; nothing in this class reads or saves them.
    /// </summary>
    private CharacterType tryCharacter;
    private ArrowType tryArrow;
    private BowType tryBow;
    private HelmetType tryHelmet;
    private ArmorType tryArmor;
    private ShieldType tryShield;
    private ItemType tryItem;

    /// <summary>
    /// Owned sets, rebuilt from the per-type flags on start. The Bought methods add to them, and
    /// only BowReturn takes anything out.
    /// </summary>
    private List<CharacterType> ownedCharacters;
    private List<ArrowType> ownedArrows;
    private List<BowType> ownedBows;
    private List<HelmetType> ownedHelmets;
    private List<ArmorType> ownedArmors;
    private List<ShieldType> ownedShields;
    private List<ItemType> ownedItems;

    private int shopReturnCategory;

    /// <summary>
    /// Multiplayer, scroll and campaign values below are kept in memory only; this class never
    /// saves them.
    /// </summary>
    private bool multiPlayWithBot;
    private string multiPlayerName;
    private string multiEnemyName;

    /// <summary>
    /// Full pool of bot names. It is never changed here, only copied into multiAvailableBotNames.
    /// </summary>
    private string[] multiBotNames = new string[] {
   "eddy","koky","ibby","zally","ebby","gogy","çaçy","ernesto","karl","marxBeard","isyankar_61","rudolf",
   "walter_white","saul_goodman","killerBee","machinegun","bazooka","ak47","sharpshooter","MikeTyson","eto",
   "TrumpsHair","patronus","crazy2004","BigDog","CounterTerrorist","brexit","psycho","dexterMorgan",
   "tinkywinky","ironMan","PowerRanger","Head_shooter","GonnaKillYou","legolas34","özelTim","bordo_bereli","mitrailleuse","JackTheTank",
   "michelle","arrowStorm","AlanTuring","THEKING","belieber2017","花","梦想家","コタク","射手","sandman","pikachu","ExtremeVetting","Acun",
   "Ottoman1453","janissary","archerGirl","amazon","BillSteve","Toronto","popeye","bolty","TNT","hipster77","HWNDU","zaga","queen",
   "punkisdead","yorick","snowwhite","BigBadWolf","teletubby","rutte","David000","kickboxer","michonne","rickGrimes","deadman","Harry",
   "Excalib0r","omerturantv","HarryPotter"
   };
    private List<string> multiAvailableBotNames;

    private int[] multiBotItems;

    /// <summary>
    /// Both start at -1 until other code stores a value; nothing in this class reads them.
    /// </summary>
    private float horizontalNormalizedPosition = -1;
    private float horizontalNormalizedPositionA = -1;

    /// <summary>
    /// Start resets only CampaignAutoCollectedCoinCnt, not the A counter beside it.
    /// </summary>
    private bool campaignMode = false;
    private int campaignIslandNo;
    private int campaignLevel;
    private int campaignAutoCollectedCoinCnt = 0;
    private int campaign_A_AutoCollectedCoinCnt = 0;

    /// <summary>
    /// Level numbers exposed through DragonLevels; its setter replaces the whole list.
    /// </summary>
    private List<int> dragonLevels = new List<int> { 46, 47, 48, 49, 50, 51, 52, 56, 57, 58, 59, 60 };

    private bool leaderboardShow = false;

    /// <summary>
    /// Start sets this to true once per session, and nothing in this class sets it back to false.
    /// </summary>
    private bool dailyRewardShow = false;
    #endregion

    #region PROPERTIES

    /// <summary>
    /// The catalogue getters return the stored lists themselves, not copies, so changing them
    /// changes what every later caller sees.
    /// </summary>
    public List<CharacterType> AllCharacterTypes { get { return allCharacterTypes; } }
    public List<ArrowType> AllArrowTypes { get { return allArrowTypes; } }
    public List<BowType> AllBowTypes { get { return allBowTypes; } }
    public List<HelmetType> AllHelmetTypes { get { return allHelmetTypes; } }
    public List<ArmorType> AllArmorTypes { get { return allArmorTypes; } }
    public List<ShieldType> AllShieldTypes { get { return allShieldTypes; } }
    public List<ItemType> AllItemTypes { get { return allItemTypes; } }

    /// <summary>
    /// CurrentItems returns the stored list itself, so adding to or removing from it skips the
    /// saved CurrentItem keys and count.
    /// </summary>
    public CharacterType CurrentCharacter { get { return currentCharacter; } }
    public ArrowType CurrentArrow { get { return currentArrow; } }
    public BowType CurrentBow { get { return currentBow; } }
    public HelmetType CurrentHelmet { get { return currentHelmet; } }
    public ArmorType CurrentArmor { get { return currentArmor; } }
    public ShieldType CurrentShield { get { return currentShield; } }
    public List<ItemType> CurrentItems { get { return currentItems; } }

    public CharacterType TryCharacter
    {
        get { return tryCharacter; }
        set { tryCharacter = value; }
    }
    public ArrowType TryArrow
    {
        get { return tryArrow; }
        set { tryArrow = value; }
    }
    public BowType TryBow
    {
        get { return tryBow; }
        set { tryBow = value; }
    }
    public HelmetType TryHelmet
    {
        get { return tryHelmet; }
        set { tryHelmet = value; }
    }
    public ArmorType TryArmor
    {
        get { return tryArmor; }
        set { tryArmor = value; }
    }
    public ShieldType TryShield
    {
        get { return tryShield; }
        set { tryShield = value; }
    }
    public ItemType TryItem
    {
        get { return tryItem; }
        set { tryItem = value; }
    }

    /// <summary>
    /// The owned getters also return the lists themselves; changes made through them are not saved
    /// as flags.
    /// </summary>
    public List<CharacterType> OwnedCharacters { get { return ownedCharacters; } }
    public List<ArrowType> OwnedArrows { get { return ownedArrows; } }
    public List<BowType> OwnedBows { get { return ownedBows; } }
    public List<HelmetType> OwnedHelmets { get { return ownedHelmets; } }
    public List<ArmorType> OwnedArmors { get { return ownedArmors; } }
    public List<ShieldType> OwnedShields { get { return ownedShields; } }
    public List<ItemType> OwnedItems { get { return ownedItems; } }

    public int ShopReturnCategory
    {
        get { return shopReturnCategory; }
        set { shopReturnCategory = value; }
    }

    public bool MultiPlayWithBot
    {
        get { return multiPlayWithBot; }
        set { multiPlayWithBot = value; }
    }

    public string MultiPlayerName
    {
        get { return multiPlayerName; }
        set { multiPlayerName = value; }
    }

    public string MultiEnemyName
    {
        get { return multiEnemyName; }
        set { multiEnemyName = value; }
    }

    /// <summary>
    /// Getter only, but the list can still be changed in place. InitializeMultiAvailableBotNames
    /// swaps in a full new copy.
    /// </summary>
    public List<string> MultiAvailableBotNames
    {
        get { return multiAvailableBotNames; }
    }

    public int[] MultiBotItems
    {
        get { return multiBotItems; }
        set { multiBotItems = value; }
    }

    public float HorizontalNormalizedPosition
    {
        get { return horizontalNormalizedPosition; }
        set { horizontalNormalizedPosition = value; }
    }

    public float HorizontalNormalizedPositionA
    {
        get { return horizontalNormalizedPositionA; }
        set { horizontalNormalizedPositionA = value; }
    }

    public bool CampaignMode
    {
        get { return campaignMode; }
        set { campaignMode = value; }
    }

    public int CampaignIslandNo
    {
        get { return campaignIslandNo; }
        set { campaignIslandNo = value; }
    }

    public int CampaignLevel
    {
        get { return campaignLevel; }
        set { campaignLevel = value; }
    }

    public int CampaignAutoCollectedCoinCnt
    {
        get { return campaignAutoCollectedCoinCnt; }
        set { campaignAutoCollectedCoinCnt = value; }
    }

    public int Campaign_A_AutoCollectedCoinCnt
    {
        get { return campaign_A_AutoCollectedCoinCnt; }
        set { campaign_A_AutoCollectedCoinCnt = value; }
    }

    public List<int> DragonLevels
    {
        get
        {
            return dragonLevels;
        }

        set
        {
            dragonLevels = value;
        }
    }

    public bool LeaderboardShow
    {
        get
        {
            return leaderboardShow;
        }

        set
        {
            leaderboardShow = value;
        }
    }

    public bool DailyRewardShow
    {
        get
        {
            return dailyRewardShow;
        }

        set
        {
            dailyRewardShow = value;
        }
    }
    #endregion

    #region METHODS

    // Use this for initialization
    void Start() {
        // Order matters. GetOwnedItems creates the lists that SetDefaultItems and every Bought
        // method call Contains on. SetDefaultItems must run after loading so a Standard piece is
        // added only when its flag is missing.
        GetOwnedItems();
        SetDefaultItems();
        InitializeMultiAvailableBotNames();
        CampaignAutoCollectedCoinCnt = 0;
        dailyRewardShow = true;

        // Keeps this object, and with it all state above, alive across scene loads.
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Builds a fresh copy of multiBotNames on each call. Removing names from the exposed list
    /// therefore leaves the pool intact, and calling again restores every name.
    /// </summary>
    public void InitializeMultiAvailableBotNames()
    {
        multiAvailableBotNames = new List<string>();

        for (int i = 0; i < multiBotNames.Length; i++)
        {
            multiAvailableBotNames.Add(multiBotNames[i]);
        }
    }

    /// <summary>
    /// Get lastly owned items and equipped items
    /// </summary>
    void GetOwnedItems()
    {
        // A type is owned when the int stored under its bare enum name is 1. Members with the same
        // name in different enums, such as the Standard or Janissary entries, share one key.
        // Owning one of them marks the others owned on the next load.
        ownedCharacters = new List<CharacterType>();
        for (int i = 0; i < allCharacterTypes.Count; i++)
        {
            CharacterType type = allCharacterTypes[i];

            if (EncryptedPlayerPrefs.GetInt(type.ToString(), 0) == 1)
            {
                ownedCharacters.Add(type);
            }
        }
        // The equipped value is cast straight from the stored int with no check against the owned
        // list; a missing key gives enum value 0.
        currentCharacter = (CharacterType)EncryptedPlayerPrefs.GetInt("CurrentCharacter", 0);

        ownedArrows = new List<ArrowType>();
        for (int i = 0; i < allArrowTypes.Count; i++)
        {
            ArrowType type = allArrowTypes[i];

            if (EncryptedPlayerPrefs.GetInt(type.ToString(), 0) == 1)
            {
                ownedArrows.Add(type);
            }
        }
        currentArrow = (ArrowType)EncryptedPlayerPrefs.GetInt("CurrentArrow", 0);

        ownedBows = new List<BowType>();
        for (int i = 0; i < allBowTypes.Count; i++)
        {
            BowType type = allBowTypes[i];

            if (EncryptedPlayerPrefs.GetInt(type.ToString(), 0) == 1)
            {
                ownedBows.Add(type);
            }
        }
        currentBow = (BowType)EncryptedPlayerPrefs.GetInt("CurrentBow", 0);


        ownedHelmets = new List<HelmetType>();
        for (int i = 0; i < allHelmetTypes.Count; i++)
        {
            HelmetType type = allHelmetTypes[i];

            if (EncryptedPlayerPrefs.GetInt(type.ToString(), 0) == 1)
            {
                ownedHelmets.Add(type);
            }
        }
        currentHelmet = (HelmetType)EncryptedPlayerPrefs.GetInt("CurrentHelmet", 0);

        ownedArmors = new List<ArmorType>();
        for (int i = 0; i < allArmorTypes.Count; i++)
        {
            ArmorType type = allArmorTypes[i];

            if (EncryptedPlayerPrefs.GetInt(type.ToString(), 0) == 1)
            {
                ownedArmors.Add(type);
            }
        }
        currentArmor = (ArmorType)EncryptedPlayerPrefs.GetInt("CurrentArmor", 0);

        ownedShields = new List<ShieldType>();
        for (int i = 0; i < allShieldTypes.Count; i++)
        {
            ShieldType type = allShieldTypes[i];

            if (EncryptedPlayerPrefs.GetInt(type.ToString(), 0) == 1)
            {
                ownedShields.Add(type);
            }
        }
        currentShield = (ShieldType)EncryptedPlayerPrefs.GetInt("CurrentShield", 0);


        ownedItems = new List<ItemType>();
        for (int i = 0; i < allItemTypes.Count; i++)
        {
            ItemType type = allItemTypes[i];

            if (EncryptedPlayerPrefs.GetInt(type.ToString(), 0) == 1)
            {
                ownedItems.Add(type);
            }
        }

        currentItems = new List<ItemType>();
        // Only slots below CurrentItemCount are read, so CurrentItem keys past the count are
        // ignored. A count of 0 gives an empty list.
        int itemCount = EncryptedPlayerPrefs.GetInt("CurrentItemCount", 0);
        for (int i = 0; i < itemCount; i++)
        {
            // Any stored int casts to ItemType, and a stored None comes back as an empty slot that
            // SetCurrentItem can fill.
            ItemType type = (ItemType)EncryptedPlayerPrefs.GetInt("CurrentItem" + i, 0);
            currentItems.Add(type);
        }
    }

    /// <summary>
    /// Grants the Standard piece of each category. Each Bought call returns early when its flag was
    /// already loaded, so only a first run changes anything. CharacterBought runs last, and its
    /// SetCurrentCharacter(Standard) puts the Standard bow, armor and helmet on again.
    /// </summary>
    void SetDefaultItems()
    {
        ArrowBought(ArrowType.Standard);
        BowBought(BowType.Standard);
        HelmetBought(HelmetType.Standard);
        ArmorBought(ArmorType.Standard);
        ShieldBought(ShieldType.Standard);
        CharacterBought(CharacterType.Standard);
    }

    /// <summary>
    /// Parses ChukonuStartTime as six comma-separated ints (year, month, day, hour, minute, second)
    /// and returns the seconds left of a 7200 s window, measured against local DateTime.Now.
    /// Example: a start 30 minutes ago gives 7200 - 1800 = 5400, and once the window has passed the
    /// result is negative. With no stored start it returns -1. A value that does not parse makes
    /// int.Parse or the DateTime constructor throw.
    /// </summary>
    public double GetChukonuRemainingTime()
    {
        float totalTime = 2 * 60 * 60;

        string start = EncryptedPlayerPrefs.GetString("ChukonuStartTime", string.Empty);

        if (start != string.Empty)
        {
            string[] parsedStart = start.Split(new string[] { "," }, System.StringSplitOptions.None);
            System.DateTime dateOfStart = new System.DateTime(int.Parse(parsedStart[0]), int.Parse(parsedStart[1]), int.Parse(parsedStart[2]),
                                                        int.Parse(parsedStart[3]), int.Parse(parsedStart[4]), int.Parse(parsedStart[5]));

            System.DateTime dateOfEnd = dateOfStart.AddSeconds(totalTime);

            System.TimeSpan ts = dateOfEnd.Subtract(System.DateTime.Now);

            return ts.TotalSeconds;
        }
        else
        {
            return -1;
        }
    }

    /// <summary>
    /// Does nothing for a character already owned. For Janissary, Bogatyr and Templar it first
    /// grants the matching bow, armor and helmet. Those Bought calls can switch the current
    /// character to Standard, so SetCurrentCharacter(type) comes last and re-equips the fixed set.
    /// The character is added to ownedCharacters first because SetCurrentCharacter accepts only
    /// owned types.
    /// </summary>
    public void CharacterBought(CharacterType type)
    {
        if (!ownedCharacters.Contains(type))
        {
            ownedCharacters.Add(type);

            //Fixed Bows Armors and Helmets
            if (type == CharacterType.Janissary)
            {
                SingletonBehaviour<InventoryController>.instance.BowBought(BowType.Janissary);
                SingletonBehaviour<InventoryController>.instance.ArmorBought(ArmorType.Janissary);
                SingletonBehaviour<InventoryController>.instance.HelmetBought(HelmetType.Janissary);
            }
            else if (type == CharacterType.Bogatyr)
            {
                SingletonBehaviour<InventoryController>.instance.BowBought(BowType.Bogatyr);
                SingletonBehaviour<InventoryController>.instance.ArmorBought(ArmorType.Bogatyr);
                SingletonBehaviour<InventoryController>.instance.HelmetBought(HelmetType.Bogatyr);
            }
            else if (type == CharacterType.Templar)
            {
                SingletonBehaviour<InventoryController>.instance.BowBought(BowType.Templar);
                SingletonBehaviour<InventoryController>.instance.ArmorBought(ArmorType.Templar);
                SingletonBehaviour<InventoryController>.instance.HelmetBought(HelmetType.Templar);
            }

            EncryptedPlayerPrefs.SetInt(type.ToString(), 1);
            SetCurrentCharacter(type);
        }
    }

    /// <summary>
    /// Flags, adds and equips the arrow once; a repeat purchase is ignored and does not re-equip.
    /// </summary>
    public void ArrowBought(ArrowType type)
    {
        if (!ownedArrows.Contains(type))
        {
            ownedArrows.Add(type);
            EncryptedPlayerPrefs.SetInt(type.ToString(), 1);
            SetCurrentArrow(type);
        }
    }

    /// <summary>
    /// Any bow other than Chukonu first drops a fixed-gear character back to Standard, which also
    /// resets the bow, armor and helmet to Standard. The new bow is equipped afterwards so that
    /// reset cannot overwrite it. Chukonu is added without leaving the current character.
    /// </summary>
    public void BowBought(BowType type)
    {
        if (!ownedBows.Contains(type))
        {
            //Set Character Standard If Not
            if (type != BowType.Chukonu && currentCharacter != CharacterType.Standard)
                SetCurrentCharacter(CharacterType.Standard);

            ownedBows.Add(type);
            EncryptedPlayerPrefs.SetInt(type.ToString(), 1);
            SetCurrentBow(type);
        }
    }

    /// <summary>
    /// Clears the stored flag even when the bow is not in the owned list. Only the list removal and
    /// fallback depend on ownership.
    /// </summary>
    public void BowReturn(BowType type)
    {
        EncryptedPlayerPrefs.SetInt(type.ToString(), 0);

        if (ownedBows.Contains(type))
        {
            ownedBows.Remove(type);
            // An equipped bow falls back to the last owned bow. If the list is now empty, this throws.
            if (currentBow == type)
                SetCurrentBow(ownedBows[ownedBows.Count - 1]);
        }
    }

    /// <summary>
    /// Helmets and armor always reset a non-Standard character first, then equip the new piece, for
    /// the same ordering reason as BowBought.
    /// </summary>
    public void HelmetBought(HelmetType type)
    {
        if (!ownedHelmets.Contains(type))
        {
            //Set Character Standard If Not
            if (currentCharacter != CharacterType.Standard)
                SetCurrentCharacter(CharacterType.Standard);

            ownedHelmets.Add(type);
            EncryptedPlayerPrefs.SetInt(type.ToString(), 1);
            SetCurrentHelmet(type);
        }
    }

    public void ArmorBought(ArmorType type)
    {
        if (!ownedArmors.Contains(type))
        {
            //Set Character Standard If Not
            if (currentCharacter != CharacterType.Standard)
                SetCurrentCharacter(CharacterType.Standard);

            ownedArmors.Add(type);
            EncryptedPlayerPrefs.SetInt(type.ToString(), 1);
            SetCurrentArmor(type);
        }
    }

    /// <summary>
    /// Same pattern as ArrowBought: flag, add and equip once, with no effect on the character.
    /// </summary>
    public void ShieldBought(ShieldType type)
    {
        if (!ownedShields.Contains(type))
        {
            ownedShields.Add(type);
            EncryptedPlayerPrefs.SetInt(type.ToString(), 1);
            SetCurrentShield(type);
        }
    }

    /// <summary>
    /// Unlike the other Bought methods this checks that ownedItems exists, so a call before
    /// GetOwnedItems has run does nothing. SetCurrentItem then tries to equip the new item.
    /// </summary>
    public void ItemBought(ItemType type)
    {
        if (ownedItems != null)
        {
            if (!ownedItems.Contains(type))
            {
                ownedItems.Add(type);
                EncryptedPlayerPrefs.SetInt(type.ToString(), 1);
                SetCurrentItem(type);
            }
        }
    }

    /// <summary>
    /// Returns false and changes nothing for a character that is not owned. Janissary, Bogatyr and
    /// Templar equip their own bow, armor and helmet, and any other character resets all three to
    /// Standard, so choosing Standard discards a chosen bought bow, helmet or armor. Each
    /// SetCurrent call keeps the old value when its piece is not owned.
    /// </summary>
    public bool SetCurrentCharacter(CharacterType type)
    {
        if (ownedCharacters.Contains(type))
        {
            currentCharacter = type;
            EncryptedPlayerPrefs.SetInt("CurrentCharacter", (int)type);

            //Set Fixed Bows Armors and Helmets
            if (type == CharacterType.Janissary)
            {
                SetCurrentBow(BowType.Janissary);
                SetCurrentArmor(ArmorType.Janissary);
                SetCurrentHelmet(HelmetType.Janissary);
            }
            else if (type == CharacterType.Bogatyr)
            {
                SetCurrentBow(BowType.Bogatyr);
                SetCurrentArmor(ArmorType.Bogatyr);
                SetCurrentHelmet(HelmetType.Bogatyr);
            }
            else if (type == CharacterType.Templar)
            {
                SetCurrentBow(BowType.Templar);
                SetCurrentArmor(ArmorType.Templar);
                SetCurrentHelmet(HelmetType.Templar);
            }
            else
            {
                SetCurrentBow(BowType.Standard);
                SetCurrentArmor(ArmorType.Standard);
                SetCurrentHelmet(HelmetType.Standard);
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// The equip methods for arrow, bow, helmet, armor and shield follow one rule: an owned type is
    /// equipped and its int saved at once; otherwise they return false and change nothing.
    /// </summary>
    public bool SetCurrentArrow(ArrowType type)
    {
        if (ownedArrows.Contains(type))
        {
            currentArrow = type;
            EncryptedPlayerPrefs.SetInt("CurrentArrow", (int)type);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Changes the arrow for this session only, with no ownership check and nothing saved, so the
    /// next start loads the value SetCurrentArrow last stored.
    /// </summary>
    public void SetCurrentArrowInGame(ArrowType type)
    {
        currentArrow = type;
    }

    public bool SetCurrentBow(BowType type)
    {
        if (ownedBows.Contains(type))
        {
            currentBow = type;
            EncryptedPlayerPrefs.SetInt("CurrentBow", (int)type);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Session-only, like SetCurrentArrowInGame.
    /// </summary>
    public void SetCurrentBowInGame(BowType type)
    {
        currentBow = type;
    }

    public bool SetCurrentHelmet(HelmetType type)
    {
        if (ownedHelmets.Contains(type))
        {
            currentHelmet = type;
            EncryptedPlayerPrefs.SetInt("CurrentHelmet", (int)type);
            return true;
        }

        return false;
    }

    public bool SetCurrentArmor(ArmorType type)
    {
        if (ownedArmors.Contains(type))
        {
            currentArmor = type;
            EncryptedPlayerPrefs.SetInt("CurrentArmor", (int)type);
            return true;
        }

        return false;
    }

    public bool SetCurrentShield(ShieldType type)
    {
        if (ownedShields.Contains(type))
        {
            currentShield = type;
            EncryptedPlayerPrefs.SetInt("CurrentShield", (int)type);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Session-only, like SetCurrentArrowInGame.
    /// </summary>
    public void SetCurrentShieldInGame(ShieldType type)
    {
        currentShield = type;
    }

    /// <summary>
    /// Equips an owned item that is not already equipped, with the slot limit read from
    /// ActiveItemsCount (default 1). A None slot is filled in place first. Otherwise the list grows
    /// while under the limit, raising CurrentItemCount, or slot 0 is dropped. Example with limit 2
    /// and [A, B]: adding C gives [B, C] and the count stays at 2. Every slot is then rewritten
    /// from index 0.
    /// </summary>
    public bool SetCurrentItem(ItemType type)
    {
        int maxItemCount = EncryptedPlayerPrefs.GetInt("ActiveItemsCount", 1);

        for (int i = 0; i < currentItems.Count; i++)
        {
            ItemType t = (ItemType)EncryptedPlayerPrefs.GetInt("CurrentItem" + i, 0);
        }

        if (ownedItems != null)
        {
            if (ownedItems.Contains(type) && !currentItems.Contains(type))
            {
                //Check if None
                if (currentItems.Contains(ItemType.None))
                {
                    int indexOfNone = currentItems.IndexOf(ItemType.None);
                    currentItems[indexOfNone] = type;
                }
                else
                {
                    // At or above the limit the list keeps its size: one item goes out and one
                    // comes in.
                    if (maxItemCount > currentItems.Count)
                    {
                        currentItems.Add(type);

                        int itemCount = EncryptedPlayerPrefs.GetInt("CurrentItemCount", 0);
                        EncryptedPlayerPrefs.SetInt("CurrentItemCount", itemCount + 1);
                    }
                    else
                    {
                        currentItems.RemoveAt(0);
                        currentItems.Add(type);
                    }
                }
                //Save Changes
                for (int i = 0; i < currentItems.Count; i++)
                {
                    EncryptedPlayerPrefs.SetInt("CurrentItem" + i, (int)currentItems[i]);
                }
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Removes an equipped item, lowers CurrentItemCount by one but not below 0, then rewrites the
    /// remaining slots from 0. Example: removing B from [A, B, C] saves A and C in slots 0 and 1.
    /// Slot 2 keeps its old value but lies past the count of 2, so GetOwnedItems never reads it. An
    /// item that is not equipped is left alone.
    /// </summary>
    public void RemoveCurrentItem(ItemType type)
    {
        for (int i = 0; i < currentItems.Count; i++)
        {
            ItemType t = (ItemType)EncryptedPlayerPrefs.GetInt("CurrentItem" + i, 0);
        }

        if (currentItems.Contains(type))
        {
            int itemCount = EncryptedPlayerPrefs.GetInt("CurrentItemCount", 0);
            if (itemCount > 0)
                EncryptedPlayerPrefs.SetInt("CurrentItemCount", itemCount - 1);

            currentItems.Remove(type);

            //Save Changes
            for (int i = 0; i < currentItems.Count; i++)
            {
                EncryptedPlayerPrefs.SetInt("CurrentItem" + i, (int)currentItems[i]);
            }
        }

        for (int i = 0; i < currentItems.Count; i++)
        {
            ItemType t = (ItemType)EncryptedPlayerPrefs.GetInt("CurrentItem" + i, 0);
        }
    }

    /// <summary>
    /// Each Add2 method reads its stored total (0 when absent), adds the argument and saves the
    /// sum, so a negative argument lowers the total.
    /// </summary>
    public void Add2CoinsSpent(int coins)
    {
        EncryptedPlayerPrefs.SetInt("CoinsSpent", EncryptedPlayerPrefs.GetInt("CoinsSpent", 0) + coins);
    }

    public void Add2HoursPlayed(int t)
    {
        EncryptedPlayerPrefs.SetInt("HoursPlayed", EncryptedPlayerPrefs.GetInt("HoursPlayed", 0) + t);
    }

    /// <summary>
    /// Overwrites the stored value rather than keeping the larger one, so the caller must pass the
    /// new maximum.
    /// </summary>
    public void SetSingleMaxKillStreak(int k)
    {
        EncryptedPlayerPrefs.SetInt("SingleMaxKillStreak", k);
    }

    public void Add2SingleTotalKills(int k)
    {
        EncryptedPlayerPrefs.SetInt("SingleTotalKills", EncryptedPlayerPrefs.GetInt("SingleTotalKills", 0) + k);
    }

    public void Add2SingleTotalDeaths(int d)
    {
        EncryptedPlayerPrefs.SetInt("SingleTotalDeaths", EncryptedPlayerPrefs.GetInt("SingleTotalDeaths", 0) + d);
    }

    public void Add2MultiTotalKills(int k)
    {
        EncryptedPlayerPrefs.SetInt("MultiTotalKills", EncryptedPlayerPrefs.GetInt("MultiTotalKills", 0) + k);
    }

    public void Add2MultiTotalDeaths(int d)
    {
        EncryptedPlayerPrefs.SetInt("MultiTotalDeaths", EncryptedPlayerPrefs.GetInt("MultiTotalDeaths", 0) + d);
    }

    #endregion
}
