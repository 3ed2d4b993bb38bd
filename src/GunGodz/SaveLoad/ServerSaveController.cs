/*
 * Server-side save controller. Load asks PlayLab for the user's data and returns its result; if
 * the request throws, it logs the exception and returns false.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace GunGodz.SaveLoad
{
    public class ServerSaveController : ISaveController
    {
        public void Init() {
            
        }

        public async Task<bool> Load()
        {
            try {
                return await PlayLab.Instance.TryGetUserData();
            } catch (Exception e) {
                Debug.Log($"ERRORORORRORO {e}");
            }
            return false;
        }

        public async Task<bool> Save()
        {
            return true;
        }
    }
}
