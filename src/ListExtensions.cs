using System.Collections.Generic;
using UnityEngine;

public static class ListExtensions {
    /// <summary>
    /// Returns a random element from the given list.
    /// </summary>
    /// <param name="list">The list from which a random element is returned.</param>
    /// <typeparam name="T">The type of the list.</typeparam>
    /// <returns>A random element from the given list.</returns>
    public static T RandomElement<T>(this List<T> list) {
        // The int overload excludes list.Count, so the index is always valid for a non-empty list;
        // an empty list throws on indexing.
        int randomIndex = Random.Range(0, list.Count);
        return list[randomIndex];
    }
}
