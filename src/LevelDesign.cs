using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Level design and content configuration for endless run.
/// </summary>
[Serializable]
public class LevelDesign
{
    /// <summary>
    /// Pools of segment templates grouped by kind, next to the zone list.
    /// </summary>
    public Segments segments;
    /// <summary>
    /// Zones run in list order; each call to GenerateZone receives its index as zoneId.
    /// </summary>
    public List<Zone> zones;

    /// <summary>
    /// Stars to collect per segment.
    /// </summary>
    public int starsRange;

    /// <summary>
    /// Stars from segment start.
    /// </summary>
    public int starsOffset;

    /// <summary>
    /// Segments generated before a special segment.
    /// </summary>
    public int specStep;

    /// <summary>
    /// Offset, number of segments a player will not see a special segment for.
    /// </summary>
    public int specPreOffset;
}
