/*
 * Rolls the tiers for one pack opening without a server. Required tiers are added first, then the
 * remaining slots up to the pack's card count are filled by weighted random picks over cumulative
 * probabilities.
 */
using System.Collections.Generic;
using UnityEngine;

public class OfflineTierDropService : ITierDropService
{
    public TierDropResult GetTierDrop(string gachaId)
    {
        Gacha gacha = GachasLoader.Instance.Find(gachaId);

        if (gacha == null) {
            return null;
        }

        List<eCardTier> droppedTiers = new List<eCardTier>();

        // add the tiers required first
        foreach (PairTierInt requiredTier in gacha.requiredCardsPerTier)
        {
            for (int i = 0; i < requiredTier.value; i++) {
                droppedTiers.Add(requiredTier.tier);
            }
        }

        int requiredAmount = droppedTiers.Count;
        Dictionary<eCardTier, float> probabilities = GetTierProbabilities(gacha);

        // then add additional ones as drop
        for (int i = 0; i < gacha.cardsAmount - requiredAmount; i++) {
            droppedTiers.Add(GetRandomTier(probabilities));
        }

        return new TierDropResult(droppedTiers.ToArray());
    }
    
    protected eCardTier GetRandomTier(Dictionary<eCardTier, float> probabilities)
    {
        float auxRandomPercentage = Random.value;
        eCardTier droppedTier = eCardTier.Common;
        
        foreach (var pair in probabilities)
        {
            droppedTier = pair.Key;

            // The first tier whose cumulative value exceeds the roll wins: with 0.6, 0.9 and 1.0,
            // a roll of 0.75 picks the second tier. A roll past every value keeps the last tier,
            // and empty weights yield Common.
            if (auxRandomPercentage < pair.Value) {
                break;
            }
        }

        return droppedTier;
    }

    protected Dictionary<eCardTier,float> GetTierProbabilities(Gacha gacha)
    {
        Dictionary<eCardTier, float> probabilities = new Dictionary<eCardTier, float>();
        int totalSum = 0;
        float accu = 0;

        foreach (PairTierInt pair in gacha.weights) {
            totalSum += pair.value;
        }

        foreach (PairTierInt pair in gacha.weights)
        {
            // Weights 6, 3 and 1 give running totals of 0.6, 0.9 and 1.0; a tier listed twice
            // makes Add throw.
            accu += (float) pair.value / totalSum;
            probabilities.Add(pair.tier, accu);
        }

        return probabilities;
    }
}
