/*
 * Holds one named modifier: a value, a rule for combining a new value with it, and an optional
 * countdown. Values use anti-cheat obscured wrappers. A buff built without a duration never
 * expires. A timed buff expires once Tick has run its timer down to zero or below.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;

[System.Serializable]
public class Buff
{
    public enum eType { Additive, Multiplier, Override };

    public readonly ObscuredString id;
    public ObscuredFloat value;
    public readonly eType type;

    public readonly ObscuredBool expiresOverTime;
    public ObscuredFloat startDuration;
    public ObscuredFloat timer;

    public bool HasExpired => expiresOverTime && timer <= 0f;

    public Buff(string id, float value, eType type)
    {
        this.id = id;
        this.value = value;
        this.type = type;

        expiresOverTime = false;
        timer = 0f;
    }

    public Buff(string id, float value, eType type, float duration)
    {
        this.id = id;
        this.value = value;
        this.type = type;

        expiresOverTime = true;
        timer = duration;
    }

    public void Tick(float deltaTime)
	{
        if (!expiresOverTime)
            return;

        timer -= deltaTime;
    }

    /// <summary>
    /// Combines a reapplied value by this buff's stored type, not the caller's: a SPEED multiplier
    /// of 1.6 refreshed with 0.625 becomes 1.0.
    /// </summary>
    public void RefreshValue(float newValue)
	{
		switch (type)
		{
            case eType.Additive:
                value += newValue;
                break;
            case eType.Multiplier:
                value *= newValue;
                break;
            case eType.Override:
                value = newValue;
                break;
        }
    }

    /// <summary>
    /// Extends the remaining time only; an untimed buff still never expires.
    /// </summary>
    public void AddDuration(float duration)
	{
        timer += duration;
    }
}
