/*
 * Shows one card's icon and name and keeps a reference to that card. Dispose only clears the
 * reference and leaves the sprite and text as they were.
 */
using DG.Tweening;
using UnityEngine;

public class CardBattleInfoWidget : MonoBehaviour
{
    #region FIELDS
    [SerializeField] private UnityEngine.UI.Image m_image;
    [SerializeField] private TMPro.TextMeshProUGUI m_descLabel;

    [Space]
    [SerializeField] private RectTransform m_rect;
    #endregion

    #region PROPERTIES
    public Card Card
    {
        get;
        private set;
    }
    #endregion
    
    public void SetData(Card card)
    {
        Card = card;

        m_image.sprite = card.iconImage;
        m_descLabel.text = card.Name;
    }

    public void Dispose()
    {
        Card = null;
    }
}
