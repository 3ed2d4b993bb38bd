/*
 * Keeps copies of one prefab component for reuse. The constructor makes initialCapacity inactive
 * copies inside the container. Spawn activates a free copy (making a new one when none is free)
 * under the container or the given parent; Despawn deactivates it and returns it to the container.
 */
using System.Collections.Generic;
using UnityEngine;

public class InternalPool<T> where T : Component
{
    private readonly T m_prefab;
    private readonly Transform m_container;
    private readonly Stack<T> m_free = new Stack<T>();

    public InternalPool(T prefab, Transform container, int initialCapacity)
    {
        m_prefab = prefab;
        m_container = container;

        for (int i = 0; i < initialCapacity; i++)
        {
            T item = Create();
            item.gameObject.SetActive(false);
            m_free.Push(item);
        }
    }

    public T Spawn()
    {
        return Spawn(m_container);
    }

    public T Spawn(Transform parent)
    {
        T item = null;
        // A copy destroyed from outside is dropped instead of being handed out again.
        while (item == null && m_free.Count > 0)
        {
            item = m_free.Pop();
        }
        if (item == null)
        {
            item = Create();
        }

        item.transform.SetParent(parent, false);
        item.gameObject.SetActive(true);
        return item;
    }

    public void Despawn(T item)
    {
        if (item == null || m_free.Contains(item))
        {
            return;
        }

        item.gameObject.SetActive(false);
        item.transform.SetParent(m_container, false);
        m_free.Push(item);
    }

    private T Create()
    {
        return Object.Instantiate(m_prefab, m_container);
    }
}
