using Xunit;

// J1-J3 through the start: the example run as a child process with a fresh data folder and typed
// commands, read back from its status lines.
public class StartTests {
	// A turn at the next corner: whether it held a star, and the score and stars before it.
	static (bool star, int score, int stars) TurnAtNextCorner(ExampleProcess g) {
		int score = g.Num("score"), stars = g.Num("stars");
		return (g.Turn().star, score, stars);
	}

	[Fact]
	public void J1_FirstStartShowsHowToPlayThenMainHome() {
		string data = ExampleData.Fresh();
		using (var g = new ExampleProcess(data)) {
			Assert.Equal("HowToPlay", g["screen"]);
			g.Do("tap");
			Assert.Equal("MainHome", g["screen"]);
			Assert.Equal("0", g["stars"]);
			Assert.Equal("", g["best"]);
			Assert.Equal("RESET", g["level"]);
		}
		// How To Play is marked as seen in the public storage.
		Assert.Equal(false, ExampleData.Public(data, "firstLaunch"));
		using (var g = new ExampleProcess(data)) {
			Assert.Equal("MainHome", g["screen"]);
		}
	}

	[Fact]
	public void J2_RunTurnsAtCornersScoresPicksStarsAndDiesOffThePath() {
		string data = ExampleData.Fresh();
		int best;
		using (var g = new ExampleProcess(data)) {
			g.Do("tap").Do("click PlayButton");
			Assert.Equal("GamePlay", g["screen"]);
			float[] start = g.Do("wait 1").Pos();
			Assert.Equal("IN_GAME", g["level"]);
			Assert.NotEqual(start[2] + start[0], g.Do("wait 0.5").Pos()[2] + g.Pos()[0]);

			bool starSeen = false;
			for (int i = 0; i < 12 && !(starSeen && i >= 4); i++) {
				var turn = TurnAtNextCorner(g);
				Assert.Equal("Active", g["player"]);
				Assert.Equal(turn.score + (turn.star ? 4 : 1), g.Num("score"));
				Assert.Equal(turn.stars + (turn.star ? 1 : 0), g.Num("stars"));
				starSeen |= turn.star;
			}
			Assert.True(starSeen);

			// Without taps it runs off the path; Game Over follows within 2 s.
			best = g.Num("score");
			for (int i = 0; i < 80 && g["level"] != "STOP"; i++) {
				g.Do("wait 0.1");
			}
			Assert.StartsWith("Unactive", g["player"]);
			Assert.Equal("GamePlay", g["screen"]);
			Assert.Equal("GameOver", g.Do("wait 2")["screen"]);
			// The first game sets the best without calling it "NEW BEST" (VCore).
			Assert.Equal("BEST " + best, g["best"]);
		}
		using (var g = new ExampleProcess(data)) {
			Assert.Equal("MainHome", g["screen"]);
			Assert.Equal("BEST " + best, g["best"]);
		}
	}

	[Fact]
	public void J3_HomeFromGameOverRebuildsTheLevelAndPlaysAgain() {
		using (var g = new ExampleProcess(ExampleData.Fresh())) {
			g.Do("tap").Do("click PlayButton").Do("wait 8");
			Assert.Equal("GameOver", g["screen"]);
			g.Do("click HomeButton");
			Assert.Equal("VOID", g["level"]);
			g.Do("wait 3");
			Assert.Equal("MainHome", g["screen"]);
			Assert.Equal("RESET", g["level"]);
			Assert.Equal("Idle", g["player"]);
			g.Do("click PlayButton").Do("wait 1");
			Assert.Equal("GamePlay", g["screen"]);
			Assert.Equal("IN_GAME", g["level"]);
			Assert.Equal("Active", g["player"]);
		}
	}
}
