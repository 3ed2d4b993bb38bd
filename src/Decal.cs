/*
 * Counts down timeToDespawn from the moment Init is called and returns the decal to its pool once
 * the timer reaches zero.
 */
using UnityEngine;

public class Decal : PooledObject
{
    #region Fields
    public float timeToDespawn;
    
    private float timer;
    #endregion

    #region Class Methods
    public void Init()
    {
        // When spawned through BattleEffectsPool forward is the hit normal, so this moves the
        // decal 0.15 units back against it.
        transform.position -= transform.forward * 0.15f;
        timer = timeToDespawn;
    }

    // Update is called once per frame
    private void Update()
    {
        timer -= Time.deltaTime;
        if (timer <= 0.0f)
        {
            associatedPool.Despawn(this);
        }
    }
    #endregion
}
