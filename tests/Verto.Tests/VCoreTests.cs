/*
 * Drives the process-wide VCore through its public calls and native messages pushed into NComm,
 * checking score, best-score flags, save-me cost, saved game state, skins, gifts, in-app purchases
 * and achievements. Core logs in and runs initCore; Fresh also leaves no run going and nothing
 * saved through StartScene.NoRun. Because VCore and NComm outlive each test, tests reset the state
 * they rely on themselves, such as the best score or a separate AchievementsManager with its own
 * randomly named Storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NativeComm;
using NativeComm.components;
using NativeComm.components.gamelib;
using NativeComm.components.store;
using NativeComm.rand;
using NativeComm.storage;
using Verto;
using Xunit;

public class VCoreTests {
  static GameLib Lib { get { return NC.Comp<GameLib>(1); } }

  // VCore after initCore through Other, logged in to the game services.
  static VCore Core(Action initCB = null) {
    NC.Init();
    VCore c = VCore.get();
    if (Lib.getUserInfo() != null) NComm.getInstance().onNativeMessage(1, 1, 0, 0, 0, null);
    c.initCore(initCB ?? (() => { }));
    return c;
  }

  // No run going, single player, nothing paused or saved.
  static VCore Fresh() {
    return StartScene.NoRun(Core());
  }

  // A transaction as the native side pushes it.
  static void Pushed(string id, int state) {
    // The state goes in as a long; the purchase test shows state 1 crediting, 2 reporting failure
    // and 3 reporting success without stars.
    NComm.getInstance().onNativeMessage(2, 1, 0, 0, 0, NC.D("s", (long) state, "i", id, "c", "c1"));
  }

  static Storage Private(VCore c) {
    return Refl.Field<Storage>(c, "storage");
  }

  [Fact]
  public void InitCoreCallsBackAfterThePlatformAnswersAndLogsIn() {
    bool done = false;
    VCore c = Core(() => done = true);
    Assert.True(done);
    Assert.True(c.isLoggedInGameServices());
    Assert.True(c.isStoreAPIAvailable());
    Assert.False(c.isPlatformTV() || c.isPlatformTablet() || c.isPlatformStandalone());
    Assert.Equal(NComm.Platform.Other, c.getPlatform());
  }

  [Fact]
  public void ARunMovesScoreAndStarsFlagsANewBestOnceAndKeepsIt() {
    VCore c = Fresh();
    // The best is cleared in both the field and private storage, so this run's result is the first
    // best whatever earlier tests scored.
    Refl.SetField(c, "bestScore", 0);
    Private(c).set("bscore", 0);
    var flags = new List<bool>();
    c.setScoreAndStarsUpdatedCB((s, old, best) => flags.Add(best), s => { });
    int stars = c.getStarsCount();
    c.onGameStart();
    c.incrementScore();
    c.incrementStars();
    // One incrementScore and one incrementStars give 4, so a star adds 3 to the corner's 1.
    Assert.Equal(4, c.getCurrentScore());
    Assert.Equal(stars + 1, c.getStarsCount());
    Assert.Throws<Exception>(() => c.onGameStart());
    c.onGameOver(true);
    Assert.Throws<Exception>(() => c.onGameOver(true));
    Assert.DoesNotContain(true, flags); // no best score before this run
    Assert.Equal(4, c.getBestScore());
    flags.Clear();
    c.onGameStart();
    for (int i = 0; i < 6; i++) c.incrementScore();
    c.onGameOver(true);
    // Six increments give six flags; only the fifth, where 5 first beats the best of 4, is true,
    // and 6 is not flagged again.
    Assert.Equal(new[] { false, false, false, false, true, false }, flags);
    Assert.Equal(6, c.getBestScore());
    // A separate EncryptedStorage on the same name and key must read 6, so the new best is
    // persisted and not only held in the field.
    NC.Eventually(() => new EncryptedStorage("privateds", "STORAGE_ENCRYPTION_KEY", false).get("bscore", 0) == 6);
  }

  [Fact]
  public void SaveMeCostsMoreEachTimeAndNeedsTheStars() {
    VCore c = Fresh();
    c.setInAppCallback((ok, id) => { });
    // 700 stars cover the three save-mes below, 100 + 200 + 300.
    Pushed(VCore.INAPP_STARS_700, 1);
    c.onGameStart();
    c.incrementScore();
    // Each save-me costs 100 more than the one before; the stars are debited and the run's score
    // of 1 carries over.
    for (int cost = 100; cost <= 300; cost += 100) {
      c.onGameOver(true);
      Assert.Equal(cost, c.getSaveMeCost());
      int stars = c.getStarsCount();
      Assert.True(c.onGameStartFromSaveMe());
      Assert.Equal(stars - cost, c.getStarsCount());
      Assert.Equal(1, c.getCurrentScore());
    }
    c.onGameOver(true);
    // Spending all but 50 stars on a new skin leaves too few for the next cost of 400.
    Assert.True(c.selectSkin("spend" + Guid.NewGuid(), c.getStarsCount() - 50));
    Assert.False(c.hasStarsForSaveMe());
    Assert.False(c.onGameStartFromSaveMe());
    Assert.Equal(50, c.getStarsCount());
    Assert.Equal(400, c.getSaveMeCost());
    Assert.Throws<Exception>(() => c.onGameOver(true)); // not started
  }

  [Fact]
  public void SavedStateGivesBackTheRunAndADiedStateResumesUnpaused() {
    VCore c = Fresh();
    c.onGameStart();
    c.incrementScore();
    c.incrementScore();
    c.saveGameState("level");
    // The state is saved mid-run before the pause, so restoring and starting again resumes at
    // score 2.
    c.onGamePaused();
    Assert.Equal("level", c.getSavedGameState());
    Assert.False(c.isSavedGameStateInDiedCondition());
    c.onGameRestoredFromSavedState();
    c.onGameStart();
    Assert.Equal(2, c.getCurrentScore());
    c.incrementScore();
    c.onGameOver(true);
    // A state saved as died gives back the score of 3 on restore, but the next onGameStart begins
    // at 0 and drops the saved state.
    c.saveGameState("dead", true);
    c.onGameRestoredFromSavedState();
    Assert.Equal(3, c.getCurrentScore());
    c.onGameStart();
    Assert.Equal(0, c.getCurrentScore());
    Assert.False(c.hasSavedGameState());
    c.onGameOver(false);
    c.saveGameState("again");
    // With no argument the state saved just before is cleared, so a restore then throws.
    c.saveGameState();
    Assert.False(c.hasSavedGameState());
    Assert.Throws<Exception>(() => c.onGameRestoredFromSavedState());
  }

  [Fact]
  public void SkinsAreBoughtOnceAndSelectedFree() {
    VCore c = Fresh();
    c.setInAppCallback((ok, id) => { });
    Pushed(VCore.INAPP_STARS_200, 1);
    string skin = "skin" + Guid.NewGuid();
    int stars = c.getStarsCount();
    // A skin is paid for on its first selection only; selecting it again after "default" costs
    // nothing.
    Assert.True(c.selectSkin(skin, 150));
    Assert.Equal(stars - 150, c.getStarsCount());
    Assert.Equal(skin, c.getCurrentSkin());
    Assert.True(c.selectSkin("default", 0));
    Assert.True(c.selectSkin(skin, 150));
    Assert.Equal(stars - 150, c.getStarsCount());
    // With too few stars the call returns false and the current skin stays.
    Assert.False(c.selectSkin("dear" + Guid.NewGuid(), c.getStarsCount() + 1));
    Assert.Equal(skin, c.getCurrentSkin());
    Assert.Throws<Exception>(() => c.selectSkin("free", 0));
  }

  [Fact]
  public void TheFirstGameOverGivesAGiftCreditedOnTap() {
    VCore c = Fresh();
    c.onGameStart();
    c.onGameOver(true);
    bool shown = false;
    c.onGameOverScreenVisible(() => shown = true);
    Assert.True(shown);
    // The callback runs at once, and the gift falls between 30 and 69 stars; a second tap throws
    // because the gift is gone.
    Assert.InRange(c.getGiftStars(), 30, 69);
    int stars = c.getStarsCount(), gift = c.getGiftStars();
    c.onGiftTapped();
    Assert.Equal(stars + gift, c.getStarsCount());
    Assert.False(c.hasGift());
    Assert.Throws<Exception>(() => c.onGiftTapped());
  }

  [Fact]
  public void InAppTransactionsCreditStarsAndRemoveAds() {
    VCore c = Fresh();
    var heard = new List<string>();
    c.setInAppCallback((ok, id) => heard.Add(ok + " " + id));
    int stars = c.getStarsCount();
    c.buyProduct(new StoreProduct(NC.D("i", VCore.INAPP_STARS_1600, "p", "1", "t", "t", "d", "d")));
    Assert.Equal(stars, c.getStarsCount()); // nothing until the native side reports it
    Pushed(VCore.INAPP_STARS_1600, 1);
    Assert.Equal(stars + 1600, c.getStarsCount());
    // For the no-ads product, state 3 turns ads off and credits nothing, while state 1 credits
    // 1000 stars, which makes the 2600; state 2 on a star pack credits nothing and reports False.
    Pushed(VCore.INAPP_NO_ADS, 3);
    Assert.False(c.willShowAds());
    Assert.Equal(stars + 1600, c.getStarsCount());
    Pushed(VCore.INAPP_NO_ADS, 1);
    Assert.Equal(stars + 2600, c.getStarsCount());
    Pushed(VCore.INAPP_STARS_200, 2);
    Assert.Equal(stars + 2600, c.getStarsCount());
    Assert.Equal(new[] { "True " + VCore.INAPP_STARS_1600, "True " + VCore.INAPP_NO_ADS, "True " + VCore.INAPP_NO_ADS, "False " + VCore.INAPP_STARS_200 }, heard);
  }

  [Fact]
  public void InAppDataDeliversTheStoreProducts() {
    VCore c = Core();
    Dictionary<string, StoreProduct> packs = null;
    StoreProduct noAds = null;
    c.getInAppStarsData((d, e) => packs = d);
    c.getInAppAdsData((p, e) => noAds = p);
    // Four star packs; the 700 pack carries its star count as userData.
    Assert.Equal(4, packs.Count);
    Assert.Equal(700, packs[VCore.INAPP_STARS_700].userData);
    Assert.Equal("200 Evra", packs[VCore.INAPP_STARS_700].price);
    Assert.Equal(VCore.INAPP_NO_ADS, noAds.productId);
  }

  [Fact]
  public void AchievementsAreReportedOnceAndAgainAfterAFailure() {
    Fresh();
    // A separate manager with its own randomly named Storage, so nothing reported in earlier tests
    // counts as reported here.
    var m = new AchievementsManager(VCore.get(), new AchievementsDataBase(), new Storage("a" + Guid.NewGuid().ToString("N")));
    int r = NC.LastReq(Lib);
    Assert.True(m.onGameStarted(false, false));
    Assert.Equal(r + 1, NC.LastReq(Lib)); // the first game
    // The first-game achievement is already reported, so a second start returns false.
    Assert.False(m.onGameStarted(false, true));
    m.onCredits();
    m.onCredits();
    Assert.Equal(r + 2, NC.LastReq(Lib));
    NComm.getInstance().onNativeMessage(1, 23, r + 2, 2, 0, null); // the credits report failed
    m.onCredits();
    Assert.Equal(r + 3, NC.LastReq(Lib));
    for (int i = 0; i < 1000; i++) m.onNewScore(1, false);
    m.onGameOver(100, false);
    Assert.Equal(r + 7, NC.LastReq(Lib)); // total 1000, then scores 25, 50 and 100
    Fresh().onGameStart(true);
    r = NC.LastReq(Lib);
    VCore.get().onGameOver(true);
    Assert.Equal(r + 1, NC.LastReq(Lib)); // the multiplayer one, reported in multiplayer
  }

  [Fact]
  public void ShareAndMiniGameAchievementsAndTheServiceCheck() {
    VCore c = Fresh();
    var data = new AchievementsDataBase();
    var m = new AchievementsManager(c, data, new Storage("a" + Guid.NewGuid().ToString("N")));
    var shared = new List<bool>();
    // onShare returns true at once but calls back only when the native answer arrives; a second
    // share returns false.
    Assert.True(m.onShare(ok => shared.Add(ok)));
    Assert.Empty(shared);
    NComm.getInstance().onNativeMessage(1, 23, NC.LastReq(Lib), 1, 0, null);
    Assert.Equal(new[] { true }, shared);
    Assert.False(m.onShare(ok => shared.Add(ok)));
    // Only the exact MINI_GAME_SCORE unlocks; below it returns false, and once unlocked a higher
    // score does too.
    Assert.False(m.onMiniGameNewScore(AchievementsManager.MINI_GAME_SCORE - 1));
    Assert.True(m.onMiniGameNewScore(AchievementsManager.MINI_GAME_SCORE));
    Assert.False(m.onMiniGameNewScore(AchievementsManager.MINI_GAME_SCORE + 1));
    int stars = c.getStarsCount();
    c.onMiniGameNewScore(AchievementsManager.MINI_GAME_SCORE);
    c.onMiniGameNewScore(AchievementsManager.MINI_GAME_SCORE);
    // The two VCore calls together credit 250 stars.
    Assert.Equal(stars + 250, c.getStarsCount());

    m = new AchievementsManager(c, data, new Storage("a" + Guid.NewGuid().ToString("N")));
    // A null list leaves the manager unchecked; the list below marks it checked, share is then
    // treated as done, yet credits at 50 progress is still reported.
    m.checkAchievements(null);
    Assert.False(m.haveAchievementsBeenChecked());
    m.checkAchievements(new List<Achievement> { new Achievement(NC.D("i", data.share, "p", 100L)), new Achievement(NC.D("i", data.credits, "p", 50L)) });
    Assert.True(m.haveAchievementsBeenChecked());
    Assert.False(m.onShare(ok => { }));
    int r = NC.LastReq(Lib);
    m.onCredits();
    Assert.Equal(r + 1, NC.LastReq(Lib));
  }

  [Fact]
  public void ShareWithoutAStoreDoesNothing() {
    VCore c = Fresh();
    int r = NC.LastReq(Lib);
    // share(true) sends no request to the game library.
    c.share(true);
    Assert.Equal(r, NC.LastReq(Lib));
  }

  [Fact]
  public void MersenneTwisterNextStaysInItsRange() {
    var r = new MersenneTwister();
    var seen = new SortedSet<int>();
    for (int i = 0; i < 4000; i++) seen.Add(r.Next(30, 70));
    // 4000 draws from Next(30, 70) hit every value from 30 through 69 and nothing else, so the
    // upper bound is exclusive.
    Assert.Equal(Enumerable.Range(30, 40), seen);
  }
}
