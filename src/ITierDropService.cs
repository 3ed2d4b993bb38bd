/// <summary>
/// Rolls a tier drop result for the gacha with the given id.
/// </summary>
public interface ITierDropService
{
    TierDropResult GetTierDrop(string gachaId);
}
