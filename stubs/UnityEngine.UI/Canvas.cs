// Stand-in for UnityEngine.Canvas and UnityEngine.CanvasGroup. Canvas keeps its sorting order;
// ForceUpdateCanvases has nothing to redraw. CanvasGroup keeps alpha, interactable and
// blocksRaycasts, which the stand-in UI input (UIInput) honours as Unity's event system does: a
// group with interactable false disables the controls below it, one with blocksRaycasts false
// lets no click through, and labels under a group with alpha 0 are not visible.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        [SerializeField] private int m_SortingOrder;

        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }

        /// <summary>Nothing is drawn, so there is nothing to bring up to date.</summary>
        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private bool m_BlocksRaycasts = true;

        public float alpha { get { return m_Alpha; } set { m_Alpha = value; } }

        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }

        public bool blocksRaycasts { get { return m_BlocksRaycasts; } set { m_BlocksRaycasts = value; } }
    }
}
