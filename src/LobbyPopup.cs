/*
 * Matchmaking wait popup: it shows the elapsed search time and asks RoomManager to join a public
 * room once it is fully shown. It registers itself as an IRoomEventsListener to receive the room
 * callbacks. TickInternal counts time only while the popup is visible and forces a leave after
 * TIMEOUT seconds. The return button and the back action are enabled only while RoomManager
 * reports InRoom, and both leave the room and hide the popup. Room failures hide the popup and
 * show a localised error, except a random join that fails because no match was found.
 */
using Photon.Pun;
using Photon.Realtime;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LobbyPopup : PopupBase<LobbyPopup>, IRoomEventsListener
{

    [Space]
    [SerializeField] private TextMeshProUGUI m_timerLabel = null;
    [SerializeField] private Button m_returnButton = null;

    /// <summary>
    /// Seconds spent searching. It is reset in PreShow and after a forced timeout.
    /// </summary>
    private float m_timeSearching = 0f;

    /// <summary>
    /// 300 seconds, which the timer label shows as 05:00.
    /// </summary>
    public const float TIMEOUT = 300f;

    protected override void InitInternal()
    {
        m_returnButton.onClick.RemoveAllListeners();
        m_returnButton.onClick.AddListener(OnReturnButtonClicked);
    }

    protected override void TickInternal(float deltaTime)
    {
        if (!IsVisible)
        {
            return;
        }

        // Checked on every tick, so the button becomes usable as soon as InRoom turns true.
        m_returnButton.interactable = RoomManager.Instance.InRoom;

        m_timeSearching += deltaTime;

        TimeSpan time = TimeSpan.FromSeconds(m_timeSearching);

        // The colon is escaped for TimeSpan formatting. For example, 75.4 s shows as 01:15.
        m_timerLabel.text = time.ToString(@"mm\:ss");

        if (m_timeSearching >= TIMEOUT)
        {
            ForceTimeout();
            // The reset stops the next tick from calling ForceTimeout again while the counter is
            // still at or above TIMEOUT.
            m_timeSearching = 0f;
        }
    }

    protected override void PreShow()
    {
        m_timeSearching = 0f;

        TimeSpan time = TimeSpan.FromSeconds(m_timeSearching);

        m_timerLabel.text = time.ToString(@"mm\:ss");

        m_returnButton.interactable = false;
    }

    protected override void PostShow()
    {
        m_returnButton.interactable = RoomManager.Instance.InRoom;

        // The join starts only after the show has finished. This popup is passed in to receive the
        // result callbacks.
        RoomManager.Instance.JoinPublicRoom(this);
    }

    protected override void PreHide()
    {
        m_returnButton.interactable = false;
    }

    private async void OnReturnButtonClicked()
    {
        RoomManager.Instance.LeaveRoom();

        await Hide();
    }

    protected override void OnBackButtonClickedInternal()
    {
        // The back action follows the same rule as the button, so it cannot leave before a room
        // has been joined.
        if (!m_returnButton.interactable)
        {
            return;
        }

        OnReturnButtonClicked();
    }

    private async void ForceTimeout()
    {
        RoomManager.Instance.LeaveRoom();

        await Hide();

        // The timeout message appears only after the popup has hidden.
        await MessagePopup.Instance.ShowAndWait("UI_PLAY_TIMEOUT", "UI");
    }

    #region Photon Callbacks

    public async void OnCreateRoomFailed(short returnCode, string message)
    {
        await Hide();

        await MessagePopup.Instance.ShowAndWait("ER_CREATE_FAILED", "ERRORS", RoomReturnCodes.GetLocalizedMessage(returnCode));
    }

    public async void OnJoinRoomFailed(short returnCode, string message)
    {
        await Hide();

        await MessagePopup.Instance.ShowAndWait("ER_JOIN_PRIVATE_FAILED", "ERRORS", RoomReturnCodes.GetLocalizedMessage(returnCode));
    }

    public async void OnJoinRandomFailed(short returnCode, string message)
    {
        // No match found is not treated as an error: the popup stays open and the timer keeps
        // counting.
        if (returnCode == RoomReturnCodes.NO_RANDOM_MATCH_FOUND)
        {
            return;
        }

        await Hide();

        await MessagePopup.Instance.ShowAndWait("ER_JOIN_PUBLIC_FAILED", "ERRORS", RoomReturnCodes.GetLocalizedMessage(returnCode));
    }

    public void OnCreatedRoom() { }
    public void OnJoinedRoom() { }
    public void OnLeftRoom() { }

    #endregion

}
