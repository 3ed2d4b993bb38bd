/*
 * Keeps one stats overlay alive across scene loads. Tab switches it between a hint and a stats
 * panel that shows the Photon client state, frame rate and ping, refreshed every frame.
 */
using Photon.Pun;
using TMPro;
using UnityEngine;

public class DebugStatsPopup : MonoBehaviour
{
    [SerializeField] private GameObject m_hintContent;

    [SerializeField] private GameObject m_statsContent;

    [Space]
    [SerializeField] private TextMeshProUGUI m_photonStateLabel;

    [SerializeField] private TextMeshProUGUI m_fpsLabel;

    [SerializeField] private TextMeshProUGUI m_pingLabel;

    /// <summary>
    /// Gets the singleton instance, static access
    /// </summary>
    public static DebugStatsPopup Instance { get; private set; }

    /// <summary>
    /// Sets the singleton instance, destroy on load
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }

        // Every copy starts with the hint shown and the stats hidden, including a copy that is
        // about to be destroyed.
        ShowContent(false);
    }

    /// <summary>
    /// Update is called every frame, if the MonoBehaviour is enabled.
    /// </summary>
    private void Update()
    {
        m_photonStateLabel.text = "Photon State: " + PhotonNetwork.NetworkClientState;
        // Frame rate is the inverse of the last unscaled frame time, so time scale does not affect
        // it: a 0.02 s frame shows 50.0.
        m_fpsLabel.text = "FPS: " + (1 / Time.unscaledDeltaTime).ToString("F1");
        m_pingLabel.text = "Ping: " + PhotonNetwork.GetPing();

        // The labels update every frame, even while the stats panel is hidden.
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            ShowContent(!m_statsVisible);
        }
    }

    private bool m_statsVisible;

    private void ShowContent(bool show)
    {
        m_statsVisible = show;

        m_hintContent.SetActive(!show);
        m_statsContent.SetActive(show);
    }
}
