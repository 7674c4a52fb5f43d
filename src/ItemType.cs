/// <summary>
/// In the order of InventoryController's list: arrays and shop widgets are indexed by value, and the
/// names are save keys and offer ids.
/// </summary>
public enum ItemType
{
    None, PhilosopherStone, Yorick_Skull, Coin_Magnet, FourLeafClover, HawkEye, BlackArrow, TanningOil, RedHerring, Mithril, ExtraShield, MedicinalHerbs, Glue
}
