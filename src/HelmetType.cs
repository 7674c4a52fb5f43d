/// <summary>
/// In the order of InventoryController's list: arrays and shop widgets are indexed by value, and the
/// names are save keys and offer ids.
/// </summary>
public enum HelmetType
{
    Standard, Helmet1, Helmet2, Helmet3, Helmet4, Helmet5, SorcererHat, ElvisWig, TopHat, Sombrero, GreenHat, FootballHelmet, Janissary, Bogatyr, Templar
}
