/*
 * Shows, for each shop category, a badge counting the products that currently have a live
 * price-reduced special offer. The categories are characters, bows, armor, helmets, arrows,
 * shields and items. Each category pairs a fixed list of product IDs, built from enum names, with
 * a Text whose parent object is the badge. Start runs CheckGoWSpecialOffers once, and it can be
 * called again to refresh all seven badges.
 */
using UnityEngine;
using UnityEngine.UI;

public class SOIndicatorController : MonoBehaviour {

    [SerializeField]
    private Text charIndicatorText;
    [SerializeField]
    private Text bowIndicatorText;
    [SerializeField]
    private Text helmetIndicatorText;
    [SerializeField]
    private Text armorIndicatorText;
    [SerializeField]
    private Text arrowIndicatorText;
    [SerializeField]
    private Text shieldIndicatorText;
    [SerializeField]
    private Text itemIndicatorText;

    /// <summary>
    /// The IDs are enum names produced by ToString, so they must match the product IDs GameOfWhales
    /// uses for special offers. An enum value left out of a list is never counted.
    /// </summary>
    private string[] charIds = new string[] {CharacterType.Janissary.ToString(), CharacterType.Bogatyr.ToString(), CharacterType.Templar.ToString()};
    private string[] bowIds = new string[] {BowType.Bow1.ToString(), BowType.Bow2.ToString(), BowType.Bow3.ToString(), BowType.Bow4.ToString(), BowType.Bow5.ToString(), BowType.Chukonu.ToString(), BowType.ElvisBow.ToString(), BowType.SorcererBow.ToString()};
    private string[] armorIds = new string[] {ArmorType.Armor1.ToString(), ArmorType.Armor2.ToString(), ArmorType.Armor3.ToString(), ArmorType.Armor4.ToString(), ArmorType.Armor5.ToString(), ArmorType.ElvisArmor.ToString(), ArmorType.SorcererArmor.ToString()};
    private string[] helmetIds = new string[] {HelmetType.Helmet1.ToString(), HelmetType.Helmet2.ToString(), HelmetType.Helmet3.ToString(), HelmetType.Helmet4.ToString(), HelmetType.Helmet5.ToString(), HelmetType.ElvisWig.ToString(), HelmetType.FootballHelmet.ToString(), HelmetType.GreenHat.ToString(), HelmetType.Sombrero.ToString(), HelmetType.SorcererHat.ToString(), HelmetType.TopHat.ToString()};
    private string[] arrowIds = new string[] {ArrowType.Flamed.ToString(), ArrowType.Strong.ToString()};
    private string[] shieldIds = new string[] {ShieldType.Long.ToString(), ShieldType.Permeable.ToString()};
    private string[] itemIds = new string[] {ItemType.BlackArrow.ToString(), ItemType.Coin_Magnet.ToString(), ItemType.ExtraShield.ToString(), ItemType.FourLeafClover.ToString(),
        ItemType.Glue.ToString(), ItemType.HawkEye.ToString(), ItemType.MedicinalHerbs.ToString(), ItemType.Mithril.ToString(), ItemType.PhilosopherStone.ToString(),
        ItemType.RedHerring.ToString(), ItemType.TanningOil.ToString(), ItemType.Yorick_Skull.ToString()};

    void Start()
    {
        CheckGoWSpecialOffers();
    }

    public void CheckGoWSpecialOffers()
    {
        Check(charIds, charIndicatorText);
        Check(bowIds, bowIndicatorText);
        Check(armorIds, armorIndicatorText);
        Check(helmetIds, helmetIndicatorText);
        Check(arrowIds, arrowIndicatorText);
        Check(shieldIds, shieldIndicatorText);
        Check(itemIds, itemIndicatorText);
    }

    /// <summary>
    /// Counts the IDs whose offer exists, has not been marked disappeared by GoWController, and has
    /// a price factor. Offers that only carry a count factor are ignored. For example, two bows
    /// with qualifying offers show the badge with "2", and zero hides it.
    /// </summary>
    private void Check(string[] ids, Text indicatorText)
    {
        int offerNumber = 0;
        for (int i = 0; i < ids.Length; i++) {
            SpecialOffer so = GameOfWhales.Instance.GetSpecialOffer(ids[i]);
            if (so != null && !SingletonBehaviour<GoWController>.instance.IsOfferDisappeared(so) && so.HasPriceFactor())
            {
                offerNumber++;
            }
        }

        if (offerNumber > 0) {
            // The Text's parent object is treated as the badge container, so the Text must sit
            // directly under it.
            indicatorText.transform.parent.gameObject.SetActive(true);
            indicatorText.text = "" + offerNumber;
        } else {
            indicatorText.transform.parent.gameObject.SetActive(false);
        }
    }
}
