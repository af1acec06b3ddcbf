/*
 * Represents one track tile: its Transform, its travel Direction, an optional turn Destination,
 * and a TileArea hit region built against the previous tile. CheckOnTile decides whether the
 * moving player has reached the tile's plane. When the player reaches or passes it, the player is
 * snapped onto the plane by ApplyDirectionOffset and given the tile's direction. ChangeDirection
 * then steers the player at turn tiles. The transform can be moved off its construction-time
 * truePosition by SetOffsetPosition. RecalculateState moves it back and rebuilds the area, and
 * CheckOffsetPosIntersect tests the true, current and via positions. Destroy clears the transform,
 * after which the null-guarded methods do nothing.
 */
using UnityEngine;

public class Tile
{
    /// <summary>
    /// Tolerance used by IsOnTilePlane to treat a tiny plane offset as contact.
    /// </summary>
    private const float POSITION_COMPENSATION = 0.0005f;

	public const int TILE_CONST_AXIS_X = 1;
	public const int TILE_CONST_AXIS_Y = 2;
	public const int TILE_CONST_AXIS_Z = 3;
	
	public const int TILE_OFFSET_PATH = 1;
	public const int TILE_OFFSET_RANDOM = 2;

	private int         rockLength = -1;
	private Transform   rock;
	private Transform   star;
	private bool        hasStar = false;
	private	Transform	transform;
	private	Vector3		directionVector = Vector3.zero;
	private Vector3		tempDirectionVector = Vector3.zero;
	private Vector3		destinationVector = Vector3.zero;
	private	TileArea	area;
	/// <summary>
	/// Set by TileCheck when the player is inside the area but still in front of the plane, within
	/// its own offset. While it is set, CheckOnTile reports contact without further snapping when
	/// the player does not move along the tile's axis.
	/// </summary>
	private bool        playerOutsideInArea = false;
			/// <summary>
			/// Scratch vector reused by ApplyDirectionOffset.
			/// </summary>
			Vector3		auxVector;
	private bool 		obscureOtherTile;
	private int			saveMeIdx;
	private	bool		isAltPath;
	private	Color[]		vertexColors = new Color[4];

	/// <summary>
	/// Position captured at construction. It is the anchor that RecalculateState restores and
	/// PersistState writes out.
	/// </summary>
	private Vector3 truePosition = Vector3.zero;
	private	bool	moveToTruePosition = false;
	private Vector3 viaPosition = Vector3.zero;
	private	bool	moveToViaPosition = false;
	private	int		offsetType = 0;

	public Tile(int tileType, Transform transform, Vector3 directionVector, Tile previousTile, bool obscureOtherTile, int saveMeIdx)
	{
		// Only the three axis constants 1, 2 and 3 are accepted.
		if ((tileType != TILE_CONST_AXIS_X) && (tileType != TILE_CONST_AXIS_Y) && (tileType != TILE_CONST_AXIS_Z))
		{
			throw new System.ArgumentOutOfRangeException("tileType");
		}

		this.transform = transform;
		truePosition = transform.position;
		this.directionVector = directionVector;
		this.area = new TileArea(tileType, transform, previousTile);
		this.obscureOtherTile = obscureOtherTile;
		this.saveMeIdx = saveMeIdx;
	}

    public int Type
    {
        get
        {
            return area.ConstantAxis;
        }
    }

    public Transform Transform
    {
        get
        {
            return transform;
        }
    }

	public Vector3 Direction
	{
		get
		{
			return directionVector;
		}

        set
        {
            directionVector = value;
        }
	}

	public Vector3 Destination
	{
		get
		{
			return destinationVector;
		}

        set
        {
            destinationVector = value;
        }
	}

	public int SaveMeIdx
	{
		get
		{
			return saveMeIdx;
		}
	}

	public bool ObscureOtherTile
	{
		get
		{
			return obscureOtherTile;
		}
	}

	public bool IsAlternativePath
	{
		get
		{
			return isAltPath;
		}
		set
		{
			isAltPath = value;
		}
	}

    public Transform Rock
    {
		get
		{
			return rock;
		}
        set
        {
            rock = value;
        }
	}

    public int RockLength
    {
		get
		{
			return rockLength;
		}
        set
        {
            rockLength = value;
        }
	}
	
	public Transform Star
	{
		get
		{
			return star;
		}
		set
		{
			star = value;
		}
	}

	public bool HasStar
	{
		get
		{
			return hasStar;
		}
		set
		{
			hasStar = value;
		}
	}

	public Vector3 TruePosition
	{
		get
		{
			return truePosition;
		}
	}

	public bool MoveToTruePosition
	{
		get
		{
			return moveToTruePosition;
		}
		set
		{
			moveToTruePosition = value;
		}
	}

	public Vector3 ViaPosition
	{
		get
		{
			return viaPosition;
		}
	}

	public bool MoveToViaPosition
	{
		get
		{
			return moveToViaPosition;
		}
		set
		{
			moveToViaPosition = value;
		}
	}

	public int OffsetType
	{
		get
		{
			return offsetType;
		}
	}

	public void PlaceOnTile(PlayerController player)
    {
        ApplyDirectionOffset(player, 0f, false);
	}

	public void MatchPlayerDirection(PlayerController player)
	{
		SetPlayerDirection(player, directionVector);
	}

	/// <summary>
	/// Undoes any offset movement by moving the transform back to truePosition. The area is rebuilt
	/// only when a previous tile is given, because its edge extension depends on that tile.
	/// </summary>
	public void RecalculateState(Tile previousTile = null)
	{
		if(transform.position != truePosition)
		{
			transform.position = truePosition;
		}

		if(previousTile != null)
		{
			area = new TileArea(area.ConstantAxis, transform, previousTile);
		}
		
		// Clears per-pass turn and contact state so a new pass over the tile starts fresh.
		tempDirectionVector = Vector3.zero;
		playerOutsideInArea = false;
	}

	/// <summary>
	/// Player rest positions differ by axis: on Y tiles the player sits at t.y + OffsetV, and on X
	/// and Z tiles at t - OffsetH. The diff formulas use the same signs. Multiplying by the
	/// direction component makes diff positive while the player is still approaching and zero or
	/// negative once it has reached or passed the plane.
	/// </summary>
	public bool CheckOnTile(PlayerController player)
    {
		Vector3 p	= player.Transform.position;
		Vector3 t	= transform.position;
		Vector3 d	= player.CurrentDirection;
        float diff;

        if (area.ConstantAxis == TILE_CONST_AXIS_Y)
        {
			if (d.y != 0f)
			{
				// For example, with a tile at y=0, OffsetV 0.5 and the player falling (d.y=-1) at
				// p.y=0.7, diff = (0-0.7+0.5)*-1 = 0.2. That is within 0.5, so the player counts
				// as near. At p.y=0.4, diff = -0.1, which triggers a snap.
				diff = (t.y - p.y + player.OffsetV) * d.y;
				return TileCheck(player, diff, player.OffsetV);
			}
            else if(area.Contains(p))
            {
				if (playerOutsideInArea)
				{
					return true;
				}
				else
				{
					// The player is in the tile area and not moving in Y direction.
					// Get the current offset: Zero means the player is in the tile (plane) by an exact value
					diff = p.y - player.OffsetV - t.y;
					return IsOnTilePlane(player, diff);
				}
            }
        }
        else if (area.ConstantAxis == TILE_CONST_AXIS_X)
        {
			if (d.x != 0f)
            {
				diff = (t.x - p.x - player.OffsetH) * d.x;
				return TileCheck(player, diff, player.OffsetH);
			}
            else if (area.Contains(p))
			{
				if (playerOutsideInArea)
				{
					return true;
				}
				else
				{
					diff = t.x - p.x - player.OffsetH;
					return IsOnTilePlane(player, diff);
				}
			}
		}
		else // Z axis check
        {
			if (d.z != 0f)
			{
				diff = (t.z - p.z - player.OffsetH) * d.z;
				return TileCheck(player, diff, player.OffsetH);
			}
            else if (area.Contains(p))
            {
				if (playerOutsideInArea)
				{
					return true;
				}
				else
				{
					diff = t.z - p.z - player.OffsetH;
					return IsOnTilePlane(player, diff);
				}
            }
        }

		return false;
    }

    private bool IsOnTilePlane(PlayerController player, float offset)
    {
		if (offset == 0)
		{
			return true;
		}
        else if (Mathf.Abs(offset) < POSITION_COMPENSATION)
        {
			ApplyDirectionOffset(player, 0, true);
			return true;
		}

		return false;
	}

    /// <summary>
    /// Returns true when the player is inside the area and either past the plane (offset ≤ 0,
    /// snapped and redirected) or within playerOffset in front of it.
    /// </summary>
    private bool TileCheck(PlayerController player, float offset, float playerOffset)
    {
        if (area.Contains(player.Transform.position))
        {
            if (offset <= 0)
            {
                // The negative overshoot is carried along the tile's own direction. For example,
                // with overshoot -0.1 and tile direction (1,0,0), x grows by 0.1 while the plane
                // coordinate is set exactly.
                ApplyDirectionOffset(player, offset, true);
				SetPlayerDirection(player, this.directionVector);
                tempDirectionVector = Vector3.zero;
                playerOutsideInArea = false;
                return true;
            }
            else if (offset <= playerOffset)
            {
                playerOutsideInArea = true;
                return true;
            }
            else
            {
                playerOutsideInArea = false;
            }
        }

		return false;
    }

    /// <summary>
    /// Only the first nonzero component of the tile's direction, checked in x, y, z order, receives
    /// the offset. The tile's constant-axis coordinate is then fixed to the exact rest value. With
    /// continuePlayer false, as from PlaceOnTile, the player starts from the tile's position
    /// instead of its own.
    /// </summary>
    private void ApplyDirectionOffset(PlayerController player, float offset, bool continuePlayer)
    {
        Vector3 v = continuePlayer ? player.Transform.position : transform.position;
        auxVector.Set(v.x, v.y, v.z);

        // Apply direction offset (backwards)
        if (directionVector.x != 0)
        {
            auxVector.x -= offset * directionVector.x;
        }
        else if (directionVector.y != 0)
        {
            auxVector.y -= offset * directionVector.y;
        }
        else if(directionVector.z != 0)
        {
            auxVector.z -= offset * directionVector.z;
        }

        // Set exact offset
        if (area.ConstantAxis == Tile.TILE_CONST_AXIS_Y)
        {
            auxVector.y = transform.position.y + player.OffsetV;
        }
        else if (area.ConstantAxis == Tile.TILE_CONST_AXIS_X)
        {
            auxVector.x = transform.position.x - player.OffsetH;
        }
        else
        {
            auxVector.z = transform.position.z - player.OffsetH;
        }

        player.Transform.position = auxVector;
    }

    /// <summary>
    /// Returns false for non-turn tiles, where Direction equals Destination. If the player moves in
    /// neither tile direction, that direction is remembered and the player is sent to Destination.
    /// A later call while moving along Destination restores it, or falls back to Direction. A
    /// player moving along Direction is sent to Destination.
    /// </summary>
    public bool ChangeDirection(PlayerController player)
	{
		if (directionVector != destinationVector)
		{
			Vector3 d = player.CurrentDirection;

            if ((d != directionVector) && (d != destinationVector))
            {
                tempDirectionVector = d;
				SetPlayerDirection(player, destinationVector);
            }
            else if(d == destinationVector)
            {
                if(tempDirectionVector != Vector3.zero)
                {
					SetPlayerDirection(player, tempDirectionVector);
					tempDirectionVector = Vector3.zero;
                }
                else
                {
					SetPlayerDirection(player, directionVector);
                }
            }
            else
            {
				SetPlayerDirection(player, destinationVector);
            }

            player.applyCornerVelocity();

			return true;
		}
		else
		{
			return false;
		}
	}

	private void SetPlayerDirection(PlayerController player, Vector3 direction)
	{
		player.SetCurrentDirection(direction, area.ConstantAxis);
	}

	public bool IsInVicinity(PlayerController player)
    {
        return area.IsInVicinity(player);
	}

	public override string ToString()
	{
		return string.Format("[Tile: -, area {0}]", area);
	}
	
	/// <summary>
	/// True once the player has passed the tile's position along the in-plane component of the
	/// tile's direction. For example, on a Y tile at z=5 with direction (0,0,1), a player at z=5.1
	/// gives true.
	/// </summary>
	public bool CanAutoTurn(PlayerController player)
	{
		Vector3 p = player.Transform.position;
		
		if(area.ConstantAxis == Tile.TILE_CONST_AXIS_Y)
		{
			if(directionVector.z != 0f)
			{
				return (directionVector.z > 0f) ? p.z > transform.position.z : p.z < transform.position.z;
			}
			else
			{
				return (directionVector.x > 0f) ? p.x > transform.position.x : p.x < transform.position.x;
			}
		}
		else if(area.ConstantAxis == Tile.TILE_CONST_AXIS_X)
		{
			if(directionVector.z != 0f)
			{
				return (directionVector.z > 0f) ? p.z > transform.position.z : p.z < transform.position.z;
			}
			else
			{
				return (directionVector.y > 0f) ? p.y > transform.position.y : p.y < transform.position.y;
			}
		}
		else
		{
			if(directionVector.x != 0f)
			{
				return (directionVector.x > 0f) ? p.x > transform.position.x : p.x < transform.position.x;
			}
			else
			{
				return (directionVector.y > 0f) ? p.y > transform.position.y : p.y < transform.position.y;
			}
		}
	}

	/// <summary>
	/// Animated removal is handed to LevelController, and animOffset is returned as the caller's
	/// delay step. Immediate removal frees the tile to the pool, nulls the transform so later
	/// null-guarded calls skip it, and returns 0.
	/// </summary>
	public float Destroy(GOPool pool, bool animate = false, bool useParticle = false, float timeOffset = 0, System.Action execAfter = null, float animOffset = 0.01f, float animDuration = 0.25f)
    {
		if (animate)
        {
            LevelController.Instance.DestroyTileAnim(this, pool, animDuration, timeOffset, execAfter, useParticle);
            return animOffset;
		}
        else
        {
            pool.FreeGameObject(this);
            transform = null;
            return 0;
        }
	}
	
	public bool IsEligibleForDestroyAnim()
	{
        return transform != null && transform.gameObject.GetComponent<Renderer>().isVisible;
	}
	
	public void PersistState(System.Text.StringBuilder sb)
	{
		if(transform != null)
		{
            // Writes 11 '|'-separated fields: type, obscure flag, true position xyz, direction
            // xyz, SaveMeIdx, star flag and alt-path flag. A reader must use the same order. The
            // leading and trailing '|' mean consecutive tiles are joined by "||".
            sb.Append('|').Append(Type)
					.Append('|').Append(ObscureOtherTile ? 1 : 0)
					.Append('|').Append(truePosition.x)
					.Append('|').Append(truePosition.y)
					.Append('|').Append(truePosition.z)
					.Append('|').Append(Direction.x)
					.Append('|').Append(Direction.y)
					.Append('|').Append(Direction.z)
					.Append('|').Append(SaveMeIdx)
					.Append('|').Append(hasStar ? 1 : 0)
                    .Append('|').Append(isAltPath ? 1 : 0)
					.Append('|');
		}
	}

	public void ApplyVertexColors(float hilite = 0, bool skipDirection = false)
	{
		Color c = new Color();
		Mesh m = transform.GetComponent<MeshFilter>().mesh;

		if (!skipDirection)
		{
			// Encodes the tile's world up axis in the color channels. For example, up (0,1,0)
			// gives red 1, and a wall facing x gives green 1.
			Vector3 d = transform.TransformDirection(Vector3.up);

			c.r = System.Math.Abs(d.y);
			c.g = System.Math.Abs(d.x);
			c.b = System.Math.Abs(d.z);
		}
		else
		{
			// With skipDirection, only the alpha changes and the RGB comes from the mesh's first
			// vertex color.
			c = m.colors[0];
		}

        c.a = hilite;

        for (int i = 0; i < vertexColors.Length; ++i)
        {
			vertexColors[i] = c;
		}

		// The four-entry array has to match the mesh's vertex count for Unity to accept it.
		m.colors = vertexColors;
	}

	/// <summary>
	/// Tests the candidate position and type against this tile at up to three places in turn: the
	/// true position (if requested), the current position when offset, and the via position while
	/// moving there. It stops at the first hit.
	/// </summary>
	public bool CheckOffsetPosIntersect(Vector3 pos, int type, bool checkTruePosition = false, bool allowTouch = true)
	{
		bool hasIsectWithCorner = false, b = false;

		if(transform != null)
		{
			if(checkTruePosition)
			{
				hasIsectWithCorner = LevelBuilder.HasIntersectionWithTile(
					pos, type, 
					truePosition, area.ConstantAxis, ref b, 
					null, null, -1, allowTouch
				);
			}

			if(!hasIsectWithCorner && (transform.position != truePosition))
			{
				hasIsectWithCorner = LevelBuilder.HasIntersectionWithTile(
					pos, type, 
					transform.position, area.ConstantAxis, ref b, 
					null, null, -1, allowTouch
				);
			}

            if (!hasIsectWithCorner && moveToViaPosition)
            {
                hasIsectWithCorner = LevelBuilder.HasIntersectionWithTile(
                    pos, type,
                    viaPosition, area.ConstantAxis, ref b,
                    null, null, -1, allowTouch
                );
            }
		}

		return hasIsectWithCorner;
	}

	/// <summary>
	/// Moves only the transform. truePosition is unchanged, so RecalculateState can restore it.
	/// </summary>
	public void SetOffsetPosition(Vector3 newPos, Vector3 viaPos, int offType, bool moveToTrue, bool moveToVia)
	{
		if(transform != null)
		{
			transform.position = newPos;
			moveToTruePosition = moveToTrue;
			offsetType = offType;
			viaPosition = viaPos;
			moveToViaPosition = moveToVia;
		}
	}
}
