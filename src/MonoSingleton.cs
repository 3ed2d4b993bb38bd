/*
 * Base for scene components meant to have one live instance. The first one to Awake becomes
 * Instance and runs Init; later ones destroy their GameObject.
 */
using UnityEngine;

public abstract class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T> {
    protected abstract void Init();
    
    public static T Instance { get; private set; } = null;

    public static bool HasInstance => Instance != null;

    private void Awake() {
        if(Instance == null) {
            Instance = GetComponent<T>();
            Instance.Init();
            return;
        }
        
        if(Instance != this) {
            Destroy(gameObject);
        }
    }
}
