/*
 * Routes ammo counts to a primary or secondary AmmoLabel and swaps the ammo icon between a default
 * and a reloading sprite while a radial reload image fills. The secondary label is shown or hidden
 * for akimbo. The reload display expects ShowReloadCircle, then repeated RefreshReload calls, then
 * HideReloadCircle.
 */
using UnityEngine;
using UnityEngine.UI;

public class AmmoCanvasController : MonoBehaviour
{
    [SerializeField] private AmmoLabel m_primaryAmmoLabel = default;
    [SerializeField] private AmmoLabel m_secondaryAmmoLabel = default;
    
    [Space]
    [SerializeField] private Image m_ammoIcon = default;
    [SerializeField] private Image m_reloadCircle = default;

    [Space]
    [SerializeField] private Sprite m_ammoDefaultSprite = default;
    [SerializeField] private Sprite m_ammoReloadingSprite = default;

    public void RefreshAmmoOutput(int ammo, bool isPrimary)
    {
        if (isPrimary)
        {
            m_primaryAmmoLabel.RefreshAmmoOutput(ammo);
        }
        else
        {
            m_secondaryAmmoLabel.RefreshAmmoOutput(ammo);
        }
    }
    
    public void EnableAkimbo()
    {
        m_secondaryAmmoLabel.Show();
    }
    
    public void DisableAkimbo()
    {
        m_secondaryAmmoLabel.Hide();
    }
    
    public void ShowReloadCircle() {
        m_ammoIcon.sprite = m_ammoReloadingSprite;
        // Starting at zero keeps a previous reload's fill from showing before the first progress
        // update.
        m_reloadCircle.fillAmount = 0f;
    }
    
    public void HideReloadCircle() {
        m_ammoIcon.sprite = m_ammoDefaultSprite;
        m_reloadCircle.fillAmount = 0f;
    }
    
    public void RefreshReload(float progress)
    {
        // progress is used directly as the fill fraction, so 0.5 draws half the circle.
        m_reloadCircle.fillAmount = progress;
    }
}
