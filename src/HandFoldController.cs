/*
 * Fans out the child cards of this object. Each card gets a tilt that drops by a fixed angle from
 * the first child to the last, and a rest height read from a curve over its place in the hand.
 * RefreshRotations writes these values to every child and passes the height to the card. Refresh
 * makes the horizontal layout group recompute, so the spacing follows the current number of
 * children.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// HandFoldController
/// </summary>
public class HandFoldController : MonoBehaviour
{
    /// <summary>
    /// the difference of rotation angel between cards
    /// </summary>
    [SerializeField] protected float m_angleBetweenCards;

    /// <summary>
    /// the height difference between cards
    /// </summary>
    [SerializeField] protected float m_heightBetweenCards;

    /// <summary>
    /// the unique curve for every card
    /// </summary>
    [SerializeField] protected AnimationCurve m_selectionCurve;

    /// <summary>
    /// the horizontal layout
    /// </summary>
    [Space]
    [SerializeField] protected HorizontalLayoutGroup m_group;

    [SerializeField] protected RectTransform m_rect;

    #region public methods
    /// <summary>
    /// refresh the rotations and rest positions of the cards
    /// </summary>
    public void RefreshRotations()
    {
        // Every child is treated as a card and must carry a CardWidget, because its component is
        // fetched and used with no null check.
        int count = transform.childCount;

        // set angle
        float angle = (count - 1) * m_angleBetweenCards / 2;

        // set height
        float height = m_heightBetweenCards * count;

        // the index of the cards
        int index = 0;

        foreach (Transform ch in transform)
        {
            // calculate rest height
            float rest = 0;

            // it needs to at least two cards
            if (count >= 2)
            {
                // calculate height according to the rest
                rest = m_selectionCurve.Evaluate((float) index / (count - 1));
            }

            CardWidget card = ch.GetComponent<CardWidget>();

            // set angle
            ch.eulerAngles = new Vector3(0, 0, angle);

            // set position
            card.SetCardRestPos(height * rest);

            // different angels between cards
            angle -= m_angleBetweenCards;

            // index ++
            index++;
        }
    }

    /// <summary>
    /// refresh the layout
    /// </summary>
    public void Refresh()
    {
        m_group.CalculateLayoutInputHorizontal();

        LayoutRebuilder.ForceRebuildLayoutImmediate(m_rect);
    }
    #endregion
}
