/*
 * Lazily loads every CharacterData asset under Resources once, and serves them by id.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterDataLoader
{
    static CharacterDataLoader m_instance;
    public static CharacterDataLoader Instance
    {
        get
        {
            // The first access builds and loads the instance; later calls reuse it.
            if (m_instance == null)
            {
                m_instance = new CharacterDataLoader();
                m_instance.Init();
            }
            return m_instance;
        }
    }

    protected Dictionary<string, CharacterData> m_characters;

    void Init()
    {
        m_characters = new Dictionary<string, CharacterData>();
        CharacterData[] characters = Resources.LoadAll<CharacterData>("");

        foreach (CharacterData characterData in characters)
        {
            // Dictionary.Add throws if two assets share a characterId.
            m_characters.Add(characterData.characterId, characterData);
        }
    }

    public CharacterData Find(string id)
    {
        // An unknown id returns null.
        m_characters.TryGetValue(id, out CharacterData characterData);

        return characterData;
    }

    public List<CharacterData> GetAllCharacters()
    {
        // Returns a copy, so callers can change the list without touching the cache.
        return new List<CharacterData>(m_characters.Values);
    }
}
