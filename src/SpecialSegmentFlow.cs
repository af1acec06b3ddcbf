using System;
using System.Collections.Generic;
using UnityEngine;

public class SpecialSegmentFlow : SegmentFlow {
	public const int SPLIT_TILES_COUNT = 2;

	private Tile[] altTiles;							//Tiles instantiated along alternative path
	private int splitTileIdx;							//Index of the tile where path splits in two
	private int forwardTiles;							//Meant shown tiles count

	public SpecialSegmentFlow(HollowSegment hollowSegment, SegmentFlow lastSF, GOPool tilesPool, Transform levelParent, int forwardTiles) 
		: base(hollowSegment, lastSF, tilesPool, levelParent) {

		//Determine split position/tile
		if(hollowSegment.splitIdx > -1) {
			this.splitTileIdx = hollowSegment.splitIdx;
		} else {
			this.splitTileIdx = 1;
		}
		this.forwardTiles = forwardTiles;
	}
		
	
	protected override void OnInitializeTiles(Tile lastTile) {
		base.OnInitializeTiles(lastTile);

		//Generate alternative path with its own tiles
		List<HollowTile> hollowAltTiles = hollowSegment.altTiles;
		int altCount = hollowAltTiles.Count;
		altTiles = new Tile[altCount];
        // The alt path is linked off the split tile, so its first tile chains from the main tile
        // at splitTileIdx.
        lastTile = mainTiles[splitTileIdx];

        for(int i = 0; i < altCount; i++) {
			hollowAltTiles [i].IsAltPath = true;        //Reset alt path flag (we might be recreating this Tile)

			lastTile = hollowAltTiles[i].ToTile(lastTile, LevelController.Instance.quadX_3D, tilesPool, levelParent);
			altTiles[i] = lastTile;
			// Alt tiles stay hidden until the show methods reveal them.
			lastTile.Transform.gameObject.SetActive(false);
		}
	}

	
	protected override void SetTileDestinations(Tile[] main, bool isNext = false) {
		if(isNext) {
			base.SetTileDestinations(main, isNext);
			return;
		}
		
		//Segment
		//	    alt3 
        //	   /    \
		//alt0- alt1  alt2
        //	  /     \
		//mainP- main0--main1

		//Set direction for main path up to split point
		for(int i = 0; i <= splitTileIdx; i++) {
			// Every main tile up to the split points toward the alt path, so a swipe at the split
			// can turn onto it.
			main[i].Destination = altTiles[0].Direction;
		}

		//Set direction for alt path as in base
		for(int i = 0; i < altTiles.Length; i++) {
            Vector3 currPos = altTiles[i].TruePosition;
            int t = altTiles[i].Type;
            Vector3 d = altTiles[i].Direction;

            // Each alt tile takes its destination from the first later alt tile that gives a
            // non-zero one. If none does, the destination is left unchanged.
            for (int j = i + 1; j < altTiles.Length; j++) {
                Vector3 destPos = altTiles[j].TruePosition - currPos;
                Vector3 dest = SegmentFlow.DetermineDestination(t, d, destPos);
                if (dest != Vector3.zero) {
                    altTiles[i].Destination = dest;
                    break;
                }
            }
        }
	}

	protected override void AddStars(Tile lastSegmentTile, ref int starPivotOffset, bool lazyInstantiate) {
		//Uh-oh... large segment without split point?
		if(altTiles == null || altTiles.Length < 1) {
			// The alt path needs at least one tile; star placement and the split checks index
			// altTiles[0].
			throw new ArgumentException("Trying to add stars to empty alt SegmentFlow element.");
		}

		bool addedStars = TryAddPredefinedStars(altTiles, hollowSegment.altTiles, lazyInstantiate);
			
		if(!addedStars) {
			//Generate stars for the entire segment randomly
			List<int> emptyTiles = GenerateEmptyTiles(altTiles.Length);
                        
            for (int i = 0; i < altTiles.Length; i++) {
                if (!altTiles[i].HasStar) {
                    // A tile gets a star only when the tile before it is not listed as empty, so
                    // two neighbouring tiles never both lack a star.
                    if (i == 0 || !emptyTiles.Contains(i - 1)) {  //Check if prev tile has star to not make 2-star gaps
                        if(!lazyInstantiate) {
                            AttachStarToTile(altTiles[i]);
                        }
                        altTiles[i].HasStar = true;
                    }
                }
            }
		}
		
	}
	
	private List<int> GenerateEmptyTiles(int size) {
		// Roughly 35 to 44 percent of the gaps between tiles stay empty. For example, size 11
		// gives 10*40/100 = 4. Integer division makes this 0 for very short paths.
		int emptyTilesCount = ((size - 1) * UnityEngine.Random.Range(35, 45) / 100);
		List<int> emptyIdx = new List<int>(emptyTilesCount);
		
		for(int i = 0; i < emptyTilesCount; i++) {
			int newIdx = -1;
			// Scaled so that idx*2+1 stays below size. For example, size 11 gives value*9.99/2, at
			// most 4, so idx is 1 to 9.
			int idx = (int)(UnityEngine.Random.value * (size - 1.01f)/2);
			idx = idx * 2 + 1;			//Force odd
            if (!emptyIdx.Contains(idx)) {
				newIdx = idx;
            }
			
            //Try forward, then backward
            if (newIdx < 0) {
				// Only odd indices are tried, first forward and then backward. If all are taken,
				// the slot is dropped and the list can end up shorter than emptyTilesCount.
				for(int j = idx+2; j < size; j+= 2) {
		           	if(!emptyIdx.Contains(j)) {
						newIdx = j;
						break;
					}
				}
			}
            if (newIdx < 0) {
				for(int j = idx-2; j >= 0; j-= 2) {
		           	if(!emptyIdx.Contains(j)) {
						newIdx = j;
						break;
					}
				}
			}
			
            if (newIdx > -1) {
				emptyIdx.Add(newIdx);
			}
		}
			
		return emptyIdx;
	}


	protected override void AddRocks(bool lazyInstantiate, bool recreate = false) {
		base.AddRocks(lazyInstantiate, recreate);
		AddRocks(altTiles, lazyInstantiate, recreate);
	}


	protected override bool CheckPlayerOnNext(int currentPosition, PlayerController player) {
		bool checkResult = base.CheckPlayerOnNext(currentPosition, player);

		//Don't care if out of alt path
        if (altTiles == null || currentPosition != splitTileIdx) {
			return checkResult;
		}

		//Delete alt path if player went along main path
		if(checkResult) {
			DestroyObsoletePath(player);
			// Clearing the alt array makes every later split check fall through to the base
			// behaviour.
			altTiles = null;
			return true;
		}


		//Check for alt path
		if(altTiles[0].CheckOnTile(player)) {
			// Main tiles after the split are removed, but the last two stay, because MergeAltPath
			// reconnects to them.
			DestroyObsoletePath(player, splitTileIdx+1);
			// The merge must run before altTiles is cleared, because it reads that array.
			mainTiles = MergeAltPath();
			altTiles = null;
			OnAlternativePathEnter();
			player.OnEnterAlternativePath(mainTiles);
			return true;
		}
			
			
		return false;
	}

		
	protected override bool CheckRoundingError(bool hasNextTile, bool canCheckNext, int currentPosition, PlayerController player) {
        if (currentPosition != splitTileIdx || altTiles == null) {//No 2 forward paths
			return base.CheckRoundingError(hasNextTile, canCheckNext, currentPosition, player);
		}
		// At the split the player can stand between the split tile and either branch, so both
		// pairs are checked.
		return IsInterTileRoundingError(mainTiles[currentPosition], mainTiles[currentPosition+1], player)
            || IsInterTileRoundingError(mainTiles[currentPosition], altTiles[0], player);
	}
		
	private void DestroyObsoletePath(PlayerController player, int offset = 0) {
		//offset == 0 => destroy alt
		if(offset > 0) {
            //offset == splitTileIdx+1 => destroy main
            int size = mainTiles.Length - 2;//Don't delete last two tiles
			float animOffset = 0f;
            for (int i = offset; i < size; i++) {
				if(mainTiles[i].Transform.gameObject.activeInHierarchy) {
					animOffset += mainTiles[i].Destroy(tilesPool, true, true, animOffset, null, 0.3f, 0.8f);
				} else {
					mainTiles[i].Destroy(tilesPool);
				}
			}
		} else {
			float animOffset = 0f;
            for (int i = altTiles.Length - 1; i >= 0; --i) {
				if(altTiles[i].Transform.gameObject.activeInHierarchy) {
					animOffset += altTiles[i].Destroy(tilesPool, true, true, animOffset, null, 0.1f, 0.8f);	
				} else {
					altTiles[i].Destroy(tilesPool);
				}
			}
		}
	}

	private Tile[] MergeAltPath() {
		//Change directions for easier next segment processing
		Tile tile = mainTiles[mainTiles.Length-2];		//Last solid tile
		Vector3 dir = tile.Direction;
		// Walks back from the end of the alt path and stops at the first tile that already has a
		// destination. Only the trailing tiles with no destination are pointed toward the kept
		// last main tile.
		for(int i = altTiles.Length-1; i >= 0; i--) {
            if(altTiles[i].Destination != Vector3.zero) {		//Loop until swipe displacement found
				break;
			}
			SetDestinationIfCompatible(altTiles[i], dir);
		}
		// The kept tile takes the last alt tile's direction, so the joined path stays continuous
		// for the next segment.
		tile.Direction = altTiles[altTiles.Length-1].Direction;
		tile.Destination = dir;
		

        //Merge alt trough
		Tile[] newMainTiles = new Tile[altTiles.Length + 2 + splitTileIdx + 1];

		int newTilesCounter = 0;
        for (int i = 0; i <= splitTileIdx; i++, newTilesCounter++) {
			newMainTiles[newTilesCounter] = mainTiles[i];
		}
        for (int i = 0; i < altTiles.Length; i++, newTilesCounter++) {
			newMainTiles[newTilesCounter] = altTiles[i];
		}
        for (int i = mainTiles.Length - 2; i < mainTiles.Length; i++, newTilesCounter++) {
			newMainTiles[newTilesCounter] = mainTiles[i];
		}
			
		return newMainTiles;
	}

	private void SetDestinationIfCompatible(Tile t, Vector3 dest) {
		int type = t.Type;
        if((type == Tile.TILE_CONST_AXIS_Y && dest.y == 0f)
            || (type == Tile.TILE_CONST_AXIS_Z && dest.z == 0f)
            || (type == Tile.TILE_CONST_AXIS_X && dest.x == 0f)) {
			t.Destination = dest;
		} else {
			t.Destination = t.Direction;
		}
	}
		
		
	public override float ShowWithAnimation(Action del, float timeOffset = 0, int shownTiles = 0) {
		float preOffset = base.ShowWithAnimation(del, timeOffset, shownTiles);

		//Intentionally allow fitting all remaining alt tiles on screen, even when the segment is not the last one.
		//This is done for following reasons:
		//1) antialiasing, even if slightly visible, looks weird for alt tiles;
		//2) after swiping through split point, upper alt path tiles become noticeable, and usually there're too few of them.
		if(altTiles != null) {
			// Alt tiles get whatever share of forwardTiles is left after the main tiles up to and
			// including the split. For example, 8 forward, split at 1 and 3 shown gives 8-1-3-1 =
			// 3 alt tiles; zero or a negative value shows none.
			int remain = forwardTiles - splitTileIdx - shownTiles - 1;	//-1 for split tile itself
			float altOffset = timeOffset + 0.01f * (splitTileIdx + 1);
			
			for (int i = 0; i < altTiles.Length && i < remain; i++) {
				LevelController.Instance.ShowTile(altTiles[i], null, 0, altOffset);
				altOffset += 0.01f;
			}
		}
		return preOffset;
	}
		

	public override void ShowTilesNoAnimation(int shownTiles = 0) {
		base.ShowTilesNoAnimation(shownTiles);

		//Intentionally allow fitting all remaining alt tiles on screen, even when the segment is not the last one.
		//This is done for following reasons:
		//1) antialiasing, even if slightly visible, looks weird for alt tiles;
		//2) after swiping through split point, upper alt path tiles become noticeable, and usually there're too few of them.
		if(altTiles != null) {
			int remain = forwardTiles - splitTileIdx - shownTiles - 1;	//-1 for split tile itself
			
			for (int i = 0; i < altTiles.Length && i < remain; i++) {
				ActivateTileNoAnimation(altTiles[i]);
			}
		}
	}
		
		
	protected override Tile WipeTilesWithAnimation(ref float timeOffset) {
		float initOffset = timeOffset;
        int mainLen = mainTiles.Length;

		Tile lastTile = base.WipeTilesWithAnimation(ref timeOffset);
		if(altTiles != null) {
            //Offset is recalculated for alt tiles because of two very differently sized paths in the same segment.
            //We want them to vanish in approximately equal time
            float altOffsetDelta = ((mainLen - 2 - splitTileIdx - 1) * 0.01f) / altTiles.Length;
			for (int i = 0; i < altTiles.Length; i++) {
				if(altTiles[i].IsEligibleForDestroyAnim()) {
					initOffset += altTiles[i].Destroy(tilesPool, true, false, initOffset, null, altOffsetDelta);
				} else {
					altTiles[i].Destroy(tilesPool);
				}

				altTiles[i] = null;
			}
			altTiles = null;
		}
		return lastTile;
	}
		

	protected override void WipeTiles(bool force) {
		base.WipeTiles(force);

		if(altTiles != null) {
			WipeTilesArray(altTiles, force);
			altTiles = null;
		}
	}


	public override int PrepareSaveMe(int currentTileIdx, Tile nextTile, Action execAfter) {
        if (altTiles != null && currentTileIdx <= splitTileIdx) {		//Save me usually takes no shorter than 10 tiles, 
            int initLen = mainTiles.Length;								//so secondary path shouldn't be longer than that
			int result = base.PrepareSaveMe(currentTileIdx, nextTile, execAfter);
			// The base call can resize mainTiles. The split index shifts by the same amount so it
			// still points at the same tile.
			splitTileIdx += mainTiles.Length - initLen;
			return result;
		} else {
			return base.PrepareSaveMe(currentTileIdx, nextTile, execAfter);
		}
	}
		

	protected override Tile[] GetTurnRelevantTiles() {
        if (altTiles != null) {
			return altTiles;
		} else {
			return mainTiles;
		}
	}

	public bool IsAltTileInstantiated(int idx) {
		if(altTiles != null && idx < altTiles.Length) {
			if(altTiles[idx] != null) {
				return true;
			}
		}
		return false;
	}


	public override int EnsureForwardTilesVisible(int positionInFlow, int shownTiles = 0) {
        if (altTiles != null
            && mainTiles[splitTileIdx] != null
            && mainTiles[splitTileIdx].Transform.gameObject.activeInHierarchy) { //No alt tiles until split point is reached
			// With shownTiles 0, the negated positionInFlow is used in place of a shown count.
			int remain = forwardTiles - splitTileIdx - 
				(shownTiles == 0 ? positionInFlow * (-1) : shownTiles) - 1;	//-1 for split tile itself

			//Intentionally allow fitting all remaining alt tiles on screen, even when the segment is not the last one.
			//This is done for following reasons:
			//1) antialiasing, even if slightly visible, looks weird for alt tiles;
			//2) after swiping through split point, upper alt path tiles become noticeable, and usually there're too few of them.
            for (int i = 0; i < altTiles.Length && i < remain; i++) {
				if(!altTiles[i].Transform.gameObject.activeInHierarchy) {
					LevelController.Instance.ShowTile(altTiles[i], this);
				}
			}
		}
		return base.EnsureForwardTilesVisible(positionInFlow, shownTiles);
	}


	/// <summary>
	/// While alt tiles are pending the base count is used. After the path is resolved, the full
	/// forwardTiles count is used.
	/// </summary>
	protected override int GetForwardTilesCountWhileMoving() {
        if (altTiles == null) {
			return forwardTiles;
		} else {
			return base.GetForwardTilesCountWhileMoving();
		}
	}
		
		
	protected override bool PersistState(System.Text.StringBuilder sb, int startPosition) {
		bool result = base.PersistState(sb, startPosition);
		if(result && altTiles != null) {
			System.Text.StringBuilder altTilesSb = new System.Text.StringBuilder();
			
			for (int i = 0; i < altTiles.Length; i++) {
                if (altTiles[i] == null || altTiles[i].Transform == null) {
					//Might be null if we've just hit Save Me, these tiles are being destroyed right now
					altTilesSb = null;
					break;
				}
				altTiles[i].PersistState(altTilesSb);
			}
			
			if(altTilesSb != null) {
				// The split index is saved relative to startPosition. Alt data is left out
				// entirely if any alt tile is already gone.
				sb.Append('a').Append('|').Append(splitTileIdx - startPosition).Append(altTilesSb.ToString());
			}
		}
		return result;
	}


	//THIS IS ONLY FOR PERFORMANCE IMPROVEMENT!!! 
	//DO NOT MAKE ANY OTHER SIDE EFFECTS BY CALLING THIS METHOD!!!
	public override bool TryInstantiateTile() {
		//If there're any non-instantiated tiles, create and return true
		//Otherwise just return false
		bool result = base.TryInstantiateTile();
		if(result) {
			return true;
		}

		//Now work with alt tiles if possible
		Tile currentlyPopulated = null;
        if (altTiles != null) {
            for (int i = altTiles.Length - 1; i >= 0; --i) {
                // Scans from the end and stops at the first tile whose star and rock are complete.
                // The result is the earliest tile in the trailing run that still needs one.
                if ((!altTiles[i].HasStar || altTiles[i].Star != null) && (altTiles[i].RockLength < 0 || altTiles[i].Rock != null)) {
                    break;
                }
                currentlyPopulated = altTiles[i];
            }

			if(currentlyPopulated != null) {
				// Only one object is created per call. The rock comes before the star.
				if(currentlyPopulated.RockLength >= 0 && currentlyPopulated.Rock == null) {
					AttachRockToTile(currentlyPopulated, currentlyPopulated.RockLength);
					return true;
				} else if(currentlyPopulated.HasStar && currentlyPopulated.Star == null) {
					AttachStarToTile(currentlyPopulated);
					return true;
				}
			}
		}
		
		return false;
	}

	public override void EnsureNoLonelyRocksInGaps() {
		//Only once the alternative path is resolved
		if(altTiles == null) {
			EnsureNoLonelyRocks(true);
		}
	}
}
