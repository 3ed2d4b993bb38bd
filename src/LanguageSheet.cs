/*
 * One sheet of localized texts as a ScriptableObject asset, loaded by Language from
 * Resources/Language/<sheet>. Each entry pairs a key with its text; only English ships, so an entry
 * holds one text column. Texts may hold string.Format placeholders ({0}) that callers fill.
 */
using System;
using UnityEngine;

[CreateAssetMenu(menuName = "GunGodz/Language Sheet")]
public class LanguageSheet : ScriptableObject
{
    [Serializable]
    public class Entry
    {
        public string key;
        public string english;
    }

    public Entry[] entries;
}
