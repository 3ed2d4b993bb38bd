/*
 * Destroys its GameObject once m_time seconds of Update calls have passed; zero or less destroys
 * it on the first Update.
 */
using UnityEngine;

public class DestroyCountdown : MonoBehaviour {
    [SerializeField] private float m_time = 0.0f;

    private float m_countdown = 0.0f;

    private void OnEnable() {
        m_countdown = m_time;
    }

    void Update() {
        m_countdown -= Time.deltaTime;
        if(m_countdown <= 0.0f) {
            Destroy(gameObject);
        }
    }
}
