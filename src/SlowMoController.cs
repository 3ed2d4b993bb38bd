/*
 * Lazily created singleton that controls Time.timeScale. ChangeTimeScale tweens the scale over
 * unscaled time and kills any running sequence first, while BulletTime drops the scale to 0.2 for
 * a while and then restores it. m_timeLock is 2 while a change runs, 1 during bullet time and 0
 * when free; BulletTime refuses to start unless it is 0, but ChangeTimeScale always overrides.
 */
using UnityEngine;
using DG.Tweening;
using System.Threading.Tasks;
using System;
using Photon.Pun;
using UnityEngine.SocialPlatforms;

public class SlowMoController
{
    #region Variables
    protected static SlowMoController m_instance = null;

    protected Sequence m_timeScaleSequence = null;

    protected int m_timeLock = 0;
    #endregion

    #region Properties
    public static SlowMoController Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new SlowMoController();
                m_instance.Init();
            }

            return m_instance;
        }
    }

    public bool InBulletTime { get; private set; }
    #endregion

    #region Class Methods
    public void Init()
    {
        m_timeLock = 0;
    }

    public void ResetTimeScale() => Time.timeScale = 1.0f;

    /// <summary>
    /// Awaitable wrapper: it polls every 0.1 real seconds until the callback overload sets
    /// finished; with duration 0 or less it sets the scale directly and leaves the lock and
    /// sequence alone.
    /// </summary>
    public async Task ChangeTimeScale(float timeScale, float duration)
    {
        bool finished = false;
        if (duration > 0.0f)
        {
            ChangeTimeScale(timeScale, duration, () => finished = true);
            while (!finished)
                await new WaitForSecondsRealtime(0.1f);
        }
        else
        {
            Time.timeScale = timeScale;
        }
    }

    public void ChangeTimeScale(float timeScale, float duration, Action onComplete)
    {
        // Kill(true) completes the previous sequence, so its callback fires and resets the lock to
        // 0 before the lock is set to 2 here.
        m_timeScaleSequence?.Kill(true);
        m_timeLock = 2;

        if (duration <= 0.0f)
        {
            Time.timeScale = timeScale;
            onComplete?.Invoke();
            m_timeLock = 0;
            return;
        }

        m_timeScaleSequence = DOTween.Sequence();
        // Independent update makes the tween advance in real time, so it keeps running even as
        // timeScale approaches zero.
        m_timeScaleSequence.SetUpdate(isIndependentUpdate: true);
        // InQuad starts the change slowly and speeds it up toward the end of duration.
        var tweener = DOTween.To(() => Time.timeScale, x => Time.timeScale = x, timeScale, duration).SetEase(Ease.InQuad);
        tweener.SetUpdate(isIndependentUpdate: true);
        m_timeScaleSequence.Append(tweener);
        m_timeScaleSequence.OnComplete(() =>
        {
            onComplete?.Invoke();
            m_timeLock = 0;
        });
    }

    public async void BulletTime(float duration)
    {
        if (duration <= 0.0f)
            return; // Invalid time

        if (m_timeLock > 0)
            return; // Smth is happening with the timeScale

        m_timeLock = 1; // Activate time lock to prevent concurrency on timeScale

        // The current scale is captured before the drop and restored afterwards, even if it was
        // not 1.
        float restoreTimeScale = Time.timeScale;
        Time.timeScale = 0.2f;

        InBulletTime = true;
        // WaitForSeconds counts scaled time, so at a scale of 0.2 a duration of 1 waits 0.2 scaled
        // seconds, about 1 real second.
        await new WaitForSeconds(duration * Time.timeScale);

        m_timeLock = 0; // Open time loc for new changes

        Time.timeScale = restoreTimeScale;
        InBulletTime = false;
    }
    #endregion
}
