/*
 * Describes a tile's hit region as a rectangle in its plane, sized from the transform's position
 * and localScale, with the tile's constant-axis coordinate stored alongside. Contains tests the
 * two in-plane axes only. IsInVicinity also pads the edges and requires the constant-axis
 * coordinate to match, each within 0.001. When a previous tile of a different axis is given, the
 * rectangle is extended by 0.2 on the side facing it.
 */
using UnityEngine;
using System;

public struct TileArea
{
    private const float OFFSET = 0.2f;

    private float x, y, z, width, height;
    private int constAxis;

	public TileArea(int tileType, Transform t) : this(tileType, t, null)
	{
	}

	public TileArea(int tileType, Transform t, Tile previous)
	{
		x = y = z = width = height = 0;
		constAxis = tileType;
		
		Vector3 p = t.position;
		Vector3 s = t.localScale;
		
		this.Initialize(p, s, previous);
	}

	public int ConstantAxis
	{
		get
		{
			return constAxis;
		}
	}

	/// <summary>
	/// Position differences are scaled by 100 and truncated to int, so steps under 0.01 count as
	/// zero. For example, 0.009*100 = 0.9 becomes 0. At most one extension applies: the first
	/// matching branch.
	/// </summary>
	private void Initialize(Vector3 position, Vector3 localScale, Tile previous)
	{
		int prevType = (previous != null) ? previous.Type : 0;
		Vector3 prevDiff = (previous != null) ? position - previous.TruePosition : Vector3.zero;
		int xdiff = (int)(prevDiff.x * 100);
		int ydiff = (int)(prevDiff.y * 100);
		int zdiff = (int)(prevDiff.z * 100);

		if (constAxis == Tile.TILE_CONST_AXIS_Y)
		{
			// A Y tile's z extent comes from localScale.y. For example, at z=3 with scale.y 1, the
			// area covers z 2.5 to 3.5.
			x = position.x - localScale.x / 2;
			z = position.z - localScale.y / 2;
			y = position.y;
			width = localScale.x;
			height = localScale.y;
			
			// Extended only when this tile is above the previous one. If the previous Z tile lies
			// behind (zdiff > 0), the lower z edge moves to 2.3 in the example above. If it lies
			// ahead, the upper edge grows instead.
			if (ydiff > 0)
			{
				if (zdiff > 0 && prevType == Tile.TILE_CONST_AXIS_Z)
				{
					z -= OFFSET;
					height += OFFSET;
				}
				else if (zdiff < 0 && prevType == Tile.TILE_CONST_AXIS_Z)
				{
					height += OFFSET;
				}
				else if (xdiff > 0 && prevType == Tile.TILE_CONST_AXIS_X)
				{
					x -= OFFSET;
					width += OFFSET;
				}
				else if (xdiff < 0 && prevType == Tile.TILE_CONST_AXIS_X)
				{
					width += OFFSET;
				}
			}
		}
		else if (constAxis == Tile.TILE_CONST_AXIS_X)
		{
			// On X tiles, z marks the upper edge and the area spans z-width to z, as Contains
			// checks.
			z = position.z + localScale.x / 2;
			y = position.y - localScale.y / 2;
			x = position.x;
			width = localScale.x;
			height = localScale.y;
			
			if (xdiff < 0)
			{
				if (ydiff > 0 && prevType == Tile.TILE_CONST_AXIS_Y)
				{
					y -= OFFSET;
					height += OFFSET;
				}
				else if (ydiff < 0 && prevType == Tile.TILE_CONST_AXIS_Y)
				{
					height += OFFSET;
				}
				else if (zdiff > 0 && prevType == Tile.TILE_CONST_AXIS_Z)
				{
					width += OFFSET;
				}
				else if (zdiff < 0 && prevType == Tile.TILE_CONST_AXIS_Z)
				{
					z += OFFSET;
					width += OFFSET;
				}
			}
		}
		else
		{
			x = position.x - localScale.x / 2;
			y = position.y - localScale.y / 2;
			z = position.z;
			width = localScale.x;
			height = localScale.y;
			
			if (zdiff < 0)
			{
				if (ydiff > 0 && prevType == Tile.TILE_CONST_AXIS_Y)
				{
					y -= OFFSET;
					height += OFFSET;
				}
				else if (ydiff < 0 && prevType == Tile.TILE_CONST_AXIS_Y)
				{
					height += OFFSET;
				}
				else if (xdiff > 0 && prevType == Tile.TILE_CONST_AXIS_X)
				{
					x -= OFFSET;
					width += OFFSET;
				}
				else if (xdiff < 0 && prevType == Tile.TILE_CONST_AXIS_X)
				{
					width += OFFSET;
				}
			}
		}
	}

	public bool Contains(Vector3 point)
	{
		if (constAxis == Tile.TILE_CONST_AXIS_X)
		{
			return (point.z <= z && point.z >= (z - width) && point.y >= y && point.y <= (y + height));
		}
		else if (constAxis == Tile.TILE_CONST_AXIS_Y)
		{
			return (point.x >= x && point.x <= (x + width) && point.z >= z && point.z <= (z + height));
		}
		else
		{
			return (point.x >= x && point.x <= (x + width) && point.y >= y && point.y <= (y + height));
		}
	}

    public bool IsInVicinity(PlayerController player)
    {
		Vector3 p = player.Transform.position;

		if (constAxis == Tile.TILE_CONST_AXIS_X)
        {
			// The 0.001 padding keeps points lying exactly on an edge or the plane inside despite
			// float error.
			return (p.z - 0.001f <= z && p.z + 0.001f >= (z - width) && p.y + 0.001f >= y && p.y - 0.001f <= (y + height) && Mathf.Abs(p.x - x) <= 0.001f);
		}
		else if (constAxis == Tile.TILE_CONST_AXIS_Y)
        {
			return (p.x + 0.001f >= x && p.x - 0.001f <= (x + width) && p.z + 0.001f >= z && p.z - 0.001f <= (z + height) && Mathf.Abs(p.y - y) <= 0.001f);
		}
		else
		{
			return (p.x + 0.001f >= x && p.x - 0.001f <= (x + width) && p.y + 0.001f >= y && p.y - 0.001f <= (y + height) && Mathf.Abs(p.z - z) <= 0.001f);
		}
	}
	
	public override string ToString()
	{
		return "x,y,z " + x + ", " + y + ", " + z + ", width " + width + ", height " + height;
	}
}
