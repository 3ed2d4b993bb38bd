/*
 * Yes/no dialog. Show(messageKey, sheet) sets the localized question, shows the popup and polls
 * every 0.2 seconds until the popup is no longer visible. It then returns whether yes was pressed.
 * The back button counts as no.
 */
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BinaryChoicePopup : PopupBase<BinaryChoicePopup>
{
    [Space]
    [SerializeField]
    private TextMeshProUGUI m_label;
    [SerializeField]
    private Button m_yesButton;
    [SerializeField]
    private Button m_noButton;

    private bool m_accepted;

    protected override void InitInternal()
    {
        m_yesButton.onClick.RemoveAllListeners();
        m_yesButton.onClick.AddListener(OnYesButtonClicked);

        m_noButton.onClick.RemoveAllListeners();
        m_noButton.onClick.AddListener(OnNoButtonClicked);
    }

    public async Task<bool> Show(string messageKey, string sheet)
    {
        // Reset first, so any close other than yes returns false.
        m_accepted = false;
        m_label.text = Language.Get(messageKey, sheet);
        await Show();
        WaitForSeconds wait = new WaitForSeconds(0.2f);
        while (IsVisible)
        {
            await wait;
        }
        // Read after IsVisible turns false, by which point the button handler has already stored
        // the answer.
        return m_accepted;
    }

    private void OnYesButtonClicked()
    {
        // Drops clicks during transitions or while another menu is on top, so a double tap cannot
        // call Hide twice.
        if (!IsInteractable) return;

        m_accepted = true;
        Hide();
    }

    private void OnNoButtonClicked()
    {
        if (!IsInteractable) return;

        m_accepted = false;
        Hide();
    }

    protected override void OnBackButtonClickedInternal()
    {
        OnNoButtonClicked();
    }
}
