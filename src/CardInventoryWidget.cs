/*
 * Shows one card's face image and reports clicks to the caller: SetData stores the card and
 * callback, then rewires the button so each click passes the stored card back.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CardInventoryWidget: MonoBehaviour
{
    [SerializeField] protected RectTransform m_rect = default;
    [SerializeField] protected CanvasGroup m_canvasGroup = default;

    [Space]
    [SerializeField] protected RectTransform m_imageRect = default;
    [SerializeField] protected Image m_image = default;

    [Space]
    [SerializeField] protected Button m_cardButton = default;

    protected Card m_currentCard;

    private Action<Card> m_onCardClick;

    public void SetData( Card card, Action<Card> onCardClick )
    {
        m_currentCard = card;
        m_image.sprite = card.cardImage;

        m_onCardClick = onCardClick;

        // Clearing old listeners first means a reused widget fires only the latest callback, once
        // per click, not once for every earlier SetData call.
        m_cardButton.onClick.RemoveAllListeners();
        m_cardButton.onClick.AddListener( OnCardClicked );
    }

    protected void OnCardClicked() => m_onCardClick?.Invoke( m_currentCard );
}
