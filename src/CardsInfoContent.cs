/*
 * Lists both players' active cards in a panel, rebuilding the pooled info widgets from scratch on
 * every ShowActiveCards call and showing a no-cards label when both lists are empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class CardsInfoContent : MonoBehaviour
{
    [SerializeField] private GameObject m_parent;
    [SerializeField] private GameObject m_noCardsLabel;
    [SerializeField] private CardBattleInfoWidget m_widgetPrefab;
    [SerializeField] private Transform m_poolContainer;
    [Space]
    [SerializeField] private Transform m_localCardsContainer;
    [SerializeField] private Transform m_rivalCardsContainer;

    private List<CardBattleInfoWidget> m_activeWidgets;
    private InternalPool<CardBattleInfoWidget> m_widgetPool;

    /// <summary>
    /// activeInHierarchy is false when the panel or any of its parents is inactive.
    /// </summary>
    public bool IsVisible { get { return m_parent.activeInHierarchy; } }

    public void Init()
    {
        m_widgetPool = new InternalPool<CardBattleInfoWidget>(m_widgetPrefab, m_poolContainer, 4);
        m_activeWidgets = new List<CardBattleInfoWidget>();
        // The panel starts hidden; Hide leaves spawned widgets in place until the next
        // ShowActiveCards clears them.
        Hide();
    }

    public void ShowActiveCards(List<Card> localActiveCards, List<Card> rivalActiveCards)
    {
        ClearWidgets();

        m_parent.SetActive(true);

        // Both lists must be non-null; old widgets are already cleared, so the panel shows only
        // the label.
        if (localActiveCards.Count == 0 && rivalActiveCards.Count == 0)
        {
            m_noCardsLabel.SetActive(true);
            return;
        }

        m_noCardsLabel.SetActive(false);
        SpawnWidgets(localActiveCards, m_localCardsContainer);
        SpawnWidgets(rivalActiveCards, m_rivalCardsContainer);
    }

    private void SpawnWidgets(List<Card> cards, Transform parent)
    {
        foreach (var card in cards)
        {
            var widget = m_widgetPool.Spawn();
            widget.SetData(card);
            widget.transform.SetParent(parent);
            widget.transform.SetAsLastSibling();
            m_activeWidgets.Add(widget);
        }
    }

    public void Hide()
    {
        m_parent.SetActive(false);
    }

    private void ClearWidgets()
    {
        // Each widget's Dispose runs before it goes back to the pool.
        foreach (var active in m_activeWidgets)
        {
            active.Dispose();
            m_widgetPool.Despawn(active);
        }

        m_activeWidgets.Clear();
    }
}
