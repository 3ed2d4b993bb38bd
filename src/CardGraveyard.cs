/*
 * Stores played card ids in the order added, keeping duplicates and never removing any.
 */
using System.Collections.Generic;

public class CardGraveyard
{
    public readonly List<int> cards;

    public CardGraveyard()
    {
        cards = new List<int>();
    }

    public void AddCard(int card)
    {
        cards.Add(card);
    }
}
