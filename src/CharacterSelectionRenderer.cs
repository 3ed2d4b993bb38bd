/*
 * Drives one character preview: a camera renders a CharacterVisualsController into the renderer's
 * own RenderTexture, which a selection widget then displays. Init sets the character model and
 * binds the texture. The four Set methods switch the optional light and the outline colour to mark
 * the state.
 */
using UnityEngine;

public class CharacterSelectionRenderer : MonoBehaviour
{
    /// <summary>
    /// The renderer camera.
    /// </summary>
    [SerializeField] private Camera m_cam;

    /// <summary>
    /// The render texture template used to create player widget textures.
    /// </summary>
    [SerializeField] private RenderTexture m_templateTexture;

    /// <summary>
    /// The character parent.
    /// </summary>
    [Space]
    [SerializeField] private Transform m_characterParent;

    /// <summary>
    /// The character visuals.
    /// </summary>
    [SerializeField] private CharacterVisualsController m_characterVisuals;

    /// <summary>
    /// The light.
    /// </summary>
    [SerializeField] private GameObject m_light;

    /// <summary>
    /// Gets the render texture.
    /// </summary>
    /// <value>
    /// The render texture.
    /// </value>
    public RenderTexture RenderTexture { get; private set; }

    /// <summary>
    /// Initializes the renderer for the specified character.
    /// </summary>
    /// <param name="characterId">The character id.</param>
    public void Init(string characterId)
    {
        // The visuals are reset to the given id with no outline each time a pooled renderer is
        // reused.
        m_characterVisuals.Init(null);

        m_characterVisuals.SetCharacterId(characterId);

        m_characterVisuals.ShowWithoutOutline();

        // The texture is made once per renderer and kept across Init calls, so reusing a pooled
        // renderer does not allocate a new one. It copies the size and format of the template.
        if (RenderTexture == null)
        {
            RenderTexture = new RenderTexture(m_templateTexture);
            RenderTexture.Create();
        }

        m_cam.targetTexture = RenderTexture;
    }

    /// <summary>
    /// The texture made in Init belongs to this renderer and goes with it.
    /// </summary>
    private void OnDestroy()
    {
        Destroy(RenderTexture);
    }

    /// <summary>
    /// Sets as selected.
    /// </summary>
    public void SetAsSelected()
    {
        // The light is optional; a null reference only skips the light change.
        if (m_light != null)
        {
            m_light.SetActive(true);
        }

        // Only the selected state uses a white outline. Versus, menu and unselected all use black
        // and differ only in whether the light is on.
        m_characterVisuals.ShowWithOutline(Color.white);
    }

    /// <summary>
    /// Sets as versus.
    /// </summary>
    public void SetAsVersus()
    {
        if (m_light != null)
        {
            m_light.SetActive(false);
        }
        m_characterVisuals.ShowWithOutline(Color.black);
    }

    /// <summary>
    /// Sets as menu.
    /// </summary>
    public void SetAsMenu()
    {
        if (m_light != null)
        {
            m_light.SetActive(true);
        }
        m_characterVisuals.ShowWithOutline(Color.black);
    }

    /// <summary>
    /// Sets as unselected.
    /// </summary>
    public void SetAsUnselected()
    {
        if (m_light != null)
        {
            m_light.SetActive(false);
        }
        m_characterVisuals.ShowWithOutline(Color.black);
    }
}
