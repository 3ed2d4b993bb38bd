/*
 * Pairs a card tier with a count or weight, serializable for assets.
 */
using System;

[Serializable]
public class PairTierInt
{
    public eCardTier tier;
    public int value;
}
