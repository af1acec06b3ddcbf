/*
 * Builds level track geometry as lists of HollowTile values. It picks a random segment prefab from
 * a LevelDesign and turns the prefab's child transforms into metadata columns of direction, plane
 * change and sideways turn. ConstructTileSegment walks those columns recursively, placing each
 * tile relative to the previous one. When a tile collides with recent tiles of earlier segments or
 * with the segment built so far, it backtracks by flipping the turn side. Special segments chain
 * three named child groups into one main path and then place a separate alternate path that
 * branches from it. Save-me tiles are placed behind a given tile by trying six placement modes
 * against the live SegmentFlow chain.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class LevelBuilder
{
    private static Dictionary<string, int> br;

	#region Constants
	/// <summary>
	/// These are lowercase so they match GetPrefabs' switch, which lowercases its input before
	/// comparing.
	/// </summary>
	public const string PREFABS_START = "start";
	public const string PREFABS_SPECIAL = "spec";

	/// <summary>
	/// Tile plane kinds, chosen in GenerateMetaData from which Euler angle is non-zero, testing x
	/// first, then y, else Z. DetermineDirection treats TYPE_X as moving on x/z, TYPE_Y on z/y and
	/// TYPE_Z on y/x.
	/// </summary>
	private const int TYPE_Y = 1;
	private const int TYPE_X = 2;
	private const int TYPE_Z = 3;
	/// <summary>
	/// Upper bound of the save-me mode loop: CreateSaveMeTiles tries modes 1 through 6, and
	/// DetermineSaveMeType leaves type at -1 for any mode at or above this value.
	/// </summary>
	private const int SAVE_ME_CLIENT_OPTIONS = 7;
	#endregion

    #region Gen Level
    /// <summary>
    /// Gets the prefabs.
    /// </summary>
    /// <returns>
    /// The prefabs.
    /// </returns>
    /// <param name='type'>
    /// Type.
    /// </param>
    private static List<GameObject> GetPrefabs(LevelDesign design, string type)
	{
		// Only the input is lowercased before matching. An unmapped name throws an
		// ArgumentException rather than returning null, so callers never receive a null list from
		// here.
		switch (type.ToLower())
		{
			case PREFABS_START: return design.segments.start;
			case "calma": return design.segments.calmA;
			case "calmb": return design.segments.calmB;
			case "calmc": return design.segments.calmC;
			case "diffa": return design.segments.diffA;
			case "diffb": return design.segments.diffB;
			case "diffc": return design.segments.diffC;
			case PREFABS_SPECIAL: return design.segments.special;
			default: throw new ArgumentException(string.Format("Unknown level name [{0}]", type));
		}
	}

    private static int GetRandomGameObjectIdx(List<GameObject> segments, int ignoreIdx)
    {
		// Random.value can return exactly 1, which would give Count; the check below clamps that
		// to the last index. An empty list ends at -1.
		int idx = (int)(UnityEngine.Random.value * segments.Count);
		if (idx == segments.Count) {
			idx--;
		}
		
		// Avoids repeating the prefab just used by moving to a neighbour. With Count 3 and
		// ignoreIdx 2, a draw of 2 becomes 1; with ignoreIdx 0, a draw of 0 becomes 1. With a
		// single prefab the repeat is allowed.
		if (ignoreIdx == idx && segments.Count > 1) {
			idx = idx + 1 >= segments.Count ? idx - 1 : idx + 1;
		}
		
		return idx;
    }

    private static bool IsDiffSegment(string type)
    {
        // Null counts as non-diff, so a first segment with no previous type passes through.
        // Matches diffA, diffB and diffC in any letter case.
        return type != null && type.ToLower().StartsWith("diff");
    }
    
    private static bool IsLevelDesignValid(LevelDesign design)
    {
        // Requires at least one zone and a non-empty list for every segment kind, since
        // GetRandomGameObjectIdx cannot pick a valid index from an empty list.
        return design != null && 
            design.segments != null && 
            design.zones != null && design.zones.Count > 0 &&
            design.segments.start != null && design.segments.start.Count > 0 &&
            design.segments.calmA != null && design.segments.calmA.Count > 0 &&
            design.segments.calmB != null && design.segments.calmB.Count > 0 &&
            design.segments.calmC != null && design.segments.calmC.Count > 0 &&
            design.segments.diffA != null && design.segments.diffA.Count > 0 &&
            design.segments.diffB != null && design.segments.diffB.Count > 0 &&
            design.segments.diffC != null && design.segments.diffC.Count > 0 &&
            design.segments.special != null && design.segments.special.Count > 0;
    }

	/// <summary>
	/// Starts the level at the origin: with no previous tile, the first tile sits at Vector3.zero
	/// as TYPE_X. Because the direction passed is non-zero, the prefab's own first metadata
	/// direction is not substituted for it.
	/// </summary>
	public static HollowSegment BuildStartSegment(LevelDesign design)
	{
		// Random.value * 2 < 1 is a coin flip between heading right and heading forward.
		Vector3 direction = UnityEngine.Random.value * 2 < 1 ? Vector3.right : Vector3.forward;
		
		// No level or dead end is passed, so only the segment's own tiles are tested for overlap.
		return BuildSegment(design, PREFABS_START, null, direction, null, null, null, -1, -1, true);
    }
	
	/// <summary>
	/// Builds a segment from facts about the last segment.
	/// </summary>
	/// <returns>
	/// The segment.
	/// </returns>
	/// <param name='type'>
	/// Segment Type.
	/// </param>
	/// <param name='lastSegment'>
	/// Last segment before instance creation of the new segment.
	/// </param>
	public static HollowSegment BuildSegment(LevelDesign design, string type, HollowSegment lastSegment, HollowSegment level, HollowTile deadEnd, int lastSpecialIdx, bool checkIntersect)
	{
        // Last Tile
		HollowTile lastTile = lastSegment != null ? lastSegment.tiles[lastSegment.tiles.Count - 1] : null;
        
        // Last Direction
        Vector3 direction = lastTile != null ? lastTile.Direction : Vector3.zero;

		// lastSegment must hold at least one tile. Passing its type and typeIdx lets the private
		// overload avoid picking the same prefab twice in a row. With no previous segment the
		// direction is Vector3.zero, which makes the overload fall back to the prefab's first
		// metadata direction.
		return BuildSegment(design, type, lastTile, direction, level, deadEnd,
            lastSegment != null ? lastSegment.type : null, lastSegment != null ? lastSegment.typeIdx : -1,
            lastSpecialIdx, checkIntersect);
	}
	
	/// <summary>
	/// Builds a segment from facts about the last segment.
	/// </summary>
	/// <returns>
	/// The segment.
	/// </returns>
	/// <param name='type'>
	/// Segment Type.
	/// </param>
	/// <param name='lastTile'>
	/// Last tile before instance creation of the new segment.
	/// </param>
	/// <param name='direction'>
	/// Last direction.
	/// </param>
	/// <param name='lastIdx'>
	/// If type is the same as lastSegment type then this is the index of the last segment
	/// so we don't repeat segments aka don't allow for equal both equal indexes to get picked.
	/// </param>
	private static HollowSegment BuildSegment(LevelDesign design, string type, HollowTile lastTile,
            Vector3 direction, HollowSegment level, HollowTile deadEnd, string lastSegmentType, int lastIdx, int lastSpecialIdx, bool checkIntersect = true)
    {
		// An unknown type name throws here, before anything is built.
		List<GameObject> segments = GetPrefabs(design, type);
		
		// The same-type comparison ignores case, so the previous index is avoided whenever the
		// type names match apart from case.
		int idx = lastSegmentType != null && type.ToLower().Equals(lastSegmentType.ToLower()) ? lastIdx : -1;
		// When the previous segment was of another type, a special segment can still avoid the
		// prefab given by lastSpecialIdx.
		if (idx < 0 && type == PREFABS_SPECIAL) {
			idx = lastSpecialIdx;
        }

		int typeIdx = GetRandomGameObjectIdx(segments, idx);
		
		GameObject segment = segments[typeIdx];

        // Special segments are laid out from named child groups; all others are laid out from the
        // prefab's direct children.
        if (PREFABS_SPECIAL.Equals(type)) {
			return BuildSpecialSegment(segment, typeIdx, lastTile, direction, level, deadEnd, lastSegmentType, checkIntersect);
        } else {
            Vector3[,] meta = GetSegmentMetaData(segment.transform);
			// Reached only by a segment with no previous tile and no chosen direction. Here
			// meta[0,0] is Vector3.forward, set by GetSegmentMetaData for its anchor column.
			if (lastTile == null && direction == Vector3.zero) {
				direction = meta[0,0];
			}
			
			return BuildTilesFromMeta(type, typeIdx, meta, lastTile, direction, level, deadEnd, checkIntersect);
        }
    }

	/// <summary>
	/// Special Segments are different in a way that it needs to clone an extra tile at the end.
	/// 
	/// In addition to this, Special Segments are built randomly to be above ground level or below ground level.
	/// 
	/// This adds another element of randomness to the secondary path that runs on the track (or lava).
	/// 
	/// To achieve this special premise, we are going to still follow the metadata process but we are going to apply 
	/// it in two segments.
	/// 
	/// The First will be the main path so the secondary path starts
	/// The Second will be the seconary path because the player will pass over it.
	/// </summary>
	/// <returns>
	/// The special segment.
	/// </returns>
	/// <param name='segment'>
	/// Segment.
	/// </param>
	/// <param name='segIdx'>
	/// Seg applying idx.
	/// </param>
	private static HollowSegment BuildSpecialSegment(GameObject segment, int segIdx, HollowTile lastTile,
            Vector3 direction, HollowSegment level, HollowTile deadEnd, string lastSegmentType, bool checkIntersect)
    {
		// Each special prefab needs children named Ent1, Main, Ent2 and Alt. For a missing name
		// FindChild returns null, and the chained gameObject access then throws.
		Transform ent1 = segment.transform.FindChild("Ent1").gameObject.transform;
		Vector3[,] meta1 = GetSegmentMetaData(ent1);
		Transform main = segment.transform.FindChild("Main").gameObject.transform;
		// The groups are chained in path order, each call continuing the previous array, so meta3
		// holds every Ent1, Main and Ent2 child in sequence. For example, 3, 4 and 2 children give
		// 3, 7 and 9 columns. The explicit last transform makes Main's first child measure against
		// Ent1's last child.
		Vector3[,] meta2 = GetSegmentMetaData(main, meta1, ent1.GetChild(ent1.childCount - 1));
		Transform ent2 = segment.transform.FindChild("Ent2").gameObject.transform;
		Vector3[,] meta3 = GetSegmentMetaData(ent2, meta2, main.GetChild(main.childCount - 1));
		
		// Random initial side for the first tile's sideways offset.
		int coef = UnityEngine.Random.value < 0.5f ? 1 : -1;
		// controlFlag counts attempts and picks the mode. After a diff segment it starts at 2, so
		// a single attempt runs with startCoef 1 and specialFlag 1, placing the first tile
		// straight ahead. Otherwise three attempts run: flags 1 and 2 use specialFlag 2 with coef
		// and then -coef as the side, and flag 3 falls back to the straight mode.
		int controlFlag = IsDiffSegment(lastSegmentType) ? 2 : 0;
		bool success = false;
		
		do {
			controlFlag++;
			int startCoef = controlFlag > 2 ? 1 : coef;
			List<HollowTile> result = new List<HollowTile>();
			
			// Under a non-zero specialFlag any intersection fails immediately without trying the
			// other side, so each attempt succeeds or fails as a whole.
			success = ConstructTileSegment(meta3, 0, lastTile, direction, level, result, startCoef, 1, false, null, controlFlag > 2 ? 1 : 2, checkIntersect);
			if (success && result != null && result.Count >= 2) {
				// The alternate path branches from the second main tile, so a main path with fewer
				// than two tiles cannot host it.
				HollowTile origin = result[1];
				
				// ALT Tiles
				Transform altTransform = segment.transform.FindChild("Alt").gameObject.transform;
				// First try: the alt children continue forward from Ent1's last child, using the
				// direction recorded for that child as the turn reference.
				Vector3[,] altMeta = GetSpecialAltMetaData(altTransform, ent1.GetChild(ent1.childCount - 1),
                    meta1[0, ent1.childCount - 1], false, origin);
				
				List<HollowTile> alt = new List<HollowTile>();
				// specialFlag 3 makes even the first alt tile go through CalculatePosition
				// relative to origin, instead of being offset beside it.
				success = ConstructTileSegment(altMeta, 0, origin, origin.Direction, level, alt, 1, 1, false, null, 3, checkIntersect);
				
				// Second try: the alt children are read in reverse from Ent2's first child, so the
				// alternate path is laid from the far end. alt is emptied before reuse.
				if (!success) {
					alt.Clear();
					altMeta = GetSpecialAltMetaData(altTransform, ent2.GetChild(0), meta3[0, 0], true, origin);
					success = ConstructTileSegment(altMeta, 0, origin, origin.Direction, level, alt, 1, 1, false, null, 3, checkIntersect);
				}
				
                if (success) {
			    	return new HollowSegment(result, alt, PREFABS_SPECIAL, segIdx);
                }
			}

			// Flips the side for the next attempt. The loop ends on success or once controlFlag
			// reaches 3.
			coef *= -1;
		} while (!success && controlFlag < 3);
		
		// Reached when every attempt failed, or when an attempt succeeded with fewer than two main
		// tiles, which also ends the loop.
		return null;
    }

    /// <summary>
    /// Both the first tile's side and the turn side are coin flips. specialFlag 0 enables dead-end
    /// steering, self-intersection checks and backtracking. A null result means no layout of this
    /// prefab fitted.
    /// </summary>
    private static HollowSegment BuildTilesFromMeta(string type, int typeIdx, Vector3[,] meta, HollowTile lastTile, Vector3 lastDir, HollowSegment level, HollowTile deadEnd, bool checkIntersect)
    {
        List<HollowTile> result = new List<HollowTile>();
        bool success = ConstructTileSegment(meta, 0, lastTile, lastDir, level, result,
            UnityEngine.Random.value < 0.5f ? 1 : -1,
            UnityEngine.Random.value < 0.5f ? 1 : -1,
            false, deadEnd, 0, checkIntersect);

        return success ? new HollowSegment(result, type, typeIdx) : null;
    }

    /// <summary>
    /// Places the tile for one meta column, appends it to result and recurses for the next column,
    /// returning true only when every remaining column was placed. Each column may try the other
    /// side once: coef for the first tile, subCoef for a turn tile. A flip made because of a
    /// collision is final, while a flip after a failed tail retries the whole tail. On failure the
    /// added tile is removed and its obscure marks undone, so result is restored for the caller.
    /// </summary>
    private static bool ConstructTileSegment(Vector3[,] meta, int index, HollowTile lastTile,
            Vector3 lastDirection, HollowSegment level, List<HollowTile> result, int startCoef, int turnCoef,
            bool hasTurned, HollowTile deadEnd, int specialFlag, bool checkIntersect)
    {
        // coef is the side for a first tile joined to an existing tile, and subCoef the side for
        // turn tiles. Both are handed down, so a flip made here carries into later columns.
        int coef = startCoef;
        int subCoef = turnCoef;
        bool changed = false;

        Vector3 changeDirection = meta[2, index];
		// c is the side actually applied to this tile.
		int c = turnCoef;
        if (index == 0 && lastTile != null) {
            c = startCoef;
		}
		
		int tileType = -1;
		
        Vector3 currentPosition = GetTilePosition(meta, index, lastTile, lastDirection,
            c, out tileType, specialFlag);

        // With a dead end to steer away from, both sides are computed and the one farther from it
        // is kept; a tie keeps the original side. The flipped coefficient is carried into later
        // columns, so the rest of the segment keeps that side.
        if (deadEnd != null && specialFlag == 0) {
            float best = Vector3.Distance(currentPosition, deadEnd.TruePosition);

            int altType = -1;
            Vector3 altPosition = GetTilePosition(meta, index, lastTile, lastDirection,
                c * -1, out altType, specialFlag);

            float altBest = Vector3.Distance(altPosition, deadEnd.TruePosition);

            if (altBest > best) {
                currentPosition = altPosition;
                tileType = altType;

                c *= -1;
                if (index == 0 && lastTile != null) {
                    coef *= -1;
                } else {
                    subCoef *= -1;
                }
            }
        }
        
        bool approaching = false;
        bool approachingAlt = false;
        List<HollowTile> obscuringTiles = new List<HollowTile>();
        List<HollowTile> altObscuringTiles = new List<HollowTile>();

        bool intersects = false;
        // First check, against recent tiles of earlier segments. For column 0 the newest segment's
        // last tile is skipped, since the new tile borders it.
        if (checkIntersect)
            intersects = HasIntersection(level, result, currentPosition, tileType, index == 0,
                ref approaching, obscuringTiles);

        // Second check, against this segment's own tiles minus the last one, which is the adjacent
        // predecessor. Special layouts skip this check.
        if (checkIntersect && !intersects && specialFlag == 0) {
            intersects = HasIntersection(result, 0, currentPosition, tileType,
                true, ref approachingAlt, altObscuringTiles);
        }

        if (intersects) {
			if (specialFlag > 0) {
				return false;
			}
            // A column-0 tile can always switch side. A later tile can switch only if its column
            // has a turn and either no earlier column in this segment turned or a dead end is
            // being avoided.
            if (index == 0) {
                // in this case, the direction should technically not be valid as it doesnt have a change in direction.
                coef *= -1;
                c = coef;
            } else {
                if (changeDirection != Vector3.zero && (!hasTurned || deadEnd != null)) {
                    subCoef *= -1;
                    c = subCoef;
                } else {
                    return false;
                }
            }

            // Marks this column's alternative as spent, so a later tail failure cannot flip it
            // back.
            changed = true;

            currentPosition = GetTilePosition(meta, index, lastTile, lastDirection,
                c, out tileType, specialFlag);

            approaching = false;
            approachingAlt = false;
            obscuringTiles.Clear();
            altObscuringTiles.Clear();

            if (checkIntersect)
                intersects = HasIntersection(level, result, currentPosition, tileType, index == 0,
                    ref approaching, obscuringTiles);
            if (checkIntersect && !intersects && specialFlag == 0) {
                intersects = HasIntersection(result, 0, currentPosition, tileType,
                    true, ref approachingAlt, altObscuringTiles);
            }

            // Both sides collide, so the caller must backtrack.
            if (intersects) {
                return false;
            }
        }

        // Actually determine direction.
        Vector3 tileDirection = lastTile != null ? DetermineDirection(currentPosition, Vector3.one,
            tileType, lastTile.TruePosition, lastTile.LocalScale, lastTile.Type) : lastDirection;

        // Create Tile for this round of loop.
        HollowTile tile = new HollowTile(tileType, currentPosition, tileDirection, approaching || approachingAlt,
            0, false, false);

		// approaching is set when a proximity check reported the new tile as the covering one.
		result.Add(tile);

        // Existing tiles the new tile was found to cover are flagged now and unflagged if the tail
        // fails, which keeps the marks in step with result.
        foreach (HollowTile obscuringTile in obscuringTiles) {
            obscuringTile.ObscureOtherTile = true;
        }

        foreach (HollowTile obscuringTile in altObscuringTiles) {
            obscuringTile.ObscureOtherTile = true;
        }

        // The next column normally continues from this tile's own direction. A column-0 tile
        // joined to an existing tile in mode 0 or 1 passes on the incoming direction instead.
        Vector3 carriedDirection = lastDirection;
        if (index != 0 || lastTile == null || specialFlag > 1) {
            carriedDirection = tileDirection;
        }

        // If this is not last iteration continue on the waves baby ;)
		if (index < meta.GetLength(1) - 1) {
			// Recursion depth equals the column count; the last column ends the chain by returning
			// true.
			bool rslt = ConstructTileSegment(meta, index + 1, tile, carriedDirection, level,
                result, coef, subCoef, hasTurned || changeDirection != Vector3.zero, deadEnd,
                specialFlag, checkIntersect);
			
            // The tail could not be placed from this tile, so its marks are undone and it is
            // removed before deciding whether to retry.
            if (!rslt) {
                foreach (HollowTile obscuringTile in obscuringTiles) {
                    obscuringTile.ObscureOtherTile = false;
                }

                foreach (HollowTile obscuringTile in altObscuringTiles) {
                    obscuringTile.ObscureOtherTile = false;
                }

				// remove tile from tiles array
				result.Remove(tile);

				// A column that already flipped after a collision, or any special layout, gives up
				// here and lets its caller backtrack.
				if (changed || specialFlag > 0) {
					return false;
				}

				if (index == 0) {
					coef *= -1;
					c = coef;
				} else {
					if (changeDirection != Vector3.zero && (!hasTurned || deadEnd != null)) {
						subCoef *= -1;
						c = subCoef;
					} else {
						return false;
					}
				}

                // Retries with the opposite side and repeats the same intersection checks against
                // the restored result.
                currentPosition = GetTilePosition(meta, index, lastTile, lastDirection,
                    c, out tileType, specialFlag);

                approaching = false;
                approachingAlt = false;
                obscuringTiles.Clear();
                altObscuringTiles.Clear();

                if (checkIntersect)
                    intersects = HasIntersection(level, result, currentPosition, tileType, index == 0,
                        ref approaching, obscuringTiles);
                if (checkIntersect && !intersects && specialFlag == 0) {
                    intersects = HasIntersection(result, 0, currentPosition, tileType,
                        true, ref approachingAlt, altObscuringTiles);
                }
                
				if (intersects) {
					return false;
				}

                // Actually determine direction.
                tileDirection = lastTile != null ? DetermineDirection(currentPosition, Vector3.one,
                    tileType, lastTile.TruePosition, lastTile.LocalScale, lastTile.Type) : lastDirection;
				
				// Create Tile for this round of loop.
                tile = new HollowTile(tileType, currentPosition, tileDirection,
                    approaching || approachingAlt, 0, false, false);

                result.Add(tile);

                foreach (HollowTile obscuringTile in obscuringTiles) {
                    obscuringTile.ObscureOtherTile = true;
                }

                foreach (HollowTile obscuringTile in altObscuringTiles) {
                    obscuringTile.ObscureOtherTile = true;
                }

                // The specialFlag > 1 test of the first attempt is not needed here, because
                // special layouts have already returned above.
                if (index != 0 || lastTile == null) {
                    carriedDirection = tileDirection;
				}
				
				// Second and last attempt at the tail; its outcome becomes this column's result.
				rslt = ConstructTileSegment(meta, index + 1, tile, carriedDirection, level, result,
                    coef, subCoef, hasTurned || changeDirection != Vector3.zero, deadEnd,
                    specialFlag, checkIntersect);
				if (!rslt) {
                    foreach (HollowTile obscuringTile in obscuringTiles) {
                        obscuringTile.ObscureOtherTile = false;
                    }

                    foreach (HollowTile obscuringTile in altObscuringTiles) {
                        obscuringTile.ObscureOtherTile = false;
                    }

					// remove tile from tiles array
					result.Remove(tile);
				}
				
				return rslt;
			}
		}

		// Reached by the last column, or by any column whose tail succeeded on the first try.
		return true;
	}

	/// <summary>
	/// Computes where a column goes and its plane type. The first tile with no previous tile goes
	/// at the origin as TYPE_X. A column-0 tile joined to a previous tile keeps that tile's type
	/// and sits one unit away: straight ahead in mode 1, otherwise one unit to the coef side. Every
	/// other tile, and column 0 in mode 3, goes through CalculatePosition, where meta[1,index]
	/// equal to Vector3.one means a plane change.
	/// </summary>
	private static Vector3 GetTilePosition(Vector3[,] meta, int index, HollowTile lastTile,  Vector3 lastDirection,
        float coef, out int tileType, int specialFlag)
    {
		Vector3 position = meta[1, index];
		Vector3 changeDirection = meta[2, index];
		
		Vector3 tilePos = Vector3.zero;
		tileType = TYPE_X;
		if (lastTile != null) {
            if (index == 0 && specialFlag != 3) {
                tilePos = new Vector3(lastTile.TruePosition.x, lastTile.TruePosition.y, lastTile.TruePosition.z);
                if (specialFlag == 1) {
                    tilePos += lastDirection;
                } else {
                    tilePos += GetSamePlaneDirectionVector(lastTile.Type, lastDirection, Vector3.right * coef);
                }

                tileType = lastTile.Type;
			} else {
				return CalculatePosition(lastTile.TruePosition, lastTile.Type,
                    lastDirection, position == Vector3.one, changeDirection, coef, out tileType);
			}
		}
		
		return tilePos;
    }
    
    /// <summary>
    /// Scans earlier segments newest first, limited to 25 tiles counting those already in result.
    /// Example: with 5 tiles in result the budget is 20. A newest segment of 8 tiles is checked
    /// fully, leaving 12; an older segment of 15 tiles is checked from index 3, covering its last
    /// 12, and the scan then stops.
    /// </summary>
    private static bool HasIntersection(HollowSegment level, List<HollowTile> result, Vector3 position, int tileType,
        bool isFirst, ref bool proximityAlert, List<HollowTile> obscuringTiles)
    {
        if (level != null) {
			// level may be any segment of the linked chain; walking next to the end finds the
			// newest segment before scanning backwards through prev.
			HollowSegment l = level;
			while (l.next != null) l = l.next;

			int counter = 25 - result.Count;

			while (l != null && counter > 0) {
				counter -= l.tiles.Count;

                // Only the newest segment's last tile is ever skipped, and only for column 0.
                // Alternate tiles are checked in full and do not count against the budget.
                bool obstruction = HasIntersection(l.tiles, counter < 0 ? counter * -1 : 0, position, tileType,
                    isFirst && l.next == null, ref proximityAlert, obscuringTiles);

				if (!obstruction && l.altTiles != null) {
                    obstruction = HasIntersection(l.altTiles, 0, position, tileType,
                        false, ref proximityAlert, obscuringTiles);
				}

				if (obstruction) {
					return true;
				}
				
				l = l.prev;
			}
		}
		
		return false;
    }

    /// <summary>
    /// Checks tiles from startIdx to the end, optionally leaving out the final tile, and stops at
    /// the first collision. Proximity results therefore cover only the tiles checked before it.
    /// </summary>
    private static bool HasIntersection(List<HollowTile> level, int startIdx, Vector3 position, int tileType,
        bool skipLastHollowTile, ref bool proximityAlert, List<HollowTile> obscuringTiles)
    {
        if (level != null) {
			int end = level.Count;
			if (skipLastHollowTile) {
				end--;
            }
			
			for (int i = startIdx; i < end; i++) {
                bool obstructed = HasIntersectionWithTile(
                    level[i].TruePosition, level[i].Type, position, tileType,
                    ref proximityAlert, obscuringTiles, level, i, false);

                if (obstructed) {
					return true;
				}
			}
		}
		
		return false;
    }
    
    /// <summary>
    /// Works on the new tile's offset from the existing one in integer tenths of a unit, so small
    /// float errors cancel. Returns true on overlap. Otherwise, when a list and index are given and
    /// touching sides are not allowed, it runs the obscure check: proximityAlert is set if the new
    /// tile covers the other, or the other tile is added to obscuringTiles if it is covered. Every
    /// call in this class passes allowTouchSides false.
    /// </summary>
    public static bool HasIntersectionWithTile(Vector3 hollowPosition, int hollowType,
        Vector3 position, int tileType, ref bool proximityAlert, List<HollowTile> obscuringTiles,
        List<HollowTile> level, int levelIdx, bool allowTouchSides = false)
    {
        // This is the simplified calculation where a vector3 is just the absolute distance between tiles
        // As for instance.
        // planetileX.1 = (0, 0, 0);
        // planetileX.2 = (10, 0, 0);
        // The distance between both is: planetileX.2 - planetileX.1 = (10, 0, 0);
        //
        // However, since in actual fact the Y axis might change between tiles then it
        // is better to do the simplified calculation front to end instead (that is, p2 - p1 but not the
        // reverse p1 - p2).
        Vector3 calculated = position - hollowPosition;

        // Example: an offset of (1, 0.5, 0) gives x 10, y 5 and z 0.
        int x = Mathf.RoundToInt(calculated.x * 10);
        int y = Mathf.RoundToInt(calculated.y * 10);
        int z = Mathf.RoundToInt(calculated.z * 10);

        // Note: xy == zy really means planetile1 = forward and planetile2 = right
        // Here we check intersects between tiles of same type.
        if (tileType == hollowType) {
            int offset1 = 0;
            int offset2 = 0;

            if (tileType == TYPE_X) {
                offset1 = x + y;
                offset2 = z + y;
            } else if (tileType == TYPE_Y) {
                offset1 = y + x;
                offset2 = z - x;
            } else {
                offset1 = x - z;
                offset2 = y + z;
            }
            
            // With touching allowed, the window shrinks to under one unit on both combined
            // offsets.
            if (allowTouchSides) {
                if (Mathf.Abs(offset1) < 10 && Mathf.Abs(offset2) < 10) return true;
            } else {
                if (Mathf.Abs(offset1) < 15 && Mathf.Abs(offset2) < 15) {
                    if (Mathf.Abs(offset1) == 10 && Mathf.Abs(offset2) == 10) {
                        // TOUCH SIDE
                    } else {
                        return true;
                    }
                }
			}

            // The obscure check runs only when no overlap was found above.
            if (level != null && levelIdx >= 0 && !allowTouchSides) {
                int obscureIdx = CheckForObscureTilesSamePlane(tileType, position, hollowPosition, levelIdx,
                    x, y, z, offset1, offset2);

                // -1 means the new tile covers the other, an index means that tile is covered, and
                // -2 means neither.
                if (obscureIdx == -1) {
                    proximityAlert = true;
                } else if (obscuringTiles != null && obscureIdx >= 0) {
                    obscuringTiles.Add(level[obscureIdx]);
                }
            }
        } else {
            //					x
            //					|
            //					|
            //					|
            //				    O ------ z
            //				   /
            //				  /
            //				 y
            //
            // In this case we are checking for combination:
            // xy vs. zy (ex. planetile1 = forward; planetile2 = right)
            // xy vs. xz (ex. planetile1 = forward; planetile2 = up)
            // zy vs. xz (ex. planetile1 = right; planetile2 = up)
            //

            int one = x + y;
            // z is reused as the second combined offset, z + y. The three branches below cover the
            // X-Y, X-Z and Y-Z type pairs, each with its own overlap rule inside the 1.5 unit box.
            z += y;
            
            if (Mathf.Abs(one) < 15 && Mathf.Abs(z) < 15) {
                if ((tileType == TYPE_X || hollowType == TYPE_X) &&
                    (tileType == TYPE_Y || hollowType == TYPE_Y)) {
                    if (allowTouchSides) {
                        if (Mathf.Abs(one) < 10 && Mathf.Abs(z) < 15 && Mathf.Abs(z - one) < 15) {
                            return true;
                        }
                    } else {
                        if (Mathf.Abs(z) < 5 || Mathf.Abs(z - one) < 15) {
                            return true;
                        }
                    }
                } else if ((tileType == TYPE_X || hollowType == TYPE_X) &&
                    (tileType == TYPE_Z || hollowType == TYPE_Z)) {
                    if (allowTouchSides) {
                        if (Mathf.Abs(z) < 10 && Mathf.Abs(one) < 15 && Mathf.Abs(one - z) < 15) {
                            return true;
                        }                        
                    } else {
                        if (Mathf.Abs(one) < 5 || Mathf.Abs(one - z) < 15) {
                            return true;
                        }
					}
                } else {
                    if (allowTouchSides) {
                        if (Mathf.Abs(one) < 15 && Mathf.Abs(z) < 15 && Mathf.Abs(one - z) < 10) {
                            return true;
                        }
                    } else {
                        if ((Mathf.Abs(one) > 10 && Mathf.Abs(z) > 10) || Mathf.Abs(one - z) < 15) {
                            return true;
                        }
                    }
                }
            }

            // As in the same-type case, this is reached only when no overlap returned early.
            if (level != null && levelIdx >= 0 && !allowTouchSides) {
                int obscureIdx = CheckForObscureTilesDiffPlane(tileType, hollowType, position, hollowPosition, levelIdx);

                if (obscureIdx == -1) {
                    proximityAlert = true;
                } else if (obscuringTiles != null && obscureIdx >= 0) {
                    obscuringTiles.Add(level[obscureIdx]);
                }
            }
        }
        
        return false;
    }

    /// <summary>
    /// For two same-type tiles, tests whether the combined offsets fall in a window skewed toward
    /// the side given by the sign of y for TYPE_X, x for TYPE_Y or z for TYPE_Z. Inside the window,
    /// the covering tile is the one higher in y for TYPE_X, or lower in x or z for the others.
    /// Returns -1 if that tile is the new one, otherwise index i. Returns -2 outside the window or
    /// when that axis offset is zero.
    /// </summary>
    private static int CheckForObscureTilesSamePlane(int tileType, Vector3 position, Vector3 p, int i,
        int offsetX, int offsetY, int offsetZ, int offset1, int offset2)
    {
        if (tileType == TYPE_X) {
            if ((offsetY > 0 && offset1 > -10 && offset1 < 18 && offset2 > -10 && offset2 < 18) || 
				(offsetY < 0 && offset1 < 10 && offset1 > -18 && offset2 < 10 && offset2 > -18)) {
				return position.y > p.y ? -1 : i;
			}
        } else if (tileType == TYPE_Y) {
            if ((offsetX > 0 && offset1 > -10 && offset1 < 18 && offset2 > -18 && offset2 < 10) || 
				(offsetX < 0 && offset1 > -18 && offset1 < 10 && offset2 > -10 && offset2 < 18)) {
				return position.x < p.x ? -1 : i;
			}
        } else {
            if ((offsetZ > 0 && offset1 > -18 && offset1 < 10 && offset2 > -10 && offset2 < 18) || 
				(offsetZ < 0 && offset1 < 18 && offset1 > -10 && offset2 > -18 && offset2 < 10)) {
				return position.z < p.z ? -1 : i;
			}
		}

        return -2;
    }

    /// <summary>
    /// First decides which tile would cover the other: the new tile if its own test holds (TYPE_X
    /// at or above in y, TYPE_Y at or below in x, TYPE_Z at or below in z), else the existing tile
    /// if the mirrored test holds. The offset from the covering tile to the other, in tenths, must
    /// then fall inside a box chosen by the type pair.
    /// </summary>
    private static int CheckForObscureTilesDiffPlane(int tileType, int levelTileType, Vector3 position, Vector3 p, int i)
    {
        int obscType = -1;
        int potentialType = -1;
        Vector3 potentialEnd = Vector3.zero;
        Vector3 obscEnd = Vector3.zero;

        if ((tileType == TYPE_X && position.y >= p.y) ||
            (tileType == TYPE_Y && position.x <= p.x) ||
            (tileType == TYPE_Z && position.z <= p.z)) {
            potentialEnd = position;
            obscEnd = p;
            obscType = tileType;
            potentialType = levelTileType;
        } else if ((levelTileType == TYPE_X && position.y <= p.y) ||
            (levelTileType == TYPE_Y && position.x >= p.x) ||
            (levelTileType == TYPE_Z && position.z >= p.z)) {
            potentialEnd = p;
            obscEnd = position;
            obscType = levelTileType;
            potentialType = tileType;
        }

        if (obscType > -1) {
            Vector3 difference = potentialEnd - obscEnd;
            int x = Mathf.RoundToInt(difference.x * 10);
            int y = Mathf.RoundToInt(difference.y * 10);
            int z = Mathf.RoundToInt(difference.z * 10);

            if (obscType == TYPE_X) {
                if (potentialType == TYPE_Z) {
                    if (y > 0 && y < 18 && x > -13 && x < 10 && z > -15 && z < 5) {
                        // The two types differ here, so obscType equals tileType only when the new
                        // tile is the covering one.
                        return obscType == tileType ? -1 : i;
                    }
                } else if (potentialType == TYPE_Y) {
                    if (y > 0 && y < 18 && x > -14 && x < 5 && z > -10 && z < 10) {
                        return obscType == tileType ? -1 : i;
                    }
                }
            } else if (obscType == TYPE_Y) {
                if (potentialType == TYPE_X) {
                    if (x > -18 && x < 0 && y > -5 && y < 10 && z > -15 && z < 5) {
                        return obscType == tileType ? -1 : i;
                    }
                } else if (potentialType == TYPE_Z) {
                    if (x > -18 && x < 0 && y > -10 && y < 10 && z > -15 && z < 5) {
                        return obscType == tileType ? -1 : i;
                    }
                }
            } else {
                if (potentialType == TYPE_X) {
                    if (z > -20 && z < 0 && y > -5 && y < 15 && x > -15 && x < 10) {
                        return obscType == tileType ? -1 : i;
                    }
                } else if (potentialType == TYPE_Y) {
                    if (z > -18 && z < 0 && y > -5 && y < 15 && x > -15 && x < 5) {
                        return obscType == tileType ? -1 : i;
                    }
                }
            }
        }

        return -2;
    }

	/// <summary>
	/// Steps from the previous tile. Without a plane change the step is a whole unit, either along
	/// direction or sideways through GetSamePlaneDirectionVector when a turn is given, and the type
	/// stays. With a plane change the tile moves half a unit on two axes onto a perpendicular
	/// plane. The sign comes from the direction's non-zero component, times the turn side and c
	/// when a turn is present. Example: lastType TYPE_X, direction forward, no turn: n is 1, so y
	/// and z each grow by 0.5 and the type becomes TYPE_Z.
	/// </summary>
	private static Vector3 CalculatePosition(Vector3 lastPos, int lastType, 
		Vector3 direction, bool changePlane, Vector3 changeDirection, float c, out int tileType)
	{
        Vector3 position = new Vector3(lastPos.x, lastPos.y, lastPos.z);

        // Every branch below overwrites this value.
        tileType = 0;

        // a tile directions is a vector 3
        // where only two of x, y, or z are set to 1
        // One of these axis represents the direction of travel.
        // The other represents the axis of invariance.

        // If no direction change then just sum directions.
		if (changePlane) {
			bool changeDirectionValid = changeDirection != Vector3.zero;
			
			float dirCoef = GetDirectionCoef(direction);
			
			if (changeDirectionValid) {
				dirCoef *= GetDirectionCoef(changeDirection) * c;
			}
			
			if (lastType == TYPE_X) {
				float n = changeDirectionValid ? direction.x : direction.z;
				
				// With a turn present the axis test uses the other in-plane component, and travel
				// along x inverts the sign.
				if (changeDirectionValid && direction.x != 0) {
					dirCoef *= -1;
				}
				
				if (n != 0) {
					position.z += 0.5f * dirCoef; //planetile2
					position.y += 0.5f * dirCoef; //planetile1
					tileType = TYPE_Z;
				} else {
					position.x += 0.5f * dirCoef; //planetile2
					position.y += 0.5f * dirCoef; //planetile1
					tileType = TYPE_Y;
				}
			} else if (lastType == TYPE_Y) {
				float n = changeDirectionValid ? direction.z : direction.y;
				
				if (changeDirectionValid && direction.y != 0) {
					dirCoef *= -1;
				}
				
				if (n != 0) {
					position.x += 0.5f * dirCoef; //planetile2
					position.y += 0.5f * dirCoef; //planetile1
					tileType = TYPE_X;
				} else {
					position.x -= 0.5f * dirCoef; //planetile2
					position.z += 0.5f * dirCoef; //planetile1
					tileType = TYPE_Z;
				}
			} else {
				float n = changeDirectionValid? direction.y : direction.x;
				
				if (changeDirectionValid && direction.x != 0) {
					dirCoef *= -1;
				}
				
				if (n != 0) {
					position.x += 0.5f * dirCoef; //planetile2
					position.z -= 0.5f * dirCoef; //planetile1
					tileType = TYPE_Y;
				} else {
					position.y += 0.5f * dirCoef; //planetile2
					position.z += 0.5f * dirCoef; //planetile1
					tileType = TYPE_X;
				}
			}
		} else {
            if (changeDirection == Vector3.zero) {
				position += direction;
            } else {
                position += GetSamePlaneDirectionVector(lastType, direction, changeDirection * c);
			}

            tileType = lastType;
		}
		
		return position;
	}
    
    /// <summary>
    /// Rotates lastDirection a quarter turn within the plane of the given type when destination is
    /// right or left; left is the negation of right. Any other destination, or a direction with no
    /// in-plane component, returns lastDirection unchanged. Example: TYPE_X heading forward gives
    /// Vector3.right for right and Vector3.left for left; heading right gives Vector3.back for
    /// right.
    /// </summary>
    private static Vector3 GetSamePlaneDirectionVector(int type, Vector3 lastDirection, Vector3 destination)
    {
        Vector3 dir = lastDirection;

		if (destination == Vector3.right || destination == Vector3.left) {
			if (type == TYPE_X) {
				if (lastDirection.z != 0) {
					dir = lastDirection.z > 0 ? Vector3.right : Vector3.left;
				} else if (lastDirection.x != 0) {
					dir = lastDirection.x > 0 ? Vector3.back : Vector3.forward;
				}
			} else if (type == TYPE_Y) {
				if (lastDirection.z != 0) {
					dir = lastDirection.z > 0 ? Vector3.up : Vector3.down;
				} else if (lastDirection.y != 0) {
					dir = lastDirection.y > 0 ? Vector3.back : Vector3.forward;
				}
			} else {
				if (lastDirection.x != 0) {
					dir = lastDirection.x > 0 ? Vector3.down : Vector3.up;
				} else if (lastDirection.y != 0) {
					dir = lastDirection.y > 0 ? Vector3.right : Vector3.left;
				}
			}
			
			if (destination == Vector3.left) {
				dir *= -1;
			}
		}

        return dir;
    }

    private static float GetDirectionCoef(Vector3 direction)
    {
        // Returns the first non-zero of x, y and z, which is the signed length of an axis-aligned
        // vector; the zero vector gives 0. Example: Vector3.down gives -1.
        return direction.x != 0f ? direction.x : (direction.y != 0f ? direction.y : direction.z);
    }

    /// <summary>
    /// Builds a 3 by N array with one column per child transform. Row 0 is the travel direction
    /// from the previous child. Row 1 is Vector3.one where the rotation differs from the previous
    /// child and zero otherwise. Row 2 is the sideways turn marker from IsChangeDir. Without
    /// continuity, child 0 becomes an anchor column of forward, zero, zero. With continuity, the
    /// earlier columns are copied first and every child is appended, the first one measured against
    /// explicitLastTransform.
    /// </summary>
    private static Vector3[,] GetSegmentMetaData(Transform segment, Vector3[,] continuity = null,
        Transform explicitLastTransform = null)
    {
		int count = segment.childCount;
		
		Vector3[,] result = null;
		Transform lastTransform = null;
		int start = 0;
		int resultIdx = 0;
		
		if (continuity != null) {
			lastTransform = explicitLastTransform;
			resultIdx = continuity.GetLength(1);
			
			result = new Vector3[3, resultIdx + count];
			TransferMeta(continuity, result);
		} else {
			result = new Vector3[3, count];
			lastTransform = segment.GetChild(0).transform;

            result[0, 0] = Vector3.forward;
            result[1, 0] = Vector3.zero;
            result[2, 0] = Vector3.zero;

			start = 1;
			resultIdx = 1;
		}

        int i = start;
        int resultIt = resultIdx;
		while (i < count) {
			Transform child = segment.GetChild(i);
			GenerateMetaData(child, lastTransform, result, resultIt);
			
			lastTransform = child;
			
			i++;
			resultIt++;
		}
		
		return result;
    }

    /// <summary>
    /// Builds alt-path metadata with the first column measured against explicitLastTransform. Its
    /// turn marker comes from IsChangeDir against lastDir, replacing the zero that GenerateMetaData
    /// gives column 0. isOrthogonal holds when the origin tile travels along x for TYPE_X, z for
    /// TYPE_Y or y for TYPE_Z.
    /// </summary>
    private static Vector3[,] GetSpecialAltMetaData(Transform segment,
        Transform explicitLastTransform, Vector3 lastDir, bool reverse, HollowTile lastTile)
    {
		int count = segment.childCount;

        Vector3[,] result = new Vector3[3, count];		
		Transform lastTransform = explicitLastTransform;
		
		bool isOrthogonal = false;
		if (lastTile.Type == TYPE_X && lastTile.Direction.x != 0 ||
			lastTile.Type == TYPE_Y && lastTile.Direction.z != 0 ||
			lastTile.Type == TYPE_Z && lastTile.Direction.y != 0) {
			isOrthogonal = true;
		}

        // In reverse the children are read last to first, every direction is negated, and turn
        // markers are negated unless orthogonal. Read forward, turn markers are negated only when
        // orthogonal.
        if (reverse) {
            // Iterator
            int i = count - 1;
            // Result Iterator
            int it = 0;

            while (i >= 0) {
                Transform child = segment.GetChild(i);
                GenerateMetaData(child, lastTransform, result, it);
                if (it == 0) {
                    result[2, 0] = IsChangeDir(lastDir, child, lastTransform);
                }

                // Apply x2 -1 so direction affects direction.
                // Remember, this is only actually used in cases where it matters (for special segments).
                result[0, it] *= -1;
                if (!isOrthogonal) {
                    result[2, it] *= -1;
                }

                lastTransform = child;

                i--;
                it++;
            }
        } else {
            for (int i = 0; i < count; i++) {
                Transform child = segment.GetChild(i);
                GenerateMetaData(child, lastTransform, result, i);
                if (i == 0) {
                    result[2, 0] = IsChangeDir(lastDir, child, lastTransform);
                }

				if (isOrthogonal) {
					result[2, i] *= -1;
				}

                lastTransform = child;
            }
        }
		
		return result;
    }

    /// <summary>
    /// Fills column idx from a child and its predecessor. Plane type is tested on x first, so a
    /// transform rotated on both x and y counts as TYPE_X. Row 1 follows
    /// Utils.AreRotateVectorsEqual, and row 2 compares against the previous column's direction,
    /// giving zero for column 0.
    /// </summary>
    private static void GenerateMetaData(Transform t, Transform lastTransform, Vector3[,] result, int idx)
    {
        Vector3 e = t.eulerAngles;
        Vector3 ee = lastTransform.eulerAngles;

        int type = e.x > 0 ? TYPE_X : (e.y > 0 ? TYPE_Y : TYPE_Z);
        int lastType = ee.x > 0 ? TYPE_X : (ee.y > 0 ? TYPE_Y : TYPE_Z);

		Vector3 direction = DetermineDirection(t.position, t.localScale, type,
			lastTransform.position, lastTransform.localScale, lastType);

        result[0, idx] = direction;
        result[1, idx] = Utils.AreRotateVectorsEqual(e, ee) ? Vector3.zero : Vector3.one;

        result[2, idx] = idx > 0 ? IsChangeDir(result[0, idx - 1], t, lastTransform) : Vector3.zero;
    }

    /// <summary>
    /// Copies every column of from into the same columns of to, so to must be at least as wide.
    /// </summary>
    private static void TransferMeta(Vector3[,] from, Vector3[,] to)
    {
        for (int i = 0; i < from.GetLength(1); i++) {
			to[0, i] = from[0, i];
			to[1, i] = from[1, i];
			to[2, i] = from[2, i];
        }
    }

    /// <summary>
    /// Detects a sideways step. Using the previous transform's plane, it looks for movement on an
    /// in-plane axis that oldDir does not use, and reports it as Vector3.right or Vector3.left
    /// relative to oldDir's heading. Example: previous rotated on x, oldDir forward, a step of
    /// (1,0,1) gives right and (-1,0,1) gives left. Throws when oldDir lacks the other in-plane
    /// component, and returns zero when there is no sideways step.
    /// </summary>
    private static Vector3 IsChangeDir(Vector3 oldDir, Transform t, Transform lastT)
    {
        Vector3 diff = t.position - lastT.position;

        Vector3 e = lastT.eulerAngles;
        if (e.x > 0) {
            if (diff.x != 0 && oldDir.x == 0) {
                if (oldDir.z > 0) {
                    return diff.x > 0 ? Vector3.right : Vector3.left;
                } else if (oldDir.z < 0) {
                    return diff.x < 0 ? Vector3.right : Vector3.left;
                } else {
                    throw new InvalidOperationException("Z is 0 on TileX");
                }
            } else if (diff.z != 0 && oldDir.z == 0) {
                if (oldDir.x > 0) {
                    return diff.z > 0 ? Vector3.left : Vector3.right;
                } else if (oldDir.x < 0) {
                    return diff.z < 0 ? Vector3.left : Vector3.right;
                } else {
                    throw new InvalidOperationException("X is 0 on TileX");
                }
            }
        } else if (e.y > 0) {
            if (diff.z != 0 && oldDir.z == 0) {
                if (oldDir.y > 0) {
                    return diff.z > 0 ? Vector3.left : Vector3.right;
                } else if (oldDir.y < 0) {
                    return diff.z < 0 ? Vector3.left : Vector3.right;
                } else {
                    throw new InvalidOperationException("Y is 0 on TileZ");
                }
            } else if (diff.y != 0 && oldDir.y == 0) {
                if (oldDir.z > 0) {
                    return diff.y > 0 ? Vector3.right : Vector3.left;
                } else if (oldDir.z < 0) {
                    return diff.y < 0 ? Vector3.right : Vector3.left;
                } else {
                    throw new InvalidOperationException("Z is 0 on TileZ");
                }
            }
        } else {
            if (diff.x != 0 && oldDir.x == 0) {
                if (oldDir.y > 0) {
                    return diff.x > 0 ? Vector3.right : Vector3.left;
                } else if (oldDir.y < 0) {
                    return diff.x < 0 ? Vector3.right : Vector3.left;
                } else {
                    throw new InvalidOperationException("Y is 0 on TileY");
                }
            } else if (diff.y != 0 && oldDir.y == 0) {
                if (oldDir.x > 0) {
                    return diff.y > 0 ? Vector3.left : Vector3.right;
                } else if (oldDir.x < 0) {
                    return diff.y < 0 ? Vector3.left : Vector3.right;
                } else {
                    throw new InvalidOperationException("X is 0 on TileY");
                }
            }
        }

        return Vector3.zero;
    }

	/// <summary>
	/// Turns the step between two tile centres into one axis-aligned heading within the new tile's
	/// plane. A step on both in-plane axes is resolved by the previous type. For the same type it
	/// uses scale: the first axis counts only if the new tile's near edge lies beyond a quarter of
	/// the previous tile's extent. A zero step returns Vector3.zero.
	/// </summary>
	public static Vector3 DetermineDirection(Vector3 tPosition, Vector3 tLocalScale, int tType, 
		Vector3 lastPosition, Vector3 lastLocalScale, int lastType)
	{
        Vector3 straight = Vector3.zero;

		Vector3 position = tPosition - lastPosition;

		if (tType == TYPE_X) {
			if (position.x != 0 && position.z != 0) {
				// There Are Xs and Zs Available
				if (lastType == TYPE_X) {
                    // For cases where component changes on diagonals
                    bool takeOffsetX = false;
					// Example with unit scales starting at x 0: a step of 1 puts the near edge at
					// 0.5, past 0.25, so x is the heading. A step of 0.5 puts the edge at 0, so z
					// wins.
					if (position.x < 0) {
						takeOffsetX = tPosition.x + tLocalScale.x / 2 < lastPosition.x - lastLocalScale.x / 4;
					} else {
						takeOffsetX = tPosition.x - tLocalScale.x / 2 > lastPosition.x + lastLocalScale.x / 4;
					}
					
					if (takeOffsetX) {
						// use x for heading
						straight = position.x > 0 ? Vector3.right : Vector3.left;
					} else {
						// use z for heading
						straight = position.z > 0 ? Vector3.forward : Vector3.back;
					}
				} else if (lastType == TYPE_Y) {
					// can only be x
					straight = position.x > 0 ? Vector3.right : Vector3.left;
				} else {
					// can only be z
					straight = position.z > 0 ? Vector3.forward : Vector3.back;
				}
			} else if (position.x != 0) {
				straight = position.x > 0 ? Vector3.right : Vector3.left;
			} else if (position.z != 0) {
				straight = position.z > 0 ? Vector3.forward : Vector3.back;
			}
		} else if (tType == TYPE_Y) {
			if (position.z != 0 && position.y != 0) {
				// There Are Zs and Ys Available
				if (lastType == TYPE_X) {
					// can only be y
					straight = position.y > 0 ? Vector3.up : Vector3.down;
				} else if (lastType == TYPE_Y) {
                    // For cases where component changes on diagonals
                    bool takeOffsetY = false;
					if (position.y < 0) {
						takeOffsetY = tPosition.y + tLocalScale.y / 2 < lastPosition.y - lastLocalScale.y / 4;
					} else {
						takeOffsetY = tPosition.y - tLocalScale.y / 2 > lastPosition.y + lastLocalScale.y / 4;
					}
					
					if (takeOffsetY) {
						// use y for heading
						straight = position.y > 0 ? Vector3.up : Vector3.down;
					} else {
						// use z for heading
						straight = position.z > 0 ? Vector3.forward : Vector3.back;
					}
				} else {
					// can only be z
					straight = position.z > 0 ? Vector3.forward : Vector3.back;
				}
			} else if (position.z != 0) {
				straight = position.z > 0 ? Vector3.forward : Vector3.back;
			} else if (position.y != 0) {
				straight = position.y > 0 ? Vector3.up : Vector3.down;
			}
		} else {
			if (position.y != 0 && position.x != 0) {
				// There Are Ys and Xs Available
				if (lastType == TYPE_X) {
					// can only be y
					straight = position.y > 0 ? Vector3.up : Vector3.down;
				} else if (lastType == TYPE_Y) {
					// can only be x
					straight = position.x > 0 ? Vector3.right : Vector3.left;
				} else {
                    bool takeOffsetX = false;
					if (position.x < 0) {
						takeOffsetX = tPosition.x + tLocalScale.x / 2 < lastPosition.x - lastLocalScale.x / 4;
					} else {
						takeOffsetX = tPosition.x - tLocalScale.x / 2 > lastPosition.x + lastLocalScale.x / 4;
					}
					
					if (takeOffsetX) {
						// use x for heading
						straight = position.x > 0 ? Vector3.right : Vector3.left;
					} else {
						// use y for heading
						straight = position.y > 0 ? Vector3.up : Vector3.down;
					}
				}
			} else if (position.x != 0) {
				straight = position.x > 0 ? Vector3.right : Vector3.left;
			} else if (position.y != 0) {
				straight = position.y > 0 ? Vector3.up : Vector3.down;
			}
		}

		return straight;
	}

	/// <summary>
	/// Creates the save me tiles.
	/// </summary>
	/// <returns>
	/// The save me tiles.
	/// </returns>
	/// <param name='last'>
	/// Last.
	/// </param>
	/// <param name='next'>
	/// Next.
	/// </param>
	public static List<HollowTile> CreateSaveMeTiles(SegmentFlow sf, int position, int checkMaxTilesForward,
        Tile last, Tile next)
	{	
		// Places recovery tiles behind last. SaveMeIdx 1 yields null, 2 yields one tile at the
		// nearer spot, and any other value yields two tiles, the farther numbered 1 and the nearer
		// 2. Modes are tried in order, and the first that is clear of collisions wins. If none is
		// clear, a single tile one step back along direction is returned with its proximity flag
		// set.
		int idx = last.SaveMeIdx;
		if (idx == 1) {
			return null;
		}
		
		List<HollowTile> result = new List<HollowTile>();
		
		// When next differs from last in both Direction and Destination, last's Destination is the
		// heading; otherwise its Direction.
		Vector3 direction = next != null ? last.Direction != next.Direction &&
			last.Destination != next.Destination ? last.Destination : last.Direction : last.Direction;
		
		bool prox = false, prox2 = false;
		
		int type = last.Type;
		
		Vector3 first = Vector3.zero;
		Vector3 second = Vector3.zero;
		Vector3 pathDir = Vector3.zero;

		// Modes 1 to 6, each a different way to step back from last, as listed in
		// DetermineSaveMeType.
		for (int i = 1; i < SAVE_ME_CLIENT_OPTIONS; i++) {
			DetermineSaveMeType(last.Type, direction, last.TruePosition, i, ref first, ref second, ref type, ref pathDir);
			
			// CLIENT OPTION WORKED
			if (type >= 0) {
				// Flags and result are reset so that a partly checked mode leaves nothing behind.
				prox = prox2 = false;
				result.Clear();
				
				if (idx == 2) {
                    // Checking starts one past position, so the tile at position and those before
                    // it are ignored.
                    if (!CheckSaveMeIntersect(sf, position + 1, second, type, ref prox)) {
                        result.Add(new HollowTile(type, second, pathDir, prox, 1, false,
                            last.IsAlternativePath));
						break;
					}
				} else if (!CheckSaveMeIntersect(sf, position + 1, first, type, ref prox) &&
					!CheckSaveMeIntersect(sf, position + 1, second, type, ref prox2)) {
                    result.Add(new HollowTile(type, first, pathDir, prox, 1, false, last.IsAlternativePath));
                    result.Add(new HollowTile(type, second, pathDir, prox2, 2, false, last.IsAlternativePath));
					break;
				}
			}
			
			// RETURN ORIGINAL TILE IF NO OPTIONS WORK
            if (i >= SAVE_ME_CLIENT_OPTIONS - 1) {
				// Reached only after mode 6 also failed, since a successful mode breaks out first.
				result.Clear();
                result.Add(new HollowTile (last.Type, last.TruePosition + (direction * -1), direction, true,
                    1, false, last.IsAlternativePath));
				break;
            }
		}
		
		return result;
	}

    /// <summary>
    /// Determines the type of the save me.
    /// </summary>
    /// <param name='origType'>
    /// Orig type.
    /// </param>
    /// <param name='origDir'>
    /// Orig dir.
    /// </param>
    /// <param name='origPos'>
    /// Orig position.
    /// </param>
    /// <param name='mode'>
    /// Mode.
    /// </param>
    /// <param name='pos1'>
    /// Pos1.
    /// </param>
    /// <param name='pos2'>
    /// Pos2.
    /// </param>
    /// <param name='type'>
    /// Type.
    /// </param>
    /// <param name='dir'>
    /// Dir.
    /// </param>
    private static void DetermineSaveMeType(int origType, Vector3 origDir, Vector3 origPos, int mode,
        ref Vector3 pos1, ref Vector3 pos2, ref int type, ref Vector3 dir)
    {
		// type stays -1 only for a mode outside the loop's range. Each mode steps from origPos
		// against origDir: odd modes stay on the plane and even modes change plane. Modes 1 and 2
		// go straight, 3 and 4 turn right, and 5 and 6 turn left. pos2 is that spot, pos1 is one
		// more step along the heading from origPos to it, and dir points back toward the original
		// tile.
		type = -1;
		
		if (mode < SAVE_ME_CLIENT_OPTIONS) {
            Vector3 calc = Vector3.zero;

            if (mode == 1) {
                calc = CalculatePosition(origPos, origType, origDir * -1, false, Vector3.zero, 1, out type);
			} else if (mode == 2) {
                calc = CalculatePosition(origPos, origType, origDir * -1, true, Vector3.zero, 1, out type);
            } else if (mode == 3) {
                calc = CalculatePosition(origPos, origType, origDir * -1, false, Vector3.right, 1, out type);
            } else if (mode == 4) {
                calc = CalculatePosition(origPos, origType, origDir * -1, true, Vector3.right, 1, out type);
            } else if (mode == 5) {
                calc = CalculatePosition(origPos, origType, origDir * -1, false, Vector3.left, 1, out type);
            } else {
                calc = CalculatePosition(origPos, origType, origDir * -1, true, Vector3.left, 1, out type);
            }
			
			Vector3 tempDirection = DetermineDirection(calc, Vector3.one, type, origPos, Vector3.one, origType);
			
			pos1 = calc + tempDirection;
			pos2 = calc;
			dir = tempDirection * -1;
		}
    }

    /// <summary>
    /// Checks the save me intersect.
    /// </summary>
    /// <returns>
    /// The save me intersect.
    /// </returns>
    /// <param name='initialPosition'>
    /// Initial position.
    /// </param>
    /// <param name='newPosition'>
    /// New position.
    /// </param>
    /// <param name='newType'>
    /// New type.
    /// </param>
    /// <param name='proximityAlert'>
    /// If set to <c>true</c> proximity alert.
    /// </param>
    private static bool CheckSaveMeIntersect(SegmentFlow sf, int initialPosition, Vector3 newPosition, int newType,
        ref bool proximityAlert)
    {
        // Walks the flow chain forward through Next, scanning main tiles until the first null
        // entry in each flow. Special flows also check their alternate tiles in order, up to the
        // first one not instantiated. Passing a null list and index -1 skips the obscure checks,
        // so proximityAlert is left as it was.
        SegmentFlow flow = sf;
        while (flow != null) {
            Tile[] tiles = flow.MainTiles;
            if (tiles != null) {
                for (int i = initialPosition; i < tiles.Length; i++) {
                    if (tiles[i] != null) {
                        bool intersects = HasIntersectionWithTile(
                            tiles[i].TruePosition, tiles[i].Type, newPosition, newType, ref proximityAlert, null, null, -1, false);
                        if (intersects) {
                            return true;
                        }
                    } else {
                        break;
                    }
                }
            }

            HollowSegment hs = flow.HollowSegment;
            if (flow is SpecialSegmentFlow && hs.altTiles != null) {
                SpecialSegmentFlow ssf = (SpecialSegmentFlow)flow;
                for (int i = 0; i < hs.altTiles.Count; i++) {
                    if (ssf.IsAltTileInstantiated(i)) {
                        bool intersects = HasIntersectionWithTile(
                            hs.altTiles[i].TruePosition, hs.altTiles[i].Type, newPosition, newType, ref proximityAlert, null, null, -1, false);
                        if (intersects) {
                            return true;
                        }
                    } else {
                        break;
                    }
                }
            }

            flow = flow.Next;
            // Only the first flow is offset; later flows are scanned from their start.
            initialPosition = 0;
        }

        return false;
    }
    #endregion
}
