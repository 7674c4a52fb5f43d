using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The diamond store panel (tagged IAPPanel): the player's diamonds and, per pack, the Game of
/// Whales offer that multiplies the diamonds it gives.
/// </summary>
public class IAPPanelScript : MonoBehaviour
{
    [SerializeField] private Text diamondText;
    /// <summary>One badge per pack, in Purchaser's order (90 to 14000 diamonds); its child "AmountText" shows the diamonds with the offer.</summary>
    [SerializeField] private GameObject[] packOffers;

    private static readonly string[] productIDs = {
        Purchaser.productID90Diamonds, Purchaser.productID500Diamonds, Purchaser.productID1200Diamonds,
        Purchaser.productID2500Diamonds, Purchaser.productID6500Diamonds, Purchaser.productID14000Diamonds
    };
    private static readonly int[] packDiamonds = { 90, 500, 1200, 2500, 6500, 14000 };

    void OnEnable()
    {
        SetDiamondText();
        CheckGoWSpecialOffers();
    }

    public void SetDiamondText()
    {
        diamondText.text = "" + EncryptedPlayerPrefs.GetInt("DiamondCount", 0);
    }

    public void CheckGoWSpecialOffers()
    {
        for (int i = 0; i < packOffers.Length && i < productIDs.Length; i++)
        {
            SpecialOffer so = GameOfWhales.Instance.GetSpecialOffer(productIDs[i]);
            bool offered = so != null && !SingletonBehaviour<GoWController>.instance.IsOfferDisappeared(so) && so.HasCountFactor();
            packOffers[i].SetActive(offered);
            if (offered)
            {
                packOffers[i].transform.Find("AmountText").GetComponent<Text>().text = "" + (int)(packDiamonds[i] * so.countFactor);
            }
        }
    }
}
