/*
 * Static helpers for comparing rounded vectors, counting a trailing run of equal strings, and
 * detecting a turn between two tiles.
 */
using System.Collections.Generic;
using UnityEngine;

public class Utils
{
	public static bool AreRotateVectorsEqual(Vector3 v1, Vector3 v2)
	{
		return AreRotateVectorsEqual(v1, v2.x, v2.y, v2.z);
	}

	public static bool AreRotateVectorsEqual(Vector3 v1, float v2x, float v2y, float v2z)
	{
		// Components are rounded before comparing. For example, (0.49, 1, -0.51) equals (0, 1,
		// -1).
		return (Mathf.RoundToInt(v1.x) == Mathf.RoundToInt(v2x) && Mathf.RoundToInt(v1.y) == Mathf.RoundToInt(v2y) && Mathf.RoundToInt(v1.z) == Mathf.RoundToInt(v2z));
	}

    /// <summary>
    /// Counts how many entries at the end of the list match the last one, ignoring case. For
    /// example, ["a","B","b"] gives 2. The list must not be empty.
    /// </summary>
    public static int CountLastType(List<string> zone)
    {
        int count = 1;
        string lastZone = zone[zone.Count - 1].ToLower();

        for(int i = zone.Count - 2; i >= 0; i--)
        {
            if(zone[i].ToLower() == lastZone)
            {
                count++;
            }
            else
            {
                break;
            }
        }

        return count;
    }

    public static bool IsTurn(Tile t1, Tile t2)
    {
        // Both Direction and Destination must differ.
        return (t1.Direction != t2.Direction) && (t1.Destination != t2.Destination);
    }
}
