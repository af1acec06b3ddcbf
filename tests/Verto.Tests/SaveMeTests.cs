/*
 * Drives the example as a child process through ExampleProcess: it sends typed commands and reads
 * the status lines back by key, over data folders that ExampleData prepares. Some tests keep one
 * process for a whole journey. Others open a second process on the same folder to check what the
 * first one stored. Save Me's price is read from the show output and rises from 100 to 200 to 300
 * over deaths in one run. A pause, a saved death and an unreadable saved state each decide the
 * screen a new start opens on.
 */
using Xunit;

// J4 Save Me, J5 pause and restore, J6 back, through the start: the example run as a child
// process on a data folder, with stars or a saved state written beforehand as VCore keeps them.
public class SaveMeTests {
  [Fact]
  public void J4_SaveMeCostsRisingStarsAndGoesOnFromWhereThePlayerDied() {
    // The 500 stars pay for the 100 and 200 saves but not the 300 one: 500−100=400, then
    // 400−200=200, and 300 is more than 200.
    using (var g = new ExampleProcess(ExampleData.Fresh("stars", 500))) {
      g.Do("tap", "click PlayButton", "wait 1").Turn();
      g.Die();
      Assert.Contains("  label SaveMeStars \"100\"", g.Out("show"));
      // The first looked-at tile after dying counts as the death tile, and the rescue path is
      // matched against it.
      var died = g.Look()[0];
      int score = g.Num("score");

      g.Do("click SaveMeButton");
      Assert.Equal("GamePlay", g["screen"]);
      Assert.Equal(400, g.Num("stars"));
      Assert.Equal(score, g.Num("score"));
      // The player stands on the first rescue tile; one or two lead it onto the tile it died on.
      var path = g.Look();
      Assert.InRange(path.FindIndex(t => t.x == died.x && t.z == died.z), 1, 2);
      Assert.Equal(path[0].x, g.Pos()[0], 2);
      Assert.Equal(path[0].z, g.Pos()[2], 2);
      g.RunsAgain();
      g.Turn();
      // The score goes on from the saved value rather than starting over.
      Assert.True(g.Num("score") > score);

      g.Die();
      Assert.Contains("  label SaveMeStars \"200\"", g.Out("show"));
      int stars = g.Num("stars");
      g.Do("click SaveMeButton");
      Assert.Equal(stars - 200, g.Num("stars"));
      g.RunsAgain();

      // 300 now, more than is held: the Stars store, and nothing spent.
      g.Die();
      stars = g.Num("stars");
      Assert.Contains("  label SaveMeStars \"300\"", g.Out("show"));
      // Do returns the process, so its indexer reads the screen reached by this click.
      Assert.Equal("StoreStars", g.Do("click SaveMeButton")["screen"]);
      Assert.Equal(stars, g.Num("stars"));
    }
  }

  [Fact]
  public void J5_PauseSavesTheRunAndContinueResumesItAlsoAfterANewStart() {
    string data = ExampleData.Fresh();
    int score;
    using (var g = new ExampleProcess(data)) {
      g.Do("tap", "click PlayButton", "wait 1").Turn();
      score = g.Num("score");
      var at = g.Look()[0];
      g.Do("pause");
      Assert.Equal("PauseMenu", g["screen"]);
      Assert.Equal("PAUSE", g["level"]);
      // A resume keeps the pause menu up; only Continue goes back into the run.
      g.Do("resume", "wait 1");
      Assert.Equal("PauseMenu", g["screen"]);

      g.Do("click ContinueButton");
      Assert.Equal("GamePlay", g["screen"]);
      // The paused tile may lead the new path or lie up to two tiles along it.
      Assert.InRange(g.Look().FindIndex(t => t.x == at.x && t.z == at.z), 0, 2);
      g.RunsAgain();
      Assert.Equal(score, g.Num("score"));
      g.Turn();
      score = g.Num("score");
      // Pausing last stores this score as the one the next start must show.
      g.Do("pause");
    }
    using (var g = new ExampleProcess(data)) {
      Assert.Equal("PauseMenu", g["screen"]);
      Assert.Equal(score, g.Num("score"));
      g.Do("click ContinueButton").RunsAgain();
      g.Turn();
      Assert.True(g.Num("score") > score);
    }
  }

  [Fact]
  public void ARunSavedAfterADeathStartsAgainOnGameOverWithItsSaveMeCost() {
    string data = ExampleData.Fresh("stars", 500);
    int score;
    using (var g = new ExampleProcess(data)) {
      g.Do("tap", "click PlayButton", "wait 1").Turn();
      g.Die();
      g.Do("click SaveMeButton").RunsAgain();
      g.Die();
      score = g.Num("score");
      // Pausing on Game Over stores a run that has already died, so the next start opens on Game
      // Over.
      g.Do("pause");
    }
    using (var g = new ExampleProcess(data)) {
      Assert.Equal("GameOver", g["screen"]);
      Assert.Equal(score, g.Num("score"));
      // The short wait lets the screen fill its label before show reads it, and the cost stays at
      // the second death's 200.
      Assert.Contains("  label SaveMeStars \"200\"", g.Do("wait 0.1").Out("show"));
    }
  }

  [Fact]
  public void ASavedStateThatCannotBeReadIsDroppedForAFreshStart() {
    // The stored state cannot be parsed and is not marked as died.
    string data = ExampleData.Fresh("gstate", "0s1|0|x", "gsdied", false);
    using (var g = new ExampleProcess(data)) {
      Assert.Equal("HowToPlay", g["screen"]);
      Assert.Equal("RESET", g["level"]);
      Assert.Equal("MainHome", g.Do("tap")["screen"]);
    }
    // The state is removed from storage, not just skipped for this start.
    Assert.Null(ExampleData.Stored(data, "gstate"));
  }

  [Fact]
  public void J6_BackInARunWarnsFirstAndASecondBackWithinTwoSecondsGoesHome() {
    using (var g = new ExampleProcess(ExampleData.Fresh())) {
      // Even within 2 s of the start, a first back only warns.
      g.Do("tap", "click PlayButton", "wait 0.6", "key Cancel");
      Assert.Equal("GamePlay", g["screen"]);
      Assert.Equal("IN_GAME", g["level"]);
      // More than 2 s later (three corners) it counts as a first press again.
      g.Turn();
      g.Turn();
      g.Turn();
      g.Do("key Cancel");
      Assert.Equal("Active", g["player"]);
      Assert.Equal("IN_GAME", g["level"]);
      g.Do("key Cancel");
      // After the second Cancel the level goes to VOID, and it is rebuilt as RESET once home is
      // reached.
      Assert.Equal("VOID", g["level"]);
      g.Do("wait 3");
      Assert.Equal("MainHome", g["screen"]);
      Assert.Equal("RESET", g["level"]);
      Assert.Equal("Idle", g["player"]);
    }
  }

  [Fact]
  public void BackFromHowToPlayGameOverAndPauseGoesHomeFromCreditsToOptionsClosesAnOverlayAndQuitsOnHome() {
    using (var g = new ExampleProcess(ExampleData.Fresh())) {
      // How To Play goes home, and the program runs on.
      Assert.Equal("MainHome", g.Do("key Cancel", "wait 0")["screen"]);
      g.Do("click PlayButton", "wait 1", "pause", "key Cancel", "wait 3");
      Assert.Equal("MainHome", g["screen"]);
      g.Do("click PlayButton");
      g.Die();
      Assert.Equal("StoreTrails", g.Do("click StoreTrailsButton")["screen"]);
      Assert.Equal("GameOver", g.Do("key Cancel")["screen"]);
      Assert.Equal("MainHome", g.Do("key Cancel", "wait 3")["screen"]);
      Assert.Equal("RESET", g["level"]);

      Assert.Equal("Credits", g.Do("click OptionsButton", "click AboutButton")["screen"]);
      Assert.Equal("Options", g.Do("key Cancel")["screen"]);
      Assert.Equal("MainHome", g.Do("key Cancel")["screen"]);
      // Cancel on MainHome quits the program, so the child must exit within 5000 ms.
      g.p.StandardInput.WriteLine("key Cancel");
      Assert.True(g.p.WaitForExit(5000));
    }
  }
}
