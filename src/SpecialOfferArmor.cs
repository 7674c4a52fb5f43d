/*
 * Shows a countdown and a discounted price for one armor's special offer. CheckGoWSpecialOffers
 * looks up the offer by the armor's enum name. When the offer is live and has a price factor, it
 * shows the specialOffer object, seeds the countdown from the offer's finish time and writes the
 * reduced cost. Update then runs the countdown down each frame and hides the timer's parent once
 * time runs out or the offer is gone. OnEnable repeats the check, so reopening the panel refreshes
 * it.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class SpecialOfferArmor : MonoBehaviour {

    [SerializeField]
    private GameObject specialOffer;
    [SerializeField]
    private ArmorType productType;
    [SerializeField]
    private int productStandardCost;
    private Text specialOfferTimerText;
    private Text specialOfferCostText;
    private TimeSpan specialOfferRemainingTime;

    /// <summary>
    /// OnEnable runs before Start on first activation, so it looks up the child Texts itself if
    /// they are not cached yet.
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
            // Counts down from the stored value using frame time, instead of reading the clock
            // each frame.
            specialOfferRemainingTime = specialOfferRemainingTime.Subtract(TimeSpan.FromSeconds(Time.deltaTime));

            double remainingTime = specialOfferRemainingTime.TotalSeconds;

            TimeSpan t = TimeSpan.FromSeconds(remainingTime);

            // Shows total hours and minutes only, so 26 h 5 min displays as "26:05".
            specialOfferTimerText.text = string.Format("{0:D2}:{1:D2}",
                (int)t.TotalHours,
                t.Minutes);

            if (t.TotalSeconds <= 0 || GameOfWhales.Instance.GetSpecialOffer(productType.ToString()) == null)
            {
                specialOfferTimerText.transform.parent.gameObject.SetActive(false);
            }
        }
    }

    public void CheckGoWSpecialOffers()
    {
        var so = GameOfWhales.Instance.GetSpecialOffer(productType.ToString());
        if (so != null && !SingletonBehaviour<GoWController>.instance.IsOfferDisappeared(so) && so.HasPriceFactor())
        {
            var finishTimeLocal = so.finishedAt.ToLocalTime();
            TimeSpan remainingTime = finishTimeLocal.Subtract(DateTime.Now);

            specialOfferRemainingTime = remainingTime;

            specialOffer.SetActive(true);
            specialOfferTimerText.text = string.Format("{0:D2}:{1:D2}",
                (int)remainingTime.TotalHours,
                remainingTime.Minutes);
            // For example, a standard cost of 300 with a price factor of 0.5 shows "150".
            specialOfferCostText.text = "" + (productStandardCost * so.priceFactor);
        } else {
            specialOffer.SetActive(false);
        }
    }
}
