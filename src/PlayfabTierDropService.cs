/*
 * Tier drop service with the same interface as the offline one.
 */
using System;

public class PlayfabTierDropService : ITierDropService
{
    public TierDropResult GetTierDrop(string gachaId)
    {
        throw new NotImplementedException();
    }
}
