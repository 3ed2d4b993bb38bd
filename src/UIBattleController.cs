/*
 * Single access point for the battle HUD. A static Instance exposes the crosshair, ammo, health,
 * score, cards and versus controllers. It also spawns floating hit widgets and shows the victory
 * message. Init must run before any hit widget is shown, because it prepares the card and health
 * controllers and creates the hit widget pool.
 */
using UnityEngine;
using System;

public class UIBattleController : MonoBehaviour
{
    #region SINGLETON
    /// <summary>
    /// Set by the first Awake; any later copy destroys its own game object.
    /// </summary>
    public static UIBattleController Instance { get; private set; }
    #endregion

    #region FIELDS
    [SerializeField] private CrosshairCanvasController m_crosshairController;
    [SerializeField] private AmmoCanvasController m_ammoController;
    [SerializeField] private HealthCanvasController m_healthController;
    [SerializeField] private ScoreCanvasController m_scoreController;
    [SerializeField] private CardsCanvasController m_cardsController;
    [SerializeField] private VersusCanvasController m_versusController;
    [SerializeField] private TMPro.TextMeshProUGUI m_victoryOutput;

    [SerializeField] private Transform m_hitWidgetPoolContainer;
    [SerializeField] private HitWidget m_hitWidgetPrefab;

    private InternalPool<HitWidget> m_hitWidgetPool;
    #endregion

    #region PROPERTIES
    public CrosshairCanvasController Crosshair => m_crosshairController;
    public AmmoCanvasController Ammo => m_ammoController;
    public HealthCanvasController Health => m_healthController;
    public ScoreCanvasController Score => m_scoreController;
    public CardsCanvasController Cards => m_cardsController;
    public VersusCanvasController Versus => m_versusController;
    #endregion

    #region UNITY
    void Awake()
    {
        // First we check if there are any other instances conflicting
        if (Instance == null)
        {
            // If not, we set instance to this
            Instance = this;
            return;
        }
        
        // If instance already exists and it's not this:
        if (Instance != this)
        {
            // Then destroy this. This enforces our singleton pattern, meaning there can only ever be one instance of this object.
            Destroy(gameObject);
        }
    }
    #endregion

    public void Init()
    {
        m_cardsController.Init();
        m_healthController.Init();

        // The pool is created here rather than in Awake, so ShowHitWidget has nothing to spawn
        // from until Init has run.
        m_hitWidgetPool = new InternalPool<HitWidget>(m_hitWidgetPrefab, m_hitWidgetPoolContainer, 5);
    }

    public void ShowHitWidget(Vector3 position, eDamageType damageType, float damage)
    {
        var hitWidget = m_hitWidgetPool.Spawn();
        // Detaching from the pool container lets the widget sit at the given world position
        // regardless of the container's transform.
        hitWidget.transform.SetParent(null);
        hitWidget.transform.position = position;
        // The widget receives the pool along with the damage and the damage type.
        hitWidget.Init(damage, damageType, m_hitWidgetPool);
    }

    public void ShowCardsMenu(bool show)
    {
        m_cardsController.gameObject.SetActive(show);
    }

    public async void ShowVictoryMessage(bool yes, string message)
    {
        // Awaiting a WaitForSeconds here relies on AsyncAwaitUtil. The 0.5 s delay follows scaled
        // time, and the visibility and the text both change after it.
        await new WaitForSeconds(0.5f);
        m_victoryOutput.gameObject.SetActive(yes);
        m_victoryOutput.text = message;
    }
}
