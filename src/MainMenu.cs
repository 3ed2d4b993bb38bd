/*
 * Runs the main menu screen. InitInternal connects each button to its handler. PreShow calls
 * RefreshData, so every showing fills in level, experience, nickname, character preview and
 * version from User.Instance and starts a room connection attempt. Each button handler first
 * checks ArePopupsVisible and does nothing while one of those popups is open. Handlers that open
 * another screen await Hide before showing it, while handlers that open a popup leave the menu in
 * place. TickInternal updates the players-online label every tick, and show and hide slide three
 * panels sideways with DOTween, with instant versions that snap them to the same end positions.
 */
using System;
using GunGodz.SaveLoad;
using GunGodz.Users;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

#pragma warning disable CS4014

public class MainMenu : MenuBase<MainMenu>
{
   /// <summary>
   /// These panels are moved by the show and hide tweens; the right content goes to the same x as
   /// the right background but starts 0.15 s later.
   /// </summary>
   [Space]
   [SerializeField] 
   private RectTransform m_rightContent;
   
   [SerializeField] 
   private RectTransform m_leftContent;
   
   [SerializeField] 
   private RectTransform m_rightBackgroundContent;


   [Space]
   [SerializeField] 
   private TextMeshProUGUI m_gameVersionLabel;

   [SerializeField] 
   private TextMeshProUGUI m_playersLabel;

   [Space]
   [SerializeField] 
   private CharacterSelectionWidget m_characterWidget;

   [SerializeField]
   private CharacterSelectionRenderer m_renderer;

   [Space]
   [SerializeField] 
   private TextMeshProUGUI m_nicknameLabel; 
   
   [Space]
   [SerializeField] 
   private Button m_publicPlayButton;
   
   [SerializeField] 
   private Button m_privatePlayButton;

   [Space]
   [SerializeField] 
   private Button m_characterButton;

   [SerializeField] 
   private Button m_inventoryButton;

   [SerializeField] 
   private Button m_changeNicknameButton;
   
   [SerializeField] 
   private Button m_howToPlayButton; 
   
   [SerializeField] 
   private Button m_quitButton;

   [Space] 
   [SerializeField] 
   private Button m_settingsButton;

   /// <summary>
   /// Shown only when User.Instance.IsLoggedIn, as set in RefreshData.
   /// </summary>
   [Space] 
   [SerializeField] 
   private GameObject m_levelTab;
   
   [SerializeField] 
   private TextMeshProUGUI m_levelLabel;
   
   [SerializeField] 
   private TextMeshProUGUI m_expLabel;
   
   [SerializeField] 
   private Image m_levelProgressFill;
   
   
   private float RightInPosX => 0f;
   /// <summary>
   /// The off-screen positions are one and a half screen widths out, read from Screen.width on each
   /// use, so a 1920-pixel-wide screen gives 2880 to the right and -2880 to the left.
   /// </summary>
   private float RightOutPosX => Screen.width * 1.5f;
   
   private float LeftInPosX => 0f;
   private float LeftOutPosX => -Screen.width * 1.5f;
   
   protected override void InitInternal()
   {
      // Listeners are cleared before adding, so running InitInternal again leaves each button with
      // exactly one handler instead of stacking duplicates.
      m_publicPlayButton.onClick.RemoveAllListeners();
      m_publicPlayButton.onClick.AddListener(OnPublicPlayButtonClicked);
      
      m_privatePlayButton.onClick.RemoveAllListeners();
      m_privatePlayButton.onClick.AddListener(OnPrivatePlayButtonClicked);
      
      m_characterButton.onClick.RemoveAllListeners();
      m_characterButton.onClick.AddListener(OnCharacterButtonClicked);
      
      m_inventoryButton.onClick.RemoveAllListeners();
      m_inventoryButton.onClick.AddListener(OnInventoryButtonClicked);
      
      m_changeNicknameButton.onClick.RemoveAllListeners();
      m_changeNicknameButton.onClick.AddListener(OnChangeNicknameButtonClicked);
      
      m_howToPlayButton.onClick.RemoveAllListeners();
      m_howToPlayButton.onClick.AddListener(OnHowToPlayButtonClicked);
      
      m_quitButton.onClick.RemoveAllListeners();
      m_quitButton.onClick.AddListener(OnQuitButtonClicked);
      
      m_settingsButton.onClick.RemoveAllListeners();
      m_settingsButton.onClick.AddListener(OnSettingsButtonClicked);
   }

   public void RefreshData()
   {
      if (User.Instance.IsLoggedIn)
      {
         // Progress is refreshed before the labels read Level, Exp and NextLevelExp; the
         // experience label reads like 350/500, and NextLevelProgress is used directly as the fill
         // amount.
         User.Instance.RefreshProgress();
         
         m_levelLabel.text = "" + User.Instance.Level;
         m_levelProgressFill.fillAmount = User.Instance.NextLevelProgress;
         m_expLabel.text = string.Format("{0}/{1}", User.Instance.Exp, User.Instance.NextLevelExp);

         m_levelTab.SetActive(true);
      }
      else
      {
         // When not logged in, only the level tab is hidden; the character, nickname and version
         // below are still refreshed.
         m_levelTab.SetActive(false);
      }
      
      // The renderer is set up before the widget because the widget receives that renderer along
      // with the current CharacterID.
      m_renderer.Init(User.Instance.CharacterID);
      m_characterWidget.Init(m_renderer, User.Instance.CharacterID);
      
      m_renderer.SetAsMenu();

      m_nicknameLabel.text = User.Instance.Nickname;

      m_gameVersionLabel.text = "v" + GameSettings.Instance.GameVersion;
      
      // Every refresh, including the one after a nickname change, asks RoomManager to try
      // connecting.
      RoomManager.Instance.TryConnect();
   }

   private async void OnPublicPlayButtonClicked()
   {
      // Clicks made while a listed popup is open are dropped, so a second flow cannot start behind
      // it.
      if (ArePopupsVisible())
      {
         return;
      }

      await MenuBase<LobbyPopup>.Instance.Show();
   }

   private async void OnPrivatePlayButtonClicked()
   {
      if (ArePopupsVisible())
      {
         return;
      }
      
      await MenuBase<PrivateLobbyPopup>.Instance.PromptForPassword();
   }

   private async void OnCharacterButtonClicked()
   {
      if (ArePopupsVisible())
      {
         return;
      }

      // Hide is awaited so the slide-out finishes before the character screen appears.
      await Hide();

      await CharacterSelectionManager.Instance.ShowMenu();
   }

   private async void OnHowToPlayButtonClicked()
   {
      if (ArePopupsVisible())
      {
         return;
      }

      await MenuBase<TutorialPopup>.Instance.ShowAndWait();
   }

   private async void OnInventoryButtonClicked()
   {
      if (ArePopupsVisible())
      {
         return;
      }
      
      await Hide();
      await MenuBase<CardsMenu>.Instance.Show();
   }

   private async void OnChangeNicknameButtonClicked()
   {
      if (ArePopupsVisible())
      {
         return;
      }

      // ShowAndWait returns only after the nickname popup has closed, so RefreshData then shows
      // the newly saved name.
      await MenuBase<NicknamePopup>.Instance.ShowAndWait();
      
      RefreshData();
   }
   
   private async void OnQuitButtonClicked()
   {
      if (ArePopupsVisible())
      {
         return;
      }

      await Hide();
      await MenuBase<SplashMenu>.Instance.ShowWithBackground();
   }

   private async void OnSettingsButtonClicked()
   {
      if (ArePopupsVisible())
      {
         return;
      }
      
      await MenuBase<SettingsPopup>.Instance.Show();
   }

   protected override void OnBackButtonClickedInternal()
   {
      // Back behaves like the quit button: it hides the menu and returns to the splash screen.
      OnQuitButtonClicked();
   }

   protected override void TickInternal(float deltaTime)
   {
      int playersOnline = Photon.Pun.PhotonNetwork.CountOfPlayers;
      // Counts of 10 or more are shown exactly and smaller counts as "<10", so 7 gives "<10" and
      // 42 gives "42"; the text then fills the localized UI_PLAYERS_ONLINE format string.
      string playersOnlineText = playersOnline >= 10 ? "" + playersOnline : "<10";

      m_playersLabel.text = string.Format(Language.Get("UI_PLAYERS_ONLINE", "UI"), playersOnlineText);
   }

   public async void CheckVersion()
   {
      // Only logs the version string returned by PlayLab; nothing here stores it.
      string version = await PlayLab.Instance.TryGetVersion();
      Debug.Log("Version " + version);
   }
   
   public async void Login()
   {
      bool logged = await PlayLab.Instance.TryLogin("player@example.com", "<PASSWORD>");
      Debug.Log($"TryLogin {logged}");
   }
   
   public async void BanPlayer()
   {
      bool banned = await PlayLab.Instance.TryBan(1);
      Debug.Log($"BanPlayer {banned}");
   }

   public async void OpenPack()
   {
      await PlayLab.Instance.TryOpenPack(0);
   }

   public async void ResetUser()
   {
      // The user data fetch is awaited after the reset, so it runs only once the reset has
      // finished.
      await PlayLab.Instance.TryResetUser();
      await PlayLab.Instance.TryGetUserData();
   }

   public async void SaveDeck()
   {
      // Deck slot 0 is saved and awaited before slot 1.
      await PlayLab.Instance.TrySaveDeck(0, new int[] { 3, 3, 2, 1, 1, 4, 5, 5, 6, 7, 7, 8, 8, 9, 10 });
      await PlayLab.Instance.TrySaveDeck(1, new int[] { 8, 8, 8, 8, 1, 4, 5, 5, 6, 7, 7, 8, 8, 9, 10 });
   }

   public async void Progress()
   {
      // Sends a fixed match report marked as a victory.
      MatchPerformanceData data = new MatchPerformanceData()
      {
         opponent_UUID = "opponent_UUID",
         victory = true,
         cardsUsed = 10,
         headshots = 10,
         hits = 20,
         misses = 20,
         rounds = 10,
         roundsWithUsedCards = 10
      };
      
      await PlayLab.Instance.TryProgress(data);
   }

   public bool ArePopupsVisible()
   {
      // Only these six popups block the menu buttons; if any one is visible, every click handler
      // returns early.
      return MenuBase<LobbyPopup>.Instance.IsVisible ||
             MenuBase<PrivateLobbyPopup>.Instance.IsVisible ||
             MenuBase<ConnectingPopup>.Instance.IsVisible ||
             MenuBase<BinaryChoicePopup>.Instance.IsVisible ||
             MenuBase<MessagePopup>.Instance.IsVisible ||
             MenuBase<NicknamePopup>.Instance.IsVisible;
   }
   
   protected override void PreShow()
   {
      RefreshData();
   }
   
   protected override Tween ShowInternal()
   {
      Sequence sequence = DOTween.Sequence();
      
      // The right background and left panel slide in together over 0.3 s with an OutBack overshoot
      // of 1.15; the right content is inserted at 0.15 s, so the whole sequence lasts 0.45 s.
      sequence.Append(m_rightBackgroundContent.DOAnchorPosX(RightInPosX, 0.3f).SetEase(Ease.OutBack, 1.15f));
      sequence.Join(m_leftContent.DOAnchorPosX(LeftInPosX, 0.3f).SetEase(Ease.OutBack, 1.15f));
      sequence.Insert(0.15f, m_rightContent.DOAnchorPosX(RightInPosX, 0.3f).SetEase(Ease.OutBack, 1.15f));

      return sequence;
   }
   
   protected override Tween HideInternal()
   {
      Sequence sequence = DOTween.Sequence();
      
      // Mirrors ShowInternal with InBack easing, moving the panels to their off-screen positions
      // with the same 0.15 s offset.
      sequence.Append(m_rightBackgroundContent.DOAnchorPosX(RightOutPosX, 0.3f).SetEase(Ease.InBack, 1.15f));
      sequence.Join(m_leftContent.DOAnchorPosX(LeftOutPosX, 0.3f).SetEase(Ease.InBack, 1.15f));
      sequence.Insert(0.15f, m_rightContent.DOAnchorPosX(RightOutPosX, 0.3f).SetEase(Ease.InBack, 1.15f));

      return sequence;
   }

   protected override void ShowInstantlyInternal()
   {
      // Snaps the panels to the end positions of the show tween and keeps their current y.
      base.ShowInstantlyInternal();

      m_rightContent.anchoredPosition = new Vector2(RightInPosX, m_rightContent.anchoredPosition.y);
      m_leftContent.anchoredPosition = new Vector2(LeftInPosX, m_leftContent.anchoredPosition.y);
      m_rightBackgroundContent.anchoredPosition = new Vector2(RightInPosX, m_rightBackgroundContent.anchoredPosition.y);
   }
   
   protected override void HideInstantlyInternal()
   {
      base.HideInstantlyInternal();
      
      // Snaps the panels off screen to the end positions of the hide tween.
      m_rightContent.anchoredPosition = new Vector2(RightOutPosX, m_rightContent.anchoredPosition.y);
      m_leftContent.anchoredPosition = new Vector2(LeftOutPosX, m_leftContent.anchoredPosition.y);
      m_rightBackgroundContent.anchoredPosition = new Vector2(RightOutPosX, m_rightBackgroundContent.anchoredPosition.y);
   }
}
