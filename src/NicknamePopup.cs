/*
 * Lets the player enter a nickname, stores it on User.Instance and saves through SaveService
 * before closing; an empty entry shows a localized error and keeps the popup open. ShowAndWait
 * gives callers a task that finishes only once the popup has been hidden, which MainMenu awaits
 * before refreshing its labels.
 */
using System.Threading.Tasks;
using GunGodz.SaveLoad;
using GunGodz.Users;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NicknamePopup : PopupBase<NicknamePopup>
{
   [Space]
   [SerializeField] 
   private TMP_InputField m_nicknameInput;

   [SerializeField] 
   private Button m_continueButton;

   [SerializeField] 
   private TextMeshProUGUI m_errorMessage;
   
   protected override void InitInternal()
   {
      m_continueButton.onClick.RemoveAllListeners();
      m_continueButton.onClick.AddListener(OnContinueButtonClicked);
   }
   
   protected override void ShowInstantlyInternal()
   {
      base.ShowInstantlyInternal();
      
      m_errorMessage.gameObject.SetActive(false);
   }
   
   public async Task ShowAndWait()
   {
      await Show();

      // Waits for the show animation plus 0.1 s before polling, then checks every 0.2 s until the
      // popup is no longer visible.
      await new WaitForSeconds(ANIMATION_SECONDS + 0.1f);
         
      while (IsVisible)
      {
         await new WaitForSeconds(0.2f);
      }
   }
   
   protected override void PreShow()
   {
      base.PreShow();
      
      m_errorMessage.gameObject.SetActive(false);

      // A stored nickname fills the field; if there is none, the field keeps whatever text it
      // already had.
      if (!string.IsNullOrEmpty(User.Instance.Nickname))
      {
         m_nicknameInput.text = User.Instance.Nickname;
      }
   }
   
   private async void OnContinueButtonClicked()
   {
      // Only null or empty text is rejected, so a name made of spaces is accepted.
      if (string.IsNullOrEmpty(m_nicknameInput.text))
      {
         m_errorMessage.gameObject.SetActive(true);
         m_errorMessage.text = Language.Get("ER_NICKNAME_EMPTY", "ERRORS");

         return;
      }
      else
      {
         m_errorMessage.gameObject.SetActive(false);
         
         User.Instance.Nickname = m_nicknameInput.text;
         SaveService.Instance.Save();
      }
      
      await Hide();
   }
}
