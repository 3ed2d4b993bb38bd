/*
 * Runs the owner's card flow: it builds a deck, hand and graveyard at init, draws cards into the
 * hand each round, and lets the player scroll the hand and play the selected card with E. Only the
 * owning client creates these objects, and the tick returns early on every other client. Playing a
 * card moves it from hand to graveyard, activates its effect, shows feedback locally and to rivals
 * over RPC, and updates the match statistics.
 */
using Photon.Pun;
using System.Collections.Generic;
using UnityEngine;

public class CharacterCardsController : CharacterSubmodule
{
	// ----------------------------------

	[Header("Head Debuff")]
	[SerializeField] private Transform m_headTransform;

	// ----------------------------------

	private float m_prevScrollInput;
	private CardDeck m_deck;
	private CardHand m_hand;
	private CardGraveyard m_graveyard;
	private bool m_cardUsedThisRound;

	// ----------------------------------

	private float m_delayTimer;
	private const float CARD_USE_DELAY = 0.35f;

	// ----------------------------------

	protected override void InitInternal()
	{
		if (m_character.IsOwner)
		{
			m_deck = new CardDeck();
			m_hand = new CardHand();
			m_graveyard = new CardGraveyard();

			LoadDeck();
			ShuffleDeck();

			UIBattleController.Instance.Cards.CreateDeckCards(m_deck);
		}
	}

	// ----------------------------------

	protected override void DieInternal()
	{

	}

	// ----------------------------------

	protected override void ResetInternal()
	{
		if (m_character.IsOwner)
		{
			// Cards are dealt only while more than one player is in the match.
			if (GameManager.Instance.Players.Count > 1)
			{
				UIBattleController.Instance.Cards.ShowDeck(true);
				UIBattleController.Instance.Cards.MoveHandToCenter();
				DrawCards();
			}
		}

		// Clearing this flag lets the first card played in the new round count once toward
		// roundsWithUsedCards.
		m_cardUsedThisRound = false;
	}

	// ----------------------------------

	protected override void TickInternal(float deltaTime)
	{
		if (!m_character.IsOwner || m_character.Locked || m_character.Health.IsDead) return;
		if (GameManager.Instance.MatchStatus != eMatchStatus.Playing) return;

		if (Input.GetKeyDown(KeyCode.E) && m_hand.HasCards && m_delayTimer <= 0.0f)
			UseCard(m_hand.SelectedCard, m_hand.selectedCardIndex);

		float scrollInput = Input.GetAxis("Mouse ScrollWheel");
		// Acts only when the wheel value rises past both zero and the previous frame's value, so a
		// steady 0.1 held over several frames scrolls once, while 0.1 followed by 0.2 scrolls
		// twice.
		if (scrollInput > Mathf.Max(0.0f, m_prevScrollInput))
		{
			m_hand.ScrollRight();
			ShowSelectedCard();
		}
		else if (scrollInput < Mathf.Min(0.0f, m_prevScrollInput))
		{
			m_hand.ScrollLeft();
			ShowSelectedCard();
		}
		m_prevScrollInput = scrollInput;

		if (m_delayTimer > 0.0f) m_delayTimer -= Time.deltaTime;
	}

	// ----------------------------------

	public void LoadDeck()
	{
		TestCardDeck.AddTestCards(m_deck);
	}

	// ----------------------------------

	public void ShuffleDeck()
	{
		m_deck.Shuffle();
	}

	// ----------------------------------

	public async void DrawCards()
	{
		if (m_deck.HasCards)
		{
			int numCardsToDraw;

			if (GameManager.Performance.rounds == 0)
				numCardsToDraw = MatchSettings.Instance.initialCards;
			else
				numCardsToDraw = MatchSettings.Instance.cardsPerRound;

			// A positive cap limits the draw to the planned count minus the cards already held,
			// clamped to 0..cap. For example, cardsPerRound 3 with 1 card in hand and a cap of 5
			// draws 2. A cap of zero or less draws the full count.
			if (MatchSettings.Instance.maxCardsInHand > 0)
				numCardsToDraw = Mathf.Clamp(numCardsToDraw - m_hand.cards.Count, 0, MatchSettings.Instance.maxCardsInHand);

			List<int> drawedCards = m_deck.DrawCards(numCardsToDraw);
			m_hand.AddCards(drawedCards);
			await UIBattleController.Instance.Cards.DrawCardsCanvas(drawedCards);
			m_hand.SelectLastCard();
		}
	}

	// ----------------------------------

	public void ShowSelectedCard()
	{
		UIBattleController.Instance.Cards.ShowSelectedCard(m_hand.selectedCardIndex);
	}

	// ----------------------------------

	private void UseCard(int cardId, int cardIndex)
	{
		m_delayTimer = CARD_USE_DELAY;

		m_hand.RemoveCard(cardId);
		m_graveyard.AddCard(cardId);

		CardEffectFactory.CreateCardEffect(cardId).Activate();
		m_character.ShowCardFeedback(cardId, true);

		foreach (var rival in GameManager.Instance.RivalPlayers)
			rival.photonView.RPC("ShowCardFeedback", RpcTarget.Others, cardId, false);

		UIBattleController.Instance.Cards.RemoveHandChildCard(cardIndex);
		ShowSelectedCard();
		if (!m_hand.HasCards)
			UIBattleController.Instance.Cards.ShowUseKeycode(false);

		GameManager.Performance.cardsUsed++;
		if (!m_cardUsedThisRound)
		{
			m_cardUsedThisRound = true;
			GameManager.Performance.roundsWithUsedCards++;
		}
	}

}
