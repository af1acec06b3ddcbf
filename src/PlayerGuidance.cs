using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// One player's way through the level plan: its own chain of SegmentFlows, built from the plan's
/// HollowSegments under its level container, and the player's place on it.
/// </summary>
public class PlayerGuidance {

	// Tiles kept built ahead of the player.
	private const int BUILD_FORWARD_TILES = SegmentFlow.SHOW_FORWARD_TILES * 2;

	public int winPoints;
	public InputHelper.InputTypes playerInputType = InputHelper.InputTypes.Default;

	private LevelFlow levelFlow;
	private PlayerController player;
	private Transform levelContainer;
	private GOPool tilesPool;

	private SegmentFlow current;
	private SegmentFlow newest;
	private int position;
	private bool autoTurned;

	public PlayerGuidance (LevelFlow levelFlow, PlayerController player, Transform levelContainer) {
		this.levelFlow = levelFlow;
		this.player = player;
		this.levelContainer = levelContainer;
		tilesPool = new GOPool ();
		tilesPool.Cleanse (levelContainer, LevelController.Instance.quadX_3D);
	}

	public PlayerController Player {
		get { return player; }
		set { player = value; }
	}

	public Transform LevelContainer {
		get { return levelContainer; }
	}

	/// <summary>
	/// The first segment still in the chain; the player is on it or past it.
	/// </summary>
	public SegmentFlow OldestSegment {
		get {
			SegmentFlow f = current;
			while (f != null && f.Prev != null) {
				f = f.Prev;
			}
			return f;
		}
	}

	public int PositionInOldest {
		get {
			SegmentFlow oldest = OldestSegment;
			return oldest == current ? position : oldest.GetTilesCount () - 1;
		}
	}

	private Tile CurrentTile {
		get { return current != null ? current.GetTile (position) : null; }
	}

	private Tile NextTile {
		get {
			Tile next = current != null ? current.GetTile (position + 1) : null;
			if (next == null && current != null && current.Next != null) {
				next = current.Next.GetTile (0);
			}
			return next;
		}
	}

	/// <summary>
	/// Destroys the old tiles, then builds the chain from the plan's start, places the player on
	/// its first tile and shows the tiles, animated or at once.
	/// </summary>
	public void Reset (bool animate, Action afterDestroy = null, Action afterCreate = null) {
		SegmentFlow old = OldestSegment;
		current = newest = null;
		position = 0;
		if (animate && old != null) {
			old.DestroyWithAnimation (() => {
				if (afterDestroy != null) {
					afterDestroy ();
				}
				Build (true, afterCreate);
			}, true, false);
		} else {
			if (old != null) {
				old.Destroy (true, true);
			}
			if (afterDestroy != null) {
				afterDestroy ();
			}
			Build (animate, afterCreate);
		}
	}

	private void Build (bool animate, Action afterCreate) {
		current = newest = CreateSegmentFlow (levelFlow.First, null, false);
		position = 0;
		AddSegmentsAhead (false);
		if (player != null) {
			current.PlacePlayerOnTile (position, player);
			player.AlignCamera ();
		}
		if (animate) {
			current.ShowWithAnimation (afterCreate);
		} else {
			current.ShowTilesNoAnimation ();
			if (afterCreate != null) {
				afterCreate ();
			}
		}
	}

	private SegmentFlow CreateSegmentFlow (HollowSegment hs, SegmentFlow lastSF, bool lazyInstantiate) {
		SegmentFlow sf;
		if (hs.altTiles != null && hs.altTiles.Count > 0) {
			sf = new SpecialSegmentFlow (hs, lastSF, tilesPool, levelContainer, SegmentFlow.SHOW_FORWARD_TILES);
		} else {
			sf = new SegmentFlow (hs, lastSF, tilesPool, levelContainer);
		}
		sf.OnInitialize (lazyInstantiate);
		return sf;
	}

	private void AddSegmentsAhead (bool lazyInstantiate) {
		int ahead = current.GetTilesCount () - position;
		for (SegmentFlow f = current.Next; f != null; f = f.Next) {
			ahead += f.GetTilesCount ();
		}
		while (ahead < BUILD_FORWARD_TILES) {
			HollowSegment hs = levelFlow.GetNext (newest.HollowSegment);
			if (hs == null) {
				break;
			}
			newest = CreateSegmentFlow (hs, newest, lazyInstantiate);
			ahead += newest.GetTilesCount ();
		}
	}

	/// <summary>
	/// Below 0 when the player has left the path, above 0 when it made a turn since the last call,
	/// 0 otherwise.
	/// </summary>
	public int UpdatePlayerPosition () {
		if (current == null || player == null) {
			return 0;
		}
		int oldPosition = position;
		SegmentFlow oldSegment = current;
		Tile nextFirst = current.Next != null ? current.Next.GetTile (0) : null;
		if (current.IsLastTileIndex (position) && nextFirst != null && nextFirst.CheckOnTile (player)) {
			current = current.Next;
			position = 0;
			current.ActivateTile (position);
			AddSegmentsAhead (true);
		} else {
			int p = current.CheckPlayerPosition (player, position);
			if (p < 0) {
				return -1;
			}
			position = p;
		}
		if (position != oldPosition || current != oldSegment) {
			OnTileReached (current.GetTile (position));
		}

		int turn = autoTurned ? 1 : 0;
		autoTurned = false;
		if (InputHelper.CheckInputByType (playerInputType)
			&& LevelController.Instance.ChangePlayerDirection (player.PlayerId)) {
			turn = 1;
		}
		return turn;
	}

	private void OnTileReached (Tile tile) {
		if (tile.Star != null) {
			GameController.Instance.OnStarPickup (tile.Star);
			tile.Star = null;
			tile.HasStar = false;
		}
		current.EnsureForwardTilesVisible (position);
		CorrectTilesAhead ();
	}

	/// <summary>
	/// An anomaly's tile goes back to its true position once the player is within the segment's
	/// vicinity for its kind of offset.
	/// </summary>
	private void CorrectTilesAhead () {
		SegmentFlow sf = current;
		int idx = position;
		for (int d = 0; d < SegmentFlow.SHOW_FORWARD_TILES; d++, idx++) {
			if (idx >= sf.GetTilesCount ()) {
				sf = sf.Next;
				idx = 0;
				if (sf == null) {
					return;
				}
			}
			Tile t = sf.GetTile (idx);
			if (t != null && (t.MoveToTruePosition || t.MoveToViaPosition)) {
				int vicinity = t.OffsetType == Tile.TILE_OFFSET_PATH ? sf.animPathVicinity : sf.animRandVicinity;
				if (d <= vicinity) {
					LevelController.Instance.CorrectTilePosition (t, t.MoveToViaPosition ? 1 : 0, t.OffsetType);
				}
			}
		}
	}

	public bool ChangeDirection () {
		Tile t = CurrentTile;
		return t != null && player != null && t.ChangeDirection (player);
	}

	/// <summary>
	/// Turns on the tile where the path turns (Utils.IsTurn with the next tile) once the player
	/// has passed the tile's centre, if it has not turned there yet.
	/// </summary>
	public bool TryAutoPlayTurn () {
		Tile t = CurrentTile;
		Tile next = NextTile;
		if (t != null && next != null && player != null && Utils.IsTurn (t, next)
			&& player.CurrentDirection != t.Destination && t.CanAutoTurn (player)) {
			autoTurned = t.ChangeDirection (player);
			return autoTurned;
		}
		return false;
	}

	/// <summary>
	/// Creates one pending star or rock.
	/// </summary>
	public void OnLateUpdate () {
		if (newest != null) {
			newest.TryInstantiateTile ();
		}
	}

	public void MatchPlayerDirectionWithTile () {
		if (current != null && player != null) {
			player.Resume ();
			current.MatchPlayerDirection (position, player);
		}
	}

	public void DestroyTrailingTiles (bool animate) {
		if (current != null) {
			current.DestroyTrailingTiles (position, animate);
		}
	}

	/// <summary>
	/// Lays the save me tiles before the player's tile and places the player on the first of
	/// them; f runs when they are shown.
	/// </summary>
	public void PrepareSaveMe (Action f) {
		if (current == null) {
			if (f != null) {
				f ();
			}
			return;
		}
		position = current.PrepareSaveMe (position, NextTile, f);
		if (player != null) {
			current.PlacePlayerOnTile (position, player);
			player.AlignCamera ();
		}
		current.EnsureForwardTilesVisible (position);
	}

	/// <summary>
	/// Moves the player's place to index idx of the segment built from seg, when its chain has it.
	/// </summary>
	public void ForceNewPosition (HollowSegment seg, int idx) {
		for (SegmentFlow f = OldestSegment; f != null; f = f.Next) {
			if (f.HollowSegment == seg) {
				current = f;
				position = Math.Min (idx, f.GetTilesCount () - 1);
				DestroyTrailingTiles (true);
				return;
			}
		}
	}

	public void PersistState (StringBuilder sb) {
		if (current != null) {
			current.PersistStateRecursively (sb, position);
		}
	}

	/// <summary>
	/// Frees the tiles and empties the pool.
	/// </summary>
	public void Cleanse () {
		SegmentFlow oldest = OldestSegment;
		if (oldest != null) {
			oldest.Destroy (true, true);
		}
		current = newest = null;
		tilesPool.Cleanse (levelContainer, LevelController.Instance.quadX_3D, false);
	}

	public string GetRandSkinName () {
		List<Transform> skins = player.skinPrefabs;
		if (skins.Count == 0) {
			return null;
		}
		return skins[UnityEngine.Random.Range (0, skins.Count)].name;
	}
}
