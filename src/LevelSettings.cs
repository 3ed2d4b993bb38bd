/*
 * Holds the experience table as an asset, loaded from Resources at Settings/LevelSettings on first
 * use. m_levelExp[i] is the total experience that reaching level i + 1 takes, so the first entry is
 * 0 (level 1) and the table's length is the top level. CalculateLevel turns a total into the level
 * reached and the progress inside it: the current and needed figures count from the level's start,
 * which is how the main menu shows them ("350/500" beside a fill of 0.7). At the top level the bar
 * stays full and both figures show that last level's size.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "FKF/Level Settings")]
public class LevelSettings : ScriptableObject
{
    private static LevelSettings m_instance;

    public static LevelSettings Instance
    {
        get
        {
            // A missing asset leaves the cache null, so the load is tried again on the next access.
            if (m_instance == null)
                m_instance = Resources.Load<LevelSettings>("Settings/LevelSettings");

            return m_instance;
        }
    }

    [SerializeField] private long[] m_levelExp = default;

    public CurrentLevel CalculateLevel(long exp)
    {
        var result = new CurrentLevel();

        // The last entry not above exp is the level reached; a total below the first entry still
        // counts as level 1.
        int index = 0;
        for (int i = 1; i < m_levelExp.Length; i++)
        {
            if (exp >= m_levelExp[i])
                index = i;
            else
                break;
        }

        result.level = index + 1;

        if (index + 1 < m_levelExp.Length)
        {
            long levelStart = m_levelExp[index];
            long levelSize = m_levelExp[index + 1] - levelStart;

            result.currentExp = exp - levelStart;
            result.nextLevelExp = levelSize;
            result.nextLevelProgress = levelSize > 0 ? Mathf.Clamp01((float)result.currentExp / levelSize) : 1f;
        }
        else
        {
            // Top level: nothing further to reach.
            long lastSize = index > 0 ? m_levelExp[index] - m_levelExp[index - 1] : 0;

            result.currentExp = lastSize;
            result.nextLevelExp = lastSize;
            result.nextLevelProgress = 1f;
        }

        return result;
    }
}
