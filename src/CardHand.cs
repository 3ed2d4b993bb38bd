/*
 * Drawn card ids plus a cursor, selectedCardIndex; ScrollLeft stops at 0, and SelectedCard is -1
 * when the hand is empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class CardHand
{
    public readonly List<int> cards;

    public int selectedCardIndex;

    public bool HasCards
    {
        get { return cards.Count > 0; }
    }

    public int SelectedCard
    {
        get
        {
            if (!HasCards)
                return -1;

            return cards[Mathf.Clamp(selectedCardIndex, 0, cards.Count - 1)];
        }
    }

    public CardHand()
    {
        cards = new List<int>();
        selectedCardIndex = 0;
    }

    public void AddCards(List<int> cardsToAdd)
    {
        cards.AddRange(cardsToAdd);
    }

    public void ScrollRight()
    {
        if (selectedCardIndex == cards.Count - 1)
            return;

        ++selectedCardIndex;
    }

    public void ScrollLeft()
    {
        if (selectedCardIndex == 0)
            return;

        --selectedCardIndex;
    }

    public void SelectLastCard()
    {
        selectedCardIndex = cards.Count - 1;
    }

    public void RemoveCard(int id)
    {
        // Remove deletes only the first matching id. If the cursor now points past the end, it
        // steps back: removing the last of 3 cards at index 2 moves it to 1.
        cards.Remove(id);

        if (selectedCardIndex == cards.Count)
            --selectedCardIndex;
    }
}
