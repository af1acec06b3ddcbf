/*
 * Checks the shop, gifts, ads, options, share and game services in three ways. ExampleProcess runs
 * the start as a child process that takes text commands and prints its screen. Live builds the
 * start's scene in-process: its Tap records every message the native components send and forwards
 * each one unless `hold` claims it, and Push feeds JSON replies in through a CoreNativeBehaviour.
 * Droid builds a second VCore over the Android bridge, whose Java calls are recorded, and answers
 * each request by its id. AsTheCore lets a Live scene act on that core by swapping VCore's
 * singleton for the duration of the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NativeComm;
using NativeComm.components;
using NativeComm.core;
using NativeComm.NativeBehaviour;
using NativeComm.storage;
using UnityEngine;
using UnityEngine.UI;
using Verto;
using Xunit;
using Object = UnityEngine.Object;
using static Refl;

// J7-J12, J14 and J15: the shop, gifts, ads, options, share and game services. What a user sees
// runs the start as a child process; what the native side pushes (purchases, ads) is injected
// through CoreNativeBehaviour.onNativeMessage on the start's scene, in-process.
public class ShopTests {
  // ------------------------------------------------------------ the start as a child process
  [Fact]
  public void J7_SkinsShowTheirStateAreBoughtWithStarsSelectedFreeAndKept() {
    // Both processes below run over this folder, so the second one sees only what the first saved.
    string data = ExampleData.Fresh("stars", 300);
    using (var g = new ExampleProcess(data)) {
      // Show returns the screen as lines such as `button Name` or `label Name "text"`.
      List<string> store = g.Do("tap", "click StoreTrailsButton", "wait 0.1").Show();
      Assert.Contains("button Current_default", store);
      Assert.Contains("button Buy_blue", store);
      // The price is the third space-separated field with its quotes kept: `label Price "250"`
      // gives "\"250\"".
      Assert.Equal(new[] { "\"250\"", "\"500\"", "\"1000\"" }, store.Where(l => l.StartsWith("label Price")).Select(l => l.Split(' ')[2]));
      g.Do("click Buy_blue");
      Assert.Equal("MainHome", g["screen"]);
      // 300 stars less blue's 250 leaves 50, and the purchase returns to the home screen.
      Assert.Equal("50", g["stars"]);
      store = g.Do("click StoreTrailsButton").Show();
      Assert.Contains("button Current_blue", store);
      Assert.Contains("button Select_default", store);
      // Selecting a skin that is already owned costs nothing, so the count stays at 50.
      g.Do("click Select_default", "click StoreTrailsButton", "click Select_blue");
      Assert.Equal("50", g["stars"]);
      // Red costs 500, more than the 50 held, so the buy opens the stars store in its place.
      g.Do("click StoreTrailsButton", "click Buy_red");
      Assert.Equal("StoreStars", g["screen"]);
      Assert.Equal("50", g["stars"]);
    }
    // There is no "tap" here: a fresh start over the same folder shows that blue was kept and red
    // is still for sale.
    using (var g = new ExampleProcess(data)) {
      List<string> store = g.Do("click StoreTrailsButton", "wait 0.1").Show();
      Assert.Contains("button Current_blue", store);
      Assert.Contains("button Buy_red", store);
    }
  }

  [Fact]
  public void J8_StarsStoreShowsTheStorePricesAndABuyWaitsForTheStore() {
    using (var g = new ExampleProcess(ExampleData.Fresh("stars", 10))) {
      // Ten stars is below blue's 250, so Buy_blue leads to the stars store.
      List<string> store = g.Do("tap", "click StoreTrailsButton", "click Buy_blue").Show();
      Assert.Equal("StoreStars", g["screen"]);
      Assert.Contains("label StoreStatus \"\"", store);
      // Takes the text between the first two quotes and keeps its first word, so the price's
      // currency markup is dropped.
      Assert.Equal(new[] { "100", "200", "300", "800" }, store.Where(l => l.StartsWith("label Price")).Select(l => l.Split('"')[1].Split(' ')[0]));
      store = g.Do("click Buy700").Show();
      Assert.Contains("label StoreStatus \"Loading ...\"", store);
      // While the store is loading, the pack's button is hidden and the status reads "Loading
      // ...".
      Assert.DoesNotContain("button Buy700", store);
      Assert.Equal("10", g.Do("wait 2")["stars"]); // Other sells nothing
    }
  }

  [Fact]
  public void J9_RemoveAdsLoadsItsProductAndRestoreWaitsForTheStore() {
    using (var g = new ExampleProcess(ExampleData.Fresh())) {
      List<string> home = g.Do("tap").Show();
      Assert.Contains("button RemoveAdsButton", home);
      // With ads on, home offers Remove Ads in place of the stars store; the in-process J9 checks
      // the swap back.
      Assert.DoesNotContain("button StoreStarsButton", home);
      List<string> screen = g.Do("click RemoveAdsButton").Show();
      Assert.Contains("label Price \"99.99 <size=30>Evra</size>\"", screen);
      Assert.Contains("button RestoreButton", screen);
      screen = g.Do("click RestoreButton").Show();
      Assert.Contains("label StoreStatus \"Loading ...\"", screen);
    }
  }

  [Fact]
  public void J10_TheFirstGameOverGivesAGiftCreditedOnce() {
    using (var g = new ExampleProcess(ExampleData.Fresh())) {
      // With no input after Play, the first run ends within the 8 seconds, on Game Over.
      List<string> over = g.Do("tap", "click PlayButton", "wait 8").Show();
      Assert.Equal("GameOver", g["screen"]);
      // The gift label reads like "+45": the text between the quotes, with the plus sign trimmed,
      // gives 45.
      int gift = int.Parse(over.Single(l => l.StartsWith("label GiftStars")).Split('"')[1].TrimStart('+'));
      Assert.InRange(gift, 30, 69);
      // A fresh folder starts at zero stars, so after the gift the count equals the gift.
      Assert.Equal(gift.ToString(), g.Do("click GiftButton")["stars"]);
      Assert.Contains("button GiftButton (not interactable)", g.Show());
      // A second click on the now disabled button credits nothing more.
      Assert.Equal(gift.ToString(), g.Do("click GiftButton", "wait 1")["stars"]);
    }
  }

  [Fact]
  public void J12_SoundIsKeptAboutOpensCreditsAndBackReturnsToOptions() {
    string data = ExampleData.Fresh();
    using (var g = new ExampleProcess(data)) {
      List<string> home = g.Do("tap", "wait 0.1").Show(); // no game services here: share in place of leaderboards
      Assert.Contains("button ShareButton", home);
      Assert.DoesNotContain("button LeaderboardsButton", home);
      List<string> options = g.Do("click OptionsButton", "wait 0.1").Show();
      Assert.Contains("label SoundOn \"SOUND ON\"", options);
      Assert.DoesNotContain(options, l => l.Contains("Leaderboards") || l.Contains("Achievements") || l.Contains("LogIn") || l.Contains("MoreGames"));
      options = g.Do("click SoundButton").Show();
      Assert.Contains("label SoundOff \"SOUND OFF\"", options);
      Assert.DoesNotContain("label SoundOn \"SOUND ON\"", options);
      // The wait lets the credits' mini-game lay out its 25 bubbles.
      List<string> credits = g.Do("click AboutButton", "wait 6").Show();
      Assert.Equal("Credits", g["screen"]);
      Assert.Contains("button Bubble(Clone) x25", credits);
      Assert.Equal("Options", g.Do("key Cancel")["screen"]);
      g.Do("click AboutButton", "click CloseButton");
      Assert.Equal("Options", g["screen"]);
    }
    // A second process over the same folder shows that the sound-off choice was saved.
    using (var g = new ExampleProcess(data)) {
      List<string> options = g.Do("click OptionsButton", "wait 0.1").Show();
      Assert.Contains("label SoundOff \"SOUND OFF\"", options);
      Assert.Contains("label SoundOn \"SOUND ON\"", g.Do("click SoundButton").Show());
    }
  }

  // ------------------------------------------------------------ the start's scene in-process
  // Records what the components send and hands it on to the process's bridge (Other).
  sealed class Tap : RecComm {
    public Func<int, int, bool> hold = (co, c) => false; // the native side does not answer these yet
    readonly NComm other = NC.Init();
    /// <summary>
    /// Each recorded entry is component, command, request id, arg1, arg2, data; Of filters on the
    /// first two fields.
    /// </summary>
    public override void send(int component, int command, int reqId, int arg1, int arg2, Dictionary<string, object> data) {
      base.send(component, command, reqId, arg1, arg2, data);
      if (!hold(component, command)) other.send(component, command, reqId, arg1, arg2, data);
    }
    /// <summary>
    /// Points the nComm field of components 1 to 5 at this recorder, or back at the process's
    /// bridge when off.
    /// </summary>
    public void Set(bool on) {
      for (int id = 1; id <= 5; id++) SetField(other.getComponent(id), "nComm", on ? this : other, typeof(BaseComp));
    }
    public List<object[]> Of(int component, int command) { return sent.Where(m => (int) m[0] == component && (int) m[1] == command).ToList(); }
  }

  sealed class Live : StartScene {
    /// <summary>
    /// Fields start in order, so NC.Init inside Tap runs before VCore.get().
    /// </summary>
    public readonly Tap tap = new Tap(); // first: the process's NComm over the tests' data folder
    public readonly VCore core = VCore.get();
    readonly CoreNativeBehaviour native;
    readonly bool ads;
    /// <summary>
    /// `saved` is the storage's own dictionary and `kept` a copy of it; Dispose writes the copy
    /// back into the same object.
    /// </summary>
    readonly Dictionary<string, object> saved, kept; // VCore's storage, put back afterwards

    public Live() {
      // No run going, nothing saved, ads on.
      NoRun(core);
      ads = Field<bool>(core, "hasAds");
      saved = Field<Dictionary<string, object>>(Field<Storage>(core, "storage"), "data", typeof(Storage));
      kept = new Dictionary<string, object>(saved);
      // Ads are forced on so the ad and Remove Ads tests see their buttons; the old value goes
      // back in Dispose.
      SetField(core, "hasAds", true);
      tap.Set(true);
      // The mini-game is one per scene: one left by another test goes first.
      if (MiniBubbles.BubblesMiniGame.Instance != null) Object.Destroy(MiniBubbles.BubblesMiniGame.Instance.transform.root.gameObject);
      // Unity destroys objects at the end of the frame, so one step clears the old mini-game
      // before Build.
      EngineHost.Step(1);
      Build();
      EngineHost.Step(2);
      // On a first launch the how-to screen shows first and is dismissed here.
      if (Screen() == GameScreens.HowToPlay) scene.ui.TappedHowToPlayOK();
      // Attached to the process's NComm, so Push reaches the same components the scene uses.
      native = new GameObject("native").AddComponent<CoreNativeBehaviour>();
      native.setNComm(NComm.getInstance());
      EngineHost.Step(1);
    }

    public GameScreens Screen() { return scene.ui.GetCurrentScreen().screenId; }

    // A message from the native side, as it arrives.
    public void Push(int co, int c, int a1, string d = "null", int r = 0) {
      // Push(5, 1, 1) gives {"co":5,"c":1,"r":0,"a1":1,"a2":0,"d":null}; `d` is inserted as raw
      // JSON.
      native.onNativeMessage("{\"co\":" + co + ",\"c\":" + c + ",\"r\":" + r + ",\"a1\":" + a1 + ",\"a2\":0,\"d\":" + d + "}");
    }

    public void Transaction(string id, int state) {
      // The state `s` is 1 for a completed purchase and 2 for a failed one, as the tests below use
      // it.
      Push(2, 1, 0, "{\"s\":" + state + ",\"i\":\"" + id + "\",\"c\":\"t1\"}");
    }

    public Button Button(string name) {
      // Matches the name or its clone, active and interactable only, preferring the current
      // screen's buttons; it returns null when none match, which the tests use to check that a
      // button is absent.
      return Object.FindObjectsOfType<Button>().Where(b => (b.name == name || b.name == name + "(Clone)") && b.IsActive() && b.IsInteractable())
        .OrderBy(b => b.transform.IsChildOf(scene.ui.GetCurrentScreen().transform) ? 0 : 1).FirstOrDefault();
    }

    public void Click(string name) {
      Button b = Button(name);
      Assert.True(b != null, "no button " + name);
      EngineHost.SetClick(b.gameObject);
      EngineHost.SetMouseDown(0);
      EngineHost.SetMouseUp(0);
      // Two steps let the click's handler and the screen change that follows run.
      EngineHost.Step(2);
    }

    /// <summary>
    /// Searches inactive children too, so a screen's controller is found whether or not that screen
    /// is showing.
    /// </summary>
    public T On<T>(GameScreens id) where T : Component { return scene.ui.FindScreenById(id).GetComponentInChildren<T>(true); }

    public override void Dispose() {
      // The components are pointed back at the bridge before the scene goes, so no message reaches
      // the recorder afterwards.
      tap.Set(false);
      base.Dispose(); // the native object too
      SetField(core, "hasAds", ads);
      saved.Clear();
      foreach (var kv in kept) saved[kv.Key] = kv.Value;
    }
  }

  // J6, what the start cannot show: the first back in a run sends the toast to the native side.
  [Fact]
  public void J6_TheFirstBackInARunSendsTheToastAndTheRunGoesOn() {
    using (Live l = new Live()) {
      l.Click("PlayButton");
      EngineHost.Advance(0.5f);
      EngineHost.SetButton("Cancel");
      EngineHost.Step(1);
      Assert.Equal("Tap again to quit", (string) ((Dictionary<string, object>) l.tap.Of(4, 5).Single()[5])["t"]);
      Assert.Equal(PlayerController.playerStates.Active, l.scene.game.GetPlayer().playerState);
    }
  }

  [Fact]
  public void J8_APurchaseReportedByTheStoreCreditsItsPackAndAFailedOneSaysSo() {
    using (Live l = new Live()) {
      // Holding the product request (2, 9) keeps it from the bridge, so the test answers it with
      // its request id.
      l.tap.hold = (co, c) => co == 2 && c == 9;
      l.scene.ui.TappedStoreTrails();
      l.scene.ui.TappedStoreStars();
      EngineHost.Step(2);
      UIStoreStarsController store = l.On<UIStoreStarsController>(GameScreens.StoreStars);
      Assert.Equal("Loading ...", store.storeStatus.text);
      Assert.False(store.scrollRect.gameObject.activeSelf);
      string[] packs = { VCore.INAPP_STARS_200, VCore.INAPP_STARS_700, VCore.INAPP_STARS_1600, VCore.INAPP_STARS_3000 };
      // Answers the held request with command 6: four packs priced "1,99 €" up to "4,99 €", each
      // with a title and a description.
      l.Push(2, 6, 1, "{\"l\":[" + string.Join(",", packs.Select((id, i) => "{\"i\":\"" + id + "\",\"p\":\"" + (i + 1) + ",99 €\",\"t\":\"t\",\"d\":\"d\"}")) + "]}", (int) l.tap.Of(2, 9).Single()[2]);
      EngineHost.Step(1);
      Assert.Equal("", store.storeStatus.text);
      // The text before the first '<' is kept, trailing space included, so "1,99 " is expected.
      Assert.Equal(new[] { "1,99 ", "2,99 ", "3,99 ", "4,99 " }, store.buttons.Select(b => b.price.GetComponent<Text>().text.Split('<')[0]));
      int stars = l.core.getStarsCount();
      l.Click("Buy700");
      // The buy request carries the pack id in its data dictionary; anything else gives null and
      // fails.
      Assert.Equal(VCore.INAPP_STARS_700, l.tap.Of(2, 2).Single()[5] is Dictionary<string, object> d ? d["i"] : null);
      Assert.Equal("Loading ...", l.On<UIStoreStarsController>(GameScreens.StoreStars).storeStatus.text);
      Assert.Equal(stars, l.core.getStarsCount()); // no transaction, no stars

      // State 2 is a failure: the store stays open, shows the error and credits nothing.
      l.Transaction(VCore.INAPP_STARS_700, 2);
      Assert.Equal(GameScreens.StoreStars, l.Screen());
      Assert.StartsWith("Could not make purchase.", l.On<UIStoreStarsController>(GameScreens.StoreStars).storeStatus.text);
      Assert.Equal(stars, l.core.getStarsCount());

      l.Transaction(VCore.INAPP_STARS_700, 1);
      // Thirty frames give the credit time to land and the store to go back to the skins screen.
      EngineHost.Step(30);
      Assert.Equal(stars + 700, l.core.getStarsCount());
      Assert.Equal(GameScreens.StoreTrails, l.Screen());
      Assert.Equal((stars + 700).ToString(), l.scene.game.starLabels.First(t => t.gameObject.activeInHierarchy).text);
      // Two finishes are sent, one for the failed transaction and one for the completed one.
      Assert.Equal(2, l.tap.Of(2, 5).Count); // each transaction finished
    }
  }

  [Fact]
  public void J9_ACompletedNoAdsPurchaseTurnsAdsOffAndGrants1000Stars() {
    using (Live l = new Live()) {
      l.Click("RemoveAdsButton");
      Assert.Equal(GameScreens.RemoveAds, l.Screen());
      l.Click("RestoreButton");
      // The restore request lists four product ids in its data under "l".
      var restore = (List<object>) ((Dictionary<string, object>) l.tap.Of(2, 3).Single()[5])["l"];
      Assert.Equal(4, restore.Count);
      int stars = l.core.getStarsCount();
      l.Transaction(VCore.INAPP_NO_ADS, 1);
      EngineHost.Step(30);
      Assert.False(l.core.willShowAds());
      Assert.Equal(stars + 1000, l.core.getStarsCount());
      Assert.Equal(GameScreens.MainHome, l.Screen());
      Assert.NotNull(l.Button("StoreStarsButton"));
      Assert.Null(l.Button("RemoveAdsButton"));
      // Component 5 command 2 hides the banner, as the J11 sequence below also shows.
      Assert.NotEmpty(l.tap.Of(5, 2)); // the banner hidden
    }
  }

  [Fact]
  public void J11_BannersFollowTheScreensAndGameOverWaitsForTheInterstitial() {
    using (Live l = new Live()) {
      // Clearing first limits the check to what these two clicks send.
      l.tap.sent.Clear();
      l.Click("OptionsButton");
      l.Click("CloseButton");
      // Opening Options hides the banner (5, 2) and closing it shows it again (5, 1).
      Assert.Equal(new[] { 2, 1 }, l.tap.sent.Where(m => (int) m[0] == 5).Select(m => (int) m[1]));

      l.Click("PlayButton");
      EngineHost.Advance(0.5f);
      l.Push(5, 1, 1); // an interstitial has loaded
      l.tap.sent.Clear();
      // With no input the player leaves the path; at most 600 frames are stepped waiting for that.
      for (int i = 0; i < 600 && l.scene.game.GetPlayer(0).playerState == PlayerController.playerStates.Active; i++) EngineHost.Step(1);
      EngineHost.Advance(3f);
      Assert.Equal(GameScreens.GameOver, l.Screen());
      Assert.Single(l.tap.Of(5, 4)); // shown
      Assert.NotEmpty(l.tap.Of(5, 1)); // Game Over asks for the banner
      UIGiftController gift = l.On<UIGiftController>(GameScreens.GameOver);
      EngineHost.Advance(2f);
      // While the interstitial is open, Game Over's buttons and gift stay hidden.
      Assert.False(gift.buttonsAnimator.GetBool("visible"));
      Assert.False(gift.giftButton.gameObject.activeSelf);
      l.Push(5, 2, 0); // the ad closed
      EngineHost.Advance(1.2f);
      // Closing the ad lets the buttons show within 1.2 s.
      Assert.True(gift.buttonsAnimator.GetBool("visible"));
    }
  }

  // ------------------------------------------------------------ a platform with a store and game services
  // A VCore of its own on the Android bridge, whose Java side (the engine's stand-in) keeps each
  // message, over a fresh data folder. The process's NComm, platform and folder are put back.
  sealed class Droid {
    public readonly VCore core;
    public readonly NComm bridge;
    readonly AndroidJavaClass java;

    public Droid(int gamesVariant) {
      NComm other = NC.Init();
      string path = Application.persistentDataPath;
      RuntimePlatform platform = Application.platform;
      // With NComm's singleton cleared, constructing the VCore builds a new bridge for Android
      // over the fresh folder.
      SetField(null, "instance", null, typeof(NComm));
      EngineHost.SetPlatform(RuntimePlatform.Android);
      EngineHost.SetPersistentDataPath(ExampleData.Fresh());
      try {
        // The constructor is not public, so it is reached with nonPublic set to true.
        core = (VCore) Activator.CreateInstance(typeof(VCore), true);
      } finally {
        // Runs even if the constructor throws, so the process's bridge, platform and folder always
        // come back.
        bridge = NComm.getInstance();
        SetField(null, "instance", other, typeof(NComm));
        EngineHost.SetPlatform(platform);
        EngineHost.SetPersistentDataPath(path);
      }
      java = Field<AndroidJavaClass>(bridge, "aNative");
      core.initCore(() => { });
      // Answer(2, 7, 4, 1) replies with command 4 and arg1 1 to the last (2, 7) request sent.
      Answer(2, 7, 4, 1); // the store's API is there
      Answer(4, 4, 5, 0); // a phone
      Answer(4, 3, 4, 0, gamesVariant); // the store's and the games' variants
    }

    // The messages sent to the Java side: component, command, request, arg1, arg2, data.
    public List<object[]> Sent(int co, int c) {
      // Each Java call keeps its argument array in x[1].
      return java.calls.Select(x => (object[]) x[1]).Where(a => (int) a[0] == co && (int) a[1] == c).ToList();
    }
    public Dictionary<string, object> Json(object[] m) { return (Dictionary<string, object>) fastJSON.JSON.Instance.Parse((string) m[5]); }

    public void Answer(int co, int c, int reply, int a1, int a2 = 0) {
      // Sent(co, c).Last() throws when no such request was sent, so the core must have asked
      // first.
      bridge.onNativeMessage(co, reply, (int) Sent(co, c).Last()[2], a1, a2, null);
    }

    public void Login(bool ok) {
      // arg1 is 1 for a successful login, with a user id and name, or 3 for a failure with no
      // data.
      bridge.onNativeMessage(1, 1, 0, ok ? 1 : 3, 0, ok ? NC.D("i", "u1", "n", "U") : null);
      if (ok) Answer(1, 19, 20, 1); // achievements loaded
    }

    // VCore.get() gives this core while `a` runs.
    public void AsTheCore(Action a) {
      VCore real = VCore.get();
      SetField(null, "instance", core, typeof(VCore));
      // The real core is restored even when the action throws, so the other tests keep theirs.
      try { a(); } finally { SetField(null, "instance", real, typeof(VCore)); }
    }
  }

  [Fact]
  public void J14_ShareSendsTheScoreTextWithTheStoresMarketInfo() {
    Droid a = new Droid(0);
    a.Login(true);
    a.core.onGameStart();
    for (int i = 0; i < 3; i++) a.core.incrementScore();
    a.core.onGameOver(true);
    a.core.share(false);
    Assert.Empty(a.Sent(3, 1)); // the share achievement goes first; the share follows its answer
    // Answering the share achievement's report (1, 20) with command 23 releases the share.
    a.Answer(1, 20, 23, 1);
    Dictionary<string, object> d = a.Json(a.Sent(3, 1).Single());
    // The score 3 must appear as a whole number before the game's name.
    Assert.Matches("\\b3\\b.*Cosmo Run", (string) d["ti"]);
    // fastJSON parses integers as long, so the enum is cast to long.
    Assert.Equal((long) MarketInfo.STORE_PLAY, d["mt"]);
    Assert.Equal("com.gallenia.verto", d["mp"]);
    // The scene is built on the real core; only the clicks inside AsTheCore go through the Android
    // one.
    using (Live l = new Live()) {
      a.AsTheCore(() => {
        l.Click("OptionsButton");
        l.Click("ShareButton");
      });
    }
    // A share from Options carries the general text, not a score.
    Assert.Equal("Test your ability of survival in Cosmo Run!", a.Json(a.Sent(3, 1).Last())["ti"]);
  }

  [Fact]
  public void J12_OptionsShowTheGamesButtonsAsThePlatformHasThem() {
    Droid a = new Droid(1);
    a.Login(false);
    Assert.Single(a.Sent(1, 2)); // one sign-in prompt at the first failed login
    using (Live l = new Live()) {
      // Finds a button by its clone name even when it is not interactable; Single fails on none or
      // more than one.
      Func<string, Button> any = n => Object.FindObjectsOfType<Button>().Single(b => b.name == n + "(Clone)");
      a.AsTheCore(() => {
        l.Click("OptionsButton");
        Assert.NotNull(l.Button("LogInButton"));
        Assert.Null(l.Button("LogOutButton"));
        Assert.False(any("LeaderboardsButton").IsInteractable());
        Assert.False(any("AchievementsButton").IsInteractable());
        l.Click("MoreGamesButton");
        l.Click("MoreGameButton");
        Assert.Equal((long) MarketInfo.STORE_PLAY, a.Json(a.Sent(2, 6).Single())["mt"]);
        EngineHost.SetButton("Cancel");
        EngineHost.Step(2);
        Assert.Equal(GameScreens.Options, l.Screen());
        l.Click("LogInButton");
        // Log In from Options sends a second sign-in prompt.
        Assert.Equal(2, a.Sent(1, 2).Count);
        a.Login(true);
        Assert.Null(l.Button("LogInButton"));
        l.Click("LeaderboardsButton");
        l.Click("AchievementsButton");
        l.Click("LogOutButton");
      });
    }
    // These messages were sent inside the Live block and are read after it.
    Assert.Equal("LEADERBOARD_ID_MAIN", a.Json(a.Sent(1, 18).Single())["l"]);
    Assert.Single(a.Sent(1, 22));
    Assert.Single(a.Sent(1, 24));
  }

  [Fact]
  public void J15_LoginScoresLeaderboardsAndAchievementsReachTheNativeSide() {
    Droid a = new Droid(0);
    Assert.Single(a.Sent(1, 1)); // the login at start
    a.core.onGameStart();
    a.core.incrementScore();
    a.core.onGameOver(true);
    Assert.Empty(a.Sent(1, 16)); // not logged in: nothing submitted, nothing reported
    Assert.Empty(a.Sent(1, 20));
    a.Login(true);
    Assert.True(a.core.isLoggedInGameServices());
    Assert.Single(a.Sent(1, 23)); // the service's achievements are checked
    a.core.onGameStart();
    // Twenty-five points earn the SCORE_25 achievement alongside the first game's.
    for (int i = 0; i < 25; i++) a.core.incrementScore();
    a.core.onGameOver(true);
    object[] score = a.Sent(1, 16).Single();
    Assert.Equal(25, score[3]);
    Assert.Equal("LEADERBOARD_ID_MAIN", a.Json(score)["l"]);
    // Sorted, because the two reports may arrive in either order.
    Assert.Equal(new[] { "ACHIEVEMENT_ID_FIRST_GAME", "ACHIEVEMENT_ID_SCORE_25" }, a.Sent(1, 20).Select(m => (string) a.Json(m)["a"]).OrderBy(x => x));
    using (Live l = new Live()) {
      a.AsTheCore(() => {
        l.Click("OptionsButton");
        l.Click("AboutButton");
        EngineHost.Advance(6f);
        int stars = a.core.getStarsCount();
        // A mini-game score of MINI_GAME_SCORE is worth 250 stars.
        MiniBubbles.EventsController.TriggerOnScoreChanged(AchievementsManager.MINI_GAME_SCORE);
        MiniBubbles.EventsController.TriggerOnGameOver(AchievementsManager.MINI_GAME_SCORE);
        Assert.Equal(stars + 250, a.core.getStarsCount());
        l.Click("CloseButton");
      });
    }
    // The mini-game score goes to its own leaderboard, after the main one.
    Assert.Equal("LEADERBOARD_ID_MINIGAME", a.Json(a.Sent(1, 16).Last())["l"]);
    Assert.Contains(a.Sent(1, 20), m => (string) a.Json(m)["a"] == "ACHIEVEMENT_ID_CREDITS");
  }

  [Fact]
  public void J7_TheChosenSkinIsThePlayers() {
    using (Live l = new Live()) {
      l.Click("StoreTrailsButton");
      l.Transaction(VCore.INAPP_STARS_3000, 1);
      l.Click("StoreTrailsButton");
      // The 3000 stars pay for gold, or gold is selected when this data already owns it.
      l.Click(l.Button("Buy_gold") != null ? "Buy_gold" : "Select_gold");
      Assert.Equal("gold", l.core.getCurrentSkin());
      Assert.Equal(new[] { "gold" }, l.scene.game.GetPlayer(0).skinPrefabs.Where(t => t.gameObject.activeSelf).Select(t => t.name));
      l.Click("StoreTrailsButton");
      l.Click("Select_default");
      Assert.True(l.scene.game.GetPlayer(0).skinPrefabs.Single(t => t.gameObject.activeSelf).name == "default");
    }
  }

  [Fact]
  public void InterstitialsLoadFromTheFourthGameOnAndNeverWithoutAds() {
    Droid a = new Droid(0);
    for (int i = 0; i < 5; i++) {
      // No interstitial load is requested in the first three games, and by the fifth one has been.
      if (i < 3) Assert.Empty(a.Sent(5, 3));
      a.core.onGameStart();
      a.core.onGameOver(true);
      a.core.onGameOverScreenVisible(() => { });
    }
    Assert.NotEmpty(a.Sent(5, 3));
    // With the in-app callback cleared, the No Ads transaction is only recorded by the core.
    a.core.setInAppCallback(null);
    a.bridge.onNativeMessage(2, 1, 0, 0, 0, NC.D("s", 1L, "i", VCore.INAPP_NO_ADS, "c", "t"));
    // An interstitial reports loaded after ads are off; it must still not be shown.
    a.bridge.onNativeMessage(5, 1, 0, 1, 0, null);
    Assert.False(a.core.willShowInterstitial());
    int n = a.Sent(5, 3).Count;
    for (int i = 0; i < 5; i++) {
      a.core.onGameStart();
      a.core.onGameOver(true);
      bool shown = false;
      // With no interstitial to show, the Game Over callback runs at once.
      a.core.onGameOverScreenVisible(() => shown = true);
      Assert.True(shown);
    }
    // No further loads were requested and nothing was shown once ads were off.
    Assert.Equal(n, a.Sent(5, 3).Count);
    Assert.Empty(a.Sent(5, 4));
  }
}
