/*
 * Queues short effect messages for each side and shows them one at a time. Each message spawns a
 * pooled EffectFeedWidget under that side's container, and the next message follows after
 * m_feedDelay while earlier widgets keep fading on their own for m_feedDuration. m_showing is
 * shared by both sides, so only one chain of messages runs at a time; when it ends, the messages
 * that the other side queued meanwhile start.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class CardsFeedContent : MonoBehaviour
{
    [Space]
    [SerializeField] private float m_feedDuration = 2f;
    [SerializeField] private float m_feedDelay = 0.25f;
    [SerializeField] private EffectFeedWidget m_widgetPrefab;

    [SerializeField] private Transform m_poolContainer;
    [Space]
    [SerializeField] private Transform m_ownContainer;
    [SerializeField] private Transform m_rivalContainer;

    private List<string> m_rivalFeedList = new List<string>();
    private List<string> m_ownFeedList = new List<string>();
    private InternalPool<EffectFeedWidget> m_pool;
    private bool m_showing;

    public void Init()
    {
        m_pool = new InternalPool<EffectFeedWidget>(m_widgetPrefab, m_poolContainer, 4);
        m_showing = false;
    }

    public void AddFeedMessage(string message, bool isOwn)
    {
        if (isOwn)
            AddFeedMessage(message, m_ownContainer, m_ownFeedList);
        else
            AddFeedMessage(message, m_rivalContainer, m_rivalFeedList);
    }

    private void AddFeedMessage(string message, Transform container, List<string> list)
    {
        list.Add(message);

        // The message being shown stays at index 0 until its delay ends, so a count of 1 means
        // this list was idle. Messages added while it shows only queue behind it.
        if (list.Count == 1 && m_showing == false)
            ShowFeedMessage(container, list);
    }

    private async void ShowFeedMessage(Transform container, List<string> list)
    {
        m_showing = true;
        var widget = m_pool.Spawn();
        widget.transform.SetParent(container);
        widget.transform.localPosition = Vector3.zero;
        widget.pool = m_pool;
        widget.StartFeed(list[0], m_feedDuration);

        await new WaitForSeconds(m_feedDelay);

        list.RemoveAt(0);

        if (list.Count > 0)
            ShowFeedMessage(container, list);
        else if (m_ownFeedList.Count > 0)
            ShowFeedMessage(m_ownContainer, m_ownFeedList);
        else if (m_rivalFeedList.Count > 0)
            ShowFeedMessage(m_rivalContainer, m_rivalFeedList);
        else
            m_showing = false;
    }
}
