/*
 * Keeps copies of one PooledObject prefab for reuse in the world, through an InternalPool. Spawn
 * places a free copy at a position and rotation, activates it and tells it its pool; Despawn
 * deactivates it.
 */
using UnityEngine;

public class ObjectPool
{
    private readonly InternalPool<PooledObject> m_pool;

    public ObjectPool(PooledObject prefab, Transform container, int initialPoolCap)
    {
        m_pool = new InternalPool<PooledObject>(prefab, container, initialPoolCap);
    }

    public PooledObject Spawn(Vector3 position, Quaternion rotation)
    {
        PooledObject obj = m_pool.Spawn();
        obj.associatedPool = this;
        obj.transform.position = position;
        obj.transform.rotation = rotation;
        return obj;
    }

    public void Despawn(PooledObject obj)
    {
        m_pool.Despawn(obj);
    }
}
