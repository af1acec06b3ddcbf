/*
 * Builds one zone of the run by appending segment type names to a shared list, choosing between
 * one or two segment configs with dice that limit how often the last choice repeats. Each config's
 * GetType may return one of its child types instead. After the loop, EnsureMinPlacement rewrites
 * parent entries so children reach their minimums. The last type and its run length go back
 * through ref parameters for the next zone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Zone
{
    /// <summary>
    /// Inclusive bounds of the zone length; with 3 and 5 the formula below yields 3, 4 or 5
    /// entries.
    /// </summary>
    public int countFrom;
    public int countTo;
    public bool reverseChance;
    /// <summary>
    /// When set, repeat limits continue from the previous zone's last type instead of starting
    /// fresh.
    /// </summary>
    public bool checkPreviousZone;
    public List<ZoneConfig> segments;
    public Anomalies anomalies;

    public void GenerateZone(List<string> zoneSegments, ref string lastType, ref int lastTypeCount, int zoneId)
    {
        if (segments.Count < 1 || segments.Count > 2)
        {
            throw new System.ArgumentOutOfRangeException("segments", "segments' count must be [1] or [2]");
        }

        // Start of this zone's entries, so the later replacement only touches this zone.
        var zoneStart = zoneSegments.Count;
        // The 0.99 lets truncation reach countTo: with 3 and 5, 2.99 times a value in [0,1]
        // truncates to 0, 1 or 2.
        var count = countFrom + (int)(Mathf.Abs(countTo - countFrom + 0.99f) * UnityEngine.Random.value);
        var i = 0;
        var lastId = -1;
        var lastRepeat = 0;

        if (!checkPreviousZone)
        {
            lastType = string.Empty;
            lastTypeCount = 0;
        }
        else
        {
            for (var s = 0; s < segments.Count; s++)
            {
                if (segments[s].type.ToLower() == lastType.ToLower())
                {
                    lastId = s;
                    lastRepeat = lastTypeCount;
                    break;
                }
            }
        }

        // Without reverseChance this is 0, so the first entry is config 0 whenever that config
        // scores 100.
        var initialChanceOverwrite = reverseChance ? Math.Min((int)((segments.Count - .01f) * UnityEngine.Random.value), segments.Count - 1) : 0;
        var dice = new int[segments.Count];
        var selectedId = -1;

        for (; i < count; i++)
        {
            selectedId = -1;
            for (var j = 0; j < segments.Count; j++)
            {
                var seg = segments[j];
                dice[j] = 0;

                if (i == 0)
                {
                    seg.Prepare();
                }

                // A config other than the one just used scores 100; the just-used one repeats only
                // by its repeat chance, within max and not before index when.
                if (lastId != j || segments.Count == 1)
                {
                    dice[j] = 100;
                }
                else if (seg.repeat > 0 && (lastRepeat <= seg.max || seg.max == 0) && seg.when <= i)
                {
                    dice[j] = seg.repeat;
                }
            }

            if (initialChanceOverwrite > -1 && dice[initialChanceOverwrite] == 100)
            {
                zoneSegments.Add(segments[initialChanceOverwrite].GetType(count - i));
                selectedId = initialChanceOverwrite;
            }
            else
            {
                var result = Mathf.RoundToInt(UnityEngine.Random.value * 100f);

                string type = null;
                // The first config whose dice is at least the roll is picked; a dice below 100
                // stops the loop, while a later 100 overrides an earlier one. With repeat 30, a
                // roll of 20 keeps the repeating config and 50 takes the other.
                for (var d = 0; d < segments.Count; d++)
                {
                    if (dice[d] > 0 && result <= dice[d])
                    {
                        type = segments[d].GetType(count - i);
                        selectedId = d;
                        if (dice[d] < 100)
                        {
                            break;
                        }
                    }
                }

                if (selectedId != -1)
                {
                    zoneSegments.Add(type);
                }
            }

            if (initialChanceOverwrite > -1)
            {
                initialChanceOverwrite = -1;
            }

            if (selectedId == -1)
            {
                throw new System.ArgumentException(string.Format("Zone[{0}] wrong configuration", zoneId));
            }

            if (lastId == selectedId)
            {
                lastRepeat++;
            }
            else
            {
                lastId = selectedId;
                lastRepeat = 1;
            }
        }

        // Runs after all entries exist so that unmet child minimums can overwrite parent entries.
        EnsureMinPlacement(zoneSegments, zoneStart);

        lastType = zoneSegments[zoneSegments.Count - 1];
        lastTypeCount = Utils.CountLastType(zoneSegments);
    }

    void EnsureMinPlacement(List<string> zone, int zoneStart)
    {
        foreach (var s in segments)
        {
            if (s.minChildPlacement > 0)
            {
                for (var i = 0; i < s.children.Count; i++)
                {
                    // Replaces as many parent entries as the child still lacks to reach its min.
                    if (s.children[i].min > 0 && s.children[i].min > s.children[i].tempOccurrence)
                    {
                        ReplaceInZone(zone, zoneStart, s.type, s.children[i].type, s.children[i].min - s.children[i].tempOccurrence);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Replaces up to count of this zone's entries equal to target, scanning from the end; fewer
    /// are replaced if not enough exist.
    /// </summary>
    void ReplaceInZone(List<string> zone, int zoneStart, string target, string type, int count)
    {
        for (var i = zone.Count - 1; i >= zoneStart; i--)
        {
            if (count <= 0)
            {
                break;
            }

            if (zone[i].ToLower() == target.ToLower())
            {
                zone[i] = type;
                count--;
            }
        }
    }
}
