/*
 * Extension that adds the id of every loaded card to a deck, once for each card.
 */
using System.Collections.Generic;
using UnityEngine;

public static class TestCardDeck
{
    static public void AddTestCards(this CardDeck deck)
    {
        List<Card> cards = CardsLoader.Instance.GetAllCards();
        foreach(Card card in cards)
        {
            deck.cards.Add(card.id);
        }
    }
}
