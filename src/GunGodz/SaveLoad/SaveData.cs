/*
 * Serializable wrapper for a string-to-string dictionary named saveData.
 */
using System;
using System.Collections.Generic;

namespace GunGodz.SaveLoad
{
    [Serializable] public class SaveData {
        public Dictionary<string, string> saveData;
    }
}
