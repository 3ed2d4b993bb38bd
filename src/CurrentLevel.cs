/*
 * One reading of a player's progress, as LevelSettings.CalculateLevel gives it: the level reached,
 * the experience gathered inside that level, the experience the level takes in all, and the share
 * of it gathered (0 to 1). For example 350 of a 500-point level gives 350, 500 and 0.7.
 */
using System;

[Serializable]
public class CurrentLevel
{
    public int level;
    public float nextLevelProgress;
    public long currentExp;
    public long nextLevelExp;
}
