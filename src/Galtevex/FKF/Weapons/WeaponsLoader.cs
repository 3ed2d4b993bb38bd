/*
 * Lazily created registry of Weapon and Grenade assets. On first access it loads every asset of
 * each type from the Resources root and indexes them by Id. Lookups return null for unknown ids.
 * The GetAll methods return new lists, so callers can change them without changing the registry.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Galtevex.FKF.Weapons
{
    public class WeaponsLoader
    {
        private static WeaponsLoader m_instance;
        public static WeaponsLoader Instance
        {
            get
            {
                if (m_instance == null)
                {
                    m_instance = new WeaponsLoader();
                    // The instance is built on first access, so the first caller pays for loading
                    // all resources.
                    m_instance.Init();
                }

                return m_instance;
            }
        }

        protected Dictionary<string, Weapon> m_weapons;
        protected Dictionary<string, Grenade> m_grenades;

        private void Init()
        {
            m_weapons = new Dictionary<string, Weapon>();
            var weapons = Resources.LoadAll<Weapon>("");
            // Dictionary.Add throws on a repeated Id, so two assets with the same Id stop
            // initialization.
            foreach (var w in weapons)
                m_weapons.Add(w.Id, w);

            m_grenades = new Dictionary<string, Grenade>();
            var grenades = Resources.LoadAll<Grenade>("");
            foreach (var g in grenades)
                m_grenades.Add(g.Id, g);
        }

        public Weapon GetWeapon(string id)
        {
            m_weapons.TryGetValue(id, out var weapon);
            return weapon;
        }

        public List<Weapon> GetAllWeapons()
        {
            return new List<Weapon>(m_weapons.Values);
        }

        public Grenade GetGrenade(string id)
        {
            m_grenades.TryGetValue(id, out var g);
            return g;
        }

        public List<Grenade> GetAllGrenades()
        {
            return new List<Grenade>(m_grenades.Values);
        }
    }
}
