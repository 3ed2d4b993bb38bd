/*
 * Keeps one live selection manager. At start it fills the character selection menu with one widget
 * and one 3D preview for each loaded character, and it passes show and hide requests on to the
 * menu. SpawnPlayerController makes a player from a named prefab at a random spawn point plus an
 * offset. When connected it goes through Photon so other clients get the object too; offline it
 * loads the prefab from Resources.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Photon.Pun;
using UnityEngine;

/// <summary>
/// CharacterSelectionManager
/// </summary>
public class CharacterSelectionManager : MonoBehaviour
{
    /// <summary>
    /// the list of characters
    /// </summary>
    [SerializeField] private List<CharacterData> m_characters;

    /// <summary>
    /// the character selection menu
    /// </summary>
    [Space, SerializeField] private CharacterSelectionMenu m_menu;

    /// <summary>
    /// the login manager
    /// </summary>
    [SerializeField] private LoginManager m_loginManager;

    /// <summary>
    /// Gets the singleton instance, static access
    /// </summary>
    public static CharacterSelectionManager Instance { get; private set; }

    /// <summary>
    /// set the singleton instance
    /// </summary>
    public void Awake()
    {
        // The first instance claims Instance, and any later copy destroys its own GameObject, so
        // calls through Instance always reach one manager.
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Starts this instance.
    /// </summary>
    private void Start()
    {
        //get the characters
        //loop all characters
        //create a widget
		
        m_menu.Init();

        // Previews are spaced 4 units apart on X, so the third character's renderer sits at x = 8
        // and no two previews share a spot.
        float spacingX = 4f;
        float rendererPosX = 0;

        int index = 0;
        foreach (CharacterData character in CharacterDataLoader.Instance.GetAllCharacters())
        {
            // The index parity alternates the widgets. Even ones get an unrotated background and
            // start hidden on one side; odd ones get a flipped background and start on the other
            // side.
            m_menu.CreateWidget(character.characterId, rendererPosX, index % 2 == 0);

            rendererPosX += spacingX;

            index++;
        }
    }

    /// <summary>
    /// Shows the menu.
    /// </summary>
    /// <returns></returns>
    public async Task ShowMenu()
    {
        await m_menu.Show();
    }

    /// <summary>
    /// Hides the menu.
    /// </summary>
    /// <returns></returns>
    public async Task HideMenu()
    {
        await m_menu.Hide();
    }

    /// <summary>
    /// Spawns the player controller.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="playerPrefabName">Name of the player prefab.</param>
    /// <param name="offset">The offset.</param>
    /// <returns></returns>
    public static T SpawnPlayerController<T>(string playerPrefabName, Vector3 offset) where T : MonoBehaviourPun
    {
        T player;

        // Online and offline use different spawn point sets: SpawnPointsB through Photon and
        // SpawnPointsA locally. PhotonNetwork.Instantiate resolves the prefab by name from a
        // Resources folder, so the same name works on both paths.
        if (PhotonNetwork.IsConnected)
        {
            player = PhotonNetwork.Instantiate(playerPrefabName, GameManager.Instance.SpawnPointsB.GetRandom().Position + offset, Quaternion.identity, 0).GetComponent<T>();
        }
        else
        {
            player = Instantiate(Resources.Load<T>(playerPrefabName),
                GameManager.Instance.SpawnPointsA.GetRandom().Position + offset, Quaternion.identity);
        }

        return player;
    }
}
