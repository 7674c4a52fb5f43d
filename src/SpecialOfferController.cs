using UnityEngine;

/// <summary>
/// The main menu's special-offer button: shown while Game of Whales offers more diamonds for any
/// pack of the store, hidden when no such offer is left.
/// </summary>
public class SpecialOfferController : MonoBehaviour
{
    [SerializeField] private GameObject specialOfferButton;

    private static readonly string[] productIDs = {
        Purchaser.productID90Diamonds, Purchaser.productID500Diamonds, Purchaser.productID1200Diamonds,
        Purchaser.productID2500Diamonds, Purchaser.productID6500Diamonds, Purchaser.productID14000Diamonds
    };

    void Start()
    {
        CheckGoWSpecialOffers();
    }

    public void CheckGoWSpecialOffers()
    {
        bool offered = false;
        foreach (string id in productIDs)
        {
            SpecialOffer so = GameOfWhales.Instance.GetSpecialOffer(id);
            if (so != null && !SingletonBehaviour<GoWController>.instance.IsOfferDisappeared(so) && so.HasCountFactor())
            {
                offered = true;
            }
        }
        specialOfferButton.SetActive(offered);
    }
}
