/*
 * Popup that shows one card's image, description and equipped marker, and lets a caller await
 * until it closes. ShowAndWait fills the widgets, awaits the base Show, then checks every 0.2 s
 * until PostHide sets m_hidden. The show and hide hooks keep both buttons non-interactable while a
 * transition runs. The back button starts the hide that ends the wait.
 */
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CardInfoPopup : PopupBase<CardInfoPopup>
{

    [Space]
    [SerializeField] private Image m_cardImage = null;
    [SerializeField] private TextMeshProUGUI m_descriptionLabel = null;

    [Space]
    [SerializeField] private GameObject m_equippedCheck = null;
    [SerializeField] private TextMeshProUGUI m_equippedLabel = null;

    [Space]
    [SerializeField] private Button m_equipButton = null;
    [SerializeField] private Button m_backButton = null;

    /// <summary>
    /// PreShow clears this flag and PostHide sets it. ShowAndWait polls it to know when to return.
    /// </summary>
    private bool m_hidden = false;

    protected Card m_currentCard = null;

    protected override void InitInternal()
    {
        base.InitInternal();

        // Removing listeners first means a repeated InitInternal call does not add the handler
        // twice.
        m_backButton.onClick.RemoveAllListeners();
        m_backButton.onClick.AddListener(OnBackButtonClick);

        m_equipButton.onClick.RemoveAllListeners();
        m_equipButton.onClick.AddListener(OnEquipButtonClicked);
    }

    private void SetCardData(Card card)
    {
        m_currentCard = card;
        m_cardImage.sprite = card.cardImage;
        m_descriptionLabel.text = card.Description;

        SetAsEquipped(true);
    }

    protected void SetAsEquipped(bool equipped)
    {
        m_equippedCheck.SetActive(equipped);
        // The label text comes from Language.Get, using one of two keys from the "UI" section.
        m_equippedLabel.text = Language.Get(equipped ? "UI_CARD_EQUIPPED" : "UI_CARD_NOT_EQUIPPED", "UI");
    }

    protected override void PreShow()
    {
        SetInteractable(false);
        
        OnEquipButtonClicked();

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

    public async Task ShowAndWait(Card card)
    {
        SetCardData(card);

        await Show();

        WaitForSeconds timer = new WaitForSeconds(0.2f);
        // The flag is checked every 0.2 s, so the method can return up to about 0.2 s after the
        // popup has finished hiding.
        while (!m_hidden)
        {
            await timer;
        }
    }

    private void OnBackButtonClick()
    {
        Hide();
    }

    private void OnEquipButtonClicked()
    {
    }

    private void SetInteractable(bool interactable)
    {
        m_backButton.interactable = interactable;
        m_equipButton.interactable = interactable;
    }

}
