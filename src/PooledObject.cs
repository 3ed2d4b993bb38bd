/*
 * A scene effect that an ObjectPool hands out. The pool sets associatedPool on spawn, so the
 * object can despawn itself when it is done.
 */
using UnityEngine;

public class PooledObject : MonoBehaviour
{
    public ObjectPool associatedPool;
}
