/*
 * Looks up localized texts by key and sheet (UI, ERRORS, CARDS, CHARACTERS, QUALITY). Each sheet is
 * a LanguageSheet asset at Resources/Language/<sheet>, loaded on first use and kept in a
 * key-to-text dictionary. Only English ships. A key missing from its sheet, or a sheet that cannot
 * be loaded, gives back the key itself, so the screen shows which text is missing.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Language
{
    private const string SHEETS_PATH = "Language/";

    /// <summary>
    /// Sheet name to its key-to-text dictionary, for the sheets loaded so far.
    /// </summary>
    private static readonly Dictionary<string, Dictionary<string, string>> m_sheets =
        new Dictionary<string, Dictionary<string, string>>();

    /// <summary>
    /// Sheets already reported missing. A missing sheet is not cached, so it is looked for again on
    /// the next lookup (as GameSettings retries its asset), but it is reported only once.
    /// </summary>
    private static readonly HashSet<string> m_missingSheets = new HashSet<string>();

    public static string Get(string key, string sheet)
    {
        if (string.IsNullOrEmpty(key))
            return string.Empty;

        Dictionary<string, string> texts = GetSheet(sheet);

        if (texts != null && texts.TryGetValue(key, out string text))
            return text;

        return key;
    }

    /// <summary>
    /// Loads the given sheets now rather than on their first lookup.
    /// </summary>
    public static void Preload(params string[] sheets)
    {
        foreach (string sheet in sheets)
            GetSheet(sheet);
    }

    private static Dictionary<string, string> GetSheet(string sheet)
    {
        if (string.IsNullOrEmpty(sheet))
            return null;

        if (m_sheets.TryGetValue(sheet, out Dictionary<string, string> texts))
            return texts;

        LanguageSheet asset = Resources.Load<LanguageSheet>(SHEETS_PATH + sheet);

        if (asset == null || asset.entries == null)
        {
            if (m_missingSheets.Add(sheet))
                Debug.LogWarningFormat("Language sheet not found: {0}{1}", SHEETS_PATH, sheet);

            return null;
        }

        texts = new Dictionary<string, string>();

        foreach (LanguageSheet.Entry entry in asset.entries)
        {
            if (entry == null || string.IsNullOrEmpty(entry.key))
                continue;

            // A repeated key keeps its last text.
            texts[entry.key] = entry.english ?? string.Empty;
        }

        m_sheets[sheet] = texts;
        return texts;
    }
}
