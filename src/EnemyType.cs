/// <summary>
/// The ground enemies GameManager spawns; a Bogatyr's helmet withstands a plain arrow.
/// </summary>
public enum EnemyType
{
    Green, Yellow, Red, Janissary, Bogatyr, Templar, TemplarBoss, TemplarBossBig
}
