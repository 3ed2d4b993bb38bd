/*
 * Menu with two panels: a list of clickable inventory card widgets and a strip of deck card
 * widgets. Just before the menu shows, PreShow rebuilds both lists: it returns every spawned
 * widget to its pool and spawns one widget per card from CardsLoader. The show and hide tweens
 * move the inventory panel to or from the right and the deck panel to or from the left at the same
 * time; the instant versions snap to the same end positions. Clicking an inventory card opens
 * CardInfoPopup, and the back button hides this menu before showing MainMenu.
 */
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class CardsMenu : MenuBase<CardsMenu>
{

    [Space]
    [SerializeField] protected Button m_backButton = null;

    [Space]
    [SerializeField] protected RectTransform m_cardsContent = null;
    [SerializeField] protected RectTransform m_deckContent = null;

    [Space]
    [SerializeField] protected RectTransform m_cardsContainer = null;
    [SerializeField] protected CardInventoryWidget m_cardPrefab = null;

    [Space]
    [SerializeField] protected RectTransform m_deckContainer = null;
    [SerializeField] protected CardBattleInfoWidget m_deckCardPrefab = null;

    /// <summary>
    /// InitInternal creates both pools, passing 20 and 5 to the pool constructor. Every widget
    /// spawned from them is tracked in the lists below so that ClearWidgets can despawn it.
    /// </summary>
    protected InternalPool<CardInventoryWidget> m_widgetPool = null;
    protected InternalPool<CardBattleInfoWidget> m_deckWidgetPool = null;

    /// <summary>
    /// Widgets that are spawned now, kept in the same order as the card lists they were built from.
    /// </summary>
    protected List<CardInventoryWidget> m_widgets = null;
    protected List<CardBattleInfoWidget> m_deckWidgets = null;

    private float RightInPosX { get { return 0f; } }
    /// <summary>
    /// One screen width to the right. The deck's out position mirrors this with -Screen.width.
    /// </summary>
    private float RightOutPosX { get { return Screen.width; } }

    private float LeftInPosX { get { return 0f; } }
    private float LeftOutPosX { get { return -Screen.width; } }

    protected override void InitInternal()
    {
        base.InitInternal();

        m_widgetPool = new InternalPool<CardInventoryWidget>(m_cardPrefab, m_cardsContainer, 20);
        m_widgets = new List<CardInventoryWidget>();

        m_deckWidgetPool = new InternalPool<CardBattleInfoWidget>(m_deckCardPrefab, m_deckContainer, 5);
        m_deckWidgets = new List<CardBattleInfoWidget>();

        m_backButton.onClick.RemoveAllListeners();
        m_backButton.onClick.AddListener(OnBackButtonClick);
    }

    private async void OnBackButtonClick()
    {
        // Ignores the click while IsInteractable is false.
        if (!IsInteractable)
        {
            return;
        }
        
        // MainMenu is shown only after this menu's hide has finished, so the two menus never
        // animate at the same time.
        await Hide();

        await MainMenu.Instance.Show();
    }

    protected void RefreshCards()
    {
        // Despawns the previous widgets first, so refreshing twice never stacks duplicate entries.
        ClearWidgets();

        List<Card> cards = GetCardsInInventory();

        foreach (Card card in cards)
        {
            CardInventoryWidget widget = m_widgetPool.Spawn();
            // A pooled widget may keep an old sibling index. Moving each one to the end makes the
            // layout order match the card list order.
            widget.transform.SetAsLastSibling();
            // OnCardClick is given to the widget as its click callback.
            widget.SetData(card, OnCardClick);

            m_widgets.Add(widget);
        }

        List<Card> deckCards = GetCardsInDeck();

        foreach (Card card in deckCards)
        {
            CardBattleInfoWidget widget = m_deckWidgetPool.Spawn();
            widget.transform.SetAsLastSibling();
            widget.SetData(card);

            m_deckWidgets.Add(widget);
        }
    }

    protected async void OnCardClick(Card card)
    {
        await CardInfoPopup.Instance.ShowAndWait(card);
    }

    protected void ClearWidgets()
    {
        foreach (CardInventoryWidget widget in m_widgets)
        {
            m_widgetPool.Despawn(widget);
        }

        foreach (CardBattleInfoWidget widget in m_deckWidgets)
        {
            m_deckWidgetPool.Despawn(widget);
        }

        // The lists are cleared only after both loops, because clearing inside a foreach would
        // change the collection being enumerated.
        m_widgets.Clear();
        m_deckWidgets.Clear();
    }

    protected override void PreShow()
    {
        base.PreShow();

        // The widgets are rebuilt before the show tween starts, so the panels already hold the
        // current cards as they slide in.
        RefreshCards();
    }

    protected override Tween ShowInternal()
    {
        // Both panels use OutBack with an overshoot of 1.15, so each moves slightly past x = 0 and
        // back. Join starts the deck slide together with the inventory slide, for 0.3 s in total.
        Sequence sequence = DOTween.Sequence();
        
        // Inventory
        sequence.Append(m_cardsContent.DOAnchorPosX(RightInPosX, 0.3f).SetEase(Ease.OutBack, 1.15f));
        
        // Deck
        sequence.Join(m_deckContent.DOAnchorPosX(LeftInPosX, 0.3f).SetEase(Ease.OutBack, 1.15f));

        return sequence;
    }

    protected override Tween HideInternal()
    {
        // Mirror of ShowInternal. InBack pulls each panel back a little before it leaves the
        // screen.
        Sequence sequence = DOTween.Sequence();

        // Inventory
        sequence.Append(m_cardsContent.DOAnchorPosX(RightOutPosX, 0.3f).SetEase(Ease.InBack, 1.15f));
        
        // Deck
        sequence.Join(m_deckContent.DOAnchorPosX(LeftOutPosX, 0.3f).SetEase(Ease.InBack, 1.15f));

        return sequence;
    }

    protected override void ShowInstantlyInternal()
    {
        // The base setup runs first, then each panel's x is snapped and its y is kept.
        base.ShowInstantlyInternal();

        // Inventory
        m_cardsContent.anchoredPosition = new Vector2(RightInPosX, m_cardsContent.anchoredPosition.y);

        // Deck
        m_deckContent.anchoredPosition = new Vector2(LeftInPosX, m_deckContent.anchoredPosition.y);
    }

    protected override void HideInstantlyInternal()
    {
        base.HideInstantlyInternal();

        // Inventory
        m_cardsContent.anchoredPosition = new Vector2(RightOutPosX, m_cardsContent.anchoredPosition.y);

        // Deck
        m_deckContent.anchoredPosition = new Vector2(LeftOutPosX, m_deckContent.anchoredPosition.y);
    }

    /// <summary>
    /// The inventory is every card that CardsLoader.GetAllCards returns.
    /// </summary>
    protected List<Card> GetCardsInInventory()
    {
        return CardsLoader.Instance.GetAllCards();
    }

    protected List<Card> GetCardsInDeck()
    {
        return CardsLoader.Instance.GetAllCards();
    }

}
