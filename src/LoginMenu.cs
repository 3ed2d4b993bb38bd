/*
 * Login screen that collects an email, a password and a remember-me choice, and leads to
 * registration, guest play or a login request. InitInternal wires the buttons, restores the saved
 * email and remember-me flag from PlayerPrefs, and empties the password field. A login attempt
 * checks both fields locally, disables the login and register buttons, and passes the credentials
 * to LoginManager; ShowLoginError shows the failure and enables the buttons again. Guest play
 * loads saved data, asks for a nickname if none is stored, then hides the background and this menu
 * before showing MainMenu. Show and hide slide the content panel horizontally.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using GunGodz.SaveLoad;
using GunGodz.Users;

public class LoginMenu : MenuBase<LoginMenu>
{

    [Space]
    [SerializeField] private RectTransform m_contentRect = null;

    [Space]
    [SerializeField] private TMP_InputField m_emailInput = null;
    [SerializeField] private TMP_InputField m_passwordInput = null;
    [SerializeField] private Toggle m_rememberMe = null;

    [Space]
    [SerializeField] private Button m_playAsGuestButton = null;
    [SerializeField] private Button m_loginButton = null;
    [SerializeField] private Button m_goToRegisterButton = null;

    private float InPosX { get { return 0f; } }
    private float OutPosX { get { return Screen.width; } }

    protected override void InitInternal()
    {
        m_loginButton.onClick.RemoveAllListeners();
        m_loginButton.onClick.AddListener(OnLoginButtonClick);
        
        m_goToRegisterButton.onClick.RemoveAllListeners();
        m_goToRegisterButton.onClick.AddListener(OnGoToRegisterButtonClick);

        m_playAsGuestButton.onClick.RemoveAllListeners();
        m_playAsGuestButton.onClick.AddListener(OnPlayAsGuestButtonClick);

        m_emailInput.text = PlayerPrefs.GetString("email", "");
        // The password field starts empty on every init.
        m_passwordInput.text = "";

        // Remember-me is on when no value has been saved.
        m_rememberMe.isOn = PlayerPrefs.GetInt("rememberMe", 1) == 1;
    }

    private async void OnGoToRegisterButtonClick()
    {
        await Hide();

        await RegisterMenu.Instance.Show();
    }

    private async void OnPlayAsGuestButtonClick()
    {
        // Save data is loaded before Nickname is checked, so a player whose nickname is already
        // saved is not asked again.
        await SaveService.Instance.Load();

        if (string.IsNullOrEmpty(User.Instance.Nickname))
        {
            await NicknamePopup.Instance.ShowAndWait();
        }
        
        // Not awaited, so the background slides out at the same time as this menu's hide tween.
        BackgroundController.Instance.Hide();
        await Hide();

        await MainMenu.Instance.Show();
    }

    private void OnLoginButtonClick()
    {
        if (IsEmailEmpty())
        {
            // The message popup is not awaited, so the method returns straight away and the form
            // stays as it is.
            MessagePopup.Instance.ShowAndWait("ER_EMAIL_EMPTY", "ERRORS");

            return;
        }

        if (IsPasswordEmpty())
        {
            MessagePopup.Instance.ShowAndWait("ER_PASSWORD_EMPTY", "ERRORS");

            return;
        }

        // These buttons stay disabled until ShowLoginError enables them again, so a second login
        // or a move to registration cannot start meanwhile.
        m_loginButton.interactable = false;
        m_goToRegisterButton.interactable = false;

        LoginManager.Instance.Login(m_emailInput.text, m_passwordInput.text, m_rememberMe.isOn);
    }

    public void ShowLoginError(string errorMessage)
    {
        // The error text is passed to the message popup as the extra argument for this error key.
        MessagePopup.Instance.ShowAndWait("ER_PLAYLAB_MESSAGE", "ERRORS", errorMessage);

        m_loginButton.interactable = true;
        m_goToRegisterButton.interactable = true;
    }

    private bool IsEmailEmpty()
    {
        return string.IsNullOrEmpty(m_emailInput.text);
    }

    private bool IsPasswordEmpty()
    {
        return string.IsNullOrEmpty(m_passwordInput.text);
    }

    protected override Tween ShowInternal()
    {
        // A 0.3 s slide to x = 0 with OutBack overshoot. HideInternal moves the panel one screen
        // width to the right.
        return m_contentRect.DOAnchorPosX(InPosX, 0.3f).SetEase(Ease.OutBack);
    }

    protected override Tween HideInternal()
    {
        return m_contentRect.DOAnchorPosX(OutPosX, 0.3f).SetEase(Ease.InBack);
    }

    protected override void ShowInstantlyInternal()
    {
        base.ShowInstantlyInternal();

        m_contentRect.anchoredPosition = new Vector2(InPosX, m_contentRect.anchoredPosition.y);
    }

    protected override void HideInstantlyInternal()
    {
        base.HideInstantlyInternal();

        m_contentRect.anchoredPosition = new Vector2(OutPosX, m_contentRect.anchoredPosition.y);
    }

}
