/*
 * Start screen with two actions, guest play and quit. Guest play loads saved data and asks for a
 * nickname if none exists. It then marks the session as played, hides the background and this
 * screen, and shows the main menu. On the first run per device it also shows the tutorial. Quit
 * muffles the music with a lowpass and asks a yes/no question, and the back button takes the same
 * path. The static AlreadyPlayed flag stops Init from showing this screen again once guest play
 * has happened.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using System.Threading.Tasks;
using GunGodz.SaveLoad;
using GunGodz.Users;

public class SplashMenu : MenuBase<SplashMenu>
{
    [Space]
    [SerializeField]
    private RectTransform m_contentRect;

    [Space]
    [SerializeField]
    private Button m_playAsGuestButton;
    [SerializeField]
    private Button m_quitButton;

    /// <summary>
    /// Static, so it keeps its value across instances and is set only by guest play; InitInternal
    /// reads it to skip the automatic Show.
    /// </summary>
    public static bool AlreadyPlayed;

    private float InPosX
    {
        get { return 0f; }
    }

    private float OutPosX
    {
        get { return Screen.width; }
    }

    protected override void InitInternal()
    {
        m_playAsGuestButton.onClick.RemoveAllListeners();
        m_playAsGuestButton.onClick.AddListener(OnPlayAsGuestButtonClick);

        m_quitButton.onClick.RemoveAllListeners();
        m_quitButton.onClick.AddListener(OnQuitButtonClick);

        if (!AlreadyPlayed)
        {
            // Not awaited: Init returns while the show animation is still running.
            Show();
        }
    }

    private async void OnPlayAsGuestButtonClick()
    {
        await SaveService.Instance.Load();

        // The nickname prompt appears only when the loaded user still has no nickname, and play
        // waits until that popup closes.
        if (string.IsNullOrEmpty(User.Instance.Nickname))
        {
            await NicknamePopup.Instance.ShowAndWait();
        }

        AlreadyPlayed = true;
        BackgroundController.Instance.Hide();

        // Hide is awaited before the main menu shows, so the two transitions run one after the
        // other.
        await Hide();
        await MainMenu.Instance.Show();

        //Tutorial
        if (PlayerPrefs.GetInt("FirstTimePlaying_0.1.0", 0) == 0)
        {
            PlayerPrefs.SetInt("FirstTimePlaying_0.1.0", 1);
            await TutorialPopup.Instance.ShowAndWait();
        }
    }

    public async void OnQuitButtonClick()
    {
        // The lowpass is removed only when the player declines; on yes the application quits with
        // it still applied.
        AudioManager.Instance.LowpassIn("Music_Master_Lowpass");
        if (await BinaryChoicePopup.Instance.Show("UI_SURE_QUIT", "UI"))
        {
            Application.Quit();
        }
        else
        {
            AudioManager.Instance.LowpassOut("Music_Master_Lowpass");
        }
    }

    protected override void OnBackButtonClickedInternal()
    {
        // When back-button closing is enabled, the back button asks to quit instead of hiding this
        // screen.
        OnQuitButtonClick();
    }

    public async Task ShowWithBackground()
    {
        // The background starts showing without being awaited, so it animates alongside this
        // screen.
        BackgroundController.Instance.Show();
        await Show();
    }

    protected override Tween ShowInternal()
    {
        return m_contentRect.DOAnchorPosX(InPosX, 0.4f).SetEase(Ease.OutBack);
    }

    protected override Tween HideInternal()
    {
        return m_contentRect.DOAnchorPosX(OutPosX, 0.4f).SetEase(Ease.InBack);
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
