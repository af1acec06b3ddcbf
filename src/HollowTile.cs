/*
 * Describes a tile before it exists in the scene and turns it into a Tile on demand. ToTile takes
 * a GameObject from a GOPool and places it at the true position, adding the level parent's
 * position by default. It then parents the object, paints it gold for the alternative path, passes
 * any offset movement on to the Tile, and rotates it from its type and direction. Position starts
 * equal to the true position, while SetOffsetPosition and SetViaPosition record extra points the
 * Tile moves through. CheckOffsetPosIntersect tests a candidate tile against every point this tile
 * can occupy.
 */
using System;
using UnityEngine;

public class HollowTile {
	private int type;
	private bool obscureOtherTile;
	private Vector3 position;
	/// <summary>
	/// This value only matters once moveToViaPosition is set; until then it stays zero.
	/// </summary>
	private Vector3 viaPosition = Vector3.zero;
	private Vector3 truePosition;
	private Vector3 direction;
	private int saveMeIdx;
	private bool hasStar;
	private bool isAltPath;

	private bool moveToTruePosition = false;
	private bool moveToViaPosition = false;
	private int offsetType = 0;


	public HollowTile(int type, Vector3 position, Vector3 direction, bool obscureOtherTile, int saveMeIdx = 0, 
	                  bool hasStar = false, bool isAltPath = false) {
		this.type = type;
		this.position = position;
		// truePosition keeps the constructor value, and only position is changed later, by
		// SetOffsetPosition.
		this.truePosition = position;
		this.direction = direction;
		this.obscureOtherTile = obscureOtherTile;
		this.saveMeIdx = saveMeIdx;
		this.hasStar = hasStar;
		this.isAltPath = isAltPath;
	}

	
	public int Type {
		get { return type; }
	}
	
	public Vector3 Position {
		get { return position; }
	}
	
	public Vector3 TruePosition {
		get { return truePosition; }
	}

	public Vector3 Direction {
		get { return direction; }
	}

	public Vector3 LocalScale {
		get { return Vector3.one; }
	}
	
	public bool ObscureOtherTile {
		get {return obscureOtherTile;}
		set {obscureOtherTile = value;}
	}
	
	public bool HasStar {
		get{return hasStar;}
	}
	
	public bool IsAltPath {
		set {this.isAltPath = value;}
	}
	
	
	public Tile ToTile(Tile lastTile, GameObject quad, GOPool pool, Transform levelParent, bool addParentPos = true) {
		GameObject tileObj = pool.GetGameObject(quad,
		                                        addParentPos? truePosition + levelParent.transform.position : truePosition, 
		                                        quad.transform.rotation);
		
		Tile tile = new Tile(type, tileObj.transform, direction, lastTile, obscureOtherTile, saveMeIdx);
		tile.Transform.SetParent(levelParent);

		if(isAltPath) {
			tile.IsAlternativePath = true;
			MeshRenderer mr = tile.Transform.GetComponent<MeshRenderer>();
			mr.material = ColorController.Instance.goldTileMaterial;
		}

		// Offset and via points are always converted to world space by adding the parent's
		// position, even when addParentPos is false.
		if(moveToTruePosition || moveToViaPosition) {
			tile.SetOffsetPosition(position + levelParent.transform.position, viaPosition + levelParent.transform.position, offsetType,
			                       moveToTruePosition, moveToViaPosition);
		}

		RotateTile3D(tile);
		tile.ApplyVertexColors(0f, false);
		return tile;
	}

	private void RotateTile3D(Tile tile) {
		Vector3 dir = tile.Direction;
		float rX = 0f;
		float rY = 0f;
		float rZ = 0f;

		// The tile's constant axis selects the rotation: Y, then X, and anything else is treated
		// as Z.
		if(tile.Type == Tile.TILE_CONST_AXIS_Y) {			//Along Z
			if(dir.z < 0) {				//180 => Z mirror 0 <=> 180
				rY = 180f;
			} else if(dir.x != 0f) {
				// For example, a Y-type tile with direction (1,0,0) gets rY 90 and one with
				// (-1,0,0) gets -90, while (0,0,1) leaves all three angles at zero.
				rY = dir.x > 0? 90 : -90;
			} //else no direction
		} else if (tile.Type == Tile.TILE_CONST_AXIS_X) {	//Along X
			if(dir.y < 0) {
				rX = 90f;
				rY = 270f;
			} else if(dir.z < 0) {
				rY = 180f;
				rZ = 270f;
			} else if(dir.z > 0) {
                rZ = 90f;
			} else {
				rX = 270f;
				rY = 90f;
			}

		} else {						//Along Y
			if(dir.y < 0) {				//180 => Y mirror 0 <=> 180
                rX = 90f;
				rY = 180;
			} else if(dir.x < 0) {
				rY = 270f;
				rZ = 90f;
			} else if(dir.x > 0) {
				rY = 90f;
				rZ = 270f;
			} else {					//If destination 0 assume straight forward
				rX = 270f;
			}
		}


		if(!Utils.AreRotateVectorsEqual(tile.Transform.eulerAngles, rX, rY, rZ)) {
			tile.Transform.rotation = Quaternion.Euler(rX, rY, rZ);
		}
	}

	public bool CheckOffsetPosIntersect(Vector3 pos, int type, bool checkTruePosition, bool allowTouch = true) {
		// Tries the true position (only when checkTruePosition is set), then the earlier position
		// if it differs, then the via point; the first intersection ends the checks.
		bool result = false;
		bool ignore = false;

		if(checkTruePosition) {  //==> showing
			result = LevelBuilder.HasIntersectionWithTile(pos, type, truePosition, this.type, ref ignore, null, null, -1, allowTouch);
		}
			
		if (!result && position != truePosition) {	//Check if was obscured at a time
			result = LevelBuilder.HasIntersectionWithTile(pos, type, position, this.type, ref ignore, null, null, -1, allowTouch);
		}
		if(!result && this.moveToViaPosition) {
			result = LevelBuilder.HasIntersectionWithTile(pos, type, viaPosition, this.type, ref ignore, null, null, -1, allowTouch);
		}
		return result;
	}

	//Obscuring is not applied to such tiles
	public void SetOffsetPosition(Vector3 v, int offType) {
		// Only the first call takes effect, and no call does after SetViaPosition, because either
		// flag blocks it.
		if(!moveToTruePosition && !moveToViaPosition) {
			position = v; 
			moveToTruePosition = true; 
			offsetType = offType;
		}
	}

	public void SetViaPosition(Vector3 v) {
		// A second call is ignored, and so is any later SetOffsetPosition, because
		// moveToTruePosition is now set as well.
		if(!moveToViaPosition) {
			viaPosition = v;
			moveToViaPosition = true;
			moveToTruePosition = true;
			// A via position always means moving through both points, and it forces the random
			// offset type.
			offsetType = Tile.TILE_OFFSET_RANDOM;
		}
	}
}
