/*
 * Plain per-match record of a player's result, opponent id, hit and miss counts, headshots and
 * card use.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class MatchPerformanceData
{
    #region Variables
    public string opponent_UUID;
    public bool victory = false;
    public int hits;
    public int misses;
    public int headshots;
    public int cardsUsed;
    public int roundsWithUsedCards;
    public int rounds;
    #endregion

    /// <summary>
    /// Reset zeroes every counter and the victory flag but leaves opponent_UUID as it was until it
    /// is assigned again.
    /// </summary>
    public void Reset()
    {
        victory = false;
        hits = 0;
        misses = 0;
        headshots = 0;
        cardsUsed = 0;
        roundsWithUsedCards = 0;
        rounds = 0;
    }
}
