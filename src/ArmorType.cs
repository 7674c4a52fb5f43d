/// <summary>
/// In the order of InventoryController's list: arrays and shop widgets are indexed by value, and the
/// names are save keys and offer ids.
/// </summary>
public enum ArmorType
{
    Standard, Armor1, Armor2, Armor3, Armor4, Armor5, SorcererArmor, ElvisArmor, Janissary, Bogatyr, Templar
}
