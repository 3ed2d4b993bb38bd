/*
 * Keeps one pool of bullet trails plus one pool per configured impact id and one per decal id, so
 * hit effects are reused instead of instantiated per shot. The first instance registers itself in
 * Awake and builds every pool there; any later copy destroys its own GameObject. Impact and decal
 * requests look up the pool by id, fall back to the "Default" id when the id is empty or unknown,
 * turn the spawned object to face along the surface normal with a random roll, and call its Init.
 * Effects go back to their pool through their own associatedPool reference.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using GunGodz;

public class BattleEffectsPool : MonoBehaviour
{
    #region Fields
    [SerializeField] private BulletTrail m_trailPrefab = null;
    [SerializeField] private Transform m_trailPoolContainer = null;

    [Space]
    [SerializeField] private List<ImpactPoolData> m_impacts = null;
    [SerializeField] private Transform m_impactMasterContainer = null;

    [Space]
    [SerializeField] private List<DecalPoolData> m_decals = null;
    [SerializeField] private Transform m_decalMasterContainer = null;
    
    private ObjectPool m_trailPool = null;
    private Dictionary<string, ObjectPool> m_impactPools = null;
    private Dictionary<string, ObjectPool> m_decalPools = null;
    #endregion

    #region Properties
    public static BattleEffectsPool Instance { get; private set; }
    #endregion

    #region Unity Methods
    private void Awake()
    {
        // Pools exist only after this branch runs Init, so the spawn methods depend on Awake
        // having run on the registered instance.
        if (Instance == null)
        {
            Instance = this;
            Init();
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }
    #endregion

    #region Class Methods
    private void Init()
    {
        // The trail pool starts with 3 (third argument), while each impact and decal pool starts
        // with 5.
        m_trailPool = new ObjectPool(m_trailPrefab, m_trailPoolContainer, 3);
        
        CreateImpactPools();
        CreateDecalPools();
    }

    /// <summary>
    /// Spawns a bullet trail on a certain position.
    /// </summary>
    /// <param name="position">The world space position of the trail.</param>
    /// <returns>The instance of the spawned trail.</returns>
    public BulletTrail SpawnTrail(Vector3 position)
    {
        var obj = m_trailPool.Spawn(position, Quaternion.identity);
        return obj.GetComponent<BulletTrail>();
    }

    public Impact SpawnImpact(string impactId, Vector3 position, Vector3 normal)
    {
        // An empty or unregistered id retries with "Default", so an entry with that id must be
        // configured for the fallback to resolve.
        if (string.IsNullOrEmpty(impactId) || !m_impactPools.ContainsKey(impactId))
            return SpawnImpact("Default", position, normal);

        ObjectPool pool = m_impactPools[impactId];
        // LookRotation points the object's forward axis along the normal; the random unit vector
        // serves only as the up hint, giving each impact a random spin around the normal.
        Quaternion rotation = Quaternion.LookRotation(normal, UnityEngine.Random.insideUnitSphere.normalized);
        
        var obj = pool.Spawn(position, rotation);
        Impact impact = obj.GetComponent<Impact>();
        // Init reloads the despawn timer, which a reused instance would otherwise still hold at
        // zero or below from its last use.
        impact.Init();

        return impact;
    }

    public Decal SpawnDecal(string impactId, Vector3 position, Vector3 normal)
    {
        if (string.IsNullOrEmpty(impactId) || !m_decalPools.ContainsKey(impactId))
            return SpawnDecal("Default", position, normal);

        ObjectPool pool = m_decalPools[impactId];
        Quaternion rotation = Quaternion.LookRotation(normal, UnityEngine.Random.insideUnitSphere.normalized);
        
        var obj = pool.Spawn(position, rotation);
        Decal decal = obj.GetComponent<Decal>();
        // Besides the timer, Decal.Init pulls the decal 0.15 units back along this forward axis.
        decal.Init();

        return decal;
    }

    // Despawns the effect into it's associated pool.
    public void Despawn(PooledObject obj)
    {
        // Hands the object to the pool it was spawned from, whichever of the pools that is.
        obj.associatedPool.Despawn(obj);
    }

    private void CreateImpactPools()
    {
        m_impactPools = new Dictionary<string, ObjectPool>();
        foreach (ImpactPoolData data in m_impacts)
        {
            // Each id gets its own child container named "<id>_Pool" under the master container,
            // keeping pooled instances grouped per effect.
            var obj = new GameObject(data.id + "_Pool");
            var container = obj.transform;
            container.SetParent(m_impactMasterContainer);

            var pool = new ObjectPool(data.prefab, container, initialPoolCap: 5);
            // Dictionary.Add throws on a repeated key, so ids in m_impacts must be unique; the
            // same holds for m_decals below.
            m_impactPools.Add(data.id, pool);
        }
    }

    private void CreateDecalPools()
    {
        m_decalPools = new Dictionary<string, ObjectPool>();
        foreach (DecalPoolData data in m_decals)
        {
            var obj = new GameObject(data.id + "_Pool");
            var container = obj.transform;
            container.SetParent(m_decalMasterContainer);

            var pool = new ObjectPool(data.prefab, container, initialPoolCap: 5);
            m_decalPools.Add(data.id, pool);
        }
    }
    #endregion
}

#region Structs
/// <summary>
/// Serializable so the id and prefab pairs can be edited as lists in the Unity inspector.
/// </summary>
[Serializable]
public class ImpactPoolData
{
    public string id;
    public Impact prefab;
}

[Serializable]
public class DecalPoolData
{
    public string id;
    public Decal prefab;
}
#endregion
