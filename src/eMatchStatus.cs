/// <summary>
/// Match phases; the explicit numbers keep each value the same if members are reordered.
/// </summary>
public enum eMatchStatus
{
    None = 0,
    WaitingForPlayers = 1,
    StartingMatch = 2,
    RoundCountdown = 3,
    Playing = 4,
    RoundEnded = 5,
    MatchEnded = 6
}
