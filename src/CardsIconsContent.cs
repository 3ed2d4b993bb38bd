/*
 * Keeps timed card-effect and weapon icons for both players. ShowIcon and ShowWeaponIcon spawn
 * pooled widgets under the root for the side and effect, register OnTimerFinished, and track them
 * in active lists. Each Update first despawns icons whose timers ended in earlier frames, then
 * ticks the rest.
 */
using System.Collections.Generic;
using UnityEngine;

public class CardsIconsContent : MonoBehaviour
{
    [SerializeField] private CardIconWidget m_CardIconPrefab;
    [SerializeField] private CardIconWidget m_WeaponIconPrefab;
    [SerializeField] private Transform m_poolContainer;
    [SerializeField] private Transform m_weaponPoolContainer;
    [Space]
    [SerializeField] private Transform m_localCardGoodIconRoot;
    [SerializeField] private Transform m_rivalCardGoodIconRoot;
    [Space]
    [SerializeField] private Transform m_localCardBadIconRoot;
    [SerializeField] private Transform m_rivalCardBadIconRoot;
    [Space]
    [SerializeField] private Transform m_localWeaponIconRoot;
    [SerializeField] private Transform m_rivalWeaponIconRoot;

    private InternalPool<CardIconWidget> m_cardIconPool;
    private InternalPool<CardIconWidget> m_weaponIconPool;
    private List<CardIconWidget> m_activeIcons;
    private List<CardIconWidget> m_activeWeaponIcons;
    private List<CardIconWidget> m_cardsToRemove;
    private List<CardIconWidget> m_weaponsToRemove;

    public void Init()
    {
        m_cardIconPool = new InternalPool<CardIconWidget>(m_CardIconPrefab, m_poolContainer, 6);
        m_weaponIconPool = new InternalPool<CardIconWidget>(m_WeaponIconPrefab, m_weaponPoolContainer, 2);
        m_activeIcons = new List<CardIconWidget>();
        m_activeWeaponIcons = new List<CardIconWidget>();
        m_cardsToRemove = new List<CardIconWidget>();
        m_weaponsToRemove = new List<CardIconWidget>();
    }

    public CardIconWidget ShowWeaponIcon(Card card, bool usedByOwner)
    {
        var parent = usedByOwner ? m_localWeaponIconRoot : m_rivalWeaponIconRoot;
        var widget = m_weaponIconPool.Spawn(parent);
        widget.transform.SetAsLastSibling();
        widget.Show(card,OnTimerFinished);
        m_activeWeaponIcons.Add(widget);

        return widget; 
    }

    public CardIconWidget ShowIcon(Card card, bool ownerAffected, eCardEffectType effectType)
    {
        Transform parent;

        // Any effect type other than Good goes under the bad roots.
        if (effectType == eCardEffectType.Good)
        {
            parent = ownerAffected ? m_localCardGoodIconRoot : m_rivalCardGoodIconRoot;
        }
        else
        {
            parent = ownerAffected ? m_localCardBadIconRoot : m_rivalCardBadIconRoot;
        }

        var widget = m_cardIconPool.Spawn(parent);

        // Only icons on the local player's side are moved to the front of their row, while weapon
        // icons always go to the end.
        if (ownerAffected)
            widget.transform.SetAsFirstSibling();

        widget.Show(card, OnTimerFinished);
        m_activeIcons.Add(widget);

        return widget;
    }

    public void RemoveAllIcons()
    {
        foreach (var widget in m_activeIcons)
            m_cardIconPool.Despawn(widget);

        foreach (var weapon in m_activeWeaponIcons)
            m_weaponIconPool.Despawn(weapon);

        m_activeIcons.Clear();
        m_activeWeaponIcons.Clear();
        // The pending lists are cleared too, so icons just despawned here aren't despawned again
        // on the next Update.
        m_cardsToRemove.Clear();
        m_weaponsToRemove.Clear();
    }

    private void Update()
    {
        // Removal runs before ticking, and OnTimerFinished only queues finished icons, so a timer
        // callback never changes the active lists while TickIcons is looping over them.
        RemovePendingIcons();
        TickIcons();
    }

    protected void RemovePendingIcons()
    {
        foreach (var card in m_cardsToRemove)
        {
            m_activeIcons.Remove(card);
            m_cardIconPool.Despawn(card);
        }

        foreach (var weapon in m_weaponsToRemove)
        {
            m_activeWeaponIcons.Remove(weapon);
            m_weaponIconPool.Despawn(weapon);
        }

        m_cardsToRemove.Clear();
        m_weaponsToRemove.Clear();
    }

    protected void TickIcons()
    {
        // Unscaled time keeps icon timers running while the game is paused or slowed.
        float delta = Time.unscaledDeltaTime;
        foreach (var widget in m_activeIcons)
            widget.Tick(delta);

        foreach (var weapon in m_activeWeaponIcons)
            weapon.Tick(delta);
    }

    /// <summary>
    /// Sorts the finished widget into the card or weapon removal queue by which active list holds
    /// it; a widget in neither list is ignored.
    /// </summary>
    protected void OnTimerFinished(CardIconWidget widget)
    {
        if (m_activeIcons.Contains(widget))
            m_cardsToRemove.Add(widget);
        else if (m_activeWeaponIcons.Contains(widget))
            m_weaponsToRemove.Add(widget);
    }
}
