/*
 * Keeps a character's active buffs in a dictionary keyed by buff id, so there is at most one buff
 * per id. Applying an existing id merges the new value into the current buff instead of adding
 * another. Each tick first removes the buffs marked expired on the previous tick, then counts down
 * the timed ones and marks those that have run out. A buff that expires is therefore still active
 * until the next tick.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterBuffsController : CharacterSubmodule
{
    protected Dictionary<string, Buff> m_activeBuffs;
    protected List<string> m_expiredBuffs;

    protected override void InitInternal()
    {
        base.InitInternal();

        m_activeBuffs = new Dictionary<string, Buff>();
        m_expiredBuffs = new List<string>();
    }

    protected override void ResetInternal()
    {
        base.ResetInternal();

        DeleteAllBuffs();
    }

    public float GetCurrentBuff(string id, float defaultValue)
    {
        // Returns defaultValue for ids not present, for example 1 for HEAD_SIZE.
        if(IsBuffActive(id))
        {
            return m_activeBuffs[id].value;
        }

        return defaultValue;
    }

    public bool IsBuffActive(string id)
    {
        // The null check makes this answer false if it is called before InitInternal.
        return m_activeBuffs != null && m_activeBuffs.ContainsKey(id);
    }


    public void ApplyBuff(string id, float value, Buff.eType type)
    {
        if(m_activeBuffs.ContainsKey(id))
        {
            m_activeBuffs[id].RefreshValue(value);
        }
        else
        {
            Buff buff = new Buff(id, value, type);

            m_activeBuffs.Add(id, buff);
        }
    }
    public void ApplyTemporalBuff(string id, float value, Buff.eType type, float duration)
    {
        // Reapplying keeps the existing buff's type and adds the duration; the type passed in is
        // ignored.
        if (m_activeBuffs.ContainsKey(id))
        {
            Buff buff = m_activeBuffs[id];
            buff.RefreshValue(value);
			buff.AddDuration(duration);
        }
        else
        {
            Buff buff = new Buff(id, value, type, duration);

            m_activeBuffs.Add(id, buff);
        }
    }


    protected override void TickInternal(float deltaTime)
    {
        base.TickInternal(deltaTime);

        // Deletion is done before ticking because entries cannot be removed while Values is being
        // enumerated.
        DeleteExpiredBuffs();
        RefreshActiveBuffs(deltaTime);
    }


    protected void DeleteExpiredBuffs()
	{
        foreach(string id in m_expiredBuffs)
		{
            m_activeBuffs.Remove(id);
        }

        m_expiredBuffs.Clear();
    }

    protected void RefreshActiveBuffs(float deltaTime)
	{
        foreach(Buff buff in m_activeBuffs.Values)
		{
            buff.Tick(deltaTime);

            if(buff.HasExpired)
                m_expiredBuffs.Add(buff.id);
        }
	}

    protected void DeleteAllBuffs()
	{
        // The keys are copied into a new list so that removal does not run while the key
        // collection is enumerated.
        m_expiredBuffs = new List<string>(m_activeBuffs.Keys);

        DeleteExpiredBuffs();
    }
}
