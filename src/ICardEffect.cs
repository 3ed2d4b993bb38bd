/// <summary>
/// Contract for a card effect that a single Activate call triggers.
/// </summary>
public interface ICardEffect
{
    void Activate();
}
