using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Available templates for the player to run through.
/// </summary>
[Serializable]
public class Segments
{
    /// <summary>
    /// Segment prefabs are grouped by kind and each kind is a list of interchangeable templates.
    /// </summary>
    public List<GameObject> start;

    public List<GameObject> calmA;
    public List<GameObject> calmB;
    public List<GameObject> calmC;

    public List<GameObject> diffA;
    public List<GameObject> diffB;
    public List<GameObject> diffC;

    public List<GameObject> special;
}
