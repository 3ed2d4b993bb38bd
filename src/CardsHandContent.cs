/*
 * Drives the player's hand: pooled CardWidgets are made for the whole deck, moved from the deck
 * list into the hand list when drawn and animated in, and despawned when removed by index. The
 * hand root is reparented between a center and a corner anchor with a short tween while the
 * use-controls panel slides out and back. Played cards from either side get their own pooled
 * widget that animates at that side's used-card point, then flies its icon into a given parent.
 */
using System.Collections.Generic;
using DG.Tweening;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;

public class CardsHandContent : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI m_buffDescription;
    [SerializeField] private RectTransform m_handTransform;
    [SerializeField] private RectTransform m_handContainer;
    [Space]
    [SerializeField] private RectTransform m_handCenterParent;
    [SerializeField] private RectTransform m_handCornerParent;
    [Space]
    [SerializeField] private RectTransform m_enemyHand;
    [SerializeField] private RectTransform m_enemyUsedCardPoint;
    [SerializeField] private RectTransform m_ownUsedCardPoint;
    [Space]
    [SerializeField] private RectTransform m_deckTransform;
    [SerializeField] private RectTransform m_cardsControls;
    [SerializeField] private CardWidget m_widgetPrefab;
    [SerializeField] private Transform m_poolContainer;
    [SerializeField] private HandFoldController m_foldController;

    private List<CardWidget> m_deckCards;
    private List<CardWidget> m_handCards;
    private InternalPool<CardWidget> m_widgetPool;
    private Sequence m_controlsSequence;

    public void Init()
    {
        m_widgetPool = new InternalPool<CardWidget>(m_widgetPrefab, m_poolContainer, 4);
        m_deckCards = new List<CardWidget>();
        m_handCards = new List<CardWidget>();

        m_cardsControls.anchoredPosition = new Vector2(0, -100);
    }

    public void UpdateCardDescription(bool active, string description)
    {
        m_buffDescription.gameObject.SetActive(active);
        m_buffDescription.text = description;
    }

    public void ShowUseKeycode(bool show)
    {
        // Killing the previous sequence stops a half-finished slide from fighting the new one, and
        // SetUpdate(true) keeps it running on unscaled time.
        m_controlsSequence?.Kill();
        m_controlsSequence = DOTween.Sequence();
        m_controlsSequence.SetUpdate(true);
        m_controlsSequence.Append(m_cardsControls.DOAnchorPosY(show ? 0 : -100, 0.3f));
    }

    public void MoveHandToCorner()
    {
        MoveHandToParent(m_handCornerParent, null);
    }

    public void MoveHandToCenter()
    {
        int pointer = 0;
        foreach (var handCard in m_handCards)
        {
            handCard.SetAsDrawed(pointer, pointer == 0);
            handCard.SetAsKnown();
            pointer++;
        }
        MoveHandToParent(m_handCenterParent, null);
    }

    public void InvisibleHandBuff()
    {
        foreach (var handCard in m_handCards)
            handCard.SetAsUnknown();
    }

    private void MoveHandToParent(RectTransform newParent, System.Action onComplete)
    {
        m_handTransform.DOKill();
        // Reparenting keeps the current world position, so the tweens below move, unrotate and
        // unscale the hand from where it was into the new parent's origin over 0.3 seconds.
        m_handTransform.SetParent(newParent);

        ShowUseKeycode(false);

        m_handTransform.DOAnchorPos(Vector2.zero, 0.3f);
        m_handTransform.DOLocalRotate(Vector2.zero, 0.3f);
        // Controls reappear only when the scale tween finishes; a DOKill from a later move cancels
        // this callback, and onComplete with it.
        m_handTransform.DOScale(1f, 0.3f).OnComplete(()=>
        {
            ShowUseKeycode(true);
            onComplete?.Invoke();
        });
    }

    public void CreateDeckCards(CardDeck deck)
    {
        foreach (var cardId in deck.cards)
        {
            var card = CardsLoader.Instance.Find(cardId);

            var widget = m_widgetPool.Spawn(m_deckTransform);
            widget.SetData(card);
            widget.SetDeckSize();
            m_deckCards.Add(widget);
        }
    }

    public void RefreshContent()
    {
        m_foldController.Refresh();
    }

    public async Task DrawCardsCanvas(List<int> cards)
    {
        List<CardWidget> drawCards = new List<CardWidget>();
        int posIndex = m_handCards.Count;

        // All drawn widgets move from the deck list to the hand list before any animation, so the
        // rotations, rest positions and sorting orders below are computed for the final hand size.
        foreach (var cardId in cards)
        {
            var widget = FindDeckCard(cardId);
            m_deckCards.Remove(widget);
            m_handCards.Add(widget);
            widget.SetAsReadyToDraw(m_handContainer, m_deckTransform, posIndex);
            drawCards.Add(widget);
            posIndex++;
        }

        m_foldController.RefreshRotations();

        posIndex = 0;
        foreach (var handCard in m_handCards)
        {
            handCard.ForceRestPosition();
            handCard.RefreshSortingOrder(posIndex);
            posIndex++;
        }

        // Cards animate one by one, with a wait of 0.15 seconds before each and the fold re-angled
        // after each, so the returned Task completes only after the last StartDraw finishes.
        var drawDelay = new WaitForSeconds(0.15f);
        foreach (var card in drawCards)
        {
            await drawDelay;

            await card.StartDraw();

            m_foldController.RefreshRotations();
        }
    }

    /// <summary>
    /// Returns the first deck widget with the given card id, so duplicate ids are taken in deck
    /// order; returns null when none matches.
    /// </summary>
    public CardWidget FindDeckCard(int cardId)
    {
        foreach (var widget in m_deckCards)
        {
            if (widget.Card.id == cardId)
                return widget;
        }

        return null;
    }

    public void ShowDeck(bool yes)
    {
        m_deckTransform.gameObject.SetActive(yes);
    }

    public void ShowHand(bool yes)
    {
        m_handTransform.gameObject.SetActive(yes);
    }

    public async Task TransformIntoIcon(Card card, bool usedByOwner, Transform iconParent, Vector2 iconSize)
    {
        // A fresh pooled widget is used instead of a hand card, so this works for rival cards and
        // leaves the hand unchanged.
        var widget = m_widgetPool.Spawn();
        widget.SetData(card);
        widget.SetDeckSize();

        AudioManager.Instance.PlayRandomClip("card_effect");

        if (usedByOwner)
        {
            string message = Language.Get("UI_YOU_USED", "UI");
            await TransformIntoIconInternal(widget, m_ownUsedCardPoint, message);
        }
        else
        {
            string message = string.Format(Language.Get("UI_PLAYER_USED", "UI"), GameManager.Instance.RivalData.Nickname);
            await TransformIntoIconInternal(widget, m_enemyUsedCardPoint, message);
        }

        // The icon rect is lent to iconParent while it slides to its origin and resizes to
        // iconSize in 0.4 seconds of unscaled time, then is handed back to the widget.
        var sequence = DOTween.Sequence();
        sequence.SetUpdate(true);
        sequence.AppendCallback(() => { widget.IconRect.SetParent(iconParent); });
        sequence.Append(widget.IconRect.DOAnchorPos(Vector2.zero, 0.4f));
        sequence.Join(widget.IconRect.DOSizeDelta(iconSize, 0.4f));
        sequence.AppendCallback(() => { widget.IconRect.SetParent(widget.transform); });
        sequence.Play();

        // WaitForSeconds counts scaled time, so multiplying by timeScale makes this about 0.4 real
        // seconds, matching the unscaled sequence: at timeScale 0.5 it waits 0.2 scaled seconds.
        await new WaitForSeconds(0.4f * Time.timeScale);

        m_widgetPool.Despawn(widget);
    }

    private async Task TransformIntoIconInternal(CardWidget widget, Transform point, string usedMessage)
    {
        widget.transform.position = point.position;
        await widget.TransformIntoIcon(usedMessage);
    }

    public void ShowSelectedCard(int cardIndex)
    {
        int pointer = 0;
        foreach (var card in m_handCards)
        {
            // Only the card at cardIndex is flagged as selected; an index outside the hand selects
            // none.
            bool select = pointer == cardIndex;
            card.SetAsSelected(select, pointer, select);

            pointer++;
        }
    }

    public void RemoveHandChildCard(int cardIndex)
    {
        var widget = m_handCards[cardIndex];
        m_handCards.Remove(widget);
        m_widgetPool.Despawn(widget);
        m_foldController.RefreshRotations();
    }
}
