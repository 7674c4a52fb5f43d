using System;
using UnityEngine;
using UnityEngine.UI;

public static partial class SceneTable
{
    /// <summary>The campaign: the island, maps A, B and C, and the island managers of SingleMain.</summary>
    static partial void CampaignScenes()
    {
        Scene("CampaignIsland", () => Obj("Canvas", "Canvas"));
        Scene("CampaignMapA", () =>
        {
            var map = CampaignMap(typeof(UICampaignMapA), 1);
            var rate = Inactive(Obj("RatePanel", null, map.gameObject, typeof(RatePopupScript)));
            Set(rate.GetComponent<RatePopupScript>(), "storeURL", "market://details?id=archery");
            Set(map, "ratePanel", rate);
            CampaignButton(rate, "RateNow", rate.GetComponent<RatePopupScript>(), "ButtonRatePopupRate");
            CampaignButton(rate, "RateLater", rate.GetComponent<RatePopupScript>(), "ButtonRatePopupLater");
        });
        Scene("CampaignMapB", () => CampaignChest(CampaignMap(typeof(UICampaignMapB), 1)));
        Scene("CampaignMapC", () => CampaignChest(CampaignMap(typeof(UICampaignMapC), 31)));

        // SingleMain in campaign mode: one manager per island (each with its progress slider) and
        // the victory screen whose buttons are UIMain's.
        Scene("SingleMain", () =>
        {
            var ui = Obj("CampaignUI");
            var victory = Inactive(Obj("CampVictoryScreen", null, ui));
            var text = Obj("VictoryText", null, victory, typeof(Text)).GetComponent<Text>();
            Obj("VictoryX2Coins", null, victory, typeof(Button)).GetComponent<Button>().onClick.AddListener(() => UIMain.instance.ButtonCampVictoryX2CoinsScreenYes());
            Obj("VictoryNoThanks", null, victory, typeof(Button)).GetComponent<Button>().onClick.AddListener(() => UIMain.instance.ButtonCampVictoryX2CoinsScreenNo());
            foreach (var (type, island) in new[] { (typeof(CampaignAManager), "A"), (typeof(CampaignBManager), "B"), (typeof(CampaignCManager), "C") })
            {
                var manager = Obj(type.Name, null, null, type).GetComponent(type);
                Set(manager, "levelSlider", Obj("LevelSlider" + island, null, ui, typeof(Slider)).GetComponent<Slider>());
                Set(manager, "victoryScreen", victory);
                Set(manager, "victoryText", text);
            }
        });
    }

    /// <summary>
    /// A map: the map script over a "Canvas"-tagged canvas with 30 towns "Town-first" on (tagged
    /// "Town", a Button to ButtonLevel, children Coin{i} with a "Text", Slider{i} with the town's
    /// RewardTimer, NextTownImage{i}, MagnetImage{i}), the popups with their buttons and the IAP panel.
    /// </summary>
    static Component CampaignMap(Type type, int first)
    {
        var canvas = Obj("Canvas", "Canvas");
        var map = Obj(type.Name, null, canvas, type).GetComponent(type);
        for (int i = first; i < first + 30; i++)
        {
            var town = Obj("Town-" + i, "Town", canvas, typeof(Button));
            town.GetComponent<Button>().onClick.AddListener(CampaignCall(map, "ButtonLevel", i));
            Obj("Text", null, Inactive(Obj("Coin" + i, null, town)), typeof(Text));
            Inactive(Obj("Slider" + i, null, town, typeof(Slider), typeof(RewardTimer)));
            Inactive(Obj("NextTownImage" + i, null, town));
            Inactive(Obj("MagnetImage" + i, null, town));
        }
        CampaignButton(canvas, "HomeButton", map, "ButtonHome");
        CampaignButton(canvas, "IAPButton", map, "ButtonIAP");
        var fight = Inactive(Obj("FightAgainPopup", null, canvas));
        Set(map, "fightAgainPopup", fight);
        CampaignButton(fight, "FightAgainYes", map, "ButtonFightAgainYes");
        CampaignButton(fight, "FightAgainNo", map, "ButtonFightAgainNo");
        Set(map, "autoCollectButton", CampaignButton(fight, "AutoCollectButton", map, "ButtonAutoCollectYes"));
        Set(map, "autoCollectTick", Obj("AutoCollectTick", null, fight));
        CampaignButton(fight, "AutoCollectInfo", map, "ButtonAutoCollectInfo");
        var info = Inactive(Obj("AutoCollectInfoPopup", null, canvas));
        Set(map, "autoCollectInfoPopup", info);
        CampaignButton(info, "AutoCollectInfoCross", map, "ButtonAutoCollectInfoCross");
        var auto = Inactive(Obj("AutoColCoinsPopup", null, canvas));
        Set(map, "autoColCoinsPopup", auto);
        Set(map, "autoColCoinsPopupText", Obj("AutoColCoinsText", null, auto, typeof(Text)).GetComponent<Text>());
        CampaignButton(auto, "AutoColCoinsOK", map, "ButtonAutoColCoinsPopupOK");
        CampaignButton(auto, "AutoColCoinsX2", map, "ButtonAutoColCoinsPopupCollectX2");
        Set(map, "coinText", Obj("CoinText", null, canvas, typeof(Text)).GetComponent<Text>());
        Set(map, "diamondsText", Obj("DiamondsText", null, canvas, typeof(Text)).GetComponent<Text>());
        Set(map, "iAPPanel", DiamondStore(canvas, CampaignCall(map, "ButtonIAPDone")));
        return map;
    }

    /// <summary>The chest of maps B and C: 12 places, a closed chest that is a Button, an opened one with DiamondImage and CoinImage.</summary>
    static void CampaignChest(Component map)
    {
        arraySizes[map.GetType().Name + ".campaignRewardPlaces"] = 12;
        Set(map, "closedChestPrefab", Engine.Prefab(() => new GameObject("ClosedChest", typeof(Button))));
        Set(map, "openedChestPrefab", Engine.Prefab(() =>
        {
            var chest = new GameObject("OpenedChest");
            foreach (var part in new[] { "DiamondImage", "CoinImage" })
            {
                var image = new GameObject(part, typeof(Image));
                image.transform.SetParent(chest.transform, false);
                new GameObject("Text", typeof(Text)).transform.SetParent(image.transform, false);
            }
            return chest;
        }));
    }

    static GameObject CampaignButton(GameObject parent, string name, Component target, string method)
    {
        var go = Obj(name, null, parent, typeof(Button));
        go.GetComponent<Button>().onClick.AddListener(CampaignCall(target, method));
        return go;
    }

    /// <summary>A button's call of a public method of a scene component, as the inspector wires it (an int argument when given, else defaults).</summary>
    static UnityEngine.Events.UnityAction CampaignCall(Component target, string method, params object[] args)
    {
        var m = target.GetType().GetMethod(method);
        if (args.Length == 0) args = new object[m.GetParameters().Length];
        return () => m.Invoke(target, args);
    }
}
