/// <summary>
/// In the order of InventoryController's list: arrays and shop widgets are indexed by value, and the
/// names are save keys and offer ids.
/// </summary>
public enum CharacterType
{
    Standard, Janissary, Bogatyr, Templar
}
