/*
 * Runs the pre-round versus intro. Show fills both tabs with nicknames, character renderers, guest
 * tags and a head-to-head line read from GameManager and User, then slides the tabs in and pops
 * the badges. Hide reverses the animation and switches everything off at the end. Show and Hide
 * share m_showSequence, so each one cancels the other's running animation, including Hide's final
 * deactivation.
 */
using DG.Tweening;
using UnityEngine;
using GunGodz.Users;

public class VersusCanvasController : MonoBehaviour
{
    #region FIELDS
    [SerializeField] private GameObject m_parent;

    [Space]
    [SerializeField] private RectTransform m_rivalTab;
    [SerializeField] private RectTransform m_ownTab;
    
    /// <summary>
    /// Anchored X positions the tabs slide between: the out values are where the tabs sit while
    /// hidden, and the in values are where they rest while shown.
    /// </summary>
    [Space]
    [SerializeField] private float m_rivalOutPosX;
    [SerializeField] private float m_rivalInPosX;
    
    [SerializeField] private float m_ownOutPosX;
    [SerializeField] private float m_ownInPosX;

    [Space]
    [SerializeField] private RectTransform m_versusRect;
    [SerializeField] private RectTransform m_nemesisRect;

    [Space]
    [SerializeField] private TMPro.TextMeshProUGUI m_ownNicknameLabel;
    [SerializeField] private TMPro.TextMeshProUGUI m_rivalNicknameLabel;
    
    [Space]
    [SerializeField] private TMPro.TextMeshProUGUI m_ownGuestLabel;
    [SerializeField] private TMPro.TextMeshProUGUI m_rivalGuestLabel;
    
    [Space]
    [SerializeField] private TMPro.TextMeshProUGUI m_nemesisLabel;

    [Space]
    [SerializeField] protected CharacterSelectionWidget m_ownCharacterWidget;
    [SerializeField] protected CharacterSelectionWidget m_rivalCharacterWidget;

    [Space]
    [SerializeField] protected GameObject m_renderersParent;
    [SerializeField] protected CharacterSelectionRenderer m_ownCharacterRenderer;
    [SerializeField] protected CharacterSelectionRenderer m_rivalCharacterRenderer;
    
    private Sequence m_showSequence;
    #endregion

    public void Show()
    {
        m_rivalNicknameLabel.text = GameManager.Instance.RivalData.Nickname;
        m_ownNicknameLabel.text = User.Instance.Nickname;

        m_renderersParent.SetActive(true);
        // Each renderer is initialised before its widget, and the widget receives that renderer
        // along with the character id.
        m_ownCharacterRenderer.Init(User.Instance.CharacterID);
        m_ownCharacterWidget.Init(m_ownCharacterRenderer, User.Instance.CharacterID);
        m_ownCharacterRenderer.SetAsVersus();

        m_rivalCharacterRenderer.Init(GameManager.Instance.RivalData.CharacterId);
        m_rivalCharacterWidget.Init(m_rivalCharacterRenderer, GameManager.Instance.RivalData.CharacterId);
        m_rivalCharacterRenderer.SetAsVersus();

        var isUserGuest = User.Instance.IsGuest;

        var isRivalGuest = GameManager.Instance.RivalData.IsGuest;
        m_rivalGuestLabel.gameObject.SetActive(isRivalGuest);
        m_ownGuestLabel.gameObject.SetActive(isUserGuest);
        
        // Only show nemesis label on non guests
        if(isUserGuest || isRivalGuest)
        {
            m_nemesisLabel.gameObject.SetActive(false);
        }
        else
        {
            m_nemesisLabel.gameObject.SetActive(true);
            RefreshNemesisLabel();
        }

        m_showSequence?.Kill();
        m_showSequence = DOTween.Sequence();

        // Tabs and badges are reset to their hidden state before the parent is activated, so the
        // first visible frame already starts from the out positions.
        SetAnchorPosX(m_rivalTab, m_rivalOutPosX);
        SetAnchorPosX(m_ownTab, m_ownOutPosX);

        m_versusRect.localScale = Vector3.zero;
        m_nemesisRect.localScale = Vector3.zero;

        m_parent.SetActive(true);
        // Four 0.2 s steps run one after another (own tab, rival tab, versus badge, nemesis
        // badge), about 0.8 s in all.
        m_showSequence.Append(m_ownTab.DOAnchorPosX(m_ownInPosX, 0.2f).SetEase(Ease.OutBack, 1.1f));
        m_showSequence.Append(m_rivalTab.DOAnchorPosX(m_rivalInPosX, 0.2f).SetEase(Ease.OutBack, 1.1f));
        m_showSequence.Append(m_versusRect.DOScale(1.0f, 0.2f).SetEase(Ease.OutBack, 1.1f));
        m_showSequence.Append(m_nemesisRect.DOScale(1.0f, 0.2f).SetEase(Ease.OutBack, 1.1f));
        m_showSequence.Play();
    }

    public void Hide()
    {
        m_showSequence?.Kill();
        m_showSequence = DOTween.Sequence();

        // Both badges shrink together, then both tabs slide out together, about 0.4 s before the
        // objects are switched off.
        m_showSequence.Append(m_versusRect.DOScale(0.0f, 0.2f).SetEase(Ease.InBack, 1.1f));
        m_showSequence.Join(m_nemesisRect.DOScale(0.0f, 0.2f).SetEase(Ease.InBack, 1.1f));
        m_showSequence.Append(m_ownTab.DOAnchorPosX(m_ownOutPosX, 0.2f).SetEase(Ease.InBack, 1.1f));
        m_showSequence.Join(m_rivalTab.DOAnchorPosX(m_rivalOutPosX, 0.2f).SetEase(Ease.InBack, 1.1f));
        m_showSequence.AppendCallback(() => 
        {
            m_parent.SetActive(false);
            m_renderersParent.SetActive(false);
        });
        m_showSequence.Play();
    }

    #region HELPER
    /// <summary>
    /// The counts come from RivalData.Stats. If both are zero, the label shows the first-fight
    /// text. If victories exceed losses, it shows the first message with the victory count. Any
    /// other case, ties included, shows the second message with the loss count. For example, 2 and
    /// 1 picks the first message with "twice", and 3 and 3 picks the second with "3 times".
    /// </summary>
    private void RefreshNemesisLabel()
    {
        int ownVictories = 0;
        int ownLoses = 0;

        if(GameManager.Instance.RivalData != null)
        {
            ownVictories = GameManager.Instance.RivalData.Stats.victories;
            ownLoses = GameManager.Instance.RivalData.Stats.loses;
        }

        if(ownVictories == 0 && ownLoses == 0)
        {
            m_nemesisLabel.text = "First fight";
            return;
        }

        if(ownVictories > ownLoses)
        {
            if(ownVictories > 0)
            {
                m_nemesisLabel.text = "You fucked them up " + GetCountString(ownVictories);
            }
            else
            {
                m_nemesisLabel.text = "Time to fuck them up";
            }
        }
        else
        {
            if(ownLoses > 0)
            {
                m_nemesisLabel.text = "They fucked you up " + GetCountString(ownLoses);
            }
            else
            {
                m_nemesisLabel.text = "Time to fuck them up";
            }
        }
    }

    /// <summary>
    /// 1 and 2 become words; any other count becomes the number followed by "times", so 5 gives "5
    /// times".
    /// </summary>
    private string GetCountString(int count)
    {
        if(count == 1) return "once";
        if(count == 2) return "twice";

        return count + " times";
    }

    /// <summary>
    /// Keeps the current Y, so only the horizontal slide position changes.
    /// </summary>
    private void SetAnchorPosX(RectTransform rect, float posX)
    {
        rect.anchoredPosition = new Vector2(posX, rect.anchoredPosition.y);
    }
    #endregion

}
