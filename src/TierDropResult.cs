/*
 * Collapses a rolled tier list into a count per tier, which the pack opening then uses to draw
 * that many cards of each tier.
 */
using System.Collections.Generic;

[System.Serializable]
public class TierDropResult
{
    public Dictionary<eCardTier, int> droppedTiers;

    public TierDropResult(eCardTier[] droppedTiers)
    {
        this.droppedTiers = new Dictionary<eCardTier, int>();

        foreach (eCardTier tier in droppedTiers) {
            if (this.droppedTiers.ContainsKey(tier)) {
                this.droppedTiers[tier]++;
            }
            else {
                this.droppedTiers.Add(tier, 1);
            }
        }
    }
}
