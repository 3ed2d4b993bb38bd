/*
 * Animates one card in the hand, from face down at deck scale to face up, selected, hidden or
 * turned into an effect icon. StartDraw moves the image from where it was left to its rest height,
 * flips it to the card face, and returns once a flag set at the end of the tween is seen.
 * SetAsSelected and SetAsDrawed change the slot width, image height and scale, and can ask the
 * battle UI to rebuild the hand layout on every tween step. SetAsUnknown, SetAsKnown and
 * TransformIntoIcon share m_unknownSequence, so each of these kills whichever of them is still
 * running.
 */
using DG.Tweening;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CardWidget : MonoBehaviour
{
    [SerializeField] private RectTransform m_rect = default;
    [SerializeField] private Canvas m_canvas = default;

    [Space]
    [SerializeField] private RectTransform m_imageRect = default;
    [SerializeField] private Image m_image = default;
    
    [Space]
    [SerializeField] private Sprite m_cardBackSprite = default;
    [SerializeField] private Sprite m_unknownCardSprite = default;

    [Space]
    [SerializeField] private Image m_glowImage = default;

    [SerializeField] private Image m_iconGlowImage = default;

    [Space]
    [SerializeField] private Sprite m_iconGlowDefaultSprite = default;
    [SerializeField] private Sprite m_iconGlowTimerSprite = default;

    [Space]
    [SerializeField] private Image m_iconImage = default;

    [SerializeField] private RectTransform m_iconRect = default;

    [Space]
    [SerializeField] private RectTransform m_usedTab = default;
    [SerializeField] private TextMeshProUGUI m_usedLabel = default;

    public Card Card { get; private set; }

    public Vector2 RectSize => m_rect.sizeDelta;
    public Vector2 ImageAnchoredPos => m_imageRect.anchoredPosition;
    public Vector3 ImageScale => m_imageRect.localScale;
    public RectTransform IconRect => m_iconRect;

    /// <summary>
    /// m_drawCompleted is set only by the last callback of m_drawSequence and is polled by
    /// StartDraw to know when the draw animation has ended.
    /// </summary>
    private Sequence m_drawSequence;
    private bool m_drawCompleted;

    private Sequence m_selectSequence;
    private Sequence m_unknownSequence;

    /// <summary>
    /// Vertical rest height of the image. Selection lifts are added to it, and it stays 0 until
    /// SetCardRestPos is called.
    /// </summary>
    private float m_restPosY;

    /// <summary>
    /// Image scale used at deck slot width (42.5). Flips back to the face restore scale X to this
    /// value, so a known card looks larger than an unknown one at scale 1.
    /// </summary>
    private const float DECK_CARD_SIZE = 1.7f;

    public void SetData( Card card )
    {
        Card = card;
        m_usedTab.gameObject.SetActive( false );

        m_image.sprite = m_cardBackSprite;
        m_image.color = Color.white;

        m_iconImage.sprite = card.iconImage;
        m_iconImage.color = new Color( 1f, 1f, 1f, 0f );
        
        m_glowImage.color = new Color( 1f, 1f, 1f, 0f );
        m_glowImage.transform.localScale = Vector3.one;

        m_iconGlowImage.color = new Color( 1f, 1f, 1f, 0f );
        m_iconGlowImage.transform.localScale = Vector3.one;
        // A positive effectDuration picks the timer glow sprite; zero or negative uses the default
        // one.
        m_iconGlowImage.sprite = Card.effectDuration > 0f ? m_iconGlowTimerSprite : m_iconGlowDefaultSprite;

        // Puts the icon back under this card at its centre, first among siblings, so the card
        // image and glow draw over it.
        m_iconRect.SetParent( transform );
        m_iconRect.anchoredPosition = Vector3.zero;
        m_iconRect.SetAsFirstSibling();
    }

    public async Task StartDraw()
    {
        m_drawCompleted = false;

        // Killing an earlier draw skips its final callback; the flag was just reset to false, and
        // only the new sequence sets it to true.
        m_drawSequence?.Kill();
        m_drawSequence = DOTween.Sequence();

        m_drawSequence.AppendCallback( () => 
        {
            // SetParent keeps the image's world position, so it starts from where SetAsReadyToDraw
            // left it and the next tween slides it into this card's slot.
            m_imageRect.SetParent( m_rect );
            AudioManager.Instance.PlayRandomClip( "card_draw" );
        } );

        m_drawSequence.Append( m_imageRect.DOAnchorPos( new Vector2( 0f, m_restPosY ), 0.15f ) );
        m_drawSequence.Append( m_imageRect.DOLocalRotate( Vector3.zero, 0.15f ) );

        m_drawSequence.AppendCallback( () => AudioManager.Instance.PlayRandomClip( "card_flip" ) );

        // Squashing X to 0, swapping the sprite, then widening again looks like a flip, because
        // the face appears only while the image has zero width.
        m_drawSequence.Append( m_imageRect.DOScaleX( 0f, 0.1f ) );
        m_drawSequence.AppendCallback( () => m_image.sprite = Card.cardImage );
        m_drawSequence.Append( m_imageRect.DOScaleX( DECK_CARD_SIZE, 0.1f ) );

        m_drawSequence.AppendCallback( () => m_drawCompleted = true );

        m_drawSequence.Play();

        // Polls every 0.1 s, so StartDraw returns up to about 0.1 s after the 0.5 s sequence (0.15
        // + 0.15 + 0.1 + 0.1) ends.
        WaitForSeconds wait = new WaitForSeconds( 0.1f );
        while( !m_drawCompleted ) await wait;
    }

    public void SetAsUnknown()
    {
        // Comparing sprites makes repeat calls do nothing; only an actual change starts a flip.
        if( m_image.sprite == m_unknownCardSprite ) return;

        // Unknown cards widen back only to scale 1, smaller than DECK_CARD_SIZE.
        CreateFlipSequence( m_unknownCardSprite, 1f );
        m_unknownSequence.Play();
    }

    public void SetAsKnown()
    {
        if( m_image.sprite == Card.cardImage ) return;

        CreateFlipSequence( Card.cardImage, DECK_CARD_SIZE );
        m_unknownSequence.Play();
    }

    private void CreateFlipSequence( Sprite targetSprite, float targetSize )
    {
        m_unknownSequence?.Kill();
        m_unknownSequence = DOTween.Sequence();

        // SetUpdate(true) runs the tween on unscaled time, so it still plays while Time.timeScale
        // is 0.
        m_unknownSequence.SetUpdate( true );

        m_unknownSequence.Append( m_imageRect.DOScaleX( 0f, 0.1f ) );
        m_unknownSequence.AppendCallback( () => m_image.sprite = targetSprite );
        m_unknownSequence.Append( m_imageRect.DOScaleX( targetSize, 0.15f ) );
    }

    public async Task TransformIntoIcon( string labelMessage )
    {
        m_unknownSequence?.Kill();
        m_unknownSequence = DOTween.Sequence();

        m_unknownSequence.SetUpdate( true );

        m_usedLabel.text = labelMessage;

        m_image.sprite = Card.cardImage;
        m_image.color = Color.white;

        // The banner starts at zero scale and is moved last among siblings so it draws over the
        // card as it pops in.
        m_usedTab.gameObject.SetActive( true );
        m_usedTab.localScale = Vector3.zero;
        m_usedTab.SetAsLastSibling();

        m_unknownSequence.Append( m_usedTab.DOScale( 1f, 0.25f ) );
        m_unknownSequence.AppendInterval( 0.3f );

        m_unknownSequence.Append( m_glowImage.DOFade( 1f, 0.1f ) );

        // The glow has just faded in over the card, so hiding the card image and lighting the icon
        // glow behind it swaps views without a visible jump.
        m_unknownSequence.AppendCallback( () => 
        {
            m_image.color = new Color( 1f, 1f, 1f, 0f );

            m_iconGlowImage.color = Color.white;
            m_iconGlowImage.sprite = Card.effectDuration > 0f ? m_iconGlowTimerSprite : m_iconGlowDefaultSprite;
        } );

        m_unknownSequence.AppendInterval( 0.1f );

        m_unknownSequence.Append( m_glowImage.transform.DOScale( 0f, 0.15f ) );

        m_unknownSequence.AppendCallback( () => m_iconImage.color = Color.white );

        m_unknownSequence.Append( m_iconGlowImage.DOFade( 0f, 0.15f ) );
        // Join runs the banner shrink at the same time as the icon glow fade.
        m_unknownSequence.Join( m_usedTab.DOScale( 0f, 0.15f ) );

        m_unknownSequence.AppendCallback( () => m_usedTab.gameObject.SetActive( false ) );

        m_unknownSequence.Play();

        // The sequence takes 1.05 s of unscaled time (0.25 + 0.3 + 0.1 + 0.1 + 0.15 + 0.15); this
        // wait is 1.35 s multiplied by the current Time.timeScale.
        await new WaitForSeconds( 1.35f * Time.timeScale );
    }

    public void SetAsSelected( bool selected, int index, bool refreshHandContent, float duration = 0.3f )
    {
        m_selectSequence?.Kill();
        m_selectSequence = DOTween.Sequence();

        m_selectSequence.SetUpdate( true );

        // A selected card sorts at 40, above the rest of the hand; the others sort at index + 2,
        // so index 0 gets order 2.
        m_canvas.sortingOrder = selected ? 40 : index + 2;

        // Selected: slot 160 wide, image lifted 115 above rest at scale 1.25. Unselected: slot 25
        // wide, image at rest at scale 1.
        Vector2 size = new Vector2( selected ? 160 : 25, m_rect.sizeDelta.y );

        m_selectSequence.Append( m_imageRect.DOAnchorPosY( ( selected ? 115 : 0 ) + m_restPosY, duration ) );
        m_selectSequence.Join( m_rect.DOSizeDelta( size, duration ) );
        m_selectSequence.Join( m_imageRect.DOScale( selected ? 1.25f : 1f, duration ) );

        // OnUpdate fires on every tween step, so the hand layout follows the changing width;
        // passing refreshHandContent false skips this.
        m_selectSequence.OnUpdate( () => 
        {
            if( refreshHandContent ) 
                UIBattleController.Instance.Cards.RefreshHandContent();
        } );

        m_selectSequence.Play();
    }

    public void SetAsDrawed( int index, bool refreshHandContent, float duration = 0.3f )
    {
        m_selectSequence?.Kill();
        m_selectSequence = DOTween.Sequence();

        m_selectSequence.SetUpdate( true );

        m_canvas.sortingOrder = index + 2;

        // Returns the card to the deck slot width of 42.5 and DECK_CARD_SIZE scale, the same
        // values SetDeckSize sets at once.
        Vector2 size = new Vector2( 42.5f, m_rect.sizeDelta.y );

        m_selectSequence.Append( m_imageRect.DOAnchorPosY( m_restPosY, duration ) );
        m_selectSequence.Join( m_rect.DOSizeDelta( size, duration ) );
        m_selectSequence.Join( m_imageRect.DOScale( DECK_CARD_SIZE, duration ) );

        m_selectSequence.OnUpdate( () =>
        {
            if( refreshHandContent ) 
                UIBattleController.Instance.Cards.RefreshHandContent();
        } );

        m_selectSequence.Play();
    }

    public void SetCardRestPos( float restPosY ) => m_restPosY = restPosY;

    public void ForceRestPosition() => m_imageRect.anchoredPosition = new Vector2( m_imageRect.anchoredPosition.x, m_restPosY );

    /// <summary>
    /// Moves the card slot to the end of newParent while its image stays at the origin of
    /// oldParent, face down. StartDraw later re-parents the image and animates it across.
    /// </summary>
    public void SetAsReadyToDraw( RectTransform newParent, RectTransform oldParent, int index )
    {
        SetDeckSize();
        m_canvas.sortingOrder = index + 2;

        m_rect.SetParent( newParent );
        m_rect.SetAsLastSibling();
        m_rect.localPosition = Vector3.zero;

        m_imageRect.SetParent( oldParent );
        m_imageRect.localPosition = Vector3.zero;
        // Only the slot's rotation is cleared here; the image keeps its rotation until StartDraw
        // tweens it to zero.
        m_rect.localEulerAngles = Vector3.zero;

        m_image.sprite = m_cardBackSprite;
    }

    public void RefreshSortingOrder( int index ) => m_canvas.sortingOrder = index + 2;

    public void SetDeckSize()
    {
        m_rect.sizeDelta = new Vector2( 42.5f, m_rect.sizeDelta.y );
        m_imageRect.anchoredPosition = new Vector2( m_imageRect.anchoredPosition.x, m_restPosY );

        m_imageRect.localScale = Vector3.one * DECK_CARD_SIZE;
    }

    /// <summary>
    /// Copies only slot size, image position and image scale, not the sprite or sorting order.
    /// </summary>
    public void CopySettings( CardWidget other )
    {
        m_rect.sizeDelta = other.RectSize;
        m_imageRect.anchoredPosition = other.ImageAnchoredPos;
        m_imageRect.localScale = other.ImageScale;
    }
}
