/*
 * Validates a sign-up form and, once every check passes, locks its two buttons and passes the
 * username, email and first password field to LoginManager.Instance.Register. The checks run in a
 * fixed order and stop at the first failure, which shows one localized error popup and leaves the
 * buttons enabled. ShowRegisterError is the return path for a failed registration: it shows the
 * error text and re-enables both buttons. The panel slides horizontally between x = 0 and the
 * screen width through the MenuBase show and hide hooks.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RegisterMenu : MenuBase<RegisterMenu>
{
    [Space]
    [SerializeField]
    private RectTransform m_contentRect;

    [Space]
    [SerializeField]
    private TMP_InputField m_usernameInput;
    [SerializeField]
    private TMP_InputField m_emailInput;
    [SerializeField]
    private TMP_InputField[] m_passwordInputs;

    [Space]
    [SerializeField]
    private Button m_registerButton;
    [SerializeField]
    private Button m_goToLoginButton;

    /// <summary>
    /// On-screen anchored x; OutPosX below moves the panel one Screen.width to the right and is
    /// read again on each transition, so it follows the current screen width.
    /// </summary>
    private float InPosX
    {
        get { return 0f; }
    }

    private float OutPosX
    {
        get { return Screen.width; }
    }

    /// <summary>
    /// Only the first password field is measured against this minimum, and the same value is passed
    /// to the error popup as its argument.
    /// </summary>
    private const int MIN_PASSWORD_SIZE = 6;

    protected override void InitInternal()
    {
        // Listeners are cleared before adding so that a repeated Init does not attach a second
        // handler and submit twice per click.
        m_goToLoginButton.onClick.RemoveAllListeners();
        m_goToLoginButton.onClick.AddListener(GoToLoginButtonPress);

        m_registerButton.onClick.RemoveAllListeners();
        m_registerButton.onClick.AddListener(RegisterButtonPress);
    }

    public async void GoToLoginButtonPress()
    {
        // Awaiting the hide first means the login panel only starts moving after this one has
        // left, so the two never animate at once.
        await Hide();

        await LoginMenu.Instance.Show();
    }

    public void RegisterButtonPress()
    {
        // Order matters: the empty checks must run before DoPasswordsMatch, which treats an empty
        // reference as not yet set.
        if(IsUsernameEmpty())
        {
            MessagePopup.Instance.ShowAndWait("ER_USERNAME_EMPTY", "ERRORS");
            return;
        }

        if(IsEmailEmpty())
        {
            MessagePopup.Instance.ShowAndWait("ER_EMAIL_EMPTY", "ERRORS");
            return;
        }

        if(ArePasswordsEmpty())
        {
            MessagePopup.Instance.ShowAndWait("ER_PASSWORD_EMPTY", "ERRORS");
            return;
        }

        if(!DoPasswordsMatch())
        {
            MessagePopup.Instance.ShowAndWait("ER_PASSWORD_MATCH", "ERRORS");
            return;
        }

        // Runs only after the fields match, so the first field's length stands for all of them.
        if(!IsPasswordLongEnough())
        {
            MessagePopup.Instance.ShowAndWait("ER_MIN_PASSWORD_SIZE", "ERRORS", MIN_PASSWORD_SIZE);
            return;
        }

        //Register
        m_registerButton.interactable = false;
        m_goToLoginButton.interactable = false;

        LoginManager.Instance.Register(m_usernameInput.text, m_emailInput.text, m_passwordInputs[0].text);
    }

    /// <summary>
    /// Shows errorMessage as the argument of a localized popup, then unlocks the form so the player
    /// can edit and resubmit.
    /// </summary>
    public void ShowRegisterError(string errorMessage)
    {
        MessagePopup.Instance.ShowAndWait("ER_PLAYLAB_MESSAGE", "ERRORS", errorMessage);

        m_registerButton.interactable = true;
        m_goToLoginButton.interactable = true;
    }

    private bool IsUsernameEmpty()
    {
        return string.IsNullOrEmpty(m_usernameInput.text);
    }

    private bool IsEmailEmpty()
    {
        return string.IsNullOrEmpty(m_emailInput.text);
    }

    /// <summary>
    /// Returns true as soon as any password field is empty, for example {"abc", ""} gives true at
    /// index 1.
    /// </summary>
    private bool ArePasswordsEmpty()
    {
        for(int i = 0; i < m_passwordInputs.Length; i++)
        {
            if(string.IsNullOrEmpty(m_passwordInputs[i].text))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The first non-empty text becomes the reference and every later field must equal it;
    /// {"abc","abc"} returns true, while {"abc","abd"} returns false at index 1.
    /// </summary>
    private bool DoPasswordsMatch()
    {
        string referencePassword = "";

        for(int i = 0; i < m_passwordInputs.Length; i++)
        {
            if(string.IsNullOrEmpty(referencePassword))
            {
                referencePassword = m_passwordInputs[i].text;
            }
            else if(referencePassword != m_passwordInputs[i].text)
            {
                return false;
            }
        }

        return true;
    }

    private bool IsPasswordLongEnough()
    {
        return m_passwordInputs[0].text.Length >= MIN_PASSWORD_SIZE;
    }

    protected override Tween ShowInternal()
    {
        // OutBack overshoots past x = 0 before settling, over 0.3 seconds; HideInternal uses
        // InBack to pull back before leaving.
        return m_contentRect.DOAnchorPosX(InPosX, 0.3f).SetEase(Ease.OutBack);
    }

    protected override Tween HideInternal()
    {
        return m_contentRect.DOAnchorPosX(OutPosX, 0.3f).SetEase(Ease.InBack);
    }

    protected override void ShowInstantlyInternal()
    {
        // The base runs first, then only x is snapped and the current y is kept.
        base.ShowInstantlyInternal();
        m_contentRect.anchoredPosition = new Vector2(InPosX, m_contentRect.anchoredPosition.y);
    }

    protected override void HideInstantlyInternal()
    {
        base.HideInstantlyInternal();
        m_contentRect.anchoredPosition = new Vector2(OutPosX, m_contentRect.anchoredPosition.y);
    }
}
