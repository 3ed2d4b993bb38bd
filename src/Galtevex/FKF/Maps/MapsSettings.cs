/*
 * Holds the map catalogue as a ScriptableObject asset, loaded lazily from Resources at
 * Settings/MapsSettings, and resolves a map id to its localization key and scene name.
 */
using System.Collections.Generic;
using Galtevex.FKF.Maps;
using UnityEngine;
namespace Galtevex.FKF.Maps
{
    [System.Serializable]
    public class MapData
    {
        public eMap id;
        public string localizationKey;
        public string sceneName;
    }

    [CreateAssetMenu(menuName = "FKF/Maps Settings")]
    public class MapsSettings : ScriptableObject
    {
        protected static MapsSettings m_instance;
        public static MapsSettings Instance
        {
            get
            {
                // A missing asset leaves the cache null, so every access tries the load again.
                if (m_instance == null)
                    m_instance = Resources.Load<MapsSettings>("Settings/MapsSettings");

                return m_instance;
            }
        }

        public List<MapData> maps;

        public MapData Find(eMap mapId)
        {
            return maps.FindFirst(map => map.id == mapId);
        }
    }
}
