/*
 * Shows a promoted-app popup when OwnAdController has not yet shown it, the app is not marked
 * installed and its image loads in time. Every path that skips the popup, and closing it, hands
 * over to the daily reward popup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class OwnAdScript : SingletonBehaviour<OwnAdScript> {
    [SerializeField]
    Image adImage;
    [SerializeField]
    Text mainMenuDiamondText;
    GameObject ownAdPopup;

    // Use this for initialization
    void Start () {
        // The popup is adImage's parent, so hiding it hides the image too.
        ownAdPopup = adImage.transform.parent.gameObject;
        ShowAd();
	}

    public void ButtonOwnAdHome()
    {
        ownAdPopup.SetActive(false);
        SingletonBehaviour<DailyRewardController>.instance.ShowPopupIfNeeded();
    }

    public void ButtonOwnAdDownload()
    {
        ButtonOwnAdHome();
        if (SingletonBehaviour<OwnAdController>.instance.PromoteAppBundleID != string.Empty)
        {
            Application.OpenURL("market://details?id=" + SingletonBehaviour<OwnAdController>.instance.PromoteAppBundleID);
        }
    }

    public void ShowAd()
    {
        if (!SingletonBehaviour<OwnAdController>.instance.IsAdShown)
        {
            if (EncryptedPlayerPrefs.GetInt("OwnAdInstalled", 0) == 0)
            {
                StartCoroutine(_ShowAd());
            }
            else
            {
                SingletonBehaviour<DailyRewardController>.instance.ShowPopupIfNeeded();
            }

        }
    }

    /// <summary>
    /// Polls at most 7 times, 0.3 s apart in unscaled time (about 2.1 s), so a zero timeScale does
    /// not stall it.
    /// </summary>
    IEnumerator _ShowAd()
    {
        for (int i = 0; i < 7; i++)
        {
            if (SingletonBehaviour<OwnAdController>.instance.IsAdLoaded)
            {
                break;
            }
            yield return new WaitForSecondsRealtime(0.3f);
        }


        if (SingletonBehaviour<OwnAdController>.instance.IsAdLoaded)
        {
            Texture2D texture = SingletonBehaviour<OwnAdController>.instance.Texture;
            Rect rec = new Rect(0, 0, texture.width, texture.height);
            // Centered pivot, 100 pixels per unit.
            adImage.sprite = Sprite.Create(texture, rec, new Vector2(0.5f, 0.5f), 100);
            ownAdPopup.SetActive(true);
            SingletonBehaviour<OwnAdController>.instance.IsAdShown = true;
        }
        else
        {
            SingletonBehaviour<DailyRewardController>.instance.ShowPopupIfNeeded();
        }
    }
}
