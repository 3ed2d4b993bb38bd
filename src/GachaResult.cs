/// <summary>
/// Holds the cards drawn by one pack opening.
/// </summary>
public class GachaResult
{
    public Card[] cards;
}
