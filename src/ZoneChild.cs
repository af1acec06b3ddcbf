using System;
using UnityEngine;

/// <summary>
/// Child configuration of a parent which allow to follow a specific rules of happening.
/// </summary>
[Serializable]
public class ZoneChild
{
    /// <summary>
    /// Type placed instead of the parent's own type when this child is picked.
    /// </summary>
    public string type;
    [Range(0, 100)]
    public int chance;
    /// <summary>
    /// 0 means no cap on picks per zone.
    /// </summary>
    public int max;
    public int min;
    /// <summary>
    /// Per-zone counter reset by ZoneConfig.Prepare and never saved.
    /// </summary>
    [NonSerialized]
    public int tempOccurrence;
}
