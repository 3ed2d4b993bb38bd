/*
 * Restarts every flash animation under a random roll from -90 to 89 degrees, so repeated shots
 * look different.
 */
using System;
using UnityEngine;

public class MuzzleFlashEffect : MonoBehaviour {
    [SerializeField] private AnimatedTexture[] m_muzzleFlashEffects = default;


	public void Activate() {
        transform.localEulerAngles = new Vector3(0.0f, 0.0f, UnityEngine.Random.Range(-90, 90));
        for(int i = 0; i < m_muzzleFlashEffects.Length; ++i) {
            m_muzzleFlashEffects[i].Init();
        }
    }
}
