/*
 * Shows an ammo count as text. Each refresh flashes the label to a shoot color that fades back to
 * the default over 0.3 seconds, and a drop in the count also shakes it. One DOTween sequence is
 * held at a time, and it is killed when the object is disabled.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

public class AmmoLabel : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI m_ammoOutput = default;

    [Space]
    [SerializeField] private UIShaker m_ammoShaker = default;
    [SerializeField] private Color m_defaultColor = default;
    [SerializeField] private Color m_shootColor = default;
    
    private int lastAmmo = default;
    private Sequence m_sequence = default;

    public void RefreshAmmoOutput(int ammo)
    {
        // lastAmmo starts at 0, so the first refresh never shakes. Going from 30 to 29 shakes,
        // while going from 29 to 30 after a reload does not.
        if (lastAmmo > ammo)
        {
            m_ammoShaker.AddShakeImpact(3f);
        }
        
        LabelColorSequence();
        m_ammoOutput.text = ammo + "";
        lastAmmo = ammo;
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    private void OnDisable()
    {
        // Stops a running color tween when the label is hidden or the object is deactivated.
        m_sequence?.Kill();
    }

    private void LabelColorSequence() {
        // Killing the old sequence first makes rapid refreshes restart the flash instead of
        // stacking tweens on the same color.
        m_sequence?.Kill();

        m_sequence = DOTween.Sequence();
        m_sequence.AppendCallback(() => {
            m_ammoOutput.color = m_shootColor;
        });
        m_sequence.Append(m_ammoOutput.DOColor(m_defaultColor, 0.3f));
        m_sequence.Play();
    }
}
