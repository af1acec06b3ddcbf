/*
 * Holds one segment of tiles in a doubly linked chain and, once per assigned Anomalies set, moves
 * some of its tiles away from their true positions. ApplyAnomalies chooses between path offsets,
 * which move tiles at a turn, and random offsets, which move a tile to a free one of eight
 * neighbouring cells. In mixed mode both passes run and share the running count and probability.
 * Candidate cells come from an eight-cell grid around the tile, in the plane set by its Type. Each
 * cell is tested against tiles of this segment and of earlier segments reached through prev.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HollowSegment
{
    public string type;
    public List<HollowTile> tiles;
    /// <summary>
    /// Optional second tile list. When it has tiles, HasAltCheckIntersect tests them for collisions
    /// and CanOffsetTile keeps the split tile and the second-to-last tile fixed.
    /// </summary>
    public List<HollowTile> altTiles;
    /// <summary>
    /// Links to the neighbouring segments; collision checks walk only backwards through prev.
    /// </summary>
    public HollowSegment next = null;
    public HollowSegment prev = null;
    /// <summary>
    /// Read by ApplyAnomalies, which then sets it to null, so an assigned set is applied once.
    /// </summary>
    public Anomalies anom = null;
    public int typeIdx = -1;
    /// <summary>
    /// Index of the tile that CanOffsetTile protects when altTiles has entries; -1 means tile 1 is
    /// protected instead.
    /// </summary>
    public int splitIdx = -1;

    public int animPathVicinity = 5;
    public int animRandVicinity = 5;

    public HollowSegment(List<HollowTile> tiles, string type, int typeIdx):this(tiles, null, type, typeIdx)
    {
    }

    public HollowSegment(List<HollowTile> tiles, List<HollowTile> altTiles, string type, int typeIdx)
    {
        this.tiles = tiles;
        this.altTiles = altTiles;
        this.type = type;
        this.typeIdx = typeIdx;
    }

    /// <summary>
    /// Unlinks this segment from its successor and drops both tile lists. Methods that read tiles
    /// must not be called afterwards, since tiles is null.
    /// </summary>
    public virtual void Destroy()
    {
        if (next != null) next.prev = null;

        tiles.Clear();
        tiles = null;

        if (altTiles != null) altTiles.Clear();
        altTiles = null;

        next = null;
        prev = null;
        this.type = null;
    }

    /// <summary>
    /// In mixed mode the random pass continues from the count and step left by the path pass, so
    /// maxPerSeg and the probability ramp cover both passes. Otherwise 70% of calls use only path
    /// offsets and the rest use only random offsets, starting from zero.
    /// </summary>
    public void ApplyAnomalies()
    {
        if(anom != null && anom.hasAnomalies)
        {
            if (anom.mixed)
            {
                int count = 0, step = 0;
                ApplyTilesPathOffset(anom, ref count, ref step);
                ApplyTilesOffsets(anom, count, step);
            }
            else if(UnityEngine.Random.value <= 0.7f)
            {
                int count = 0, step = 0;
                ApplyTilesPathOffset(anom, ref count, ref step);
            }
            else
            {
                ApplyTilesOffsets(anom, 0, anom.probabilityPerSeg);
            }
        }

        anom = null;
    }

    /// <summary>
    /// Walks only interior tiles, so each candidate has a neighbour on both sides. It needs three
    /// unmoved tiles of the same Type at a turn. The chance is step percent, reset to
    /// probabilityPerSeg after a hit and raised by probabilityStepPerSeg after a miss: with 20 and
    /// 10, consecutive eligible tiles are tried at 20%, 30% and 40% until one succeeds.
    /// </summary>
    private void ApplyTilesPathOffset(Anomalies anom, ref int count, ref int step)
    {
        count = 0;
        step = anom.probabilityPerSeg;
        // Destinations are computed once, before any tile is moved.
        Vector3[] destinations = FindDestinations();

        for (int j=1;j<tiles.Count-1;j++)
        {
            if(count>=anom.maxPerSeg)
            {
                break;
            }

            if(CanOffsetTile(j-1) && CanOffsetTile(j) && CanOffsetTile(j+1) && IsHollowTurn(j, j+1, destinations) && tiles[j].Type == tiles[j+1].Type && tiles[j].Type == tiles[j-1].Type)
            {
                if (UnityEngine.Random.value * 100f <= step)
                {
                    // Tile j takes tile j+1's true spot, and tile j+1 is shifted by the step from
                    // tile j back to tile j-1.
                    tiles[j].SetOffsetPosition(tiles[j + 1].TruePosition, Tile.TILE_OFFSET_PATH);
                    Vector3 diff = tiles[j-1].TruePosition - tiles[j].TruePosition;
                    tiles[j + 1].SetOffsetPosition(tiles[j + 1].TruePosition + diff, Tile.TILE_OFFSET_PATH);

                    count += 1;
                    step = anom.probabilityPerSeg;
                }
                else
                {
                    step += anom.probabilityStepPerSeg;
                }
            }
        }
   }

    /// <summary>
    /// Random pass over every tile, capped by maxPerSeg and using the same step ramp as the path
    /// pass.
    /// </summary>
    private void ApplyTilesOffsets(Anomalies anom, int count, int step)
    {
        if (tiles != null)
        {
            for(int j=0;j<tiles.Count;j++)
            {
                if (count >= anom.maxPerSeg)
                {
                    break;
                }

                // diff is how many offsets are still missing to reach minPerSeg. When no more
                // tiles remain than that, the tile is offset without a roll: with minPerSeg 2,
                // count 0 and 10 tiles, tile 8 is forced because 10 - 8 = 2.
                int diff = anom.minPerSeg - count;

                if (CanOffsetTile(j))
                {
                    if ((diff>0 && diff>=(tiles.Count-j)) || UnityEngine.Random.value * 100f <= step)
                    {
                        ApplyRandomOffset(tiles[j], j);
                        // count rises even if ApplyRandomOffset finds no free cell for the tile.
                        count++;
                        step = anom.probabilityPerSeg;
                    }
                    else
                    {
                        step += anom.probabilityStepPerSeg;
                    }
                }
            }
        }
    }

    private void ApplyRandomOffset(HollowTile t, int currentIdx)
    {
        // Indices 0 to 3 are the diagonal corners and 4 to 7 are the sides, in the same rotation.
        // -1 marks an untested cell, 0 a blocked cell and 1 a free cell.
        int[] isOkPos = { -1, -1, -1, -1, -1, -1, -1, -1 };

        // Corners are considered on 80% of calls; otherwise only side cells can be chosen.
        FindAvailableOffsetPositions(isOkPos, t, currentIdx, UnityEngine.Random.value < 0.8f);
    }

    private void FindAvailableOffsetPositions(int[] isOkPos, HollowTile t, int currentIdx, bool checkCorners)
    {
        const int START_IDX = 0;
        const int SIDE_START_IDX = 0 + 4;
        const int CORNER_START_IDX = START_IDX, CORNER_END_IDX = SIDE_START_IDX;

        Vector3 p = new Vector3();
        // Sides are tested first because CanCheckCorner needs their results.
        for (int i = SIDE_START_IDX; i < isOkPos.Length; i++)
        {
            GetPositionFromMatrix(t, ref p, i);
            bool blocked = HasCheckIntersect(p, t.Type, currentIdx);
            isOkPos[i] = blocked ? 0 : 1;
        }

        bool offsetApplied = false;
        if (checkCorners)
        {
            int okPositions = 0;
            for (int i = CORNER_START_IDX; i < CORNER_END_IDX; i++)
            {
                // A corner is tested only if at least one side next to it is free.
                if (!CanCheckCorner(isOkPos, i))
                {
                    isOkPos[i] = 0;
                    continue;
                }

                GetPositionFromMatrix(t, ref p, i);
                bool blocked = HasCheckIntersect(p, t.Type, currentIdx);
                if (blocked)
                {
                    isOkPos[i] = 0;
                }
                else
                {
                    isOkPos[i] = 1;
                    okPositions++;
                }
            }

            if (okPositions > 0)
            {

                // Random.Range with int arguments excludes the upper bound, so randPos selects one
                // of the free corners. Scanning from index 0 reaches that corner before any side:
                // free corners [0,1,0,1] with randPos 1 give index 3.
                int randPos = UnityEngine.Random.Range(CORNER_START_IDX, okPositions);
                int newPosIdx = GetOffsetArrayIdx(isOkPos, randPos, true);

                if (newPosIdx >= 0)
                {
                    GetPositionFromMatrix(t, ref p, newPosIdx);
                    t.SetOffsetPosition(p, Tile.TILE_OFFSET_RANDOM);

                    Vector3 v = new Vector3();
                    // A corner is marked free only after CanCheckCorner has passed, so a side next
                    // to it is free here and a via point is found.
                    bool viaPoint = GetViaPosition(t, isOkPos, newPosIdx, ref v);
                    if (viaPoint)
                    {
                        t.SetViaPosition(v);
                    }

                    offsetApplied = true;
                }
            }
        }


        // Falls back to a free side when corners were skipped or none of them was free.
        if (!offsetApplied)
        {
            // Sides hold only 0 or 1 at this point, so this is the number of free sides.
            int offsetOptions = GetTileOffsetOptions(isOkPos, false);
            if (offsetOptions > 0)
            {
                int randPos = UnityEngine.Random.Range(CORNER_START_IDX, offsetOptions);
                int newPosIdx = GetOffsetArrayIdx(isOkPos, randPos, false);

                if (newPosIdx >= 0)
                {
                    GetPositionFromMatrix(t, ref p, newPosIdx);
                    t.SetOffsetPosition(p, Tile.TILE_OFFSET_RANDOM);
                }
            }
        }
    }

    /// <summary>
    /// Returns the side cell next to corner i, either i+4 or i+3 (wrapping to 7 for corner 0), and
    /// picks at random when both are free. For example, corner 2 lies between sides 6 and 5.
    /// </summary>
    private bool GetViaPosition(HollowTile t, int[] isOkPos, int i, ref Vector3 v)
    {
        int next = i + 4;
        int prev = (next - 1 < 4) ? 7 : next - 1;

        int viaIdx = -1;

        if (isOkPos[next] == 1 && isOkPos[prev] == 1)
        {
            viaIdx = UnityEngine.Random.value <= 0.5f ? next : prev;
        }
        else if (isOkPos[next] == 1)
        {
            viaIdx = next;
        }
        else if (isOkPos[prev] == 1)
        {
            viaIdx = prev;
        }

        if (viaIdx >= 4 && viaIdx < isOkPos.Length)
        {
            GetPositionFromMatrix(t, ref v, viaIdx);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Uses the same adjacency as GetViaPosition: corner 0 touches sides 4 and 7, and corner 1
    /// touches sides 5 and 4.
    /// </summary>
    private bool CanCheckCorner(int[] isOkPos, int i)
    {
        const int SIDE_START_IDX = 0 + 4, SIDE_END_IDX = 0 + 8;

        int a = i + SIDE_START_IDX;
        int b = (a - 1 < SIDE_START_IDX) ? SIDE_END_IDX - 1 : a - 1;

        return isOkPos[a] == 1 || isOkPos[b] == 1;
    }

    /// <summary>
    /// Scans this segment and then each earlier one through prev, testing alt tiles first and then
    /// tiles from last to first. currentIdx is skipped only in this segment, because it is cleared
    /// after the first pass. Tiles after currentIdx do not count toward MAX_STEPS; earlier tiles
    /// and every tile of previous segments do. After 25 counted tiles the search stops and reports
    /// no hit. With currentIdx 3, tiles 2 to 0 use 3 steps, leaving 22 for previous segments.
    /// </summary>
    private bool HasCheckIntersect(Vector3 pos, int type, int currentIdx)
    {
        int steps = 0;
        const int MAX_STEPS = 25;
        for (HollowSegment currentSeg = this; currentSeg != null; currentSeg = currentSeg.prev)
        {
            if (currentSeg.HasAltCheckIntersect(pos, type))
            {
                return true;
            }

            for (int i = currentSeg.tiles.Count - 1; i >= 0; i--)
            {
                if (currentIdx == i)
                {
                    continue;
                }

                if (currentIdx < 0 || i < currentIdx)
                {
                    steps++;
                }

                if (steps > MAX_STEPS)
                {
                    return false;
                }

                if (currentSeg.tiles[i].CheckOffsetPosIntersect(pos, type, true, true))
                {
                    return true;
                }
            }
            currentIdx = -1;
        }

        return false;
    }

    /// <summary>
    /// A hit on any alt tile counts, and alt tiles are never counted toward MAX_STEPS.
    /// </summary>
    private bool HasAltCheckIntersect(Vector3 pos, int type)
    {
        if (altTiles != null && altTiles.Count > 0)
        {
            for (int i = 0; i < altTiles.Count; i++)
            {
                if (altTiles[i].CheckOffsetPosIntersect(pos, type, true, true))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// The tile Type picks the plane of the eight cells: the constant-Y type uses X and Z, the
    /// constant-X type uses Y and Z, and every other type uses X and Y.
    /// </summary>
    private void GetPositionFromMatrix(HollowTile t, ref Vector3 pos, int id)
    {
        if (t.Type == Tile.TILE_CONST_AXIS_Y)
        {
            GetPositionFromMatrixConstAxisY(t.TruePosition, ref pos, id);
        }
        else if (t.Type == Tile.TILE_CONST_AXIS_X)
        {
            GetPositionFromMatrixConstAxisX(t.TruePosition, ref pos, id);
        }
        else
        {
            GetPositionFromMatrixConstAxisZ(t.TruePosition, ref pos, id);
        }
    }

    /// <summary>
    /// Cells lie one unit from realPos. Each corner sits between two sides, matching the adjacency
    /// that CanCheckCorner and GetViaPosition rely on.
    /// </summary>
    private void GetPositionFromMatrixConstAxisY(Vector3 realPos, ref Vector3 pos, int id)
    {
        switch (id)
        {
            case 0:
                pos.Set(realPos.x - 1f, realPos.y, realPos.z + 1f);
                break;
            case 1:
                pos.Set(realPos.x + 1f, realPos.y, realPos.z + 1f);
                break;
            case 2:
                pos.Set(realPos.x + 1f, realPos.y, realPos.z - 1f);
                break;
            case 3:
                pos.Set(realPos.x - 1f, realPos.y, realPos.z - 1f);
                break;
            case 4:
                pos.Set(realPos.x, realPos.y, realPos.z + 1f);
                break;
            case 5:
                pos.Set(realPos.x + 1f, realPos.y, realPos.z);
                break;
            case 6:
                pos.Set(realPos.x, realPos.y, realPos.z - 1f);
                break;
            case 7:
                pos.Set(realPos.x - 1f, realPos.y, realPos.z);
                break;
            // An id outside 0 to 7 sets pos to realPos and then throws ArgumentException.
            default:
                pos.Set(realPos.x, realPos.y, realPos.z);
                throw new ArgumentException(String.Format("Wrong matrixY id [0 - 7] {0}", id));
        }
    }

    private void GetPositionFromMatrixConstAxisX(Vector3 realPos, ref Vector3 pos, int id)
    {
        switch (id)
        {
            case 0:
                pos.Set(realPos.x, realPos.y + 1f, realPos.z + 1f);
                break;
            case 1:
                pos.Set(realPos.x, realPos.y + 1f, realPos.z - 1f);
                break;
            case 2:
                pos.Set(realPos.x, realPos.y - 1f, realPos.z - 1f);
                break;
            case 3:
                pos.Set(realPos.x, realPos.y - 1f, realPos.z + 1f);
                break;
            case 4:
                pos.Set(realPos.x, realPos.y + 1f, realPos.z);
                break;
            case 5:
                pos.Set(realPos.x, realPos.y, realPos.z - 1f);
                break;
            case 6:
                pos.Set(realPos.x, realPos.y - 1f, realPos.z);
                break;
            case 7:
                pos.Set(realPos.x, realPos.y, realPos.z + 1f);
                break;
            default:
                pos.Set(realPos.x, realPos.y, realPos.z);
                throw new ArgumentException(String.Format("Wrong matrixX id [0 - 7] {0}", id));
        }
    }

    private void GetPositionFromMatrixConstAxisZ(Vector3 realPos, ref Vector3 pos, int id)
    {
        switch (id)
        {
            case 0:
                pos.Set(realPos.x - 1f, realPos.y + 1f, realPos.z);
                break;
            case 1:
                pos.Set(realPos.x + 1f, realPos.y + 1f, realPos.z);
                break;
            case 2:
                pos.Set(realPos.x + 1f, realPos.y - 1f, realPos.z);
                break;
            case 3:
                pos.Set(realPos.x - 1f, realPos.y - 1f, realPos.z);
                break;
            case 4:
                pos.Set(realPos.x, realPos.y + 1f, realPos.z);
                break;
            case 5:
                pos.Set(realPos.x + 1f, realPos.y, realPos.z);
                break;
            case 6:
                pos.Set(realPos.x, realPos.y - 1f, realPos.z);
                break;
            case 7:
                pos.Set(realPos.x - 1f, realPos.y, realPos.z);
                break;
            default:
                pos.Set(realPos.x, realPos.y, realPos.z);
                throw new ArgumentException(String.Format("Wrong matrixZ id [0 - 7] {0}", id));
        }
    }

    /// <summary>
    /// Returns the index of the randPos-th free entry, counting from 0. It scans all eight entries
    /// from index 0 when corners is true and only the sides otherwise, and returns -1 if there are
    /// too few free entries.
    /// </summary>
    private int GetOffsetArrayIdx(int[] isOkPos, int randPos, bool corners)
    {
        const int SIDE_START_IDX = 0 + 4;

        int idx = corners ? 0 : SIDE_START_IDX;
        int arrIdx = 0;
        while (idx < isOkPos.Length)
        {
            if (isOkPos[idx] == 1)
            {
                if (arrIdx == randPos)
                {
                    return idx;
                }

                arrIdx++;
            }

            idx++;
        }

        return -1;
    }

    /// <summary>
    /// Counts the non-zero entries in one block of four, either corners or sides.
    /// </summary>
    private int GetTileOffsetOptions(int[] isOkPos, bool checkCorners)
    {
        const int SIDE_START_IDX = 0 + 4;

        int ret = 0;
        int startIdx = checkCorners ? 0 : SIDE_START_IDX;
        int endIdx = startIdx + 4;

        while (startIdx < endIdx)
        {
            if (isOkPos[startIdx] != 0)
            {
                ret++;
            }
            startIdx++;
        }

        return ret;
    }

    /// <summary>
    /// Apart from the alt-tile rule, a tile is eligible only while its Position equals its
    /// TruePosition.
    /// </summary>
    private bool CanOffsetTile(int idx)
    {
        if (altTiles != null && altTiles.Count > 0)
        {
            int split = splitIdx > -1 ? splitIdx : 1;
            // When alt tiles are present, the split tile and the second-to-last tile stay fixed.
            if (idx == split || idx == (tiles.Count - 2))
            {
                return false;
            }
        }

        return tiles[idx].TruePosition == tiles[idx].Position;
    }

    /// <summary>
    /// A turn needs both a change of Direction and different destinations from FindDestinations.
    /// </summary>
    private bool IsHollowTurn(int t1, int t2, Vector3[] destinations)
    {
        return tiles[t1].Direction != tiles[t2].Direction && destinations[t1] != destinations[t2];
    }

    /// <summary>
    /// For each tile, stores the first nonzero result SegmentFlow.DetermineDestination gives for a
    /// later tile's offset from it, or zero if there is none. The last tile is always zero, and the
    /// worst case is quadratic in the tile count.
    /// </summary>
    private Vector3[] FindDestinations()
    {
        Vector3[] dest = new Vector3[tiles.Count];
        for (int i = 0; i < tiles.Count; i++)
        {
            dest[i] = Vector3.zero;

            Vector3 currentPos = tiles[i].TruePosition;
            int type = tiles[i].Type;

            for (int j = i + 1; j < tiles.Count; j++)
            {
                Vector3 relative = tiles[j].TruePosition - currentPos;
                Vector3 d = SegmentFlow.DetermineDestination(type, tiles[i].Direction, relative);
                if (d != Vector3.zero)
                {
                    dest[i] = d;
                    break;
                }
            }
        }
        return dest;
    }
}
