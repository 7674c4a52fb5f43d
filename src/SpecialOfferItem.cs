/*
 * Shows a timed discount badge for one ItemType. CheckGoWSpecialOffers asks GameOfWhales for an
 * offer keyed by the enum's name. The badge appears, with the time left and the reduced cost, only
 * if that offer exists, GoWController does not report it as gone, and it has a price factor;
 * otherwise the badge is hidden. Update then counts the stored time down each frame and hides the
 * badge when it runs out or the offer disappears.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class SpecialOfferItem : MonoBehaviour {

    [SerializeField]
    private GameObject specialOffer;
    [SerializeField]
    private ItemType productType;
    [SerializeField]
    private int productStandardCost;
    private Text specialOfferTimerText;
    private Text specialOfferCostText;
    private TimeSpan specialOfferRemainingTime;
    private SpecialOffer offer;

    /// <summary>
    /// On the first enable this runs before Start, so it looks up the texts itself. Later enables
    /// reuse them and just check the offer again.
    /// </summary>
    void OnEnable()
    {
        if (specialOfferTimerText == null || specialOfferCostText == null)
        {
            specialOfferTimerText = specialOffer.transform.Find("TimerText").GetComponent<Text>();
            specialOfferCostText = specialOffer.transform.Find("AmountText").GetComponent<Text>();
        }

        CheckGoWSpecialOffers();
    }

    void Start()
    {
        specialOfferTimerText = specialOffer.transform.Find("TimerText").GetComponent<Text>();
        specialOfferCostText = specialOffer.transform.Find("AmountText").GetComponent<Text>();

        CheckGoWSpecialOffers();
    }

    void Update()
    {
        if (specialOffer.activeSelf)
        {
            // Time.deltaTime is scaled time, so the countdown holds still while timeScale is 0.
            specialOfferRemainingTime = specialOfferRemainingTime.Subtract(TimeSpan.FromSeconds(Time.deltaTime));

            double remainingTime = specialOfferRemainingTime.TotalSeconds;

            TimeSpan t = TimeSpan.FromSeconds(remainingTime);

            // Shows whole hours and minutes and drops seconds: 26 h 5 min 40 s shows as "26:05".
            specialOfferTimerText.text = string.Format("{0:D2}:{1:D2}",
                (int)t.TotalHours,
                t.Minutes);

            if (t.TotalSeconds <= 0 || (offer != null && SingletonBehaviour<GoWController>.instance.IsOfferDisappeared(offer)))
            {
                specialOffer.SetActive(false);
            }
        }
    }

    public void CheckGoWSpecialOffers()
    {
        offer = GameOfWhales.Instance.GetSpecialOffer(productType.ToString());
        if (offer != null && !SingletonBehaviour<GoWController>.instance.IsOfferDisappeared(offer) && offer.HasPriceFactor())
        {
            var finishTimeLocal = offer.finishedAt.ToLocalTime();
            // The offer's end time is turned into local time before the current local time is
            // subtracted from it.
            TimeSpan remainingTime = finishTimeLocal.Subtract(DateTime.Now);

            specialOfferRemainingTime = remainingTime;

            specialOffer.SetActive(true);
            specialOfferTimerText.text = string.Format("{0:D2}:{1:D2}",
                (int)remainingTime.TotalHours,
                remainingTime.Minutes);
            // Standard cost times the factor: 100 with a factor of 0.5 shows as 50.
            specialOfferCostText.text = "" + (productStandardCost * offer.priceFactor);
        } else {
            specialOffer.SetActive(false);
        }
    }
}
