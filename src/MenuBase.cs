/*
 * Generic base for menus. Each subclass gets its own singleton Instance, and showing or hiding is
 * tied to UISystem's menu stack. Show pushes the menu and activates its CanvasGroup. It then plays
 * the subclass tween in a sequence, waits for its duration and only then enables input. Hide pops
 * the menu, plays the hide tween and deactivates the group. Overridable Pre and Post hooks run
 * around every transition, and the Instantly variants skip the tweens. Init must run before any
 * other call, on Awake when m_initOnAwake is set and otherwise from outside, because it sets
 * Instance and puts the menu into its hidden state.
 */
using DG.Tweening;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// T is the subclass itself, so Instance is typed as that subclass and each subclass has a separate
/// static.
/// </summary>
public class MenuBase<T> : MonoBehaviour, IMenuStackable where T : MenuBase<T>
{
    [SerializeField]
    protected bool m_initOnAwake;
    [SerializeField]
    protected bool m_closeWithBackButton;

    [Space]
    [SerializeField]
    protected CanvasGroup m_parent;

    /// <summary>
    /// One sequence serves both show and hide; each new transition kills the previous one so a
    /// stale tween cannot keep moving the panel.
    /// </summary>
    private Sequence m_showSequence;

    public static T Instance { get; private set; }

    public bool IsVisible { get; private set; }

    /// <summary>
    /// True only when UISystem reports this exact object as its top menu.
    /// </summary>
    public bool IsOnTop { get { return UISystem.Instance.MenuOnTop == this; } }

    public bool IsTransitioning { get; private set; }

    /// <summary>
    /// Subclasses check this to ignore clicks while animating or while another menu covers this
    /// one.
    /// </summary>
    public bool IsInteractable { get { return IsOnTop && !IsTransitioning; } }

    private void Awake()
    {
        if(!m_initOnAwake)
        {
            return;
        }

        //Singleton
        if(Instance == null)
        {
            Init();
        }
        else if(Instance != this.GetComponent<T>())
        {
            Destroy(this.gameObject);
        }
    }

    private void OnDisable()
    {
        // Removes the menu from the stack when it is disabled, so it cannot stay on top; skipped
        // when no UISystem instance exists.
        if (UISystem.HasInstance)
        {
            UISystem.Instance.RemoveMenuFromStack(this);
        }
        if (m_showSequence != null)
        {
            m_showSequence.Kill();
        }
    }

    public void Init()
    {
        Instance = this.GetComponent<T>();
        InitInternal();

        // forceHide is needed because the menu is not on the stack yet: removal would fail and the
        // hide would otherwise return early, leaving the menu visible.
        HideInstantly(true);
    }

    public void Tick(float deltaTime)
    {
        TickInternal(deltaTime);
    }

    protected virtual void TickInternal(float deltaTime) { }

    protected virtual void InitInternal() { }

    #region SHOW/HIDE

    public async Task Show()
    {
        // When the stack refuses the menu, the call returns at once with no animation, and
        // awaiting callers continue immediately.
        if(!UISystem.Instance.AddMenuToStack(this))
        {
            return;
        }

        if(m_showSequence != null)
        {
            m_showSequence.Kill();
        }

        IsTransitioning = true;
        m_parent.gameObject.SetActive(true);
        // During the transition the group blocks raycasts but ignores input, so clicks neither
        // reach this menu nor fall through to menus beneath it.
        m_parent.interactable = false;
        m_parent.blocksRaycasts = true;
        IsVisible = true;

        PreShow();

        m_showSequence = DOTween.Sequence();
        // The sequence runs independent of Time.timeScale.
        m_showSequence.SetUpdate(true);
        m_showSequence.Append(ShowInternal());
        m_showSequence.Play();

        // Duration(true) includes loops; with the base's empty sequence it is 0, so the wait is
        // immediate. The wait is in real time, like the sequence.
        await new WaitForSecondsRealtime(m_showSequence.Duration(true));

        m_parent.interactable = true;
        m_parent.blocksRaycasts = true;
        IsTransitioning = false;

        PostShow();
    }

    public async Task Hide()
    {
        // A menu that is not on the stack is not hidden, and the call returns at once.
        if(!UISystem.Instance.RemoveMenuFromStack(this))
        {
            return;
        }

        if (m_showSequence != null)
        {
            m_showSequence.Kill();
        }

        IsTransitioning = true;
        m_parent.interactable = false;
        m_parent.blocksRaycasts = true;

        PreHide();

        m_showSequence = DOTween.Sequence();
        m_showSequence.SetUpdate(true);
        m_showSequence.Append(HideInternal());
        m_showSequence.Play();

        await new WaitForSecondsRealtime(m_showSequence.Duration(true));

        m_parent.gameObject.SetActive(false);
        m_parent.interactable = false;
        m_parent.blocksRaycasts = false;
        IsTransitioning = false;

        PostHide();
        // IsVisible is cleared only after PostHide, so code that polls IsVisible sees state set by
        // PostHide.
        IsVisible = false;
    }

    public void ShowInstantly()
    {
        if(!UISystem.Instance.AddMenuToStack(this))
        {
            return;
        }
        if (m_showSequence != null)
        {
            m_showSequence.Kill();
        }
        
        IsTransitioning = false;
        IsVisible = true;

        PreShow();
        m_parent.gameObject.SetActive(true);
        m_parent.interactable = true;
        m_parent.blocksRaycasts = true;

        ShowInstantlyInternal();

        PostShow();
    }
    
    public void HideInstantly(bool forceHide = false)
    {
        // A failed removal still hides the menu when forceHide is true, as Init needs.
        if (!UISystem.Instance.RemoveMenuFromStack(this) && !forceHide)
        {
            return;
        }
        if (m_showSequence != null)
        {
            m_showSequence.Kill();
        }
        
        IsTransitioning = false;

        PreHide();

        m_parent.gameObject.SetActive(false);
        m_parent.interactable = false;
        m_parent.blocksRaycasts = false;

        HideInstantlyInternal();

        PostHide();
        IsVisible = false;
    }

    protected virtual void ShowInstantlyInternal() { }

    protected virtual void HideInstantlyInternal() { }

    protected virtual void PreShow() { }

    protected virtual void PostShow() { }

    protected virtual void PreHide() { }

    protected virtual void PostHide() { }

    /// <summary>
    /// Default empty sequence with zero duration, so a subclass without an animation shows or hides
    /// without delay.
    /// </summary>
    protected virtual Tween ShowInternal()
    {
        return DOTween.Sequence();
    }

    protected virtual Tween HideInternal()
    {
        return DOTween.Sequence();
    }

    #endregion

    #region ON BACK BUTTON

    public void OnBackButtonClicked()
    {
        // The back button does nothing unless this menu has opted in through
        // m_closeWithBackButton.
        if (!m_closeWithBackButton)
        {
            return;
        }
       
        OnBackButtonClickedInternal();
    }
    
    protected virtual void OnBackButtonClickedInternal()
    {
        // Default back action hides the menu, without awaiting the hide.
        Hide();
    }

    #endregion
}
