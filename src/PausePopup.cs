/*
 * Pause menu for a match. Opening it unlocks and shows the mouse cursor. Continue locks and hides
 * the cursor again and closes the menu, and the back key does the same. Settings opens the
 * settings popup, and Quit asks for confirmation before leaving the room through GameManager.
 */
using UnityEngine;
using UnityEngine.UI;
using Galtevex.FKF.Input;
using Galtevex.FKF.Audio;
using Galtevex.FKF.Video;
using Galtevex.FKF.Quality;


public class PausePopup : PopupBase<PausePopup>
{
    [Space]
    [SerializeField] private Button m_continueButton = default;
    [SerializeField] private Button m_settingsButton = default;
    [SerializeField] private Button m_quitButton = default;
    
    private bool m_hiding = false;

    protected override void InitInternal()
    {
        base.InitInternal();

        m_continueButton.onClick.RemoveAllListeners();
        m_continueButton.onClick.AddListener(OnContinueButtonClick);

        m_settingsButton.onClick.RemoveAllListeners();
        m_settingsButton.onClick.AddListener(OnSettingsButtonClick);

        m_quitButton.onClick.RemoveAllListeners();
        m_quitButton.onClick.AddListener(OnQuitButtonClick);
    }

    protected override void PreShow()
    {
        base.PreShow();

        m_hiding = true;

        // The cursor is released before the show transition, so the menu buttons can be clicked.
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    protected override void PostShow()
    {
        base.PostShow();

        m_hiding = false;
    }
    
    protected void OnContinueButtonClick()
    {
        if (IsInteractable == false)
            return;
        
        m_hiding = true;

        // CursorLockMode.Locked pins the cursor to the view center, and it is hidden before the
        // popup starts to hide.
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        Hide();
    }

    protected void OnSettingsButtonClick()
    {
        if (IsInteractable == false)
            return;

        // The pause popup is not hidden here, so it stays open beneath the settings popup.
        SettingsPopup.Instance.Show();
    }

    /// <summary>
    /// async void because it is a button handler. The room is left only when the confirmation popup
    /// resolves to true; a false answer leaves the pause menu open.
    /// </summary>
    public async void OnQuitButtonClick()
    {
        if (IsInteractable == false)
            return;

        if (await BinaryChoicePopup.Instance.Show("UI_LEAVE_MATCH_SURE", "UI"))
            GameManager.Instance.LeaveRoom();
    }

    protected override void OnBackButtonClickedInternal()
    {
        OnContinueButtonClick();
    }
}
