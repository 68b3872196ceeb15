/// <summary>
/// Holds the game's data for every level.
/// </summary>
public class globalManager
{
    public static gameData pkGameData = new gameData();
}

public class gameData
{
    public gameStats stats = new gameStats();
}

/// <summary>
/// The upgrade levels the player has bought.
/// </summary>
public class gameStats
{
    public int flipSpeed;
    public int jumpPower;
}
