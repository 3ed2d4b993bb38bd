// Stand-in for UnityEngine.UI's layout parts (LayoutGroup, HorizontalLayoutGroup, LayoutRebuilder)
// and CanvasScaler. There is no renderer, so layout is not computed: the calls are accepted and
// do nothing, and CanvasScaler keeps the match value the game sets.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class LayoutGroup : UIBehaviour
    {
        /// <summary>No layout is computed by the stand-in.</summary>
        public virtual void CalculateLayoutInputHorizontal() { }
    }

    public class HorizontalLayoutGroup : LayoutGroup { }

    public static class LayoutRebuilder
    {
        /// <summary>No layout is computed by the stand-in.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }

    public class CanvasScaler : UIBehaviour
    {
        [SerializeField] private float m_MatchWidthOrHeight;

        public float matchWidthOrHeight { get { return m_MatchWidthOrHeight; } set { m_MatchWidthOrHeight = value; } }
    }
}
