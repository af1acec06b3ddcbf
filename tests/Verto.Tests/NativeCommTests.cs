using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using fastJSON;
using NativeComm;
using NativeComm.components;
using NativeComm.components.gamelib;
using NativeComm.components.store;
using NativeComm.NativeBehaviour;
using NativeComm.storage;
using UnityEngine;
using Xunit;

// A bridge of its own for a test: it records what is sent and answers nothing.
class RecComm : NComm {
  public readonly List<object[]> sent = new List<object[]>();
  /// <summary>
  /// Registers no platform listener, so messages arrive only through calls to onNativeMessage.
  /// </summary>
  protected override void initListener() { }
  public override void send(int component, int command, int reqId, int arg1, int arg2, Dictionary<string, object> data) {
    sent.Add(new object[] { component, command, reqId, arg1, arg2, data });
  }
  /// <summary>
  /// Index 2 of each record is the request id, which a reply must carry to reach its callback.
  /// </summary>
  public int LastReq { get { return (int) sent[sent.Count - 1][2]; } }
  public T Comp<T>(int id) where T : BaseComp { return (T) getComponent(id); }
}

// The process-wide NComm (Other) over a fresh data folder.
static class NC {
  /// <summary>
  /// One folder per test process, shared by every test that calls Init.
  /// </summary>
  static readonly string dir = Path.Combine(Path.GetTempPath(), "verto-" + Guid.NewGuid().ToString("N"));
  public static NComm Init() {
    Directory.CreateDirectory(dir);
    EngineHost.SetPersistentDataPath(dir);
    NComm.initInstance(NComm.Platform.Other);
    return NComm.getInstance();
  }
  public static T Comp<T>(int id) where T : BaseComp { return (T) Init().getComponent(id); }
  public static int LastReq(BaseComp c) {
    // requestCount is private to BaseComp, so it is read through that type.
    return Refl.Field<int>(c, "requestCount", typeof(BaseComp));
  }
  public static Dictionary<string, object> D(params object[] kv) {
    var d = new Dictionary<string, object>();
    // Keys and values alternate; an odd count throws at kv[i + 1].
    for (int i = 0; i < kv.Length; i += 2) d[(string) kv[i]] = kv[i + 1];
    return d;
  }
  public static void Eventually(Func<bool> f) {
    // Polls up to 200 × 25 ms = 5 s, then asserts once more so that a timeout fails.
    for (int i = 0; i < 200 && !f(); i++) Thread.Sleep(25);
    Assert.True(f());
  }
}

public class NativeCommTests {
  [Fact]
  public void BridgeGivesOneComponentPerIdAndRejectsUnknownIds() {
    NComm nc = NC.Init();
    Type[] types = { typeof(GameLib), typeof(Store), typeof(Social), typeof(Misc), typeof(Ads) };
    for (int id = 1; id <= 5; id++) {
      // Ids 1 to 5 are GameLib, Store, Social, Misc and Ads; the int id and the enum value give
      // the same instance.
      Assert.IsType(types[id - 1], nc.getComponent(id));
      Assert.Same(nc.getComponent(id), nc.getComponent((int) (NComm.AVAILABLE_COMPONENTS) id));
    }
    Assert.ThrowsAny<Exception>(() => nc.getComponent(9));
    // A message for an unknown component throws as well.
    Assert.ThrowsAny<Exception>(() => nc.onNativeMessage(9, 1, 0, 1, 0, null));
  }

  [Fact]
  public void AndroidSendsThroughTheJavaClassWSAThroughItsStubAndOSXConnectsItsCallback() {
    // The platform classes are not public, so they are found by name and built through their
    // non-public constructors.
    Func<string, NComm> make = n => (NComm) Activator.CreateInstance(typeof(NComm).Assembly.GetType("NativeComm." + n), true);
    NComm android = make("Android");
    ((Misc) android.getComponent(4)).showToast("hi");
    var java = Refl.Field<AndroidJavaClass>(android, "aNative");
    Assert.Equal("com.gallenia.anative.ANative", java.className);
    Assert.Equal("onMessage", java.calls[0][0]);
    // Misc is component 4, the toast is command 5, and the text goes out as JSON data.
    Assert.Equal(new object[] { 4, 5, 0, 0, 0, "{\"t\":\"hi\"}" }, (object[]) java.calls[0][1]);
    NComm wsa = make("WSA");
    ((Ads) wsa.getComponent(5)).showAds();
    // For WSA the test only requires that these calls do not throw.
    wsa.onUpdate();
    // OSX hands its callback on to the native library, which is not here.
    Assert.IsType<DllNotFoundException>(Assert.ThrowsAny<Exception>(() => make("OSX")).InnerException);
  }

  [Fact]
  public void JsonMessageReachesTheComponentAndItsRequestCallbackOnce() {
    var rec = new RecComm();
    var bh = new GameObject("bh").AddComponent<CoreNativeBehaviour>();
    bh.setNComm(rec);
    var answers = new List<bool>();
    rec.Comp<Misc>(4).showAlert("T", "M", "OK", null, ok => answers.Add(ok));
    Assert.Equal(NC.D("t", "T", "m", "M", "o", "OK"), rec.sent[0][5]);
    // co is the component, c the command, r the request id, a1 and a2 the two arguments, d the
    // data; a1 = 1 gives the answer true.
    string msg = "{\"co\":4,\"c\":3,\"r\":" + rec.LastReq + ",\"a1\":1,\"a2\":0,\"d\":null}";
    bh.onNativeMessage(msg);
    Assert.Equal(new[] { true }, answers);
    // The callback is dropped after its first reply, so the same request again throws.
    Assert.Throws<KeyNotFoundException>(() => bh.onNativeMessage(msg));
  }

  [Fact]
  public void GameLibLoginThroughOtherGivesTheUser() {
    var g = NC.Comp<GameLib>(1);
    if (g.getUserInfo() != null) NC.Init().onNativeMessage(1, 1, 0, 0, 0, null); // log out what ran before
    Assert.Null(g.getUserInfo());
    var statuses = new List<int>();
    g.initLogin((lib, s) => statuses.Add(s), null, null, null, (int) GameLib.GAMES_SERVICES_TYPE.LEADERBOARD);
    g.initLogin((lib, s) => statuses.Add(s), null, null, null, (int) GameLib.GAMES_SERVICES_TYPE.LEADERBOARD);
    // Two initLogin calls give only one status.
    Assert.Equal(new[] { (int) NComm.GAMES_SERVICES_LOGIN_STATUS.LOGGED_IN }, statuses);
    Assert.Equal("asd", g.getUserInfo().id);
    Assert.Equal("USER NAMEN", g.getUserInfo().name);
  }

  [Fact]
  public void GameLibRepliesReachTheirSuccessCallbacks() {
    var rec = new RecComm();
    var g = rec.Comp<GameLib>(1);
    var hits = new List<string>();
    Action<Action, int, Dictionary<string, object>> run = (call, reply, d) => {
      call();
      // Each reply reuses the last request id, with a1 = 1 for success and a2 = 7 as the value
      // that scores report.
      rec.onNativeMessage(1, reply, rec.LastReq, 1, 7, d);
    };
    var m = NC.D("i", "m1");
    run(() => g.getScoreForLocalPlayer("l", (s, ok) => hits.Add("score " + s + ok)), 19, null);
    run(() => g.getFriendsBestScore("l", (s, ok) => hits.Add("best " + s + ok)), 21, null);
    run(() => g.loadAchievements(ok => hits.Add("loadach " + ok)), 20, null);
    run(() => g.reportAchievement("a", 100, ok => hits.Add("report " + ok)), 23, null);
    // The progress comes as a long, as parsed JSON numbers do.
    run(() => g.getAchievements(l => hits.Add("ach " + l[0].id + l[0].progress)), 22, NC.D("l", new List<object> { NC.D("i", "a1", "p", 100L) }));
    run(() => g.loadFriends(l => hits.Add("friends " + string.Join(",", l)), () => { }), 17, NC.D("f", new List<object> { "f1", "f2" }));
    run(() => g.friendsRequest(new List<string> { "f3" }, () => hits.Add("freq")), 18, null);
    run(() => g.getPlayerInfo(new List<string> { "u" }, 1, l => hits.Add("players " + l[0].name), null), 4, NC.D("u", new List<object> { NC.D("i", "u", "n", "Ann") }));
    run(() => g.getTBGameData("m1", b => hits.Add("data " + b.Length), null), 5, NC.D("d", "AQID"));
    run(() => g.createTurnBasedGame(2, 2, null, 0, 0, null, (lib, i) => hits.Add("create " + i.id), null), 2, m);
    run(() => g.loadTurnBasedGames((lib, l) => hits.Add("load " + l[0].id), null), 3, NC.D("m", new List<object> { m }));
    run(() => g.tbSendMove("m1", new List<int> { 1 }, 10, null, new byte[] { 1 }, i => hits.Add("move " + i.id), null), 6, m);
    run(() => g.tbEndMatch("m1", new byte[] { 1 }, null, new List<int> { 1 }, i => hits.Add("end " + i.id), null), 9, m);
    run(() => g.tbNudge("m1", new List<int> { 1 }, null, ok => hits.Add("nudge " + ok)), 12, null);
    run(() => g.tbRespInvite("m1", true, i => hits.Add("invite " + i.id), null), 13, m);
    run(() => g.rematch("m1", i => hits.Add("rematch " + i.id), null), 14, m);
    run(() => g.removeGame("m1", () => hits.Add("remove"), null), 15, null);
    run(() => g.quitOutOfTurn("m1", GameLib.PLAYER_OUT_LOST, () => hits.Add("quit"), null), 16, null);
    Assert.Equal(new[] { "score 7True", "best 7True", "loadach True", "report True", "ach a1100", "friends f1,f2", "freq",
      "players Ann", "data 3", "create m1", "load m1", "move m1", "end m1", "nudge True", "invite m1", "rematch m1", "remove", "quit" }, hits);
  }

  [Fact]
  public void GameLibErrorsReachTheErrorCallbacksAndACancelledMatchGivesCancel() {
    var rec = new RecComm();
    var g = rec.Comp<GameLib>(1);
    var hits = new List<string>();
    Action<GameLib, TBGameInfo> created = (lib, i) => hits.Add("created");
    g.createTurnBasedGame(2, 2, "hi", 1, 2, null, created, (lib, e) => hits.Add("create " + e));
    // For a create, a1 = 3 gives CANCEL and a1 = 2 gives OTHER.
    rec.onNativeMessage(1, 2, rec.LastReq, 3, 0, null);
    g.createTurnBasedGame(2, 2, "hi", 1, 2, null, created, (lib, e) => hits.Add("create " + e));
    rec.onNativeMessage(1, 2, rec.LastReq, 2, 0, null);
    g.tbSendMove("m1", new List<int>(), 1, null, new byte[0], i => hits.Add("moved"), () => hits.Add("move error"));
    rec.onNativeMessage(1, 6, rec.LastReq, 2, 0, null);
    // With no error callback, an error reaches the success callback with a null list.
    g.getAchievements(l => hits.Add("ach " + (l == null)));
    rec.onNativeMessage(1, 22, rec.LastReq, 2, 0, null);
    g.loadTurnBasedGames(null, (lib, e) => hits.Add("load " + e));
    rec.onNativeMessage(1, 3, rec.LastReq, 2, 0, null);
    Assert.Equal(new[] { "create CANCEL", "create OTHER", "move error", "ach True", "load OTHER" }, hits);
  }

  [Fact]
  public void StoreAnswersThroughOtherWithProducts() {
    var store = NC.Comp<Store>(2);
    var got = new List<object>();
    store.getAPIAvailability(ok => got.Add(ok));
    store.getStoreAvailability(ok => got.Add(ok));
    store.getProduct(new StoreProductRequestInfo(1, "com.gallenia.verto.noads", null), p => got.Add(p), null);
    store.getProducts(new StoreProductRequestInfo[0], l => got.Add(l), null);
    Assert.Equal(new object[] { true, true }, got.GetRange(0, 2));
    var one = (StoreProduct) got[2];
    Assert.Equal(new[] { "com.gallenia.verto.noads", "99.99 Evra", "Remove Ads", "Test product description" },
      new[] { one.productId, one.price, one.title, one.description });
    var list = (List<StoreProduct>) got[3];
    Assert.Equal(4, list.Count);
    Assert.Equal(new[] { "com.gallenia.verto.stars_700", "200 Evra", "200 Apples", "desc 2" },
      new[] { list[1].productId, list[1].price, list[1].title, list[1].description });
  }

  [Fact]
  public void StoreHandsOnTransactionsAndReportsProductErrors() {
    var rec = new RecComm();
    var store = rec.Comp<Store>(2);
    var got = new List<string>();
    rec.onNativeMessage(2, 1, 0, 0, 0, NC.D("s", 1L, "i", "x", "c", "c0")); // no listener yet: dropped
    store.initListener(t => got.Add(t.state + " " + t.productId + " " + t.containerId));
    rec.onNativeMessage(2, 1, 0, 0, 0, NC.D("s", 1L, "i", "p1", "c", "c1"));
    // A transaction carrying only a state gives empty product and container ids.
    rec.onNativeMessage(2, 1, 0, 0, 0, NC.D("s", 2L));
    store.pay(new StoreProduct(NC.D("i", "p1", "p", "1", "t", "T", "d", "D")));
    Assert.Equal(NC.D("i", "p1"), rec.sent[rec.sent.Count - 1][5]);
    store.getProduct(new StoreProductRequestInfo(1, "p1", null), p => got.Add("product " + (p == null)), () => got.Add("error"));
    // a1 = 2 calls the error callback.
    rec.onNativeMessage(2, 3, rec.LastReq, 2, 0, null);
    store.getProduct(new StoreProductRequestInfo(1, "p1", null), p => got.Add("product " + (p == null)), () => got.Add("error"));
    // a1 = 1 with no data calls the success callback with a null product.
    rec.onNativeMessage(2, 3, rec.LastReq, 1, 0, null);
    store.getProducts(new[] { new StoreProductRequestInfo(2, "p1", 5) }, l => got.Add("products"), () => got.Add("errors"));
    rec.onNativeMessage(2, 6, rec.LastReq, 2, 0, null);
    store.getStoreAvailability(ok => got.Add("available " + ok));
    rec.onNativeMessage(2, 5, rec.LastReq, 2, 0, null);
    Assert.Equal(new[] { "1 p1 c1", "2  ", "error", "product True", "errors", "available False" }, got);
  }

  [Fact]
  public void MiscAnswersThroughOther() {
    var misc = NC.Comp<Misc>(4);
    var got = new List<object>();
    misc.getPlatformVariant((sv, gv) => got.Add(sv == (int) Misc.GooglePlayVariant.GOOGLE_PLAY));
    misc.getPlatformHardware((tv, tablet) => got.Add(tv || tablet));
    misc.getPackageVersion(v => got.Add(v));
    // These are the fixed answers given under Other.
    Assert.Equal(new object[] { true, false, "$BONR" }, got);
  }

  [Fact]
  public void MiscReportsOnlyTheOutermostActivityStartAndEnd() {
    var rec = new RecComm();
    var got = new List<bool>();
    rec.Comp<Misc>(4).setActivityCB(b => got.Add(b));
    foreach (int a in new[] { 2, 1, 1, 2, 2, 2, 1 }) {
      rec.onNativeMessage(4, 2, 0, a, 0, null);
    }
    // Of the seven messages, only three are reported.
    Assert.Equal(new[] { true, false, true }, got);
  }

  [Fact]
  public void AdsInterstitialIsShownOnceAfterItsStatus() {
    var rec = new RecComm();
    var ads = rec.Comp<Ads>(5);
    var shown = new List<bool>();
    ads.setIntAdShowCB(s => shown.Add(s));
    // Nothing can be shown until a status message with a1 = 1 arrives, and a shown ad must be
    // reported again before it can be shown another time.
    Assert.False(ads.showInterstitial());
    rec.onNativeMessage(5, 1, 0, 1, 0, null);
    Assert.True(ads.hasIntAd());
    Assert.True(ads.showInterstitial());
    Assert.False(ads.hasIntAd());
    Assert.False(ads.showInterstitial());
    // Only the one successful show sends anything.
    Assert.Single(rec.sent);
    rec.onNativeMessage(5, 2, 0, 1, 0, null);
    rec.onNativeMessage(5, 2, 0, 2, 0, null);
    // For show status, a1 = 1 reports true and a1 = 2 reports false.
    Assert.Equal(new[] { true, false }, shown);
  }

  [Fact]
  public void ShareSendsTitleOffsetsAndMarketInfoInOneMessage() {
    var rec = new RecComm();
    rec.Comp<Social>(3).share("T", new MarketInfo(MarketInfo.STORE_PLAY, "pkg"), 1, 2, 3, 4, 5, 6);
    Assert.Single(rec.sent);
    Assert.Equal(new object[] { 3, 1 }, new[] { rec.sent[0][0], rec.sent[0][1] });
    // STORE_PLAY goes out as mt = 2, and every offset has its own key.
    Assert.Equal(NC.D("ti", "T", "ox", 1, "oy", 2, "oxl", 3, "oyl", 4, "ow", 5, "oh", 6, "mt", 2, "mp", "pkg"), rec.sent[0][5]);
  }

  [Fact]
  public void StorageValuesComeBackFromANewInstance() {
    NC.Init();
    string name = "t" + Guid.NewGuid().ToString("N");
    new Storage(name).set("i", 5).set("l", 1L << 40).set("b", true).set("s", "x").commit();
    // Polls until a new instance can read the committed values back.
    NC.Eventually(() => new Storage(name).get("s", (object) null) != null);
    var st = new Storage(name);
    Assert.Equal(5, st.get("i", 0));
    Assert.Equal(1L << 40, st.get("l", 0L));
    Assert.True(st.get("b", false));
    Assert.Equal("x", st.get("s", (object) null));
    Assert.Equal(9, st.get("none", 9));
    Assert.Equal(5, st.get<int>("i", 0));
    Assert.Equal("x", st.get<string>("s", null));
    // An int set directly reads as a long too.
    Assert.Equal(7L, st.set("n", 7).get("n", 0L));
  }

  [Fact]
  public void EncryptedStorageHidesValuesAndNeedsItsPassword() {
    NC.Init();
    string name = "e" + Guid.NewGuid().ToString("N");
    new EncryptedStorage(name, "pass", false).set("secret", "plainvalue").commit();
    NC.Eventually(() => new EncryptedStorage(name, "pass", false).get("secret", (object) null) != null);
    // The file lives at persistentDataPath/st_ plus the storage name.
    Assert.DoesNotContain("plainvalue", File.ReadAllText(Application.persistentDataPath + "/st_" + name));
    Assert.Equal("plainvalue", new EncryptedStorage(name, "pass", false).get("secret", (object) null));
    string file = Application.persistentDataPath + "/st_" + name, saved = File.ReadAllText(file);
    // A wrong password gives the default value instead of throwing.
    Assert.Null(new EncryptedStorage(name, "other", false).get("secret", (object) null));
    // The file it could not read is kept aside before a commit replaces it.
    Assert.Equal(saved, File.ReadAllText(file + "_unread"));
  }

  [Fact]
  public void MarketInfoExportReadsBackTheSame() {
    var m = new MarketInfo(MarketInfo.STORE_APPLE, "pkg", "id", "web", "other");
    var d = new Dictionary<string, object>();
    m.export(d);
    // Round-tripping through fastJSON gives numbers back as longs, so the constructor must read
    // both that dictionary and the original one.
    var json = (Dictionary<string, object>) JSON.Instance.Parse(JSON.Instance.ToJSON(d));
    foreach (var back in new[] { new MarketInfo(d), new MarketInfo(json) }) {
      Assert.Equal(new object[] { 1, "pkg", "id", "web", "other" },
        new object[] { back.marketType, back.packageName, back.marketId, back.marketWebId, back.marketOtherId });
    }
    var shortOne = new Dictionary<string, object>();
    new MarketInfo(MarketInfo.STORE_PLAY, "pkg").export(shortOne);
    // With only a type and a package, the other ids read back as null.
    Assert.Null(new MarketInfo(shortOne).marketId);
  }
}
