/*
 * Lives for timeToDespawn seconds after Init; the countdown uses scaled delta time, so slow motion
 * stretches its real lifetime.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class Impact : PooledObject {
    #region Fields
    public float timeToDespawn;
    
    private float timer;
    #endregion

    #region Methods
    public void Init() {
        timer = timeToDespawn;
    }

    // Update is called once per frame
    private void Update() {
        timer -= Time.deltaTime;
        // Despawns at zero or below, so a timeToDespawn of 0 ends it on its first Update.
        if (timer <= 0.0f) {
            associatedPool.Despawn(this);
        }
    }
    #endregion
}
