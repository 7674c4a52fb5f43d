using System;
using UnityEngine;
using UnityEngine.UI;

public static partial class SceneTable
{
    /// <summary>The main menu's service objects: diamonds, the play button and the music and sound switches, the "don't like ads" popup, the diamond store, the own ad, offers, leaderboard, texts.</summary>
    static partial void ServiceScenes()
    {
        Scene("MainMenu", () =>
        {
            var canvas = GameObject.Find("Canvas") ?? Obj("Canvas", "Canvas");
            var menu = Obj("UIMainMenu", null, canvas, typeof(UIMainMenu)).GetComponent<UIMainMenu>();
            Set(menu, "diamondsText", Obj("DiamondsText", null, canvas, typeof(Text)).GetComponent<Text>());
            OnClick(Obj("PlayButton", null, canvas), menu.ButtonPlay);
            OnClick(Obj("MusicButton", null, canvas), menu.ButtonMusic);
            OnClick(Obj("SoundButton", null, canvas), menu.ButtonSound);

            Set(menu, "iAPPanel", DiamondStore(canvas, null));
            var dontLike = Inactive(Obj("DontLikeAdsPopup", null, canvas));
            OnClick(Obj("DontLikeAdsOkButton", null, dontLike), menu.ButtonDontLikeAdsOk);
            Set(menu, "dontLikeAdsPopup", dontLike);

            // The own ad: the popup is the parent of the promoted image.
            var ownAd = Obj("OwnAdScript", null, canvas, typeof(OwnAdScript)).GetComponent<OwnAdScript>();
            var popup = Inactive(Obj("OwnAdPopup", null, canvas));
            Set(ownAd, "adImage", Obj("AdImage", null, popup, typeof(Image)).GetComponent<Image>());
            OnClick(Obj("OwnAdHomeButton", null, popup), ownAd.ButtonOwnAdHome);
            OnClick(Obj("OwnAdDownloadButton", null, popup), ownAd.ButtonOwnAdDownload);

            var offer = Obj("SpecialOfferController", null, canvas, typeof(SpecialOfferController));
            Set(offer.GetComponent<SpecialOfferController>(), "specialOfferButton", Inactive(Obj("SpecialOfferButton", null, canvas)));
            var board = Obj("LeaderboardButton", null, canvas);
            OnClick(board, () => GPGSController.instance.ShowLeaderboard());
            board.AddComponent<LeaderboardButtonScript>();
            Obj("HighscoreText", null, canvas, typeof(Text), typeof(LocalizationUIText)).GetComponent<LocalizationUIText>().key = "HIGHSCORE";
            Obj("WatchVideoText", null, null, typeof(TextMesh), typeof(LocalizationTextMesh)).GetComponent<LocalizationTextMesh>().key = "WATCH_VIDEO_1";
            // Not persistent: it schedules the reminders each time the menu opens, after remote config has arrived.
            Obj("LocalNotificationController", null, null, typeof(LocalNotificationController));
        });
    }

    /// <summary>
    /// The diamond store (tagged IAPPanel), closed: its diamonds, one offer badge and one buy button
    /// per pack, and IAPDone calling the scene's own handler where the scene has one.
    /// </summary>
    static GameObject DiamondStore(GameObject parent, UnityEngine.Events.UnityAction done)
    {
        var iap = Inactive(Obj("IAPPanel", "IAPPanel", parent, typeof(IAPPanelScript)));
        var panel = iap.GetComponent<IAPPanelScript>();
        Set(panel, "diamondText", Obj("DiamondText", null, iap, typeof(Text)).GetComponent<Text>());
        var packs = new[] { "90", "500", "1200", "2500", "6500", "14000" };
        var offers = new GameObject[packs.Length];
        var buys = new Action<Purchaser>[] { p => p.Buy90Diamonds(), p => p.Buy500Diamonds(), p => p.Buy1200Diamonds(),
            p => p.Buy2500Diamonds(), p => p.Buy6500Diamonds(), p => p.Buy14000Diamonds() };
        for (int i = 0; i < packs.Length; i++)
        {
            offers[i] = Inactive(Obj("Offer" + packs[i], null, iap));
            Obj("AmountText", null, offers[i], typeof(Text));
            var buy = buys[i];
            OnClick(Obj("Buy" + packs[i] + "Button", null, iap), () => buy(Purchaser.instance));
        }
        Set(panel, "packOffers", offers);
        if (done != null) OnClick(Obj("IAPDone", null, iap), done);
        return iap;
    }

    /// <summary>A Button on the object whose click runs the action, as the scene's onClick wiring does.</summary>
    static void OnClick(GameObject go, UnityEngine.Events.UnityAction click)
    {
        go.AddComponent<Button>().onClick.AddListener(click);
    }
}
