/*
 * Chooses the game's language once, from GamePersistentData.Init. English is the only language
 * shipped (each sheet entry holds one English text), so there is nothing to pick from: Init loads
 * every sheet up front, which keeps the first menus from reading files while they open.
 */
using UnityEngine;

public class LanguageSelector : MonoBehaviour
{
    public static readonly string[] SHEETS = { "UI", "ERRORS", "CARDS", "CHARACTERS", "QUALITY" };

    public void Init()
    {
        Language.Preload(SHEETS);
    }
}
