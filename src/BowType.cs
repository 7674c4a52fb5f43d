/// <summary>
/// In the order of InventoryController's list: arrays and shop widgets are indexed by value, and the
/// names are save keys and offer ids.
/// </summary>
public enum BowType
{
    Standard, Bow1, Bow2, Bow3, Bow4, Bow5, SorcererBow, ElvisBow, Chukonu, Janissary, Bogatyr, Templar
}
