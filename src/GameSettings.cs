/*
 * Holds build-wide settings in an asset that is loaded from Resources on first use: version
 * strings, a store URL and per-build server ids. CurrentBuildType always returns Release, so
 * PhotonSettings always uses the release Photon id and PlayLabId the release id.
 */
using UnityEngine;
using Photon.Realtime;
using Photon.Pun;

[CreateAssetMenu(menuName = "FKF/Game Settings")]
public class GameSettings : ScriptableObject
{
    /// <summary>
    /// Selects which of the server id fields PhotonSettings and PlayLabId return.
    /// </summary>
    public enum eBuildType { Release, Testing, PrivateParty };

    //========================================================//
    // Private

    static GameSettings m_instance;

    [Space]
    [SerializeField] private eBuildType m_buildTypeEditor = eBuildType.Release;

    [Space]
    [SerializeField] string m_gameVersion = default;
    [SerializeField] string m_serverVersion = default;

    [Space]
    [SerializeField] private string m_storeUrl = default;

    [Space]
    [SerializeField] private string m_playlabReleaseServer = default;
    [SerializeField] private string m_playlabTestingServer = default;

    [Space]
    [SerializeField] private string m_photonReleaseServer = default;
    [SerializeField] private string m_photonTestingServer = default;
    [SerializeField] private string m_photonPrivatePartyServer = default;

    //========================================================//
    // Accessors

    public static GameSettings Instance
    {
        get
        {
            if (m_instance == null)
            {
                // The asset is cached in a static field. If it cannot be found, null is returned
                // and the load is tried again on the next access.
                m_instance = Resources.Load<GameSettings>("Settings/GameSettings");
            }

            return m_instance;
        }
    }

    public string GameVersion { get { return m_gameVersion; } }
    public string ServerVersion { get { return m_serverVersion; } }

    public string StoreURL { get { return m_storeUrl; } }

    public eBuildType CurrentBuildType
    {
        get
        {
            return eBuildType.Release;
        }
    }

    public AppSettings PhotonSettings
    {
        get
        {
            AppSettings appSettings = new AppSettings();
            // Every access copies PUN's configured AppSettings into a new object, so changing the
            // app id below leaves the project's server settings asset untouched.
            PhotonNetwork.PhotonServerSettings.AppSettings.CopyTo(appSettings);

            switch (CurrentBuildType)
            {
                case eBuildType.Release:
                    appSettings.AppIdRealtime = m_photonReleaseServer;
                    break;
                case eBuildType.Testing:
                    appSettings.AppIdRealtime = m_photonTestingServer;
                    break;
                case eBuildType.PrivateParty:
                    appSettings.AppIdRealtime = m_photonPrivatePartyServer;
                    break;
            }

            return appSettings;
        }
    }

    public string PlayLabId
    {
        get
        {
            // Only Testing selects the testing id; Release and PrivateParty both get the release
            // id.
            switch (CurrentBuildType)
            {
                case eBuildType.Testing: return m_playlabTestingServer;
                default: return m_playlabReleaseServer;
            }
        }
    }
}
