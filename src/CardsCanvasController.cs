/*
 * Front for the card UI: Init must run first to set up the four content parts and create the two
 * effect lists, and most other methods forward to the hand content. ShowCardFeedback adds a played
 * card to the local and/or rival effect list, creates its icon, and animates the hand card into
 * that icon. Update shows the info panel with both lists while Tab is held and hides it on
 * release. Any change to the lists also refreshes the panel if it is already open.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

public class CardsCanvasController : MonoBehaviour
{
    [SerializeField] private CardsFeedContent m_feedContent = default;
    [SerializeField] private CardsIconsContent m_iconsContent = default;
    [SerializeField] private CardsHandContent m_handContent = default;
    [SerializeField] private CardsInfoContent m_infoContent = default;

    /// <summary>
    /// Cards whose effect applies to the local player. Both lists are kept sorted with
    /// SortCardsByEffectType and are emptied by Reset.
    /// </summary>
    private List<Card> m_localActiveEffects;
    private List<Card> m_rivalActiveEffects;

    public void Init()
    {
        m_feedContent.Init();
        m_iconsContent.Init();
        m_handContent.Init();
        m_infoContent.Init();

        m_localActiveEffects = new List<Card>();
        m_rivalActiveEffects = new List<Card>();
    }

    public void UpdateCardDescription( bool active, string description ) => m_handContent.UpdateCardDescription( active, description );
    public void ShowUseKeycode( bool show ) => m_handContent.ShowUseKeycode( show );

    public void MoveHandToCorner() => m_handContent.MoveHandToCorner();
    
    public void CreateDeckCards( CardDeck deck ) => m_handContent.CreateDeckCards( deck );

    public async Task DrawCardsCanvas( List<int> cards ) => await m_handContent.DrawCardsCanvas( cards );

    private void Update()
    {
        // Comparing key state with panel visibility means show and hide each run once per press
        // and release, not every frame.
        bool seeCards = Input.GetKey( KeyCode.Tab );

        if( seeCards && !m_infoContent.IsVisible )
        {
            m_infoContent.ShowActiveCards( m_localActiveEffects, m_rivalActiveEffects );
        }
        else if( !seeCards && m_infoContent.IsVisible )
        {
            m_infoContent.Hide();
        }
    }

    public void ShowDeck( bool show ) => m_handContent.ShowDeck( show );
    public void ShowHand( bool show ) => m_handContent.ShowHand( show );
    public void MoveHandToCenter() => m_handContent.MoveHandToCenter();
    public void ShowSelectedCard( int index ) => m_handContent.ShowSelectedCard( index );
    public void RemoveHandChildCard( int index ) => m_handContent.RemoveHandChildCard( index );

    public async void ShowCardFeedback( int cardId, bool usedByOwner )
    {
        Card currentCard = CardsLoader.Instance.Find( cardId );

        // Effects are read from the user's side: if the rival used the card, its rival effect is
        // the local one. Example: usedByOwner false, owner Good, rival Bad gives myEffect Bad and
        // rivalEffect Good.
        eCardEffectType myEffect = usedByOwner ? currentCard.ownerEffectType : currentCard.rivalEffectType;
        eCardEffectType rivalEffect = usedByOwner ? currentCard.rivalEffectType : currentCard.ownerEffectType;

        bool showMyIcon = myEffect != eCardEffectType.None;
        bool showRivalIcon = rivalEffect != eCardEffectType.None;

        if( showMyIcon )
        {
            m_localActiveEffects.Add( currentCard );
            m_localActiveEffects.Sort( SortCardsByEffectType );
        }

        if( showRivalIcon )
        {
            m_rivalActiveEffects.Add( currentCard );
            m_rivalActiveEffects.Sort( SortCardsByEffectType );
        }

        CardIconWidget iconWidget = null;

        // A weapon gets one icon, placed on the side chosen by showMyIcon. For other cards with
        // effects on both sides, the rival icon is created last, and the hand card animates into
        // that one.
        if( currentCard.isWeapon )
        {
            iconWidget = m_iconsContent.ShowWeaponIcon( currentCard, showMyIcon );
        }
        else
        {
            if( showMyIcon )
                iconWidget = m_iconsContent.ShowIcon( currentCard, true, myEffect );

            if( showRivalIcon )
                iconWidget = m_iconsContent.ShowIcon( currentCard, false, rivalEffect );
        }

        // The icon stays hidden while the hand card flies to it and is shown only after
        // TransformIntoIcon completes.
        iconWidget.HideInstantly();

        if( m_infoContent.IsVisible )
        {
            m_infoContent.ShowActiveCards( m_localActiveEffects, m_rivalActiveEffects );
        }

        await m_handContent.TransformIntoIcon( currentCard, usedByOwner, iconWidget.transform, iconWidget.Size );
        iconWidget.ShowInstantly();
    }

    public void Reset()
    {
        m_localActiveEffects.Clear();
        m_rivalActiveEffects.Clear();

        m_iconsContent.RemoveAllIcons();

        if( m_infoContent.IsVisible )
        {
            m_infoContent.ShowActiveCards( m_localActiveEffects, m_rivalActiveEffects );
        }

        // Forces layouts to rebuild right away rather than at the end of the frame, so the removed
        // icons no longer take up space.
        Canvas.ForceUpdateCanvases();
    }

    public void InvisibleHandBuff() => m_handContent.InvisibleHandBuff();

    public void RefreshHandContent() => m_handContent.RefreshContent();

    /// <summary>
    /// Comparer for List.Sort: weapons first, then cards whose effect is Good, and all others
    /// compare equal. A card's effect is its owner effect unless that is None, then its rival
    /// effect. Example: a Good card against a Bad one returns -1. List.Sort is unstable, so cards
    /// that compare equal can change order between sorts.
    /// </summary>
    public int SortCardsByEffectType( Card a, Card b )
    {
        if( a.isWeapon ) return b.isWeapon ? 0 : -1;
        if( b.isWeapon ) return 1;

        eCardEffectType aEffect = a.ownerEffectType != eCardEffectType.None ? a.ownerEffectType : a.rivalEffectType;
        eCardEffectType bEffect = b.ownerEffectType != eCardEffectType.None ? b.ownerEffectType : b.rivalEffectType;

        if( aEffect == eCardEffectType.Good ) return bEffect == eCardEffectType.Good ? 0 : -1;
        if( bEffect == eCardEffectType.Good ) return 1;

        return 0;
    }
}
