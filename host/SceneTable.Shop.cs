/*
 * Builds the Shop, Profile and MainMenu scenes. In the shop, one pass per tab creates the tab
 * button and its container, and the first container is the only one active. For each priced
 * product the pass adds a widget with buy, try and equip buttons and a hidden offer badge. The
 * badge's script receives the product type and its standard price. The collected arrays are then
 * stored on UIShop under field names built from the tab name. Profile follows the same pattern for
 * gear pickers, owned items and item slots, and both scenes share the diamond store and the
 * diamonds-for-coins popup.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class SceneTable
{
    /// <summary>The shop, the profile and the main menu's daily reward.</summary>
    static partial void ShopScenes()
    {
        Scene("Shop", () =>
        {
            var ui = Obj("UIShop", null, null, typeof(UIShop));
            var shop = ui.GetComponent<UIShop>();
            // Per tab (ShopReturnCategory order): widget count (the types after Standard/None that
            // have a widget), badge type, prices as the badges show them, and the shop's handlers.
            string[] cats = { "Character", "Bow", "Helmet", "Armor", "Arrow", "Shield", "Item" };
            // The badge script type for each tab, in the same order as cats.
            Type[] badges = { typeof(SpecialOfferCharacter), typeof(SpecialOfferBow), typeof(SpecialOfferHelmet), typeof(SpecialOfferArmor),
                typeof(SpecialOfferArrow), typeof(SpecialOfferShield), typeof(SpecialOfferItem) };
            // The length of each row is that tab's widget count. For example, the Bow row has 8
            // entries, so Bow1 to Bow8 are built and buyBowButtons gets 8 elements.
            int[][] prices = {
                new[] { 1000, 1000, 500000 },
                new[] { 1000, 3000, 10000, 50000, 100000, 150000, 200000, 40 },
                new[] { 1000, 3000, 10000, 25000, 50000, 75000, 150000, 200000, 100000, 125000, 100000 },
                new[] { 1000, 3000, 10000, 50000, 100000, 150000, 200000 },
                new[] { 150000, 250000 }, new[] { 150000, 250000 },
                new[] { 1200, 700000, 450, 800000, 800, 1000000, 500000, 99, 500, 800, 700000, 400 } };
            // The three handler tables are indexed by tab in cats order, so cats, badges, prices
            // and these tables must stay aligned.
            Action<int>[] buy = { shop.ButtonBuyCharacter, shop.ButtonBuyBow, shop.ButtonBuyHelmet, shop.ButtonBuyArmor, shop.ButtonBuyArrowPower, shop.ButtonBuyShield, shop.ButtonBuyItem };
            Action<int>[] tryOn = { shop.ButtonTryCharacter, shop.ButtonTryBow, shop.ButtonTryHelmet, shop.ButtonTryArmor, shop.ButtonTryArrow, shop.ButtonTryShield, shop.ButtonTryItem };
            Action<int>[] equip = { shop.ButtonEquipCharacter, shop.ButtonEquipBow, shop.ButtonEquipHelmet, shop.ButtonEquipArmor, shop.ButtonEquipArrow, shop.ButtonEquipShield, shop.ButtonEquipItem };
            var tabs = new Image[7];
            var containers = new GameObject[7];
            for (int c = 0; c < 7; c++)
            {
                // c is copied into tab so each lambda captures its own value. Capturing c itself
                // would hand every click the final loop value, 7, which is out of range for buy,
                // tryOn and equip.
                int tab = c;
                tabs[c] = ShopButton("Tab" + cats[c], ui, () => shop.ButtonContainers(tab)).GetComponent<Image>();
                containers[c] = Obj("Container" + cats[c], null, ui);
                // Only the Character container (tab 0) is active at start.
                containers[c].SetActive(c == 0);
                int n = prices[c].Length;
                var buys = new Button[n];
                var tries = new GameObject[n];
                var ticks = new GameObject[n];
                for (int i = 0; i < n; i++)
                {
                    // Product types start at 1, so the widget at i = 0 is type 1. This matches the
                    // note that only the types after Standard/None have widgets.
                    int type = i + 1;
                    var widget = Obj(cats[c] + type, null, containers[c]);
                    buys[i] = ShopButton("Buy" + cats[c] + type, widget, () => buy[tab](type)).GetComponent<Button>();
                    tries[i] = ShopButton("Try" + cats[c] + type, widget, () => tryOn[tab](type));
                    // The equip button (the tick) starts hidden and gets an EquipText child.
                    ticks[i] = Inactive(ShopButton("Equip" + cats[c] + type, widget, () => equip[tab](type)));
                    Obj("EquipText", null, ticks[i], typeof(Text));
                    var badge = Inactive(Obj("SpecialOffer", null, widget));
                    Obj("TimerText", null, badge, typeof(Text));
                    Obj("AmountText", null, badge, typeof(Text));
                    // The badge script goes on the widget, not on the badge, and reaches the badge
                    // through its specialOffer field.
                    var offer = widget.AddComponent(badges[c]);
                    Set(offer, "specialOffer", badge);
                    // The enum type is read from the badge class's productType field, and the
                    // integer is converted to it. For example, on the Helmet tab the widget at i =
                    // 2 gets the enum value 3 and the standard cost 10000.
                    Set(offer, "productType", Enum.ToObject(FindField(badges[c], "productType").FieldType, type));
                    Set(offer, "productStandardCost", prices[c][i]);
                }
                // Lower-cased tab name for the ticks field, for example characterTicks or
                // shieldTicks.
                string field = cats[c].ToLowerInvariant();
                // Tab 4 (Arrow) is the one exception: its buy array is buyArrowPowerButtons,
                // matching ButtonBuyArrowPower. The other tabs use buy + name + Buttons, for
                // example buyShieldButtons.
                Set(shop, c == 4 ? "buyArrowPowerButtons" : "buy" + cats[c] + "Buttons", buys);
                Set(shop, "try" + cats[c] + "Buttons", tries);
                Set(shop, field + "Ticks", ticks);
            }
            Set(shop, "buttonSRs", tabs);
            Set(shop, "containers", containers);
            // Two sprite arrays, each with one entry per tab, hold the passive and active looks of
            // the seven tab images.
            arraySizes["UIShop.buttonSpritesPassive"] = arraySizes["UIShop.buttonSpritesActive"] = 7;
            // The offer count per tab: each Text's parent is the badge it shows or hides.
            var so = Obj("SOIndicator", null, ui, typeof(SOIndicatorController));
            // These prefixes differ from cats: the first one is char, so the field set is
            // charIndicatorText.
            foreach (var f in new[] { "char", "bow", "helmet", "armor", "arrow", "shield", "item" })
                Set(so.GetComponent<SOIndicatorController>(), f + "IndicatorText", Obj(f + "IndicatorText", null, Obj(f + "Indicator", null, so), typeof(Text)).GetComponent<Text>());
            // The store and the popup are built by shared helpers, so Profile gets the same layout
            // wired to its own handlers.
            Set(shop, "iAPPanel", DiamondStore(ui, shop.ButtonIAPDone));
            Set(shop, "diamonds4CoinsPopup", ShopDiamondsPopup(ui, shop.ButtonDiamond4CoinsPopupYes, shop.ButtonDiamond4CoinsPopupCross));
            ShopButton("Home", ui, shop.ButtonHome);
        });

        Scene("Profile", () =>
        {
            var ui = Obj("UIProfile", null, null, typeof(UIProfile));
            var profile = ui.GetComponent<UIProfile>();
            var categories = new Image[3];
            // Three category buttons, each with a Text child. Their Image components are stored so
            // the profile can restyle the selected one.
            for (int i = 0; i < 3; i++)
            {
                int index = i;
                categories[i] = ShopButton("Category" + i, ui, () => profile.ButtonCategories(index)).GetComponent<Image>();
                Obj("Text", null, categories[i].gameObject, typeof(Text));
            }
            Set(profile, "categoryImages", categories);
            arraySizes["UIProfile.catContainers"] = 3;
            // Gear tabs: child w of a container is the enum value w (character gear has no child).
            string[] gear = { "Character", "Bow", "Helmet", "Armor", "Arrow", "Shield" };
            // Unlike shop products, picker values start at 0. For example, Bow has 9 buttons,
            // PickBow0 to PickBow8, which pass 0 to 8.
            int[] counts = { 4, 9, 12, 8, 3, 3 };
            Action<int>[] pick = { profile.ButtonCharacters, profile.ButtonBows, profile.ButtonHelmets, profile.ButtonArmors, profile.ButtonArrowPowers, profile.ButtonShields };
            var tabs = new Image[6];
            var containers = new GameObject[6];
            for (int c = 0; c < 6; c++)
            {
                int tab = c;
                tabs[c] = ShopButton("GearTab" + gear[c], ui, () => profile.ButtonContainers(tab)).GetComponent<Image>();
                // Unlike the shop's containers, every gear container starts inactive.
                containers[c] = Inactive(Obj("Gear" + gear[c], null, ui));
                for (int w = 0; w < counts[c]; w++)
                {
                    int value = w;
                    ShopButton("Pick" + gear[c] + w, containers[c], () => pick[tab](value));
                }
            }
            Set(profile, "buttonImages", tabs);
            Set(profile, "containers", containers);
            // Lengths for the profile's sprite arrays, which the scene does not fill.
            foreach (var (f, n) in new[] { ("normalSprites", 6), ("pressedSprites", 6), ("arrowSprites", 12), ("bowSprites", 12), ("sadakSprites", 12),
                ("helmetSprites", 15), ("armorSprites", 11), ("shieldSprites", 3), ("itemSprites", 13) })
                arraySizes["UIProfile." + f] = n;
            // Twelve owned-item buttons, six current slots and five add buttons.
            var owned = new Image[12];
            var current = new Image[6];
            var adds = new GameObject[5];
            for (int i = 0; i < 12; i++)
            {
                int item = i + 1;
                // Owned items pass 1 to 12 to ButtonOwnedItems.
                owned[i] = ShopButton("OwnedItem" + item, ui, () => profile.ButtonOwnedItems(item)).GetComponent<Image>();
                // Each owned item starts dimmed to alpha 0.2 with its Button disabled, so none can
                // be clicked until the profile script changes them.
                owned[i].color = new Color(1f, 1f, 1f, 0.2f);
                owned[i].GetComponent<Button>().enabled = false;
            }
            for (int i = 0; i < 6; i++)
            {
                int slot = i;
                // Slot 0 has no add button, so adds holds five entries: the add button of slot i
                // is adds[i - 1], created hidden as a child of that slot.
                current[i] = ShopButton("ItemSlot" + i, ui, () => profile.ButtonCurrentItems(slot)).GetComponent<Image>();
                // The slot price is the scene's argument of the add button.
                if (i > 0) adds[i - 1] = Inactive(ShopButton("AddItemSlot" + i, current[i].gameObject, () => profile.ItemPlaceAdd(10000)));
            }
            Set(profile, "ownedItemImages", owned);
            Set(profile, "currentItemImages", current);
            Set(profile, "itemAddButtons", adds);
            Set(profile, "iAPPanel", DiamondStore(ui, profile.ButtonIAPDone));
            Set(profile, "diamonds4CoinsPopup", ShopDiamondsPopup(ui, profile.ButtonDiamond4CoinsPopupYes, profile.ButtonDiamond4CoinsPopupCross));
            ShopButton("Home", ui, profile.ButtonHome);
        });

        // The daily reward; its coins and diamonds fly under the object tagged Canvas, which the
        // other main menu objects share.
        Scene("MainMenu", () =>
        {
            // The canvas is tagged Canvas and carries a Canvas component. The controller and its
            // popup are created under it.
            var canvas = Obj("Canvas", "Canvas", null, typeof(Canvas));
            var daily = Obj("DailyRewardController", null, canvas, typeof(DailyRewardController)).GetComponent<DailyRewardController>();
            var popup = Inactive(Obj("DailyRewardPopup", null, canvas));
            // The collect and x2 buttons sit inside the popup, so they are visible only while it
            // is shown.
            ShopButton("CollectButton", popup, daily.ButtonGiveDailyReward);
            ShopButton("X2Button", popup, daily.Buttonx2Reward);
            Set(daily, "dailyRewardPopup", popup);
            // The day, coin and diamond text arrays each get four entries.
            arraySizes["DailyRewardController.dayTexts"] = arraySizes["DailyRewardController.coinRewardTexts"] = arraySizes["DailyRewardController.diamondRewardTexts"] = 4;
        });
    }

    /// <summary>
    /// Unlike Btn, this returns the GameObject, so callers pick the Image or the Button they need
    /// from it.
    /// </summary>
    static GameObject ShopButton(string name, GameObject parent, UnityAction click)
    {
        var go = Obj(name, null, parent, typeof(Image), typeof(Button));
        go.GetComponent<Button>().onClick.AddListener(click);
        return go;
    }

    /// <summary>The diamonds-for-coins popup, closed; its "Button/Text" shows the diamonds asked.</summary>
    static GameObject ShopDiamondsPopup(GameObject parent, UnityAction yes, UnityAction cross)
    {
        // The popup starts closed. Its Text is a child of Button, which gives the "Button/Text"
        // path.
        var popup = Inactive(Obj("Diamonds4CoinsPopup", null, parent));
        Obj("Text", null, ShopButton("Button", popup, yes), typeof(Text));
        ShopButton("Cross", popup, cross);
        return popup;
    }
}
