/*
 * Linear-search and random-pick extension methods. Both searches enumerate the sequence once and
 * in order; FindFirst stops at the first match.
 */
using System.Collections.Generic;

public static class CollectionUtils {
	/// <summary>
    /// Iterates the collection and returns the first occurrence that
    /// matches the predicate or the default value if none are found.
    /// </summary>
    /// <param name="filter">Predicate.</param>
    /// <returns>First occurrence</returns>
    public static T FindFirst<T>(this IEnumerable<T> list, System.Predicate<T> filter) {
        foreach (var t in list) {
            if (filter(t)) {
                return t;
            }
        }
        // default(T) is null for reference types and 0 for numbers, so a match equal to the
        // default looks the same as no match.
        return default(T);
    }
    /// <summary>
    /// Iterates the collection and returns all occurrences that
    /// match the predicate or an empty list if none are found.
    /// </summary>
    /// <param name="filter">Predicate.</param>
    /// <returns>All occurrences</returns>
    public static IList<T> FindAll<T>(this IEnumerable<T> list, System.Predicate<T> filter) {
        // A new list is built on every call, so callers may change it without touching the source.
        IList<T> found = new List<T>();
        foreach (var t in list) {
            if (filter(t)) {
                found.Add(t);
            }
        }
        return found;
    }
    /// <summary>
    /// Returns a random element of the list.
    /// </summary>
    public static T GetRandom<T>(this IList<T> list) {
        // The integer form of Random.Range excludes its max, so the index runs from 0 to Count-1.
        // Indexing an empty list throws.
        return list[UnityEngine.Random.Range(0, list.Count)];
    }
    /// <summary>
    /// Same pick for arrays, with the index from 0 to Length-1.
    /// </summary>
    public static T GetRandom<T>(this T[] list) {
        return list[UnityEngine.Random.Range(0, list.Length)];
    }
}
