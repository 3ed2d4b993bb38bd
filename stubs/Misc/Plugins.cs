// Stand-ins for the plug-ins with no behaviour the game depends on: FinalIK's AimIK,
// Post Processing's PostProcessVolume and GameAnalytics.Initialize (blank, with the state the
// game reads).
using UnityEngine;

namespace RootMotion.FinalIK
{
    public class AimIK : MonoBehaviour { }
}

namespace UnityEngine.Rendering.PostProcessing
{
    public class PostProcessVolume : MonoBehaviour
    {
        public float weight = 1f;
    }
}

namespace GameAnalyticsSDK
{
    public static class GameAnalytics
    {
        public static bool Initialized { get; private set; }
        public static void Initialize() => Initialized = true;
    }
}
