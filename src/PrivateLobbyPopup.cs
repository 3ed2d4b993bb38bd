/*
 * Handles joining a private match in two stages: a password panel, then a waiting panel with a
 * search timer. PreShow resets to the password stage. Checking a password of at least six
 * characters stores it in m_result, sets m_passwordAccepted and switches panels. That releases the
 * polling loop in PromptForPassword, which asks RoomManager to join the private room with this
 * popup as the event listener. While waiting, TickInternal advances the timer and forces a timeout
 * after TIMEOUT seconds, and room failure callbacks hide the popup and show a localized error.
 */
using System;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PrivateLobbyPopup : PopupBase<PrivateLobbyPopup>, IRoomEventsListener
{
   [Space]
   [SerializeField] 
   private GameObject m_passwordContent;
   
   [SerializeField] 
   private GameObject m_waitingContent;
   
   [Space]
   [SerializeField] 
   private TMP_InputField m_passwordInput;

   [SerializeField] 
   private TextMeshProUGUI m_passwordLabel;
   
   [Space]
   [SerializeField] 
   private TextMeshProUGUI m_timerLabel;

   [SerializeField] 
   private Button m_validatePasswordButton;
   
   [SerializeField] 
   private Button m_returnButton;
   
   
   public const float TIMEOUT = 300f; // 5 minutes
   
   private const int MIN_PASSWORD_SIZE = 6;
   
   private bool m_passwordAccepted;

   private float m_timeSearching;
   private PrivateLobbyResult m_result;

   /// <summary>
   /// While waiting, Return is usable only once RoomManager reports being in a room; the timer
   /// shows elapsed time as mm:ss, so 125 s reads 02:05 and the timeout fires at 05:00.
   /// </summary>
   protected override void TickInternal(float deltaTime)
   {
      if (m_waitingContent.activeInHierarchy)
      {
         m_returnButton.interactable = RoomManager.Instance.InRoom;
         
         m_timeSearching += Time.deltaTime;
         
         m_timerLabel.text = TimeSpan.FromSeconds(m_timeSearching).ToString(@"mm\:ss");
         
         if (m_timeSearching >= TIMEOUT)
         {
            ForceTimeout();
            // ForceTimeout runs asynchronously and the waiting panel may still be active on the
            // next tick, so the timer is zeroed to stop the timeout from firing again every frame.
            m_timeSearching = 0f;
         }
      }
      else
      {
         m_returnButton.interactable = true;
      }
   }

   protected override void InitInternal()
   {
      m_returnButton.onClick.RemoveAllListeners();
      m_returnButton.onClick.AddListener(OnReturnButtonClicked);
      
      m_validatePasswordButton.onClick.RemoveAllListeners();
      m_validatePasswordButton.onClick.AddListener(OnValidatePasswordButtonClicked);
      
      // The minimum length is written into the password label once, when the popup is set up.
      m_passwordLabel.text = string.Format(Language.Get("UI_MATCH_PASSWORD", "UI"), MIN_PASSWORD_SIZE);
   }

   protected override void PreShow()
   {
      m_passwordAccepted = false;
      m_passwordContent.SetActive(true);
      m_waitingContent.SetActive(false);
   }
   
   public async Task PromptForPassword()
   {
      await Show();
      
      // Polls every 0.5 s after the show animation until a password has been accepted, or ends
      // without joining once the popup has been closed instead.
      await new WaitForSeconds(ANIMATION_SECONDS + 0.2f);

      while (!m_passwordAccepted && IsVisible)
      {
         await new WaitForSeconds(0.5f);
      }

      if (!m_passwordAccepted)
         return;
      
      // allowSpectator is only ever set to false on validation, so this always joins in player
      // mode.
      RoomManager.Instance.JoinPrivateRoom(m_result.password, m_result.allowSpectator ? RoomMessages.ROOM_MODE_SPECTATOR : RoomMessages.ROOM_MODE_PLAYER, this);
   }

   private async void OnReturnButtonClicked()
   {
      // Leaves the room only if already in one, then closes the popup.
      if (RoomManager.Instance.InRoom)
      {
         RoomManager.Instance.LeaveRoom();
      }

      await Hide();
   }
   
   protected override void OnBackButtonClickedInternal()
   {
      // Back is ignored while Return is disabled, which is while waiting and not yet in a room.
      if(!m_returnButton.interactable)
      {
         return;
      }
      
      OnReturnButtonClicked();
   }

   private void OnValidatePasswordButtonClicked()
   {
      string password = m_passwordInput.text;
      
      // A password shorter than six characters, for example five, shows an error message and
      // leaves the password stage open.
      if (password.Length < MIN_PASSWORD_SIZE)
      {
         MenuBase<MessagePopup>.Instance.ShowAndWait("ER_MIN_PASSWORD_SIZE", "ERRORS", MIN_PASSWORD_SIZE);
         return;
      }

      m_result = new PrivateLobbyResult()
      {
         password = password,
         allowSpectator = false
      };
      
      m_passwordAccepted = true;
      // The search timer restarts from zero for each accepted password.
      m_timeSearching = 0f;
      
      m_passwordContent.SetActive(false);
      m_waitingContent.SetActive(true);
   }

   private async void ForceTimeout()
   {
      RoomManager.Instance.LeaveRoom();
      await Hide();

      await MenuBase<MessagePopup>.Instance.ShowAndWait("UI_PLAY_TIMEOUT", "UI");
   }

   public async void OnCreateRoomFailed(short returnCode, string message)
   {
      // Each room failure hides the popup first, then shows an error that includes the localized
      // message for the return code.
      await Hide();
      await MenuBase<MessagePopup>.Instance.ShowAndWait("ER_CREATE_FAILED", "ERRORS", RoomReturnCodes.GetLocalizedMessage(returnCode));
   }

   public async void OnJoinRoomFailed(short returnCode, string message)
   {
      await Hide(); 
      await MenuBase<MessagePopup>.Instance.ShowAndWait("ER_JOIN_PRIVATE_FAILED", "ERRORS", RoomReturnCodes.GetLocalizedMessage(returnCode));
   }

   public async void OnJoinRandomFailed(short returnCode, string message)
   {
      await Hide();
      await MenuBase<MessagePopup>.Instance.ShowAndWait("ER_JOIN_PUBLIC_FAILED", "ERRORS", RoomReturnCodes.GetLocalizedMessage(returnCode));
   }

   public void OnCreatedRoom()
   {
   }

   public void OnJoinedRoom()
   {
   }

   public void OnLeftRoom()
   {
   }
}

/// <summary>
/// Carries the password and spectator flag from validation to PromptForPassword.
/// </summary>
public class PrivateLobbyResult
{
   public string password;
   public bool allowSpectator;
}
