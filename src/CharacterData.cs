/*
 * Asset naming a character by id, with its display name read from localization.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Character/Character Data")]
public class CharacterData : ScriptableObject
{
    public string characterId;

    /// <summary>
    /// Builds the key "CH_" + id + "_NAME" and looks it up in the "CHARACTERS" table.
    /// </summary>
    public string CharacterName => Language.Get("CH_" + characterId + "_NAME", "CHARACTERS");
}
