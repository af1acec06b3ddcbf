/*
 * Builds one segment of a level path as a node in a doubly linked chain and manages that segment's
 * tiles over their whole life. It turns a HollowSegment's tile descriptions into pooled tiles and
 * gives them turn destinations, rocks and stars. It then shows a limited window of tiles ahead,
 * tracks which tile the player stands on, and destroys tiles behind the player. It can also
 * rebuild the path for a save-me detour and write tile state to a string. The constructor links a
 * node to its predecessor, and OnInitialize must then run with the predecessor already
 * initialized, because it reads the predecessor's last tile. Star spacing carries from node to
 * node through starPivotOffset, and trailing cleanup moves forward through lastDestroyedTile.
 */
using System.Collections.Generic;
using System.Text;
using System;
using UnityEngine;

public class SegmentFlow
{
	/// <summary>
	/// How far behind the activated tile cleanup runs: ActivateTile destroys the tile at position
	/// minus 4, reaching back into prev when that index is negative.
	/// </summary>
	public const int DESTROY_BACKWARD_TILES = 4;
	/// <summary>
	/// Caps how many tiles are shown ahead across chained flows; the show loops run past it only to
	/// finish a rock span.
	/// </summary>
	public const int SHOW_FORWARD_TILES = 20;
	
	protected Tile[] mainTiles;
	protected HollowSegment hollowSegment;

	protected SegmentFlow next;
	protected SegmentFlow prev;

	/// <summary>
	/// Star pivot left over from the previous flow, measured in turns; AddStars updates it for the
	/// next flow.
	/// </summary>
	private int starPivotOffset;
	/// <summary>
	/// Highest index already destroyed by trailing cleanup, with -1 meaning none; DestroyTile only
	/// moves it forward, and WipeTilesWithAnimation starts just after it.
	/// </summary>
	private int lastDestroyedTile = -1;

	/// <summary>
	/// Both vicinity values are overwritten from the hollow segment in the constructor.
	/// </summary>
	public int animPathVicinity = 5;
	public int animRandVicinity = 5;

	protected GOPool tilesPool;
	protected Transform levelParent;

	#region Properties

	public HollowSegment HollowSegment {
		get { return hollowSegment; }
	}

	public SegmentFlow Next {
		get { return next; }
	}

	public SegmentFlow Prev {
		get { return prev; }
	}

	public Tile[] MainTiles {
		get { return mainTiles; }
	}

	#endregion

	#region Flow input output

	/// <summary>
	/// Throws when there is no segment or tile list, and creates no tiles yet. When lastSF is
	/// given, this node replaces lastSF's next link and inherits its star pivot offset.
	/// </summary>
	public SegmentFlow(HollowSegment hollowSegment, SegmentFlow lastSF, GOPool tilesPool, Transform levelParent)
	{
		if (hollowSegment == null || hollowSegment.tiles == null) {
			throw new ArgumentException("Trying to create SegmentFlow object with empty hollowSegment"); 
		}

		this.hollowSegment = hollowSegment;
		this.tilesPool = tilesPool;
		this.animPathVicinity = hollowSegment.animPathVicinity;
		this.animRandVicinity = hollowSegment.animRandVicinity;
		this.levelParent = levelParent;
		if (lastSF != null) {
			this.starPivotOffset = lastSF.starPivotOffset;
			lastSF.next = this;
		}
		prev = lastSF;
	}

	/// <summary>
	/// Sets destinations to this and optionaly next SegmentFlow object and creates new tiles along with stars and rocks.
	/// </summary>
	/// <param name="lazyInstantiate">If true then stars and rocks won't be instantiate,
	/// 		instead only Tile meta data will be set..</param>
	public void OnInitialize(bool lazyInstantiate)
	{
		// The order matters: tiles must exist before destinations are set. The prev call lets
		// prev's tiles that still lack a destination find their turn among this flow's tiles.
		Tile lastTile = prev != null ? prev.GetLastTile() : null;
		OnInitializeTiles(lastTile);
		SetTileDestinations(mainTiles);
		if (prev != null) {
			prev.SetTileDestinations(mainTiles, true);
		}
		AddRocks(lazyInstantiate);
		AddStars(lastTile, ref starPivotOffset, lazyInstantiate);
	}

	/// <summary>
	/// Chains each tile to the one before it, starting from prev's last tile so that the segments
	/// join. Each tile stays inactive until it is shown.
	/// </summary>
	protected virtual void OnInitializeTiles(Tile lastTile)
	{
		List<HollowTile> tilesSource = hollowSegment.tiles;
		int tilesLength = tilesSource.Count;
		mainTiles = new Tile[tilesLength];
		for (int i = 0; i < tilesLength; i++) {
			lastTile = tilesSource[i].ToTile(lastTile, LevelController.Instance.quadX_3D, this.tilesPool, this.levelParent, true);
			mainTiles[i] = lastTile;
			lastTile.Transform.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Counts turns between adjacent tiles and marks the tile just before a turn with a star once
	/// the turn count reaches the randomized target. Preset stars from the hollow segment block the
	/// generated ones, but the target still advances.
	/// </summary>
	protected virtual void AddStars(Tile lastSegmentTile, ref int starPivotOffset, bool lazyInstantiate)
	{
		if (!LevelController.Instance.hasLevelStars()) {
			return ;
		}
		if (mainTiles == null || mainTiles.Length < 1) {
			throw new ArgumentException("Trying to add stars to empty SegmentFlow element.");
		}
		// Despite its name, this counts turns, not tiles.
		int tilesSinceLastTurn = 0;
		int starPivot = 0;
		if (lastSegmentTile != null) {
			// A turn at the seam between the previous segment and this one counts toward the
			// target.
			if (Utils.IsTurn(lastSegmentTile, mainTiles[0])) {
				tilesSinceLastTurn++;
			}
			starPivot = starPivotOffset;
		}
		// The first flow passes false and so gets a freshly advanced pivot. A continuing flow
		// reuses the leftover pivot unchanged.
		int calculatedPos = GetNextStarPosition(LevelController.Instance.levelDesign,
			ref starPivot, lastSegmentTile != null);

		bool cached = TryAddPredefinedStars(mainTiles, hollowSegment.tiles, lazyInstantiate);

		for (int i = 0; i < mainTiles.Length - 1; i++) {
			if (Utils.IsTurn(mainTiles[i], mainTiles[i + 1])) {
				tilesSinceLastTurn++;
				if (tilesSinceLastTurn >= calculatedPos) {
					if (!mainTiles[i].HasStar && !cached) {
						if (!lazyInstantiate) {
							AttachStarToTile(mainTiles[i]);
						}
						mainTiles[i].HasStar = true;
					}
					calculatedPos = GetNextStarPosition(LevelController.Instance.levelDesign, ref starPivot);
				}
			}
		}
		// Carries the remainder forward. For example, a pivot of 7 after 5 counted turns leaves 2,
		// so the next star falls about 2 turns into the next flow.
		starPivotOffset = starPivot - tilesSinceLastTurn;
	}

	/// <summary>
	/// Does nothing if the tile already has a star or has no transform. The star sits at the tile
	/// position plus the prefab's own position and shares the tile's parent.
	/// </summary>
	public static void AttachStarToTile(Tile t)
	{
		if (t.Star == null && t.Transform != null) {
			Transform starOrig = LevelController.Instance.stars[0];
			Transform star = UnityEngine.Object.Instantiate(starOrig, t.Transform.position + starOrig.position, t.Transform.localRotation);
			star.parent = t.Transform.parent;
			t.Star = star;
			// Matches the tile's visibility so that a hidden tile does not show a floating star.
			if (!t.Transform.gameObject.activeInHierarchy) {
				star.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Copies star flags from the hollow tiles by index, so level needs at least as many entries as
	/// tiles. Returns true if any preset star exists.
	/// </summary>
	protected bool TryAddPredefinedStars(Tile[] tiles, List<HollowTile> level, bool lazyInstantiate)
	{
		bool added = false;
		for (int i = 0; i < tiles.Length; i++) {
			if (level[i].HasStar) {
				if (!lazyInstantiate) {
					AttachStarToTile(tiles[i]);
				}
				tiles[i].HasStar = true;
				added = true;
			}
		}
		return added;
	}

	/// <summary>
	/// When no pivot was carried over, the pivot advances by starsRange: one step for a range of 0
	/// or more, because the loop compares against the pivot before the step.
	/// </summary>
	private static int GetNextStarPosition(LevelDesign design, ref int starPivot, bool calculatedPivot = false)
	{
		if (!calculatedPivot) {
			int last = starPivot - design.starsOffset;
			do {
				starPivot += design.starsRange;
			} while (starPivot - design.starsOffset < last);
		}

		// Adds random jitter from 0 to 2 times starsOffset around pivot minus offset, clamped at
		// 0. For example, pivot 6 with offset 2 gives 4 plus int(4.99 × r), which is a value in
		// 4..8.
		return Math.Max(0,
			starPivot - design.starsOffset
			+ (int) ((design.starsOffset * 2 + 0.99f) * UnityEngine.Random.value));
	}

	/// <summary>
	/// Gives each tile that has no destination yet a unit axis vector pointing toward the turn. It
	/// searches later tiles in main, or the next flow's tiles when isNext is set, for the first one
	/// offset across the direction of travel.
	/// </summary>
	protected virtual void SetTileDestinations(Tile[] main, bool isNext = false)
	{
		for (int i = 0; i < mainTiles.Length; i++) {
			if (mainTiles[i].Destination != Vector3.zero) {
				continue;
			}
			Vector3 cTilePos = mainTiles[i].TruePosition;
			int cType = mainTiles[i].Type;
			// next tile case
			if (isNext && main[0].Destination != Vector3.zero) {
				Vector3 offset = main[0].TruePosition - cTilePos;
				Vector3 dest = DetermineDestination(cType, mainTiles[i].Direction, offset);
				if (dest != Vector3.zero) {
					mainTiles[i].Destination = dest;
				} else {
					mainTiles[i].Destination = main[0].Destination;
				}
			} else {
				// Within its own array the search starts after the tile itself; across flows it
				// starts at index 0.
				for (int j = isNext ? 0 : i + 1; j < main.Length; j++) {
					Vector3 offset = main[j].TruePosition - cTilePos;
					Vector3 dest = DetermineDestination(cType, mainTiles[i].Direction, offset);
					if (dest != Vector3.zero) {
						mainTiles[i].Destination = dest;
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Picks the tile's plane from its type, then returns the first in-plane axis on which the
	/// offset is nonzero and the tile's direction is zero. For example, a Y-axis tile moving
	/// (0,0,1) with offset (3,0,5) returns right. Zero means no turn was found.
	/// </summary>
	public static Vector3 DetermineDestination(int mainType, Vector3 mainDirection, Vector3 offset)
	{
		if (mainType == Tile.TILE_CONST_AXIS_Y) {
			if (offset.x != 0 && mainDirection.x == 0) {
				return offset.x > 0 ? Vector3.right : Vector3.left;
			} else if (offset.z != 0 && mainDirection.z == 0) {
				return offset.z > 0 ? Vector3.forward : Vector3.back;
			}
		} else if (mainType == Tile.TILE_CONST_AXIS_X) {
			if (offset.z != 0 && mainDirection.z == 0) {
				return offset.z > 0 ? Vector3.forward : Vector3.back;
			} else if (offset.y != 0 && mainDirection.y == 0) {
				return offset.y > 0 ? Vector3.up : Vector3.down;
			}
		} else {
			if (offset.x != 0 && mainDirection.x == 0) {
				return offset.x > 0 ? Vector3.right : Vector3.left;
			} else if (offset.y != 0 && mainDirection.y == 0) {
				return offset.y > 0 ? Vector3.up : Vector3.down;
			}
		}
		return Vector3.zero;
	}

	protected virtual void AddRocks(bool lazyInstantiate, bool recreate = false)
	{
		AddRocks(mainTiles, lazyInstantiate, recreate);
	}

	/// <summary>
	/// Groups runs of tiles that sit at their true position and face the same way. The first tile
	/// of a run gets a rock covering up to a random number of the following tiles, and the covered
	/// tiles are skipped.
	/// </summary>
	protected void AddRocks(Tile[] tiles, bool lazyInstantiate, bool recreate)
	{
		int lastRockIndex = 0;
		for (int i = 0; i < tiles.Length; i++) {
			// For example, five aligned tiles with a random cap of 2 give tile 0 a rock of 2 and
			// set lastRockIndex to 3. Tiles 1 and 2 are skipped, and tile 3 starts a new run. With
			// recreate set, every tile is processed.
			if (i >= lastRockIndex || recreate) {
				lastRockIndex = i;
				int rocks = 0;
				// A tile displaced from its true position gets a rock count of 0 and does not
				// start a run.
				if (tiles[i].TruePosition == tiles[i].Transform.position) {
					// The integer Random.Range excludes its maximum, so the cap stays a valid
					// prefab index.
					int rocksLength = UnityEngine.Random.Range(0, LevelController.Instance.rocks.Length);
					for (int j = i + 1; j < tiles.Length; j++) {
						if (tiles[i].Direction == tiles[j].Direction && rocks < rocksLength
							&& tiles[j].TruePosition == tiles[j].Transform.position) {
							rocks++;
							lastRockIndex = j + 1;
						} else {
							break;
						}
					}
				}
				// Lazy mode only records the count, so TryInstantiateTile can create the rock
				// later.
				if (lazyInstantiate) {
					tiles[i].RockLength = rocks;
				} else {
					AttachRockToTile(tiles[i], rocks);
				}
			}
		}
	}

	/// <summary>
	/// Does nothing if the tile already has a rock or has no transform. tileCount selects the rock
	/// prefab, so it must be below rocks.Length.
	/// </summary>
	public static void AttachRockToTile(Tile t, int tileCount)
	{
		if (t.Rock == null && t.Transform != null) {
			const float multScale = 0.1f;
			// The Y scale factor is 0.1–0.2 for a tile that obscures another tile and 0.6–0.8
			// otherwise.
			float overlapMult = (t.ObscureOtherTile ? UnityEngine.Random.Range(1f, 2f) : UnityEngine.Random.Range(6f, 8f)) * multScale;
			Transform rockOrig = LevelController.Instance.rocks[tileCount];
			Transform rock = UnityEngine.Object.Instantiate(rockOrig, t.Transform.position, t.Transform.localRotation);
			rock.localScale = new Vector3(rock.localScale.x, rock.localScale.y * overlapMult, rock.localScale.z);
			rock.parent = t.Transform.parent;
			t.Rock = rock;
			t.RockLength = tileCount;
			if (!t.Transform.gameObject.activeInHierarchy) {
				rock.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Requires a non-empty tile array; OnInitialize and ActivateTile call it on prev.
	/// </summary>
	private Tile GetLastTile()
	{
		return mainTiles[mainTiles.Length - 1];
	}
	#endregion

	#region Material state modifiers

	/// <summary>
	/// Controls delay between each tile visualization and returns accumulated delay.
	/// </summary>
	/// <param name="timeOffset">Timer from which to continue incrementing. It will declare delay
	/// between each tile to cause sequential visualization.</param>
	public virtual float ShowWithAnimation(Action del, float timeOffset = 0, int shownTiles = 0)
	{
		if (mainTiles != null) {
			Action execAfter = null;
			int uncounted = 0;

			// The window counts tiles across chained flows through shownTiles. While a rock span
			// is pending (uncounted), the loop continues past the cap so a rock is never cut off.
			for (int i = 0; i < mainTiles.Length && (shownTiles < SHOW_FORWARD_TILES || uncounted > 0); i++, shownTiles++) {
				if (uncounted > 0) {
					uncounted--;
				}
				if (mainTiles[i].RockLength > 0) {
					uncounted = mainTiles[i].RockLength;
				}

				// The callback attaches at the tile where the window closes. This is the chain's
				// final tile, the last tile inside the cap with no rock pending, or the first tile
				// past the cap where a span ends. Each tile adds 0.01 s of delay.
				if (i == mainTiles.Length - 1 && next == null
					|| (shownTiles == SHOW_FORWARD_TILES - 1 && uncounted <= 0)
					|| (uncounted == 0 && shownTiles >= SHOW_FORWARD_TILES)) {
					execAfter = del;
					uncounted = 0;
				}
				LevelController.Instance.ShowTile(mainTiles[i], postDelay: timeOffset, del: execAfter);
				timeOffset += 0.01f;
			}
			// If the window is not filled, the next flow continues with the accumulated delay and
			// count.
			if (shownTiles < SHOW_FORWARD_TILES && next != null) {
				timeOffset = next.ShowWithAnimation(del, timeOffset, shownTiles);
			}
			return timeOffset;
		}
		return 0;
	}

	/// <summary>
	/// Visualize all items related to this element without any delay.
	/// </summary>
	public virtual void ShowTilesNoAnimation(int shownTiles = 0)
	{
		if (mainTiles != null) {
			int uncounted = 0;
			// Uses the same window and rock-span rule as ShowWithAnimation, without delays or a
			// callback.
			for (int i = 0; i < mainTiles.Length && (shownTiles < SHOW_FORWARD_TILES || uncounted > 0); i++, shownTiles++) {
				if (uncounted > 0) {
					uncounted--;
				}
				if (mainTiles[i].RockLength > 0) {
					uncounted = mainTiles[i].RockLength;
				}
				ActivateTileNoAnimation(mainTiles[i]);
			}

			if (shownTiles < SHOW_FORWARD_TILES && next != null) {
				next.ShowTilesNoAnimation(shownTiles);
			}
		}
	}

	protected static void ActivateTileNoAnimation(Tile t)
	{
		t.Transform.gameObject.SetActive(true);
		if (t.Rock != null) {
			t.Rock.gameObject.SetActive(true);
		}
		if (t.Star != null) {
			t.Star.gameObject.SetActive(true);
		}
	}
	#endregion

	#region Destroy

	/// <summary>
	/// Wipes tiles for this and all next SegmentFlow objects with given delay.
	/// </summary>
	/// <param name="recursive">If set to <c>true</c> then this method will destory next SegmentFlow elements.</param>
	public float DestroyWithAnimation(Action execAfter, bool recursive, bool traverseBack, float timeOffset = 0)
	{
		// When traverseBack is set, older flows are wiped first, so timing runs from the oldest
		// tile forward.
		if (traverseBack && prev != null) {
			timeOffset = prev.DestroyWithAnimation(execAfter, false, true, timeOffset);
		}
		Tile mustAnimateDestroy = WipeTilesWithAnimation(ref timeOffset);
		if (mustAnimateDestroy != null) {
			// The callback rides on this flow's last animated tile only if no later flow still has
			// tiles to animate. Otherwise a later flow will carry it.
			if (next == null || !next.HasTilesForDestroyAnim()) {
				timeOffset += mustAnimateDestroy.Destroy(this.tilesPool, true, false, timeOffset, execAfter);
			} else {
				timeOffset += mustAnimateDestroy.Destroy(this.tilesPool, true, false, timeOffset);
			}
		} else if (prev == null) {
			// If there is no destroy anim needed then invoke callback now
			if (next == null || !next.HasTilesForDestroyAnim()) {
				execAfter();
			}
		}
		// Unlinks this node; the forward recursion uses the saved next before it is cleared.
		prev = null;
		hollowSegment = null;
		if (recursive && next != null) {
			timeOffset = next.DestroyWithAnimation(execAfter, true, false, timeOffset);
		}
		next = null;

		return timeOffset;
	}

	/// <summary>
	/// Destroys remaining tiles gradually by given delay.
	/// </summary>
	/// <param name="timeOffset">Time offset.</param>
	protected virtual Tile WipeTilesWithAnimation(ref float timeOffset)
	{
		Tile lastDestroyed = null;
		if (mainTiles != null) {
			// Each eligible tile is destroyed only after the next eligible one is found. This
			// staggers their delays and leaves the last one unanimated, so the caller can attach
			// the callback to it. Ineligible tiles are destroyed right away.
			for (int i = lastDestroyedTile >= 0 ? lastDestroyedTile + 1 : 0; i < mainTiles.Length; i++) {
				if (mainTiles[i].IsEligibleForDestroyAnim()) {
					if (lastDestroyed != null) {
						timeOffset += lastDestroyed.Destroy(this.tilesPool, true, false, timeOffset);
					}
					lastDestroyed = mainTiles[i];
				} else {
					mainTiles[i].Destroy(this.tilesPool);
				}
				mainTiles[i] = null;
			}
			mainTiles = null;
		}
		// Last of segment tile needs to determine where to apply callback action if any.
		return lastDestroyed;
	}

	/// <summary>
	/// Iterate over number of tiles in this and all next SegmentFlow objects and determine whether
	/// any can be destroyed (hundreths of calls).
	/// </summary>
	public bool HasTilesForDestroyAnim()
	{
		// The search stops at the first flow whose tile array is null and returns false there.
		if (mainTiles != null) {
			for (int i = 0; i < mainTiles.Length; i++) {
				if (mainTiles[i].IsEligibleForDestroyAnim()) {
					return true;
				}
			}
			if (next != null) {
				return next.HasTilesForDestroyAnim();
			}
		}
		return false;
	}

	/// <summary>
	/// Wipes tiles for this and optionaly next SegmentFlow objects.
	/// </summary>
	/// <param name="recursive">If set to <c>true</c> then this method will destory next SegmentFlow elements.</param>
	public void Destroy(bool recursive = false, bool forceTileDestroy = false)
	{
		// Flows behind this one are torn down first, with forced tile destruction.
		if (prev != null) {
			prev.Destroy(false, true);
		}
		prev = null;
		// Tiles go back to the pool only when recursive or forced; otherwise the array references
		// are simply dropped.
		WipeTiles(recursive || forceTileDestroy);
		hollowSegment = null;
		if (recursive && next != null) {
			// Clearing the back link first stops the next flow from walking back into this one.
			next.prev = null;
			next.Destroy(true, false);
		}
		next = null;
	}

	protected virtual void WipeTiles(bool force)
	{
		if (mainTiles != null) {
			WipeTilesArray(mainTiles, force);
			mainTiles = null;
		}
	}

	protected void WipeTilesArray(Tile[] t, bool force)
	{
		for (int i = 0; i < t.Length; i++) {
			if (force) {
				t[i].Destroy(tilesPool);
			}
			t[i] = null;
		}
	}
	#endregion

	#region Specific methods

	public bool IsLastTileIndex(int tileIndex)
	{
		if (mainTiles != null && mainTiles.Length - 1 == tileIndex) {
			return true;
		}
		return false;
	}

	public Tile GetTile(int idx)
	{
		if (mainTiles != null && idx < mainTiles.Length) {
			return mainTiles[idx];
		}
		return null;
	}

	public int GetTilesCount()
	{
		if (mainTiles != null) {
			return mainTiles.Length;
		}
		return 0;
	}

	public void PlacePlayerOnTile(int position, PlayerController player) {
		if (mainTiles != null) {
			Tile t = mainTiles[position];
			t.PlaceOnTile(player);
			player.RotateTowardDirection(t.Direction, t.Type);
			LevelController.Instance.DidActivateTile(mainTiles[position]);
		}
	}

	public void MatchPlayerDirection(int position, PlayerController player) {
		if (mainTiles != null) {
			mainTiles[position].MatchPlayerDirection(player);
		}
	}

	/// <summary>
	/// Moves forward at most one tile per call and returns the new index, or -1 when the player is
	/// on neither tile. lastTileIdx must be a valid index.
	/// </summary>
	public int CheckPlayerPosition(PlayerController player, int lastTileIdx, bool canCheckNext = true)
	{
		int ret = -1;
		if (mainTiles != null) {
			ret = lastTileIdx;
			bool hasNextTile = canCheckNext && ret + 1 < mainTiles.Length; // Tile at next position exists
			if (hasNextTile && CheckPlayerOnNext(ret, player)) {
				ret++;
				ActivateTile(ret);
				// Once the player is more than 4 tiles in, the previous flow is no longer needed.
				if (ret - DESTROY_BACKWARD_TILES > 0 && prev != null) {
					AbandonPrevious();
				}
			} else if (!mainTiles[ret].CheckOnTile(player)
				&& !CheckRoundingError(hasNextTile, canCheckNext, ret, player)) {
				ret = -1;
			}
		}
		return ret;
	}

	/// <summary>Check player on next tile that is it this SF object. Use when next SF object wants
	/// to determine if check should be conducted against first tile on this SF object. This is the case
	/// if player is about to enter this SF object, but it hasn't yet.!</summary>
	protected virtual bool CheckPlayerOnNext(int currentPosition, PlayerController player)
	{
		return mainTiles[currentPosition + 1].CheckOnTile(player);
	}

	protected virtual bool CheckRoundingError(bool hasNextTile, bool canCheckNext,
		int currentPosition, PlayerController player)
	{
		// Check if there is next tile inside this SF or in next SF for rounding error
		Tile current = mainTiles[currentPosition];
		// At the end of this flow, the next tile is the first tile of the next flow.
		Tile next = hasNextTile ? mainTiles[currentPosition + 1] 
			: (this.next != null && canCheckNext ? this.next.GetTile(0) : null);
		return next != null && IsInterTileRoundingError(current, next, player);
	}

	public void AbandonPrevious()
	{
		if (prev != null) {
			// Destroying prev without force only drops its tile references, but flows behind it
			// have their tiles destroyed.
			prev.Destroy(false, false);
			prev = null;
		}
	}

	protected static bool IsInterTileRoundingError(Tile current, Tile next, PlayerController player)
	{
		if (current.IsInVicinity(player) && next.IsInVicinity(player)) {
			return true;
		}
		return false;
	}

	public void ActivateTile(int position)
	{
		// At index 0, the preceding tile comes from the previous flow.
		Tile prevTile = position - 1 >= 0 ? mainTiles[position - 1] : null;
		if (prevTile == null && prev != null) {
			prevTile = prev.GetLastTile();
		}
		LevelController.Instance.DidActivateTile(mainTiles[position], prevTile);
		// A negative index maps into prev. For example, position 1 gives -3, which becomes prev's
		// tile at count − 3.
		int toDestoryIdx = position - DESTROY_BACKWARD_TILES;
		if (toDestoryIdx >= 0) {
			DestroyTile(toDestoryIdx);
		} else if (prev != null) {
			prev.DestroyTile(prev.GetTilesCount() + toDestoryIdx);
		}
	}

	private void DestroyTile(int idx)
	{
		// An index that is still negative keeps walking back through earlier flows.
		if (idx < 0 && prev != null) {
			prev.DestroyTile(prev.GetTilesCount() + idx);
		} else if (lastDestroyedTile < idx && idx < mainTiles.Length) {
			lastDestroyedTile = idx;
			LevelController.Instance.DestroyTileAnim(mainTiles[idx], tilesPool, 0.8f, 0, null, true);
			AbandonPrevious();
		}
	}

	public float DestroyTrailingTiles(int currentIdx, bool animate)
	{
		float trailingDelay = 0;
		if (prev != null) {
			// The previous flows are cleared completely before this one.
			trailingDelay = prev.DestroyTrailingTiles(prev.GetTilesCount(), animate);
			AbandonPrevious();
		}
		// Destroys the tiles after lastDestroyedTile and before currentIdx; for example, 2 and 6
		// destroy tiles 3–5. The delays of the animated destroys add up into the returned value.
		if (mainTiles != null && lastDestroyedTile < currentIdx && lastDestroyedTile < mainTiles.Length - 1) {
			for (int i = lastDestroyedTile + 1; i < currentIdx; i++) {
				if (animate) {
					trailingDelay += mainTiles[i].Destroy(tilesPool, true, true, trailingDelay, null, 0.3f);
				} else {
					mainTiles[i].Destroy(tilesPool);
				}
				lastDestroyedTile = i;
			}
		}
		return trailingDelay;
	}

	public virtual int PrepareSaveMe(int currentTileIdx, Tile nextTile, Action execAfter)
	{
		Tile currentTile = mainTiles[currentTileIdx];
		// A null result means there is no detour. The array is then trimmed so the current tile
		// becomes index 0.
		List<HollowTile> leftPathTiles = LevelBuilder.CreateSaveMeTiles(this, currentTileIdx, -1, currentTile, nextTile);
		if (leftPathTiles == null) {
			currentTile.RecalculateState();
			mainTiles = CreateAfterSaveMePath(currentTileIdx);
			lastDestroyedTile = -1;
			LevelController.Instance.PostAction(0.25f, execAfter);
			return 0;
		}
		int collapsedCount = leftPathTiles.Count;
		Tile lastTile = null;
		Tile savemeTile1 = null;
		Tile savemeTile2 = null;
		for (int i = 0; i < collapsedCount; i++) {
			// Builds the detour tiles hidden; they are not chained to the current tile.
			Tile ti = leftPathTiles[i].ToTile(lastTile, LevelController.Instance.quadX_3D,
				tilesPool, levelParent, false);
			ti.Transform.gameObject.SetActive(false);
			if (i == 0) {
				savemeTile1 = ti;
			} else {
				savemeTile2 = ti;
			}
			lastTile = ti;
		}

		Vector3 savemeMatchingDirection = LevelBuilder.DetermineDirection(currentTile.TruePosition,
			Vector3.one, currentTile.Type, lastTile.TruePosition, Vector3.one, lastTile.Type);
		// Turns the current tile toward the last detour tile so that the path joins it.
		currentTile.Direction = savemeMatchingDirection;
		currentTile.RecalculateState(lastTile);
		// The new array holds the detour tiles followed by the tiles from the current one onward,
		// so the player's index becomes 0 and cleanup restarts from -1.
		mainTiles = CreateAfterSaveMePath(currentTileIdx, savemeTile1, savemeTile2);
		SetSaveMeTilesDestinations(collapsedCount);
		AttachRockToTile(mainTiles[0], collapsedCount > 1 ? 1 : 0);
		// Animate save me tiles in order!
		if (collapsedCount > 1) {
			// Shows the tiles in reverse order, 0.18 s and then 0.36 s, and the callback fires
			// with tile 0.
			LevelController.Instance.ShowTile(mainTiles[1], postDelay : 0.18f);
		}
		LevelController.Instance.ShowTile(mainTiles[0], postDelay : 0.36f, del: execAfter);
		CheckForwardTilesTouch(0, 1);
		CheckForwardTilesTouch(1, 1);
		// The preceding tile passed is the original current tile, which is now at index 2 or 1.
		LevelController.Instance.DidActivateTile(mainTiles[0], mainTiles[collapsedCount > 1 ? 2 : 1]);
		// Enable clean up to begin at 0th index
		lastDestroyedTile = -1;
		return 0;
	}

	/// <summary>
	/// In case when tiles count towards destination is less than needed when player returns to
	/// original path we have to apply repositions so that she is returned correctly.
	/// </summary>
	public void CheckForwardTilesTouch(int currentIdx, int skipTiles = 1)
	{
		// Walks forward through this and later flows, skipping the first skipTiles tiles once in
		// total. Each displaced tile that overlaps the reference tile's true position snaps back:
		// it is animated if visible, or placed directly with its movement disabled if hidden.
		Tile currentlyApplied = mainTiles[currentIdx];
		SegmentFlow cSF = this;
		int startIdx = currentIdx + 1;
		int skipped = 0;
		while (cSF != null) {
			for (int i = startIdx; i < cSF.GetTilesCount(); i++) {
				if (skipped < skipTiles) {
					skipped++;
					continue;
				}
				Tile cTile = cSF.GetTile(i);
				if (cTile.Transform != null && cTile.Transform.position != cTile.TruePosition
					&& cTile.CheckOffsetPosIntersect(currentlyApplied.TruePosition, currentlyApplied.Type)) {
					if (cTile.Transform.gameObject.activeInHierarchy) {
						LevelController.Instance.CorrectTilePosition(cTile, 0, cTile.OffsetType);
					} else {
						cTile.MoveToViaPosition = false; // inactivate movement!
						cTile.MoveToTruePosition = false; // inactivate movement!
						LevelController.Instance.ApplyNewPosition(cTile.TruePosition, cTile, cTile.Rock, cTile.Star);
					}
				}
			}
			startIdx = 0;
			cSF = cSF.next;
		}
	}

	private void SetSaveMeTilesDestinations(int saveMeTilesCount)
	{
		SegmentFlow cSF = this;
		Tile[] turnRelevantTiles = mainTiles;
		bool continueNext = true;
		bool from1stTile = true;
		// The old current tile was redirected, so its destination is cleared and recomputed.
		Tile saveMeTile1 = mainTiles[saveMeTilesCount];
		saveMeTile1.Destination = Vector3.zero;
		int i = 0;
		// Fills the leading tiles that have no destination, one at a time. It searches tiles that
		// already have destinations, first later in this flow, then in following flows from index
		// 0. It stops at the first tile that already has one, or when the flows run out.
		while (i < mainTiles.Length && mainTiles[i].Destination == Vector3.zero && cSF != null) {
			for (int j = from1stTile ? i + 1 : 0; j < turnRelevantTiles.Length; j++) {
				// Search needs to be conducted only to turn relevant tiles, but at the same time we
				// must return back (from_1st_tile) to initial tile in next segment flow!
				if (turnRelevantTiles[j].Destination != Vector3.zero) {
					Vector3 offset = turnRelevantTiles[j].TruePosition - mainTiles[i].TruePosition;
					Vector3 dest = DetermineDestination(mainTiles[i].Type, mainTiles[i].Direction, offset);
					if (dest != Vector3.zero) {
						mainTiles[i].Destination = dest;
						break;
					}
				}
			}
			if (mainTiles[i].Destination == Vector3.zero) {
				// On the first miss only, a flow whose turn-relevant array differs from mainTiles
				// is searched again from index 0 through that array before the search moves on.
				if (!continueNext || ReferenceEquals(cSF.GetTurnRelevantTiles(), turnRelevantTiles)) {
					cSF = cSF.next;
				}
			}
			if (cSF != null) {
				turnRelevantTiles = cSF.GetTurnRelevantTiles();
			}

			continueNext = false;
			from1stTile = false;
			if (mainTiles[i].Destination != Vector3.zero) {
				from1stTile = true;
				// Once a tile is resolved, the search for the next tile restarts from this flow.
				cSF = this;
				i++;
			}
		}
	}

	protected virtual Tile[] GetTurnRelevantTiles()
	{
		return mainTiles;
	}

	private Tile[] CreateAfterSaveMePath(int currentTileIdx, Tile t1 = null, Tile t2 = null)
	{
		if (t1 == null && t2 == null) {
			// For example, 10 tiles, a current index of 4 and two detour tiles give length 8: [t1,
			// t2, tiles 4–9]. Without detour tiles the result is tiles 4–9.
			int newLength = mainTiles.Length - currentTileIdx;
			Tile[] ret = new Tile[mainTiles.Length - currentTileIdx];

			// Fill in new array starting from current tile.
			for (int i = 0, j = currentTileIdx; i < newLength; i++, j++) {
				ret[i] = mainTiles[j];
			}
			return ret;
		} else {
			int newCount = t2 != null ? 2 : 1;
			int newLength = mainTiles.Length - currentTileIdx + newCount;
			Tile[] ret = new Tile[newLength];

			// Fill in new array starting from save me tiles
			ret[0] = t1;
			if (newCount > 1) {
				ret[1] = t2;
			}
			// Also fill with main tiles starting from say 2nd position in list.
			for (int i = newCount, j = currentTileIdx; i < newLength; i++, j++) {
				ret[i] = mainTiles[j];
			}
			return ret;
		}
	}

	/// <summary>
	/// Ensures no rock is > 0 on invisible tile by ensuring visibility of tiles with existing rocks.
	/// It affects not only to next single SF element, but also every tile after rock.
	/// </summary>
	public virtual void EnsureNoLonelyRocksInGaps()
	{
	}

	/// <summary>
	/// Ensures no rock is > 0 on invisible tile by ensuring visibility of tiles with existing rocks.
	/// </summary>
	public void EnsureNoLonelyRocks(bool checkInGap = false)
	{
		if (mainTiles != null) {
			int lastRockIndex = 0;
			// A visible tile sets how many following tiles its rock covers, and each hidden tile
			// inside that span is shown. The scan stops at the first hidden tile outside a span,
			// unless checkInGap lets it continue. A tile without a transform resets the span.
			for (int i = 0; i < mainTiles.Length; i++) {
				if (mainTiles[i].Transform != null) {
					if (mainTiles[i].Transform.gameObject.activeInHierarchy) {
						lastRockIndex = mainTiles[i].RockLength;
					} else {
						if (lastRockIndex > 0) {
							LevelController.Instance.ShowTile(mainTiles[i], this, i);
							lastRockIndex--;
						} else if (checkInGap) {
							lastRockIndex = 0;
							continue;
						} else {
							break;
						}
					}
				} else {
					lastRockIndex = 0;
				}
			}
		}
	}

	public virtual int EnsureForwardTilesVisible(int positionInFlow, int shownTiles = 0)
	{
		if (mainTiles != null && positionInFlow < mainTiles.Length) {
			int forwardTiles = GetForwardTilesCountWhileMoving();
			int i = positionInFlow;
			// Shows hidden tiles from positionInFlow until the per-flow forward count is reached.
			// The count continues into later flows and is returned.
			for (; i < mainTiles.Length && shownTiles < forwardTiles; i++, shownTiles++) {
				if (!mainTiles[i].Transform.gameObject.activeInHierarchy) {
					LevelController.Instance.ShowTile(mainTiles[i], this, i, 0, null, true);
				}
			}
			if (shownTiles < SHOW_FORWARD_TILES && next != null) {
				// When an override lowers the forward count, the rest of this flow, plus one,
				// counts as shown before the next flow continues.
				if (forwardTiles < SHOW_FORWARD_TILES) {
					shownTiles += mainTiles.Length - i + 1;
				}
				if (shownTiles < SHOW_FORWARD_TILES) {
					shownTiles = next.EnsureForwardTilesVisible(0, shownTiles);
				}
			}
		}
		return shownTiles;
	}

	protected void OnAlternativePathEnter()
	{
		if (mainTiles != null) {
			// A visible last tile means this flow was entered fully shown, so the check passes to
			// the next flow. Otherwise, the rock span of the last rock found in the leading
			// visible run is revealed.
			if (!mainTiles[mainTiles.Length - 1].Transform.gameObject.activeInHierarchy) {
				// This is case where vine SF was invisible and player has entered into it from
				// prev. whereby not showing all of its tiles...
				// Find last visible tile and rock if any
				int rockPos = -1;
				int rockLength = -1;
				for (int i = 0; i < mainTiles.Length; i++) {
					if (!mainTiles[i].Transform.gameObject.activeInHierarchy) {
						break;
					}
					if (mainTiles[i].RockLength > 0) {
						rockPos = i;
						rockLength = mainTiles[i].RockLength;
					}
				}
				if (rockPos >= 0 && rockLength > 0) {
					rockPos++;
					for (int i = 0; i < rockLength && rockPos < mainTiles.Length; i++, rockPos++) {
						if (!mainTiles[rockPos].Transform.gameObject.activeInHierarchy) {
							LevelController.Instance.ShowTile(mainTiles[rockPos], this, rockPos);
						}
					}
				}
			} else if (next != null) {
				next.OnAlternativePathEnter();
			}
		}
	}

	protected virtual int GetForwardTilesCountWhileMoving()
	{
		return SHOW_FORWARD_TILES;
	}
	#endregion

	#region Persist/Restore

	/// <summary>
	/// Builds string state representation of this SegmentFlow and all next.
	/// </summary>
	public void PersistStateRecursively(StringBuilder sb, int startPosition)
	{
		// Stops at the first flow that fails, so the output covers a contiguous run of flows.
		// startPosition applies only to the first.
		bool success = PersistState(sb, startPosition);
		if (success && next != null) {
			next.PersistStateRecursively(sb, startPosition: 0);
		}
	}

	protected virtual bool PersistState(StringBuilder sb, int startPosition)
	{
		StringBuilder tmpSb = null;
		if (mainTiles != null) {
			tmpSb = new StringBuilder();
			for (int i = startPosition; i < mainTiles.Length; i++) {
				// Any tile without an object cancels this flow's output. A valid flow is written
				// as "s" followed by its tiles' states.
				if (mainTiles[i] == null || mainTiles[i].Transform == null) {
					tmpSb = null;
					break;
				}
				mainTiles[i].PersistState(tmpSb);
			}
			if (tmpSb != null) {
				sb.Append("s").Append(tmpSb.ToString());
			}
		}
		return tmpSb != null;
	}

	#endregion

	public virtual bool TryInstantiateTile()
	{
		// Creates at most one lazy rock or star per call, with older flows first.
		bool prev_instantiated = false;
		if (prev != null) {
			prev_instantiated = prev.TryInstantiateTile();
		}
		if (prev_instantiated) {
			return true;
		}
		if (mainTiles != null) {
			Tile currentlyPopulated = null;
			// Scans backward over trailing tiles that still lack a flagged star or rock, where a
			// RockLength of 0 or more means a rock is owed. It takes the earliest tile of that
			// run; for example, tiles 7–9 incomplete give tile 7.
			for (int i = mainTiles.Length - 1; i >= 0; i--) {
				if ((!mainTiles[i].HasStar || mainTiles[i].Star != null)
					&& (mainTiles[i].RockLength < 0 || mainTiles[i].Rock != null)) {
					break;
				}
				currentlyPopulated = mainTiles[i];
			}

			if (currentlyPopulated != null) {
				// The rock is created before the star.
				if (currentlyPopulated.RockLength >= 0 && currentlyPopulated.Rock == null) {
					AttachRockToTile(currentlyPopulated, currentlyPopulated.RockLength);
					return true;
				} else if (currentlyPopulated.HasStar && currentlyPopulated.Star == null) {
					AttachStarToTile(currentlyPopulated);
					return true;
				}
			}
		}
		return false;
	}
}
