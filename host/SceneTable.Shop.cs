using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class SceneTable
{
    /// <summary>The shop, the profile and the main menu's daily reward.</summary>
    static partial void ShopScenes()
    {
        Scene("Profile", () =>
        {
            var ui = Obj("UIProfile", null, null, typeof(UIProfile));
            var profile = ui.GetComponent<UIProfile>();
            var categories = new Image[3];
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
            int[] counts = { 4, 9, 12, 8, 3, 3 };
            Action<int>[] pick = { profile.ButtonCharacters, profile.ButtonBows, profile.ButtonHelmets, profile.ButtonArmors, profile.ButtonArrowPowers, profile.ButtonShields };
            var tabs = new Image[6];
            var containers = new GameObject[6];
            for (int c = 0; c < 6; c++)
            {
                int tab = c;
                tabs[c] = ShopButton("GearTab" + gear[c], ui, () => profile.ButtonContainers(tab)).GetComponent<Image>();
                containers[c] = Inactive(Obj("Gear" + gear[c], null, ui));
                for (int w = 0; w < counts[c]; w++)
                {
                    int value = w;
                    ShopButton("Pick" + gear[c] + w, containers[c], () => pick[tab](value));
                }
            }
            Set(profile, "buttonImages", tabs);
            Set(profile, "containers", containers);
            foreach (var (f, n) in new[] { ("normalSprites", 6), ("pressedSprites", 6), ("arrowSprites", 12), ("bowSprites", 12), ("sadakSprites", 12),
                ("helmetSprites", 15), ("armorSprites", 11), ("shieldSprites", 3), ("itemSprites", 13) })
                arraySizes["UIProfile." + f] = n;
            var owned = new Image[12];
            var current = new Image[6];
            var adds = new GameObject[5];
            for (int i = 0; i < 12; i++)
            {
                int item = i + 1;
                owned[i] = ShopButton("OwnedItem" + item, ui, () => profile.ButtonOwnedItems(item)).GetComponent<Image>();
                owned[i].color = new Color(1f, 1f, 1f, 0.2f);
                owned[i].GetComponent<Button>().enabled = false;
            }
            for (int i = 0; i < 6; i++)
            {
                int slot = i;
                current[i] = ShopButton("ItemSlot" + i, ui, () => profile.ButtonCurrentItems(slot)).GetComponent<Image>();
                // The slot price is the scene's argument of the add button.
                if (i > 0) adds[i - 1] = Inactive(ShopButton("AddItemSlot" + i, current[i].gameObject, () => profile.ItemPlaceAdd(10000)));
            }
            Set(profile, "ownedItemImages", owned);
            Set(profile, "currentItemImages", current);
            Set(profile, "itemAddButtons", adds);
            Set(profile, "iAPPanel", ShopIapPanel(ui, profile.ButtonIAPDone));
            Set(profile, "diamonds4CoinsPopup", ShopDiamondsPopup(ui, profile.ButtonDiamond4CoinsPopupYes, profile.ButtonDiamond4CoinsPopupCross));
            ShopButton("Home", ui, profile.ButtonHome);
        });
    }

    static GameObject ShopButton(string name, GameObject parent, UnityAction click)
    {
        var go = Obj(name, null, parent, typeof(Image), typeof(Button));
        go.GetComponent<Button>().onClick.AddListener(click);
        return go;
    }

    /// <summary>The diamond store panel (tagged IAPPanel), closed.</summary>
    static GameObject ShopIapPanel(GameObject parent, UnityAction done)
    {
        var panel = Inactive(Obj("IAPPanel", "IAPPanel", parent, typeof(IAPPanelScript)));
        ShopButton("IAPDone", panel, done);
        return panel;
    }

    /// <summary>The diamonds-for-coins popup, closed; its "Button/Text" shows the diamonds asked.</summary>
    static GameObject ShopDiamondsPopup(GameObject parent, UnityAction yes, UnityAction cross)
    {
        var popup = Inactive(Obj("Diamonds4CoinsPopup", null, parent));
        Obj("Text", null, ShopButton("Button", popup, yes), typeof(Text));
        ShopButton("Cross", popup, cross);
        return popup;
    }
}
