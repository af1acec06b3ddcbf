using System;
using System.Collections.Generic;
using System.Linq;
using NativeComm.storage;
using UnityEngine;
using Verto;
using Object = UnityEngine.Object;

// The start's scene built in this process (Example.Scene) for one test, and taken down again.
// A fixture sets VCore up, calls Build, and after this Dispose puts back what else it changed.
abstract class StartScene : IDisposable {
	public Example.Scene scene;
	HashSet<Transform> before;

	// Builds the scene; the roots from here on are the test's and go at Dispose.
	protected void Build() {
		before = Roots();
		scene = Example.Scene.Build();
	}

	static HashSet<Transform> Roots() {
		return new HashSet<Transform>(Object.FindObjectsOfType<Transform>().Where(t => t.parent == null));
	}

	// No run going, single player, nothing paused or saved.
	public static VCore NoRun(VCore c) {
		try {
			c.onGameOver(false);
		} catch (Exception) {
		}
		c.onGameStart();
		c.onGameOver(false);
		c.saveGameState(null);
		return c;
	}

	// The scene goes, with the player template and the players, and VCore keeps no callbacks into it.
	public virtual void Dispose() {
		List<Transform> gone = Roots().Where(t => !before.Contains(t)).ToList();
		gone.Add(scene.game.playerPFB.root);
		for (int i = 0; i < 2; i++) {
			if (scene.game.GetPlayer(i) != null) {
				gone.Add(scene.game.GetPlayer(i).transform);
			}
		}
		foreach (Transform t in gone) {
			Object.Destroy(t.gameObject);
		}
		EngineHost.Step(1);
		VCore c = VCore.get();
		c.setInAppCallback(null);
		c.setScoreAndStarsUpdatedCB(null, null);
		c.setActivityCallback(null);
		c.setGamesLoginStatusCB(null);
	}
}

// VCore's achievements (each is reported once) kept apart from the other tests' until Dispose.
sealed class OwnAchievements : IDisposable {
	readonly AchievementsManager kept = Refl.Field<AchievementsManager>(VCore.get(), "achievementsManager");

	public OwnAchievements() {
		Refl.SetField(VCore.get(), "achievementsManager", new AchievementsManager(VCore.get(), new AchievementsDataBase(), new Storage("a" + Guid.NewGuid().ToString("N"))));
	}

	public void Dispose() {
		Refl.SetField(VCore.get(), "achievementsManager", kept);
	}
}
