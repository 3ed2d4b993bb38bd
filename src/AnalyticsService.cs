/*
 * Init publishes this component as the static Instance and starts GameAnalytics.
 */
using GameAnalyticsSDK;
using UnityEngine;

public class AnalyticsService : MonoBehaviour
{
    public static AnalyticsService Instance { get; private set; }

    public void Init()
    {
        Instance = this;
        GameAnalytics.Initialize();
    }
}
