using System;
using UnityEngine;

public class CardInventory
{
    protected CardReference[] m_cards = null;

    public void Load(string saveModel)
    { 
        m_cards = JsonHelper.FromJson<CardReference>(saveModel);
    }

    public string Save()
    {
        return JsonHelper.ToJson(m_cards);
    }

    public void AddGachaResult(GachaResult result)
    {
    }

    public void AddCard(string cardId) 
    {
    }

    public void Clear()
    { 
    }

    [Serializable]
    public struct CardReference
    {
        public int id;
        public int amount;
    }
}
