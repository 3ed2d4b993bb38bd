/*
 * One clickable card in the character selection menu. It shows a preview renderer's texture and
 * the character's name, slides vertically between an in and an out position, and reflects hover
 * and selection. Clicks are passed to the owner through onWidgetClicked, which decides the
 * selection and then calls SetAsSelected or SetAsUnselected. The m_selected flag lets pointer exit
 * undo a hover while leaving a selected widget highlighted.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// CharacterSelectionWidget
/// </summary>
public class CharacterSelectionWidget : MonoBehaviour
{
    /// <summary>
    /// the rect transform
    /// </summary>
    [SerializeField] private RectTransform m_parentRect;

    /// <summary>
    /// the in and out position
    /// </summary>
    [Space]
    [SerializeField] private float m_inPosY;
    [SerializeField] private float m_outPosY;

    /// <summary>
    /// the character image
    /// </summary>
    [Space]
    [SerializeField] private RawImage m_characterImage;

    /// <summary>
    /// the background image
    /// </summary>
    [SerializeField] private Image m_backgroundMask;

    /// <summary>
    /// the label showing the name of the character
    /// </summary>
    [SerializeField] private TextMeshProUGUI m_characterName;

    /// <summary>
    /// the background selected color
    /// </summary>
    [Space]
    [SerializeField] private Color m_backgroundSelectedColor;

    /// <summary>
    /// the background deselected color
    /// </summary>
    [SerializeField] private Color m_backgroundDeselectedColor;

    /// <summary>
    /// the character
    /// </summary>
    public CharacterData Character { get; private set; }

    /// <summary>
    /// the renderer
    /// </summary>
    private CharacterSelectionRenderer m_renderer;

    /// <summary>
    /// is selected
    /// </summary>
    private bool m_selected;

    #region public methods
    /// <summary>
    /// init the character widget
    /// </summary>
    public void Init(CharacterSelectionRenderer renderer, string characterId)
    {
        m_renderer = renderer;

        // If Find gives null, the name label keeps its previous text, but the image still binds
        // the renderer's texture.
        Character = CharacterDataLoader.Instance.Find(characterId);

        m_characterImage.texture = m_renderer.RenderTexture;
        if (Character != null)
        {
            m_characterName.text = Character.CharacterName;
        }
    }

    /// <summary>
    /// rotate the background mask
    /// </summary>
    public void RotateBackground(float angle)
    {
        // The image is turned back by the same angle, so the character stays upright inside a
        // flipped mask: at 180 the mask turns over and the image turns by -180.
        m_backgroundMask.transform.localEulerAngles = new Vector3(0, 0, angle);

        m_characterImage.transform.localEulerAngles = new Vector3(0, 0, -angle);
    }

    /// <summary>
    /// The event of pointer enter
    /// </summary>
    public void OnPointerEnter()
    {
        SetAsHovering();
    }

    /// <summary>
    /// The event of pointer exit
    /// </summary>
    public void OnPointerExit()
    {
        // A selected widget keeps its highlight when the pointer leaves; only a widget that is
        // hovered but not selected is reset.
        if (m_selected)
        {
            return;
        }

        SetAsUnselected();
    }

    /// <summary>
    /// The event of pointer click
    /// </summary>
    public void OnPointerClick()
    {
        // Nothing happens if no handler has been set.
        onWidgetClicked?.Invoke(this);
    }

    /// <summary>
    /// is selected
    /// </summary>
    public void SetAsSelected()
    {
        m_renderer.SetAsSelected();

        m_characterName.gameObject.SetActive(true);

        // DOKill stops any running colour tween first, so a quick re-select does not leave two
        // tweens driving the background colour at once.
        m_backgroundMask.DOKill();
        m_backgroundMask.DOColor(m_backgroundSelectedColor, 0.2f);

        m_selected = true;
    }

    /// <summary>
    /// is hovering
    /// </summary>
    public void SetAsHovering()
    {
        // Hover lights the preview and shows the name but leaves the background colour and
        // m_selected as they are, so pointer exit can tell hover from selection.
        m_renderer.SetAsSelected();

        m_characterName.gameObject.SetActive(true);
    }

    /// <summary>
    /// is unselected
    /// </summary>
    public void SetAsUnselected()
    {
        m_renderer.SetAsUnselected();

        m_characterName.gameObject.SetActive(false);

        m_backgroundMask.DOKill();
        m_backgroundMask.DOColor(m_backgroundDeselectedColor, 0.2f);

        m_selected = false;
    }

    /// <summary>
    /// show the character
    /// </summary>
    public Tween Show(float duration)
    {
        return m_parentRect.DOAnchorPosY(m_inPosY, duration);
    }

    /// <summary>
    /// hide the character
    /// </summary>
    public Tween Hide(bool fromAbove, float duration)
    {
        // fromAbove sets the sign of the out position: true gives +m_outPosY and false gives
        // -m_outPosY. The x position is left as it is.
        return m_parentRect.DOAnchorPosY(m_outPosY * (fromAbove ? 1 : -1), duration);
    }

    /// <summary>
    /// show instantly
    /// </summary>
    public void ShowInstantly()
    {
        m_parentRect.anchoredPosition = new Vector2(m_parentRect.anchoredPosition.x, m_inPosY);
    }

    /// <summary>
    /// hide instantly
    /// </summary>
    public void HideInstantly(bool fromAbove)
    {
        m_parentRect.anchoredPosition = new Vector2(m_parentRect.anchoredPosition.x, m_outPosY * (fromAbove ? 1 : -1));
    }

    /// <summary>
    /// the action of widget clicked
    /// </summary>
    public Action<CharacterSelectionWidget> onWidgetClicked;
    #endregion
}
