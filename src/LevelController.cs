/*
 * Runs the playing field for every connected player. It is a singleton MonoBehaviour holding one
 * PlayerGuidance per player, each parented under its own container transform and all sharing one
 * LevelFlow. BuildLevel and PrepareSaveMe start work on all players at once; each player's
 * callback bumps a shared counter, and the caller's action runs once the counter reaches the
 * player count. isBuildingLevel blocks overlapping batches. Update moves players only while
 * IN_GAME and reports turns and path exits to GameController, and LateUpdate follows each move.
 * The remaining coroutines animate tiles, rocks and stars as they spawn, shrink, highlight and
 * slide into place.
 */
using Verto;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;

public class LevelController : MonoBehaviour {

	public const float DESTROY_LEVEL_TIME_TILE = 0.25f;
	public const float DESTROY_LEVEL_TILE_TIME_OFFSET = 0.01f;
	public const float BUILD_LEVEL_TILE_TIME_OFFSET = 0.01f;
	/// <summary>
	/// Seconds a tile takes to scale up from zero in ShowRocksByTile.
	/// </summary>
	public const float BUILD_LEVEL_TILE_TIME = 0.25f;
	public const float LEVEL_RESET_CAMERA_MOVEMENT_TIME = 0.2f;

	/// <summary>
	/// Only IN_GAME lets Update move players. VOID makes StartGame do nothing. PrepareSaveMe runs
	/// only from STOP or PAUSE.
	/// </summary>
	public enum LevelState {
		VOID,
		RESET,
		PAUSE,
		IN_GAME,
		STOP
	}
	public GameObject quadX_3D;
	/// <summary>
	/// Only stars[0].position is read here: ApplyNewPosition adds it as an offset to every moved
	/// star.
	/// </summary>
	public Transform[] stars;
	public Transform[] rocks;
	/// <summary>
	/// Pool of particle systems; a rock shrink borrows the first one that is not playing.
	/// </summary>
	public ParticleSystem[] rockPSs;
	public LevelState State { get { return state; } }
	public LevelDesign levelDesign;
	public bool starsInMultiplayer;

	private LevelState state = LevelState.VOID;
	/// <summary>
	/// List order matters: Update stops at the first player who fails, and ShowRocksByTile takes
	/// the speed from players[0].
	/// </summary>
	public List<PlayerGuidance> players = new List<PlayerGuidance>();

	private LevelFlow levelFlow;

	static private LevelController instance;
	public static LevelController Instance { get { return instance; } }

	private bool isBuildingLevel;
	/// <summary>
	/// Batch counters: -1 when idle, 0 when a batch starts, then raised once per player callback
	/// until they equal players.Count.
	/// </summary>
	private int buildLevelADPending = -1;
	private int buildLevelACPending = -1;
	private int prepSaveMePending = -1;

	void Awake () {
		instance = this;
		levelFlow = new LevelFlow (levelDesign);
	}

	public void AttachPlayer (PlayerController pc)
	{
		// A controller whose PlayerId is already known keeps its existing guidance and level
		// container, and only the controller reference is swapped.
		PlayerGuidance p = GetPlayer (pc.PlayerId);
		if (p == null) {
			//first 
			p = new PlayerGuidance (levelFlow, pc, CreateLevelContainer(pc));
			players.Add (p);
		} else {
			//reconnected
			p.Player = pc;
		}

		//hierarchy organization
		pc.transform.SetParent (p.LevelContainer);
	}

	private Transform CreateLevelContainer (PlayerController pc) {
		string name = "Level_p" + pc.PlayerId.ToString ();
		GameObject lc = new GameObject ();
		lc.transform.name = name;
		// Spreads the players' levels apart along X, e.g. player 2's container starts at x = 2000.
		lc.transform.position += new Vector3 (pc.PlayerId * 1000f, 0f, 0f);

		return lc.transform;
	}

	public void DetachPlayer (int playerId)
	{
		PlayerGuidance p = GetPlayer (playerId);
		if (p != null) {
			p.Cleanse ();
			players.Remove (p);
			// Destroying the container also destroys its children, including the player transform
			// parented to it in AttachPlayer.
			Destroy (p.LevelContainer.gameObject);
		}
	}

	/// <summary>
	/// Linear search by PlayerId; returns null when no player matches.
	/// </summary>
	public PlayerGuidance GetPlayer (int playerId)
	{
		foreach (PlayerGuidance p in players) {
			if (p.Player.PlayerId == playerId) {
				return p;
			}
		}
		return null;
	}

	/// <summary>
	/// With animate false, every player resets at once, the state becomes RESET immediately, and
	/// both callbacks are ignored. With animate true, the state stays VOID until every player has
	/// reported its create callback. A call made while a build is running returns at once and its
	/// callbacks never run.
	/// </summary>
	public void BuildLevel (bool animate = false, Action execAfterDestroy = null, Action execAfterCreate = null)
	{
		if (isBuildingLevel) {
			return;
		}
		isBuildingLevel = true;

		//avoids multiple level builds at same time
		this.buildLevelADPending = 0;
		this.buildLevelACPending = 0;
		state = LevelState.VOID;
		levelFlow.Reset ();
		foreach (PlayerGuidance p in players) {
			if (animate) {
				p.Reset (true, () => {
					BuildLevelAfterDestroyExec (execAfterDestroy);
				}, () => {
					BuildLevelAfterCreateExec (execAfterCreate);
				});
			} else {
				p.Reset (false);
			}
		}
		if (!animate) {
			state = LevelState.RESET;
			isBuildingLevel = false;
			this.buildLevelADPending = -1;
			this.buildLevelACPending = -1;
		}
	}

	private void BuildLevelAfterDestroyExec (Action exec) {
		// E.g. with two players, the first callback makes the count 1 and the second makes it 2,
		// which equals Count, so exec runs exactly once and the counter goes back to idle.
		if (++this.buildLevelADPending == players.Count) {
			this.buildLevelADPending = -1;
			if (exec != null) {
				exec ();
			}
		}
	}

	private void BuildLevelAfterCreateExec (Action exec) {
		if (++this.buildLevelACPending == players.Count) {
			// In an animated build, the RESET state and the cleared build flag are set only here,
			// after the last player finishes.
			state = LevelState.RESET;
			isBuildingLevel = false;
			this.buildLevelACPending = -1;
			if (exec != null) {
				exec ();
			}
		}
	}

	/// <summary>
	/// Calling this while IN_GAME changes nothing. From VOID no level exists, so the call is
	/// ignored. From any other state, each player first lines up its direction with its current
	/// tile.
	/// </summary>
	public void StartGame ()
	{
		if (state != LevelState.IN_GAME) {
			//first touch after game over, for example
			if (state == LevelState.VOID) {
				return;
			}
			state = LevelState.IN_GAME;

			foreach (PlayerGuidance p in players) {
				p.MatchPlayerDirectionWithTile ();
			}
		}
	}

	//order of operations is IMPORTANT ! 
	void Update () {
		if (state == LevelState.IN_GAME) {
			foreach (PlayerGuidance p in players) {
				// A negative result means the player left the path, a positive one means the
				// player made a turn, and zero needs no action.
				int moveResult = p.UpdatePlayerPosition ();
				if (moveResult < 0) {
					GameStopForPlayer (p.Player.PlayerId);
					// Players after this one are not moved this frame, and because the state is
					// now STOP, none are moved on later frames either.
					break;
				}
				else if (moveResult > 0) {
					GameController.Instance.OnPlayerMadeTurn (p.Player.PlayerId);
				}
			}
		}
	}

	//JUST AFTER MOVING PLAYER
	void LateUpdate() {
		foreach (PlayerGuidance p in players) {
			p.OnLateUpdate ();
		}
	}

	/// <summary>
	/// Pausing also clears every player's trailing tiles.
	/// </summary>
	public void GamePaused () {
		state = LevelState.PAUSE;
		foreach (PlayerGuidance p in players) {
			p.DestroyTrailingTiles (true);
		}
	}

	public void GameStopped () {
		state = LevelState.STOP;
	}

	private void GameStopForPlayer (int playerId) {
		state = LevelState.STOP;
		foreach (PlayerGuidance p in players) {
			p.DestroyTrailingTiles (true);
		}
		GameController.Instance.OnPlayerOutsidePath (playerId);
	}

	/// <summary>
	/// Does nothing while a build is running, outside STOP or PAUSE, or with no players, and f then
	/// never runs. With several players, everyone is first moved to one shared segment and index,
	/// so all resume from the same point. isBuildingLevel stays set until every player's callback
	/// arrives, which also blocks BuildLevel.
	/// </summary>
	public void PrepareSaveMe (Action f)
	{
		if (!isBuildingLevel) {
			if (state == LevelState.STOP || state == LevelState.PAUSE) {
				if (players.Count > 0) {
					isBuildingLevel = true;
					prepSaveMePending = 0;

					if (players.Count > 1) {
						//find oldest
						HollowSegment oldestSeg = FindOldestSegment ();
						int oldestInd = FindOldestIndex (oldestSeg);
						foreach (PlayerGuidance p in players) {
							p.ForceNewPosition (oldestSeg, oldestInd);
							p.PrepareSaveMe (() => {
								PrepareSaveMeExec (f);
							});
						}
					} else {
						//1p game
						players[0].PrepareSaveMe (() => {
							PrepareSaveMeExec (f);
						});
					}
				}
			}
		}
	}

	private void PrepareSaveMeExec (Action exec)
	{
		if (++prepSaveMePending == players.Count) {
			prepSaveMePending = -1;
			isBuildingLevel = false;
			if (exec != null) {
				exec ();
			}
		}
	}

	/// <summary>
	/// Walks from each player's oldest segment along Next. If the current candidate is found, the
	/// candidate is kept; otherwise that player's oldest segment replaces it. Example: with
	/// A-&gt;B-&gt;C, player 1 oldest A and player 2 oldest C, the candidate starts as A, A is not
	/// reachable from C, so the result is C.
	/// </summary>
	private HollowSegment FindOldestSegment () {
		HollowSegment oldestSeg = null;
		foreach (PlayerGuidance p in players) {
			if (oldestSeg == null) {
				oldestSeg = p.OldestSegment.HollowSegment;
			}
			else if (oldestSeg != p.OldestSegment.HollowSegment) {
				SegmentFlow f = p.OldestSegment;
				bool found = false;
				for (; f != null; f = f.Next) {
					if (f.HollowSegment == oldestSeg) {
						found = true;
						break;
					}
				}
				if (!found) {
					oldestSeg = p.OldestSegment.HollowSegment;
				}
			}
		}
		return oldestSeg; 
	}

	/// <summary>
	/// Takes the largest PositionInOldest among players whose oldest segment is oldestSeg, e.g. 3
	/// and 5 give 5; returns 0 if none match.
	/// </summary>
	private int FindOldestIndex (HollowSegment oldestSeg) {
		int index = 0;
		foreach (PlayerGuidance p in players) {
			if (oldestSeg == p.OldestSegment.HollowSegment) {
				if (p.PositionInOldest > index) {
					index = p.PositionInOldest;
				}
			}
		}
		return index;
	}

	public bool TryAutoPlayTurnForPlayer (int playerId = 0)
	{
		// Auto-play is tried only for a player whose controller is Active; otherwise it returns
		// false.
		if (GetPlayer (playerId).Player.playerState == PlayerController.playerStates.Active) {
			return GetPlayer (playerId).TryAutoPlayTurn ();
		}
		return false;
	}

	public bool ChangePlayerDirection (int playerId = 0)
	{
		// The && short-circuits, so the direction is never changed outside IN_GAME.
		return state == LevelState.IN_GAME && GetPlayer(playerId).ChangeDirection ();
	}

	public void PostAction (float timeOffset, Action execAfter)
	{
		StartCoroutine (PostActionExec (timeOffset, execAfter));
	}

	/// <summary>
	/// WaitForSeconds counts scaled game time.
	/// </summary>
	IEnumerator PostActionExec (float timeOffset, Action execAfter) {
		yield return new WaitForSeconds (timeOffset);
		execAfter ();
	}

	public void ShowTile (Tile tile, SegmentFlow segment = null, int tileIdx = 0, float postDelay = 0f, Action del = null, bool rockDelay = false) {
		if (tile != null && tile.Transform != null) {
			//JP-220
			StartCoroutine (ShowRocksByTile (tile, segment, tileIdx, postDelay, del, rockDelay));
		}
	}

	/// <summary>
	/// First waits, then creates any missing star or rock and pushes aside earlier overlapping
	/// tiles, then grows the tile. When a rock exists, execAfter moves to the rock animation, so it
	/// runs once, after the rock has grown.
	/// </summary>
	IEnumerator ShowRocksByTile (Tile t, SegmentFlow segment, int tileIdx, float timeOffset, Action execAfter, bool rockDelay) {
		if (timeOffset > 0.0f) {
			yield return new WaitForSeconds(timeOffset);
		}

		if (t != null) {
			//JP-475
			CheckTileInstantiated (t);

			//JP-256
			if (segment != null && t.TruePosition == t.Transform.position) {
				EnsureNoPrevOverlaps (segment, t, tileIdx);
			}
		}

		if (t != null) {
			Transform rock = t.Rock;
			//tile spawn
			StartCoroutine (CreateTileAnimCoroutine (t, BUILD_LEVEL_TILE_TIME, 
				rock != null ? null : execAfter));

			//rock spawn
			if (rock != null) {
				// The rock's current scale becomes the target, and the rock grows from zero back
				// to it.
				Vector3 targetScale = rock.localScale;
				rock.localScale = Vector3.zero;

				//rock removal time
				PlayerGuidance pg = this.players [0];
				// The delay is RockLength divided by the first player's speed, e.g. 4 / 8 = 0.5
				// seconds.
				if (rockDelay && t.RockLength > 0 && pg != null && pg.Player != null) {
					yield return new WaitForSeconds (t.RockLength / pg.Player.speed);
				}

				//if tile remained from multiplayer, it would have been destroyed already
				//JP-290
				if (rock != null) {
					rock.gameObject.SetActive (true);
				}
				StartCoroutine (CreateRockAnimCoroutine (rock, targetScale, 0.5f, execAfter));
			}
		}
	}

	//JP-256
	private void EnsureNoPrevOverlaps (SegmentFlow segment, Tile t, int tileIdx) {
		SegmentFlow seg = segment.Prev;
		int checks = 0;
		int checksMax = 25 - tileIdx;
		while (seg != null) {
			for (int i = seg.GetTilesCount() - 1; i >= 0; i--) {
				checks++;
				Tile prevTile = seg.GetTile (i);
				if (t.Transform == null || (checks > checksMax)) {
					//wrong order, no need to check more
					return;
				}
				if (prevTile != null && prevTile.Transform != null) {
					if (prevTile.Transform.gameObject.activeInHierarchy && 
						prevTile.CheckOffsetPosIntersect (t.TruePosition, t.Type, false, true))
					{
						//JP-333
						CorrectTilePosition (prevTile, 0, prevTile.OffsetType);
					}
				}
			}
			seg = seg.Prev;
		}
	}

	private void CheckTileInstantiated (Tile t) {
		if (t.HasStar && t.Star == null) {
			//create star
			SegmentFlow.AttachStarToTile (t);
		}
			
		// A RockLength of -1 marks a tile with no rock; DestroyRockAnimCoroutine sets it so the
		// rock is not recreated here.
		if (t.RockLength >= 0 && t.Rock == null) {
			//create rock
			SegmentFlow.AttachRockToTile (t, t.RockLength);
		}
	}

	IEnumerator CreateTileAnimCoroutine (Tile tl, float duration, Action execAfter) {
		if (tl != null && tl.Transform != null) {
			Transform tile = tl.Transform;
			Transform star = tl.Star;
			tile.localScale = Vector3.zero;
			tile.gameObject.SetActive (true);
			if (star != null) {
				star.localScale = Vector3.zero;
				star.gameObject.SetActive (true);
			}

			float startTime = Time.time;
			Vector3 tileLocalScale = tile.localScale;
			Vector3 tileTargetScale = Vector3.one;

			// Vector3.Lerp clamps t, so the final frame lands exactly on full scale, and the loop
			// exits the frame after t passes 1.
			while (tile != null) {
				float t = (Time.time - startTime) / duration;
				Vector3 lerp = Vector3.Lerp (tileLocalScale, tileTargetScale, t);
				tile.localScale = lerp;
				if (star != null) {
					star.localScale = lerp;
				}

				if (t > 1.0f) {
					break;
				}
				yield return null;
			}
		}
		// execAfter runs even when the tile was missing, so a chained callback is not lost.
		if (execAfter != null) {
			execAfter ();
		}
	}

	IEnumerator CreateRockAnimCoroutine (Transform rock, Vector3 targetScale, float duration, Action execAfter) {
		if (rock != null) {
			Vector3 rockLocalScale = rock.localScale;
			float startTime = Time.time;

			while (rock != null) {
				float t = (Time.time - startTime) / duration;
				rock.localScale = Vector3.Lerp (rockLocalScale, targetScale, t);
				if (t > 1.0f) {
					break;
				}
				yield return null;
			}
		}
		if (execAfter != null) {
			execAfter ();
		}
	}

	/// <summary>
	/// A single coroutine drives both the tile and its rock, if any.
	/// </summary>
	public void DestroyTileAnim (Tile tile, GOPool tilesPool, float duration = 0.8f, float timeOffset = 0, Action execAfter = null, bool useParticle = true) {
		if (tile != null && tile.Transform != null) {
			StartCoroutine (DestroyRockAnimCoroutine (tile, tilesPool, duration, timeOffset, execAfter, useParticle));
		}
	}

	IEnumerator DestroyRockAnimCoroutine (Tile tile, GOPool tilesPool, float duration, float timeOffset, Action execAfter, bool useParticle) 
	{
		if (timeOffset > 0.0f) {
			yield return new WaitForSeconds(timeOffset);
		}
		// Clearing these first keeps CheckTileInstantiated from recreating the star or rock while
		// they shrink.
		tile.RockLength = -1;
		tile.HasStar = false;

		//CoSpawnTileShrink
		StartCoroutine (DestroyTileAnimCoroutine (tile, tilesPool, duration / 2.0f, execAfter, tile.Rock != null));

		if (tile.Rock != null) {
			ParticleSystem rockPS = null;
			if (useParticle) {
				// When every system is playing, the rock shrinks without particles. The yield
				// gives the moved system one frame before Play.
				foreach (ParticleSystem ps in rockPSs) {
					if (!ps.isPlaying) {
						rockPS = ps;
						rockPS.transform.position = tile.Rock.FindChild("particle").position;
						yield return null;
						rockPS.Play ();
						break;
					}
				}
			}

			duration = duration * 3.0f / 4.0f; //was the initial syncronization

			float startTime = Time.time;
			Vector3 rockLocalScale = tile.Rock.localScale;
			float t = 0.0f;

			while (t < 1.0f && tile != null && tile.Rock != null) {
				t = (Time.time - startTime) / duration;
				tile.Rock.localScale = Vector3.Lerp (rockLocalScale, Vector3.zero, t);
				yield return null;
			}
			if (tile != null && tile.Rock != null) {
				Destroy (tile.Rock.gameObject);
				tile.Rock = null;
			}
			if (tile != null && tile.Transform != null) {
				tilesPool.FreeGameObject (tile);
			}

			if (execAfter != null) {
				execAfter ();
			}
		}
	}

	IEnumerator DestroyTileAnimCoroutine (Tile tile, GOPool tilesPool, float delay, Action execAfter, bool hasRock) 
	{
		yield return new WaitForSeconds(delay);

		Transform tileTransform = tile != null ? tile.Transform : null;
		if (tileTransform != null) {
			Transform star = tile.Star;

			// The shrink takes half the delay, so it ends at 1.5 times the delay after start.
			float duration = delay / 2.0f;
			float startTime = Time.time;
			Vector3 tileLocalScale = tileTransform.localScale;
			float t = 0.0f;

			while (t < 1.0f && tileTransform != null) {
				t = (Time.time - startTime) / duration;
				Vector3 lerp = Vector3.Lerp (tileLocalScale, Vector3.zero, t);
				tileTransform.localScale = lerp;
				if (star != null) {
					star.localScale = lerp;
				}

				yield return null;
			}
			if (tileTransform != null && tile.Star != null) {
				Destroy (tile.Star.gameObject);
				tile.Star = null;
			}
		}

		// Without a rock, this coroutine frees the tile and calls execAfter. With a rock, both are
		// left to DestroyRockAnimCoroutine.
		if (!hasRock) {
			if (tileTransform != null) {
				tilesPool.FreeGameObject (tile);
			}

			if (execAfter != null) {
				execAfter ();
			}
		}
	}

	/// <summary>
	/// The previous tile fades to 0 over 0.468 s, and the current one rises to 0.5 over 0.117 s.
	/// </summary>
	public void DidActivateTile (Tile current, Tile previous = null) {
		if (previous != null) {
			//darken path
			StartCoroutine (SetTileHighlightAnimated (previous, 0.0f, 0.468f));
		}
		if (current != null) {
			//activate path
			StartCoroutine (SetTileHighlightAnimated (current, 0.5f, 0.117f));
		}
	}

	IEnumerator SetTileHighlightAnimated (Tile tile, float highlight, float duration) {

		float elapsed = 0.0f;

		if (tile == null || tile.Transform == null) {
			yield break;
		}
			
		// The start is the opposite end of the 0 to 0.5 range: a target of 0.5 starts from 0, and
		// a target of 0 starts from 0.5.
		float startOD = 0.5f - highlight;
		while (true) {
			float t = elapsed / duration;
			// Elapsed grows after t is read, so the first frame applies the start value. This
			// animation uses deltaTime rather than the Time.time timing of the others.
			elapsed += Time.deltaTime;
			tile.ApplyVertexColors(Mathf.Lerp (startOD, highlight, t), true);

			if (t > 1.0f) {
				yield break;
			} 
			yield return null;
		}
	}

	// STATE SAVING ---------------------------------------

	public string GetPersistentStateForPlayer (int playerId = 0) {
		return levelFlow.GetPersistentStateForPlayer (GetPlayer(playerId));
	}

	// STATE LOADING	------------------------------------

	//single player only
	public bool InitializeLevelWithState (string s, bool hasDied) {
		state = LevelState.VOID;
		bool success = levelFlow.InitializeWithState(s);
		if (success) {
			GetPlayer(0).Reset(false);
			state = hasDied ? LevelState.STOP: LevelState.PAUSE;
		}
		return success;
	}
	// ----------------------------------------------------

	public void SetColorIndex (int colorIdx) {
		levelFlow.LevelColorIdx = colorIdx;
	}

	public int GetColorIndex () {
		return levelFlow.LevelColorIdx;
	}

	public void CorrectTilePosition (Tile tile, int remainingMoves, int offsetType)
	{
		if (tile != null && tile.Transform != null) {
			// A move starts only for a final correction (0 remaining moves) or when the tile is
			// flagged to pass through its via position.
			if (remainingMoves == 0 || tile.MoveToViaPosition) {
				StartCoroutine (MoveTileToTruePosition (tile, remainingMoves, offsetType));
			}
		}
	}

	//JP-333
	IEnumerator MoveTileToTruePosition (Tile tile, int remainingMoves, int offsetType, float duration = 0.42f) {

		if (tile != null) {
			// Does nothing unless a move is flagged and the requested offset type still matches
			// the tile's. Both flags are cleared before animating, so a repeated request will not
			// start a second move.
			if (tile.MoveToTruePosition || tile.MoveToViaPosition) {
				if (offsetType == tile.OffsetType) {
					CheckTileInstantiated (tile);
					Vector3 startPosition = Vector3.zero;
					Vector3 truePosition = startPosition;
					if (remainingMoves > 0 && tile.MoveToViaPosition) {
						//move to via
						startPosition = tile.Transform.position;
						truePosition = tile.ViaPosition;
					} else {
						//move to true
						startPosition = tile.Transform.position;
						truePosition = tile.TruePosition;
					}

					tile.MoveToViaPosition = false;
					tile.MoveToTruePosition = false;
					Transform rock = tile.Rock;
					Transform star = tile.Star;
					float startTime = Time.time;
					while (tile != null) {
						float t = (Time.time - startTime) / duration;
						// Sine easing slows the tile toward the end, e.g. at half the duration it
						// has covered about 0.707 of the distance.
						Vector3 lerp = Vector3.Lerp (startPosition, truePosition, Mathf.Sin (Mathf.Min (t, 1.0f) * Mathf.PI * 0.5f));
						ApplyNewPosition (lerp, tile, rock, star);
						if (t > 1.0f) {
							break;
						}
						yield return null;
					}

					//via was final position
					ApplyNewPosition (truePosition, tile, rock, star);

					//perform second leg of the lerp
					if (tile != null && tile.Transform != null && tile.Transform.position != tile.TruePosition) {
						startPosition = tile.Transform.position;
						truePosition = tile.TruePosition;
						startTime = Time.time;
						yield return null;
						while (tile != null) {
							float t = (Time.time - startTime) / duration;
							Vector3 lerp = Vector3.Lerp (startPosition, truePosition, Mathf.Sin (Mathf.Min (t, 1.0f) * Mathf.PI * 0.5f));
							ApplyNewPosition (lerp, tile, rock, star);
							if (t > 1.0f) {
								break;
							}
							yield return null;
						}
					}
				}
			}
		}
	}

	public void ApplyNewPosition (Vector3 lerp, Tile tile, Transform rock, Transform star) {
		if (tile.Transform != null) {
			tile.Transform.position = lerp;
			if (rock != null) {
				rock.position = lerp;
			}
			if (star != null) {
				// The star keeps the offset given by stars[0].position above its tile.
				star.position = lerp + this.stars[0].position;
			}
		}
	}

	public bool hasLevelStars() {
		// Stars are always shown outside multiplayer; in multiplayer the inspector flag decides.
		if (levelFlow.mode == LevelFlow.Mode.MULTIPLAYER) {
			return starsInMultiplayer;
		} else {
			return true;
		}
	}
}
