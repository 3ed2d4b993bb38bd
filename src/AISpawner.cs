/*
 * Spawns m_enemyPrefab at this object's position every m_spawnRate seconds, through
 * PhotonNetwork.Instantiate when connected so all clients get it, or a plain local Instantiate
 * offline. The loop starts in Start when active is ticked, or through Activate(true). Activate stops
 * any running countdown first, so two loops never overlap and Activate(false) ends the spawning.
 */
using Photon.Pun;
using System.Collections;
using UnityEngine;

public class AISpawner : MonoBehaviour
{
    [SerializeField]
    private GameObject m_enemyPrefab = null;
    [SerializeField]
    private float m_spawnRate;
    [SerializeField]
    private bool active = false;

    void Start()
    {
        if (active)
            StartCoroutine(SpawnCountdown());
    }

    void Spawn()
    {
        if (PhotonNetwork.IsConnected)
            PhotonNetwork.Instantiate(m_enemyPrefab.name, transform.position, Quaternion.identity);
        else
            Instantiate(m_enemyPrefab, transform.position, Quaternion.identity);
    }

    IEnumerator SpawnCountdown()
    {
        float timer = m_spawnRate;
        while (timer > 0)
        {
            // Counting down with Time.deltaTime makes the interval follow Time.timeScale.
            timer -= Time.deltaTime;
            yield return null;
        }

        Spawn();

        StartCoroutine(SpawnCountdown());
    }

    public void Activate(bool yes)
    {
        active = yes;
        StopAllCoroutines();

        if (active)
        {
            StartCoroutine(SpawnCountdown());
        }
    }


}
