/*
 * Inspector-editable pairs mapping a string to one GameObject or to a list of them. The extensions
 * turn a list of pairs into a dictionary for lookups.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class PairStringGameObject {
    public string key = string.Empty;
    public GameObject value = null;
}

[System.Serializable]
public class PairStringGameObjects {
    public string key = string.Empty;
    public List<GameObject> values = null;
}

public static class PairStringGameObjectExtensions {
    public static Dictionary<string, GameObject> ToDictionary(this List<PairStringGameObject> list) {
        Dictionary<string, GameObject> dict = new Dictionary<string, GameObject>();
        foreach(PairStringGameObject pair in list) {
            // Dictionary.Add throws ArgumentException on a duplicate key and ArgumentNullException
            // on a null key.
            dict.Add(pair.key, pair.value);
        }
        return dict;
    }

    public static Dictionary<string, List<GameObject>> ToDictionary(this List<PairStringGameObjects> list) {
        Dictionary<string, List<GameObject>> dict = new Dictionary<string, List<GameObject>>();
        foreach(PairStringGameObjects pair in list) {
            // Each values list is copied, so later edits to the dictionary don't change the
            // serialized pairs. A null values list throws here.
            dict.Add(pair.key, new List<GameObject>(pair.values));
        }
        return dict;
    }
}
