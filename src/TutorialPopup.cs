/*
 * Popup with rules and controls pages, switched by two tab buttons, and a back button that closes
 * it. ShowAndWait lets a caller await until the popup is fully hidden. It polls a flag that
 * PreShow clears and PostHide sets. All three buttons are disabled from the start of each
 * transition until a show completes, which blocks clicks mid-animation.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

public class TutorialPopup : PopupBase<TutorialPopup>
{
    [Space]
    [SerializeField]
    private Button m_backButton;
    [SerializeField]
    private Button m_rulesButton;
    [SerializeField]
    private Button m_controlsButton;

    [Space]
    [SerializeField]
    private GameObject m_rulesContent;
    [SerializeField]
    private GameObject m_controlsContent;

    /// <summary>
    /// Set once the hide finishes and cleared on every show; ShowAndWait polls it.
    /// </summary>
    private bool m_hidden = false;

    protected override void InitInternal()
    {
        base.InitInternal();

        m_backButton.onClick.RemoveAllListeners();
        m_backButton.onClick.AddListener(OnBackButtonClicked);

        m_rulesButton.onClick.RemoveAllListeners();
        m_rulesButton.onClick.AddListener(OnRulesButtonClicked);

        m_controlsButton.onClick.RemoveAllListeners();
        m_controlsButton.onClick.AddListener(OnControlsButtonClicked);
    }

    protected override void PreShow()
    {
        SetInteractable(false);

        // Every opening starts on the rules page, whichever page was last viewed.
        OnRulesButtonClicked();
        m_hidden = false;
    }

    protected override void PostShow()
    {
        SetInteractable(true);
    }

    protected override void PreHide()
    {
        SetInteractable(false);
    }

    protected override void PostHide()
    {
        m_hidden = true;
    }

    /// <summary>
    /// Polls every 0.2 seconds after the show finishes, so the caller resumes up to 0.2 seconds
    /// after the popup has hidden.
    /// </summary>
    public async Task ShowAndWait()
    {
        await Show();
        WaitForSeconds wait = new WaitForSeconds(0.2f);
        while (!m_hidden)
        {
            await wait;
        }
    }

    private void OnBackButtonClicked()
    {
        // Not awaited; PostHide sets m_hidden when the animation ends, which releases ShowAndWait.
        Hide();
    }

    private void OnRulesButtonClicked()
    {
        m_rulesContent.SetActive(true);
        m_controlsContent.SetActive(false);
    }

    private void OnControlsButtonClicked()
    {
        m_rulesContent.SetActive(false);
        m_controlsContent.SetActive(true);
    }

    private void SetInteractable(bool interactable)
    {
        m_backButton.interactable = interactable;
        m_rulesButton.interactable = interactable;
        m_controlsButton.interactable = interactable;
    }
}
