/*
 * Shows a localized message with one continue button and lets callers await until it is dismissed.
 * ShowAndWait sets the label, awaits Show, then polls IsVisible every 0.2 seconds; the continue
 * button and the back key both lead to Hide, which ends the wait.
 */
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MessagePopup : PopupBase<MessagePopup>
{
    [Space]
    [SerializeField] private TextMeshProUGUI m_label = default;

    [SerializeField] private Button m_continueButton = default;

    protected override void InitInternal()
    {
        // Clearing listeners first stops repeated initialization from stacking duplicate click
        // handlers.
        m_continueButton.onClick.RemoveAllListeners();
        m_continueButton.onClick.AddListener(OnContinueButtonClicked);
    }

    public async Task ShowAndWait(string messageKey, string sheet)
    {
        m_label.text = Language.Get(messageKey, sheet);

        await Show();

        // One WaitForSeconds is reused for every poll, so the task completes up to 0.2 seconds
        // after the popup stops being visible.
        var wait = new WaitForSeconds(0.2f);

        while (IsVisible)
        {
            await wait;
        }
    }

    public async Task ShowAndWait(string messageKey, string sheet, params object[] args)
    {
        // args fill the localized text's format placeholders; a placeholder index beyond args
        // throws FormatException before Show is reached.
        m_label.text = string.Format(Language.Get(messageKey, sheet), args);

        await Show();

        var wait = new WaitForSeconds(0.2f);

        while (IsVisible)
        {
            await wait;
        }
    }

    private void OnContinueButtonClicked()
    {
        if (IsInteractable == false)
            return;

        Hide();
    }

    protected override void OnBackButtonClickedInternal()
    {
        OnContinueButtonClicked();
    }
}
