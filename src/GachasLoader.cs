/*
 * Loads every pack asset from Resources once, on first access to the singleton, and indexes them
 * by id.
 */
using System.Collections.Generic;

public class GachasLoader
{
    private static GachasLoader m_instance;

    public static GachasLoader Instance
    {
        get
        {
            if (m_instance == null) {
                m_instance = new GachasLoader();
                m_instance.Init();
            }

            return m_instance;
        }
    }

    protected Dictionary<string, Gacha> m_gachas;

    private void Init()
    {
        m_gachas = new Dictionary<string, Gacha>();
        Gacha[] gachas = UnityEngine.Resources.LoadAll<Gacha>("");

        foreach (Gacha gacha in gachas) {
            // Dictionary.Add throws on a repeated id, so each pack asset needs a unique id.
            m_gachas.Add(gacha.id, gacha);
        }
    }

    public Gacha Find(string id)
    {
        Gacha foundGacha;
        // An unknown id leaves the result at null, and that null is returned.
        m_gachas.TryGetValue(id, out foundGacha);
        return foundGacha;
    }

    public List<Gacha> GetAllGachas()
    {
        return new List<Gacha>(m_gachas.Values);
    }
}
