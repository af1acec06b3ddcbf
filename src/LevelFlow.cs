using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// The level's plan, shared by all players: the zones give the order of segment types, a special
/// segment comes every specStep segments after specPreOffset, and the HollowSegments are built
/// one after another as the players need them.
/// </summary>
public class LevelFlow {

	public enum Mode {
		SINGLEPLAYER,
		MULTIPLAYER
	}

	// Tries with the intersection check before a segment is built without it.
	private const int BUILD_ATTEMPTS = 4;
	// Fields of one Tile.PersistState record.
	private const int TILE_RECORD_FIELDS = 11;

	private LevelDesign design;
	private HollowSegment first;
	private HollowSegment last;

	// Types of the zone being played, in order; the first entry is built next.
	private List<string> zoneSegments = new List<string> ();
	private int zoneIdx = -1;
	private string lastType = string.Empty;
	private int lastTypeCount;

	private int zoneSegmentsPlaced;
	private int nextSpecialAt;
	private int lastSpecialIdx = -1;

	private int zoneAnomalies;
	private int zoneAnomalyStep;

	public int LevelColorIdx { get; set; }

	public Mode mode {
		get { return LevelController.Instance.players.Count > 1 ? Mode.MULTIPLAYER : Mode.SINGLEPLAYER; }
	}

	public LevelFlow (LevelDesign design) {
		this.design = design;
		Reset ();
	}

	/// <summary>
	/// The start segment of the plan, built on first use.
	/// </summary>
	public HollowSegment First {
		get {
			if (first == null) {
				first = last = LevelBuilder.BuildStartSegment (design);
			}
			return first;
		}
	}

	/// <summary>
	/// The segment after seg, built when seg is the newest one; null when seg is not in the plan.
	/// </summary>
	public HollowSegment GetNext (HollowSegment seg) {
		if (seg != null && seg.next == null && seg == last) {
			AddSegment ();
		}
		return seg != null ? seg.next : null;
	}

	/// <summary>
	/// Drops the plan; the next First starts a new one from the first zone.
	/// </summary>
	public void Reset () {
		for (HollowSegment s = first; s != null; ) {
			HollowSegment n = s.next;
			s.Destroy ();
			s = n;
		}
		first = last = null;
		zoneSegments.Clear ();
		zoneIdx = -1;
		lastType = string.Empty;
		lastTypeCount = 0;
		zoneSegmentsPlaced = 0;
		nextSpecialAt = design != null ? design.specPreOffset : 0;
		lastSpecialIdx = -1;
	}

	private void AddSegment () {
		string type;
		if (design.specStep > 0 && zoneSegmentsPlaced == nextSpecialAt) {
			type = LevelBuilder.PREFABS_SPECIAL;
			nextSpecialAt += design.specStep;
		} else {
			if (zoneSegments.Count == 0) {
				GenerateNextZone ();
			}
			type = zoneSegments[0];
			zoneSegments.RemoveAt (0);
			zoneSegmentsPlaced++;
		}

		HollowSegment seg = BuildSegment (type);
		if (type == LevelBuilder.PREFABS_SPECIAL) {
			lastSpecialIdx = seg.typeIdx;
		}
		seg.prev = last;
		last.next = seg;
		last = seg;

		SetZoneAnomalies (seg);
		seg.ApplyAnomalies ();
	}

	/// <summary>
	/// Checked against the segments before it; a tile of the last segment becomes the dead end to
	/// turn away from after the first failure, and the last try goes without the check.
	/// </summary>
	private HollowSegment BuildSegment (string type) {
		HollowSegment seg = null;
		for (int i = 0; seg == null && i < BUILD_ATTEMPTS; i++) {
			HollowTile deadEnd = i > 0 ? last.tiles[0] : null;
			seg = LevelBuilder.BuildSegment (design, type, last, last, deadEnd, lastSpecialIdx, true);
		}
		if (seg == null) {
			seg = LevelBuilder.BuildSegment (design, type, last, last, null, lastSpecialIdx, false);
		}
		return seg;
	}

	/// <summary>
	/// Zones run in list order; after the last one it is played again and again.
	/// </summary>
	private void GenerateNextZone () {
		zoneIdx = Math.Min (zoneIdx + 1, design.zones.Count - 1);
		design.zones[zoneIdx].GenerateZone (zoneSegments, ref lastType, ref lastTypeCount, zoneIdx);

		Anomalies anom = design.zones[zoneIdx].anomalies;
		zoneAnomalies = 0;
		zoneAnomalyStep = anom != null ? anom.probabilityPerZone : 0;
	}

	/// <summary>
	/// Up to maxPerZone segments of a zone get its anomalies. The chance starts at
	/// probabilityPerZone percent and grows by probabilityStepPerZone after each miss.
	/// </summary>
	private void SetZoneAnomalies (HollowSegment seg) {
		Anomalies anom = zoneIdx >= 0 ? design.zones[zoneIdx].anomalies : null;
		if (anom == null || !anom.hasAnomalies || zoneAnomalies >= anom.maxPerZone) {
			return;
		}
		if (UnityEngine.Random.value * 100f <= zoneAnomalyStep) {
			seg.anom = anom;
			seg.animPathVicinity = anom.animPathVicinity;
			seg.animRandVicinity = anom.animRandomVicinity;
			zoneAnomalies++;
			zoneAnomalyStep = anom.probabilityPerZone;
		} else {
			zoneAnomalyStep += anom.probabilityStepPerZone;
		}
	}

	// STATE SAVING ---------------------------------------

	/// <summary>
	/// The colour index, then the player's segments from its position on, each starting with "s".
	/// Null when there is nothing to save.
	/// </summary>
	public string GetPersistentStateForPlayer (PlayerGuidance pg) {
		if (pg == null) {
			return null;
		}
		StringBuilder segments = new StringBuilder ();
		pg.PersistState (segments);
		if (segments.Length == 0) {
			return null;
		}
		return LevelColorIdx.ToString () + segments.ToString ();
	}

	// STATE LOADING	------------------------------------

	/// <summary>
	/// Makes the saved segments the start of a new plan. Text it cannot read leaves the plan as it
	/// was and returns false.
	/// </summary>
	public bool InitializeWithState (string s) {
		if (string.IsNullOrEmpty (s)) {
			return false;
		}
		string[] parts = s.Split ('s');
		int colorIdx;
		if (parts.Length < 2 || !int.TryParse (parts[0], out colorIdx)) {
			return false;
		}
		List<HollowSegment> segs = new List<HollowSegment> ();
		for (int i = 1; i < parts.Length; i++) {
			HollowSegment seg = ReadSegment (parts[i]);
			if (seg == null) {
				return false;
			}
			segs.Add (seg);
		}

		Reset ();
		LevelColorIdx = colorIdx;
		for (int i = 0; i < segs.Count; i++) {
			if (i == 0) {
				first = segs[i];
			} else {
				segs[i].prev = last;
				last.next = segs[i];
			}
			last = segs[i];
		}
		return true;
	}

	/// <summary>
	/// One segment record: its tiles, then for a special segment "a|", the split index and the
	/// alternative path's tiles.
	/// </summary>
	private static HollowSegment ReadSegment (string text) {
		string[] parts = text.Split ('a');
		if (parts.Length > 2) {
			return null;
		}
		List<HollowTile> tiles = ReadTiles (SplitFields (parts[0]), 0);
		if (tiles == null || tiles.Count == 0) {
			return null;
		}
		if (parts.Length == 1) {
			return new HollowSegment (tiles, null, -1);
		}

		string[] alt = SplitFields (parts[1]);
		int split;
		if (alt.Length < 1 || !int.TryParse (alt[0], out split) || split < 0 || split >= tiles.Count - 1) {
			return null;
		}
		List<HollowTile> altTiles = ReadTiles (alt, 1);
		if (altTiles == null || altTiles.Count == 0) {
			return null;
		}
		HollowSegment seg = new HollowSegment (tiles, altTiles, LevelBuilder.PREFABS_SPECIAL, -1);
		seg.splitIdx = split;
		return seg;
	}

	private static string[] SplitFields (string text) {
		return text.Split (new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
	}

	/// <summary>
	/// Reads Tile.PersistState records: type, obscure, position, direction, save me index, star
	/// and alternative path flag. Numbers are read in the culture they were written in.
	/// </summary>
	private static List<HollowTile> ReadTiles (string[] f, int start) {
		if ((f.Length - start) % TILE_RECORD_FIELDS != 0) {
			return null;
		}
		List<HollowTile> tiles = new List<HollowTile> ();
		for (int i = start; i < f.Length; i += TILE_RECORD_FIELDS) {
			int type, obscure, saveMeIdx, star, alt;
			float x, y, z, dx, dy, dz;
			if (!int.TryParse (f[i], out type) || type < Tile.TILE_CONST_AXIS_X || type > Tile.TILE_CONST_AXIS_Z
				|| !int.TryParse (f[i + 1], out obscure)
				|| !float.TryParse (f[i + 2], out x) || !float.TryParse (f[i + 3], out y) || !float.TryParse (f[i + 4], out z)
				|| !float.TryParse (f[i + 5], out dx) || !float.TryParse (f[i + 6], out dy) || !float.TryParse (f[i + 7], out dz)
				|| !int.TryParse (f[i + 8], out saveMeIdx) || !int.TryParse (f[i + 9], out star) || !int.TryParse (f[i + 10], out alt)) {
				return null;
			}
			tiles.Add (new HollowTile (type, new Vector3 (x, y, z), new Vector3 (dx, dy, dz), obscure == 1, saveMeIdx, star == 1, alt == 1));
		}
		return tiles;
	}
}
