/*
 * Card ids used as a stack whose top is the list's end: Shuffle permutes in place and DrawCards
 * removes from the end.
 */
using System.Collections.Generic;
using UnityEngine;

public class CardDeck
{
    public readonly List<int> cards;

    public bool HasCards
    {
        get { return cards.Count > 0; }
    }

    public CardDeck()
    {
        cards = new List<int>();
    }

    public void Shuffle()
    {
        int n = cards.Count;
        while (n > 1)
        {
            n--;
            // Fisher–Yates: k spans 0..n inclusive because the int upper bound is exclusive, so
            // each order is equally likely.
            int k = Random.Range(0, n + 1);

            int value = cards[k];
            cards[k] = cards[n];
            cards[n] = value;
        }
    }

    public List<int> DrawCards(int cardCount)
    {
        var drawnCards = new List<int>();

        // Asking for more than remain draws everything; 5 from 3 returns 3.
        cardCount = Mathf.Min(cardCount, cards.Count);

        for (int i = 0; i < cardCount; i++)
        {
            int index = cards.Count - 1;
            drawnCards.Add(cards[index]);
            cards.RemoveAt(index);
        }
        
        return drawnCards;
    }
}
