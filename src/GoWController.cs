/*
 * Initializes the offer SDK at start for the current store, enables push notifications and
 * subscribes to offer and push events. When an offer disappears, its id is stored and each active
 * special-offer panel found in the scene is told to recheck. IsOfferDisappeared tests an offer
 * against the stored ids. Delivered pushes are acknowledged straight back with their campaign id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GoWController : SingletonBehaviour<GoWController>
{
    /// <summary>
    /// Ids are only ever added, never removed or deduplicated, so an id seen twice is stored twice.
    /// </summary>
    List<string> disappearedOffersIds = new List<string>();

    private void Start() {
		GameOfWhales.Init(GameOfWhales.GetCurrentStore());
		GameOfWhales.Instance.SetPushNotificationsEnable(true);

		// Handlers are attached once here and stay attached while this persistent object lives.
		GameOfWhales.Instance.OnSpecialOfferAppeared += OnOfferAppeared;
		GameOfWhales.Instance.OnSpecialOfferedDisappeared += OnOfferDisappeared;
		GameOfWhales.Instance.OnPushDelivered += OnPushDelivered;

		DontDestroyOnLoad(this.gameObject);
	}

	void OnOfferAppeared(SpecialOffer offer) {
		if (offer != null) {
		}
	}

	void OnOfferDisappeared(SpecialOffer offer) {
		if (offer != null) {
			Debug.Log("Offer disappeared: " + offer.id);
			// The id is stored before the panels recheck, so an IsOfferDisappeared call made
			// during a recheck already returns true for it.
			disappearedOffersIds.Add(offer.id);
			try {
				SpecialOfferController soc = FindObjectOfType(typeof(SpecialOfferController)) as SpecialOfferController;
				// Each panel type is looked up once and rechecked only if found and active itself;
				// absent or inactive panels are skipped.
				if (soc != null && soc.gameObject.activeSelf) {
					soc.CheckGoWSpecialOffers();
				}
				SOIndicatorController soic = FindObjectOfType(typeof(SOIndicatorController)) as SOIndicatorController;
				if (soic != null && soic.gameObject.activeSelf) {
					soic.CheckGoWSpecialOffers();
				}
				IAPPanelScript IAPp = FindObjectOfType(typeof(IAPPanelScript)) as IAPPanelScript;
				if (IAPp != null && IAPp.gameObject.activeSelf) {
					IAPp.CheckGoWSpecialOffers();
				}

                SpecialOfferArmor specArm = FindObjectOfType(typeof(SpecialOfferArmor)) as SpecialOfferArmor;
				if (specArm != null && specArm.gameObject.activeSelf) {
                    specArm.CheckGoWSpecialOffers();
                }

                SpecialOfferArrow specArr = FindObjectOfType(typeof(SpecialOfferArrow)) as SpecialOfferArrow;
				if (specArr != null && specArr.gameObject.activeSelf) {
                    specArr.CheckGoWSpecialOffers();
                }

                SpecialOfferBow specBow = FindObjectOfType(typeof(SpecialOfferBow)) as SpecialOfferBow;
				if (specBow != null && specBow.gameObject.activeSelf) {
                    specBow.CheckGoWSpecialOffers();
                }

                SpecialOfferCharacter specChar = FindObjectOfType(typeof(SpecialOfferCharacter)) as SpecialOfferCharacter;
				if (specChar != null && specChar.gameObject.activeSelf) {
                    specChar.CheckGoWSpecialOffers();
                }

                SpecialOfferHelmet specHelm = FindObjectOfType(typeof(SpecialOfferHelmet)) as SpecialOfferHelmet;
				if (specHelm != null && specHelm.gameObject.activeSelf) {
                    specHelm.CheckGoWSpecialOffers();
                }

                SpecialOfferItem specItem = FindObjectOfType(typeof(SpecialOfferItem)) as SpecialOfferItem;
				if (specItem != null && specItem.gameObject.activeSelf) {
                    specItem.CheckGoWSpecialOffers();
                }

                SpecialOfferShield specShi = FindObjectOfType(typeof(SpecialOfferShield)) as SpecialOfferShield;
				if (specShi != null && specShi.gameObject.activeSelf) {
                    specShi.CheckGoWSpecialOffers();
                }
            }
			catch (Exception e) {
				// One try block covers all the panels, so an exception in one recheck skips the
				// ones after it and logs only its stack trace.
				Debug.Log(e.StackTrace);
			}
		}
	}


	void OnPushDelivered(SpecialOffer offer, string campID, string title, string message) {
		GameOfWhales.Instance.PushReacted(campID);
	}

	public bool IsOfferDisappeared(SpecialOffer offer) {
		// Matches by id, so a null offer throws here when its id is read.
		if (disappearedOffersIds.Contains(offer.id)) {
			return true;
		}

		return false;
	}
}
