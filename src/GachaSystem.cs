/*
 * Opens a card pack by id through a lazily created singleton. A tier drop service decides how many
 * cards of each tier drop, then cards of each tier are drawn at random from the full card list.
 * Draws are with replacement, so the same card can appear several times.
 */
using System.Collections.Generic;
using UnityEngine;

public class GachaSystem
{
    private static GachaSystem m_instance;

    public static GachaSystem Instance
    {
        get
        {
            if (m_instance == null) 
                m_instance = new GachaSystem();
            
            return m_instance;
        }
    }

    private readonly OfflineTierDropService m_offlineTierDropService;
    private readonly PlayfabTierDropService m_playfabTierDropService;

    public GachaSystem()
    {
        m_offlineTierDropService = new OfflineTierDropService();
        m_playfabTierDropService = new PlayfabTierDropService();
    }

    public GachaResult ThrowGacha(string gachaId)
    {
        // The id must name a loaded pack, since an unknown id makes the offline service return
        // null.
        TierDropResult drop = GetBestTierDropService().GetTierDrop(gachaId);
        List<Card> cards = CardsLoader.Instance.GetAllCards();
        List<Card> droppedCards = new List<Card>();

        foreach (KeyValuePair<eCardTier,int> pair in drop.droppedTiers)
        {
            List<Card> cardsForTier = GetCardsFromTier(pair.Key, cards);

            for (int i = 0; i < pair.Value; i++) {
                droppedCards.Add(GetRandomCard(cardsForTier));
            }
        }

        return new GachaResult {cards = droppedCards.ToArray()};
    }
    
    protected List<Card> GetCardsFromTier(eCardTier tier, List<Card> cards)
    {
        List<Card> cardList = new List<Card>();
        
        foreach (Card card in cards) {
            if (card.tier == tier) {
                cardList.Add(card);
            }
        }

        return cardList;
    }

    protected Card GetRandomCard(List<Card> cards)
    {
        // Unity's integer Random.Range excludes the upper bound, so every index is valid; the list
        // must not be empty.
        int randomIndex = Random.Range(0, cards.Count);
        return cards[randomIndex];
    }

    protected ITierDropService GetBestTierDropService()
    {
        // Always returns the offline service, which rolls tiers locally.
        return m_offlineTierDropService;
    }
}
