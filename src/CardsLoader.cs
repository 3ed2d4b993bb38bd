/*
 * On first access of Instance, builds one shared id-to-Card dictionary from every Card asset under
 * Resources. Find returns null for unknown ids, and GetAllCards returns a new list each call.
 */
using System.Collections.Generic;
using UnityEngine;

public class CardsLoader
{
	private static CardsLoader m_instance;
	public static CardsLoader Instance
	{
		get
		{
			if (m_instance == null)
			{
				m_instance = new CardsLoader();
				m_instance.Init();
			}

			return m_instance;
		}
	}

	protected Dictionary<int, Card> m_cards;

	private void Init()
	{
		m_cards = new Dictionary<int, Card>();

		Card[] cards = Resources.LoadAll<Card>("");

		foreach (Card card in cards)
		{
			m_cards.Add(card.id, card);
		}
	}

	public Card Find(int id)
	{
		Card card;
		m_cards.TryGetValue(id, out card);

		return card;
	}

	public List<Card> GetAllCards()
	{
		return new List<Card>(m_cards.Values);
	}
}
