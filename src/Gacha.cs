/*
 * Card pack asset holding an id, the total card count, tier weights and guaranteed cards per tier.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "GunGodz/Gacha")]
public class Gacha : ScriptableObject
{
    public string id;
    public int cardsAmount;

    public List<PairTierInt> weights;
    public List<PairTierInt> requiredCardsPerTier;
}
