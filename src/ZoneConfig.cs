using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Configuration of a segment type within a zone and its repetition rules.
/// </summary>
[Serializable]
public class ZoneConfig
{
    public string type;
    [Range(0, 100)]
    public int repeat;
    public int max;
    public int when;
    public List<ZoneChild> children;
    /// <summary>
    /// Sum of outstanding child minimums; decremented as those children are placed.
    /// </summary>
    [NonSerialized]
    public int minChildPlacement;

    /// <summary>
    /// Resets child occurrences and sums the minimum child placements.
    /// </summary>
    public void Prepare()
    {
        minChildPlacement = 0;
        if (children != null)
        {
            foreach (var child in children)
            {
                child.tempOccurrence = 0;
                minChildPlacement += child.min;
            }
        }
    }

    /// <summary>
    /// Returns the selected type for insertion into a zone.
    /// </summary>
    /// <param name="remaining">remaining space in a row until end of the zone</param>
    public string GetType(int remaining)
    {
        string childSelected = null;
        if (children != null)
        {
            var diceTemp = Mathf.RoundToInt(UnityEngine.Random.value * 100f);
            for (var i = 0; i < children.Count; i++)
            {
                var child = children[i];
                // Once the remaining slots are no more than the outstanding minimums, unmet
                // children are forced in list order without a roll.
                if (minChildPlacement > 0 && remaining <= minChildPlacement && child.min > 0 && child.tempOccurrence < child.min)
                {
                    child.tempOccurrence++;
                    minChildPlacement--;
                    return child.type;
                }

                if (child.max == 0 || child.tempOccurrence < child.max)
                {
                    // One roll is shared by all children, so the first eligible child whose chance
                    // covers it wins; chance 0 still wins on a roll of 0.
                    if (diceTemp <= child.chance && childSelected == null)
                    {
                        child.tempOccurrence++;
                        if (child.min > 0 && child.tempOccurrence <= child.min)
                        {
                            minChildPlacement--;
                        }
                        childSelected = child.type;
                    }
                }
            }
        }

        if (childSelected != null)
        {
            return childSelected;
        }

        return type;
    }
}
