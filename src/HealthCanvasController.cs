/*
 * Drives the health bar, the health number and the damage and regen screen vignettes.
 * UpdateHealthBar computes a target fill, and StartFillSequence animates two bars. The front fill
 * drops quickly, while the background fill waits and then slowly catches up, leaving a trailing
 * chunk that marks the recent loss. While the invisible flag is set, the bar is driven to empty
 * and the number is replaced. Init resets the alphas and fills.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HealthCanvasController : MonoBehaviour
{
    [SerializeField] private Image m_healthBarBackgroundFill = default;
    [SerializeField] private Image m_healthBarFill = default;

    [Space]
    [SerializeField] private TextMeshProUGUI m_healthLabel = default;
    
    [Space]
    [SerializeField] private CanvasGroup m_damageVignette = default;
    [SerializeField] private CanvasGroup m_regenVignette = default;
    
    [Space]
    [SerializeField] private UIShaker m_healthShaker = default;
    
    private Sequence m_healthFillSequence = default;
    private float m_previousFillAmount = default;
    private float m_targetFillAmount = default;
    
    private Sequence m_damageSequence = default;
    private Sequence m_regenSequence = default;

    private bool m_invisibleBuff = default;

    public void Init() {
        m_damageVignette.alpha = 0f;
        m_regenVignette.alpha = 0f;
        m_healthBarBackgroundFill.fillAmount = 1;
        m_healthBarFill.fillAmount = 1;
    }

    public void UpdateHealthBar(float hp, float maxHp) {
        if (!m_invisibleBuff) {
            m_previousFillAmount = m_healthBarFill.fillAmount;
            // Fill is the fraction of max: 25 of 100 gives 0.25. Ceil shows 24.2 hp as 25.
            m_targetFillAmount = hp / maxHp;
            m_healthLabel.text = Mathf.Ceil(hp).ToString();

            // Only a decrease shakes. Healing moves the bar without a shake.
            if (m_previousFillAmount > m_targetFillAmount) {
                m_healthShaker.AddShakeImpact(3f);
            }
        }
        else {
            // m_previousFillAmount is not updated in this branch, so the background animates from
            // the value stored on the last visible update.
            m_targetFillAmount = 0f;
            m_healthLabel.text = "???";
        }

        StartFillSequence();
    }

    public void InvisibleHealthBuff(bool invisible) {
        m_invisibleBuff = invisible;
    }
    
    protected void StartFillSequence() {
        m_healthFillSequence?.Kill();

        m_healthFillSequence = DOTween.Sequence();
        // The background and front tween together for 0.15 s. For example, going from 1.0 to 0.6,
        // the background holds at 1.0 while the front falls to 0.6. After a 0.5 s pause the
        // background shrinks to 0.6 over 1 s.
        m_healthFillSequence.Append(m_healthBarBackgroundFill.DOFillAmount(m_previousFillAmount, 0.15f));
        m_healthFillSequence.Join(m_healthBarFill.DOFillAmount(m_targetFillAmount, 0.15f));
        m_healthFillSequence.AppendInterval(0.5f);
        m_healthFillSequence.Append(m_healthBarBackgroundFill.DOFillAmount(m_targetFillAmount, 1f));
        m_healthFillSequence.Play();
    }

    public void ShowDamageFeedback() {
        m_damageSequence?.Kill();

        m_damageSequence = ShowVignetteFeedback(m_damageVignette);
        m_damageSequence.Play();
    }

    public void ShowRegenFeedback() {
        m_regenSequence?.Kill();

        m_regenSequence = ShowVignetteFeedback(m_regenVignette);
        m_regenSequence.Play();
    }
    
    /// <summary>
    /// Activates the vignette, fades it in over 0.05 s, holds for 0.15 s, fades it out over 0.7 s,
    /// then deactivates it, about 0.9 s in total. The sequence is returned unplayed so the caller
    /// can store it for later killing before calling Play.
    /// </summary>
    private Sequence ShowVignetteFeedback(CanvasGroup vignette) {
        var sequence = DOTween.Sequence();
        sequence.AppendCallback(() => {
            vignette.gameObject.SetActive(true);
        });
        sequence.Append(vignette.DOFade(1f, 0.05f));
        sequence.AppendInterval(0.15f);
        sequence.Append(vignette.DOFade(0f, 0.7f));
        sequence.OnComplete(() => {
            vignette.gameObject.SetActive(false);
        });
        return sequence;
    }
    
    private void OnDisable()
    {
        m_damageSequence?.Kill();
        m_regenSequence?.Kill();
    }
}
