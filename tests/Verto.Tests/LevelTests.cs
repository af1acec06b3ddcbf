using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The level's plan and one player's way through it, in a small scene: flat tiles, straight
// segment templates (each segment starts one tile aside, so every join makes two corners) and no
// stars.
public class LevelTests
{
	// What LevelController.Update and GameController.LateUpdate (autoPlay) do for player 0, with
	// the results kept; the scene has no GameController.
	public class Runner : MonoBehaviour
	{
		public PlayerGuidance guidance;
		public bool autoPlay;
		public List<int> results = new List<int>();

		void Update() { results.Add(guidance.UpdatePlayerPosition()); }

		void LateUpdate() { if (autoPlay) LevelController.Instance.TryAutoPlayTurnForPlayer(0); }
	}

	sealed class Scene : IDisposable
	{
		readonly GameObject root = new GameObject("scene");
		public LevelController level;
		public PlayerController player;
		public PlayerGuidance guidance;
		public Runner runner;

		public GameObject Add(string name, Transform parent = null)
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(parent ?? root.transform);
			return go;
		}

		// A template with one flat tile per position, in a line along z from `from`.
		public GameObject Segment(string name, int tiles, Transform parent = null, float x = 0, int from = 0)
		{
			GameObject seg = Add(name, parent);
			for (int i = 0; i < tiles; i++) {
				Transform t = Add("t" + i, seg.transform).transform;
				t.position = new Vector3(x, 0, from + i);
				t.rotation = Quaternion.Euler(90, 0, 0);
			}
			return seg;
		}

		public LevelDesign Design(int specPreOffset, int specStep)
		{
			GameObject spec = Add("spec");
			Segment("Ent1", 2, spec.transform);
			Segment("Main", 3, spec.transform, 0, 2);
			Segment("Ent2", 2, spec.transform, 0, 5);
			Segment("Alt", 5, spec.transform, 1, 1);
			List<GameObject> calm = new List<GameObject> { Segment("calm", 4) };
			List<GameObject> diff = new List<GameObject> { Segment("diff", 3) };
			return new LevelDesign {
				segments = new Segments {
					start = new List<GameObject> { Segment("start", 5) },
					calmA = calm, calmB = calm, calmC = calm, diffA = diff, diffB = diff, diffC = diff,
					special = new List<GameObject> { spec }
				},
				zones = new List<Zone> { Zone("calmA", 2), Zone("diffA", 3) },
				starsRange = 1000, specPreOffset = specPreOffset, specStep = specStep
			};
		}

		static Zone Zone(string type, int count)
		{
			return new Zone {
				countFrom = count, countTo = count, anomalies = new Anomalies(),
				segments = new List<ZoneConfig> { new ZoneConfig { type = type, repeat = 100 } }
			};
		}

		// LevelController with its templates, and player 0 on the built level.
		public Scene()
		{
			GameObject tile = Add("quad");
			tile.transform.rotation = Quaternion.Euler(90, 0, 0);
			tile.AddComponent<MeshFilter>().mesh = new Mesh();
			tile.AddComponent<MeshRenderer>();

			ColorController colors = Add("colors").AddComponent<ColorController>();
			colors.tileMaterial = new Material(Shader.Find("tile"));
			Refl.SetField(null, "instance", colors, typeof(ColorController));

			GameObject lc = Add("level");
			lc.SetActive(false);
			level = lc.AddComponent<LevelController>();
			level.quadX_3D = tile;
			level.stars = new[] { Add("star").transform };
			level.rocks = new[] { Add("rock0").transform, Add("rock1").transform, Add("rock2").transform };
			level.rockPSs = new ParticleSystem[0];
			level.levelDesign = Design(0, 0);
			lc.SetActive(true);
			level.enabled = false;

			GameObject p = Add("player");
			p.SetActive(false);
			p.AddComponent<Rigidbody>();
			player = p.AddComponent<PlayerController>();
			player.randomSkin = true;
			level.AttachPlayer(player);
			p.SetActive(true);
			guidance = level.GetPlayer(0);
			level.BuildLevel();

			runner = Add("runner").AddComponent<Runner>();
			runner.guidance = guidance;
		}

		public void Dispose()
		{
			runner.enabled = false;
			player.Pause();
			EngineHost.Advance(0.5f);
			level.DetachPlayer(0);
			UnityEngine.Object.Destroy(root);
			EngineHost.Step();
		}
	}

	[Fact]
	public void ThePlanFollowsTheZonesWithASpecialSegmentEverySpecStepAfterSpecPreOffset()
	{
		using (Scene scene = new Scene()) {
			LevelFlow flow = new LevelFlow(scene.Design(1, 2));
			List<string> types = new List<string>();
			for (HollowSegment s = flow.First; types.Count < 10; s = flow.GetNext(s)) {
				types.Add(s.type);
				Assert.Equal(s.type == "spec", s.altTiles != null && s.altTiles.Count > 0);
			}
			Assert.Equal(new[] { "start", "calmA", "spec", "calmA", "diffA", "spec", "diffA", "diffA", "spec", "diffA" }, types);

			flow.Reset();
			Assert.Equal("start", flow.First.type);
			Assert.Equal("calmA", flow.GetNext(flow.First).type);
		}
	}

	[Fact]
	public void ARunGoesOnCountingIntoTheNextZoneAndEachChildGetsItsMinimum()
	{
		using (Scene scene = new Scene()) {
			LevelDesign design = scene.Design(0, 0);
			// calmA may follow itself once (max 1), and the zone before ends with two of it. The
			// last zone's calmA is calmB by chance each time, but calmC must come once.
			ZoneConfig calm = new ZoneConfig { type = "calmA", repeat = 100, max = 1 };
			ZoneConfig children = new ZoneConfig { type = "calmA", repeat = 100, children = new List<ZoneChild> {
				new ZoneChild { type = "calmB", chance = 100, min = 1 }, new ZoneChild { type = "calmC", min = 1 } } };
			design.zones = new List<Zone> {
				new Zone { countFrom = 2, countTo = 2, segments = new List<ZoneConfig> { calm } },
				new Zone { countFrom = 1, countTo = 1, checkPreviousZone = true, segments = new List<ZoneConfig> { calm, new ZoneConfig { type = "diffA", repeat = 100 } } },
				new Zone { countFrom = 3, countTo = 3, segments = new List<ZoneConfig> { children } }
			};
			LevelFlow flow = new LevelFlow(design);
			List<string> types = new List<string>();
			for (HollowSegment s = flow.First; types.Count < 7; s = flow.GetNext(s)) {
				types.Add(s.type);
			}
			Assert.Equal(new[] { "start", "calmA", "calmA", "diffA", "calmB", "calmB", "calmC" }, types);
		}
	}

	[Fact]
	public void ASavedStateIsReadBackFromThePlayersTileAndTextItCannotReadIsRefused()
	{
		using (Scene scene = new Scene()) {
			scene.runner.autoPlay = true;
			scene.level.StartGame();
			EngineHost.Advance(3);
			scene.level.SetColorIndex(2);
			string state = scene.level.GetPersistentStateForPlayer(0);
			Vector3 tile = scene.player.transform.position;

			scene.level.SetColorIndex(0);
			Assert.True(scene.level.InitializeLevelWithState(state, false));
			Assert.Equal(LevelController.LevelState.PAUSE, scene.level.State);
			Assert.Equal(2, scene.level.GetColorIndex());
			Assert.StartsWith(state, scene.level.GetPersistentStateForPlayer(0));
			Assert.True(Vector3.Distance(tile, scene.player.transform.position) < 0.6f);

			foreach (string bad in new[] { "", "level", "2", "2s|1|0|0|0", "2s|9|0|0|0|0|0|0|1|0|0|0|", "xs" + state.Substring(1) }) {
				Assert.False(scene.level.InitializeLevelWithState(bad, true));
				Assert.Equal(LevelController.LevelState.VOID, scene.level.State);
			}
		}
	}

	[Fact]
	public void WithoutATapThePlayerLeavesThePathAtTheFirstCornerAndATapThereTurnsIt()
	{
		foreach (bool tap in new[] { false, true }) {
			using (Scene scene = new Scene()) {
				Vector3 start = scene.player.transform.position;
				scene.level.StartGame();
				Vector3 dir = scene.player.CurrentDirection;
				// The start template has 5 tiles: its last is the first corner, 4 tiles ahead.
				while (Vector3.Dot(scene.player.transform.position - start, dir) < 4.1f) {
					EngineHost.Step();
				}
				int turnFrame = scene.runner.results.Count;
				if (tap) {
					EngineHost.SetButton("Fire1");
				}
				// A third of a second: past the corner without a turn, still on the tile aside with it.
				EngineHost.Step(20);
				List<int> results = scene.runner.results;
				Assert.DoesNotContain(-1, results.GetRange(0, turnFrame));
				Assert.DoesNotContain(1, results.GetRange(0, turnFrame));
				if (tap) {
					Assert.Equal(1, results[turnFrame]);
					Assert.DoesNotContain(-1, results);
				} else {
					Assert.Contains(-1, results);
				}
			}
		}
	}

	[Fact]
	public void AnOffsetTileAvoidsTheAlternativePathOfAnEarlierSegment()
	{
		// The earlier segment's alternative path takes every cell around this segment's one tile,
		// which must be offset (minPerSeg 1): it stays where it is.
		List<HollowTile> alt = new List<HollowTile>();
		for (int x = -1; x <= 1; x++)
			for (int z = -1; z <= 1; z++)
				if (x != 0 || z != 0) alt.Add(new HollowTile(2, new Vector3(x, 0, z), Vector3.forward, false));
		HollowTile tile = new HollowTile(2, Vector3.zero, Vector3.forward, false);
		HollowSegment seg = new HollowSegment(new List<HollowTile> { tile }, "calmA", 0) {
			prev = new HollowSegment(new List<HollowTile>(), alt, "spec", -1),
			anom = new Anomalies { hasAnomalies = true, mixed = true, minPerSeg = 1, maxPerSeg = 1 }
		};
		seg.ApplyAnomalies();
		Assert.Equal(tile.TruePosition, tile.Position);
	}

	[Fact]
	public void ANewTileAboveAnEarlierOneIsMarkedThoughOlderSegmentsAreCheckedAfterIt()
	{
		// The newest segment ends at the origin with a tile half a tile below, beside the new
		// segment's first three tiles (along z at x 1, as x -1 would overlap it); an older one is far away.
		using (Scene scene = new Scene()) {
			HollowSegment older = new HollowSegment(new List<HollowTile> { new HollowTile(2, new Vector3(0, 0, -9), Vector3.forward, false) }, "calmA", 0);
			HollowSegment newest = new HollowSegment(new List<HollowTile> {
				new HollowTile(2, new Vector3(0, -0.5f, 1), Vector3.forward, false), new HollowTile(2, Vector3.zero, Vector3.forward, false)
			}, "calmA", 0) { prev = older };
			older.next = newest;
			HollowSegment seg = LevelBuilder.BuildSegment(scene.level.levelDesign, "calmA", newest, newest, null, -1, true);
			Assert.Equal(new[] { true, true, true, false }, seg.tiles.ConvertAll(t => t.ObscureOtherTile));
			Assert.Equal(new Vector3(1, 0, 2), seg.tiles[2].TruePosition);
		}
	}

	[Fact]
	public void AnXTileReachesUpToAZTileBeforeItAtHigherZ()
	{
		GameObject prev = new GameObject("prev"), tile = new GameObject("tile");
		prev.transform.position = new Vector3(0.5f, 0, 0.5f);
		// Its own span on z is -0.5 to 0.5; the join adds 0.2 toward the previous tile.
		TileArea area = new TileArea(Tile.TILE_CONST_AXIS_X, tile.transform, new Tile(Tile.TILE_CONST_AXIS_Z, prev.transform, Vector3.forward, null, false, 0));
		Assert.True(area.Contains(new Vector3(0, 0, 0.45f)));
		Assert.True(area.Contains(new Vector3(0, 0, 0.65f)));
		Assert.False(area.Contains(new Vector3(0, 0, -0.6f)));
		UnityEngine.Object.Destroy(prev);
		UnityEngine.Object.Destroy(tile);
	}

	[Fact]
	public void AutoplayTurnsAtEachCorner()
	{
		using (Scene scene = new Scene()) {
			scene.runner.autoPlay = true;
			scene.level.StartGame();
			EngineHost.Advance(10);
			Assert.DoesNotContain(-1, scene.runner.results);
			// 35 tiles at 3.5 tiles a second, with two corners at each join of segments of 3 or 4 tiles.
			Assert.True(scene.runner.results.FindAll(r => r > 0).Count >= 7);
		}
	}
}
