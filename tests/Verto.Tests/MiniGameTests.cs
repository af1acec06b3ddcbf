/*
 * Builds the credits screen's bubble mini-game out of bare objects, fills its private fields by
 * reflection, then activates the root and steps one frame so the components start with everything
 * wired. Each test builds a fresh scene, repaints the grid with NoCluster so that no colours
 * match, sets a few bubbles red by hand, and drives the game with Click and with EngineHost frames
 * or seconds. No test destroys its scene, so Build first destroys the root of any earlier
 * BubblesMiniGame.Instance. It also seeds the engine's random numbers, so the first colours repeat
 * from run to run.
 */
using System.Collections.Generic;
using MiniBubbles;
using UnityEngine;
using UnityEngine.UI;
using Verto;
using Xunit;
using Object = UnityEngine.Object;
using static Refl;

// J13: the credits' bubble mini-game, in a scene built as the start builds it and driven through
// bubble clicks and frames.
public class MiniGameTests {
  /// <summary>
  /// At and Cell index the grid by row and column. Cell reads the private background array
  /// row-major: with the 5 columns the tests rely on, cell (2, 3) is index 13.
  /// </summary>
  class Scene {
    public GameObject root, popup;
    public GridController grid;
    public Text score;
    public Button tryAgain;
    public RectTransform content;
    public CanvasGroup group;
    public Bubble At(int r, int c) { return grid.GetBubble(r, c); }
    public BubbleBackground Cell(int r, int c) { return Field<BubbleBackground[]>(grid, "bubbleBackgrounds")[r * grid.Columns + c]; }
  }

  /// <summary>
  /// SetParent with false keeps the new RectTransform's local values, so it is laid out relative to
  /// its parent.
  /// </summary>
  static GameObject UI(string name, Transform parent, params System.Type[] types) {
    GameObject go = new GameObject(name, typeof(RectTransform));
    go.transform.SetParent(parent, false);
    foreach (System.Type t in types) {
      go.AddComponent(t);
    }
    return go;
  }

  // The credits screen with the mini-game: templates, sprites by colour, score label, popup.
  static Scene Build(bool withCredits = false) {
    NC.Init();
    // The destroyed root only goes away at the end of a frame, hence the step before the new scene
    // is built.
    if (BubblesMiniGame.Instance != null) {
      Object.Destroy(BubblesMiniGame.Instance.transform.root.gameObject);
      EngineHost.Step(1);
    }
    UnityEngine.Random.InitState(13);
    Scene s = new Scene { root = new GameObject("Credits", typeof(RectTransform)) };
    // The root stays inactive while the fields are set, so no component starts before its
    // references are in place.
    s.root.SetActive(false);
    GameObject templates = UI("Templates", s.root.transform);
    // The templates are kept inactive, so the template bubble and background never run as live
    // parts of the game.
    templates.SetActive(false);
    BubbleSpritesByColor asset = ScriptableObject.CreateInstance<BubbleSpritesByColor>();
    foreach (string f in new[] { "redSprite", "greenSprite", "blueSprite", "yellowSprite", "magentaSprite" }) {
      SetField(asset, f, new Sprite { name = f });
    }
    // Loaded as the engine loads an asset: its fields first, then OnEnable.
    asset = Object.Instantiate(asset);
    GameObject bubble = UI("Bubble", templates.transform, typeof(Bubble));
    SetField(bubble.GetComponent<Bubble>(), "spritesByColor", asset);
    GameObject background = UI("BubbleBackground", templates.transform, typeof(Image), typeof(Button), typeof(BubbleBackground));
    s.content = (RectTransform) UI("Content", s.root.transform).transform;
    // The content starts 1500 below the top; the credits test checks that it stays there until the
    // scroll, then ends near 0.
    s.content.anchoredPosition = new Vector2(0, -1500);
    GameObject game = UI("MiniGame", s.root.transform, typeof(CanvasGroup), typeof(BubblesMiniGame));
    s.group = game.GetComponent<CanvasGroup>();
    RectTransform holder = (RectTransform) UI("Holder", game.transform).transform;
    holder.sizeDelta = new Vector2(500, 500);
    s.score = UI("Score", game.transform, typeof(Text)).GetComponent<Text>();
    s.popup = UI("GameOver", game.transform);
    s.tryAgain = UI("TryAgain", s.popup.transform, typeof(Image), typeof(Button)).GetComponent<Button>();
    // The popup starts hidden; the game-over test expects it shown once no cluster is left.
    s.popup.SetActive(false);
    s.grid = game.GetComponent<GridController>();
    SetField(s.grid, "bubblesHolder", holder);
    SetField(s.grid, "bubblePrefab", bubble);
    SetField(s.grid, "bubbleBackgroundPrefab", background);
    MiniBubbles.UIController ui = game.GetComponent<MiniBubbles.UIController>();
    SetField(ui, "scoreLabel", s.score);
    SetField(ui, "gameOverPopup", s.popup);
    SetField(ui, "tryAgainButton", s.tryAgain);
    // CreditsHelper is added only for the credits test, where the score label must start hidden
    // and the game locked.
    if (withCredits) {
      CreditsHelper credits = s.root.AddComponent<CreditsHelper>();
      credits.contentWrapper = s.content;
      credits.bubblesScoreLabel = s.score;
    }
    s.root.SetActive(true);
    // One frame lets the activated components start, so the grid is full before any test reads it.
    EngineHost.Step(1);
    return s;
  }

  /// <summary>
  /// The click is set for the next frame, and that frame is stepped so the button's handler has run
  /// on return.
  /// </summary>
  static void Click(GameObject go) {
    EngineHost.SetClick(go);
    EngineHost.Step(1);
  }

  // Green and blue as on a chessboard: no cluster anywhere, and no red.
  static void NoCluster(Scene s) {
    for (int r = 0; r < s.grid.Rows; r++) {
      for (int c = 0; c < s.grid.Columns; c++) {
        s.At(r, c).Color = (r + c) % 2 == 0 ? BubbleColor.Green : BubbleColor.Blue;
      }
    }
  }

  /// <summary>
  /// Every cell must hold a bubble that knows its own row and column and sits on its background
  /// cell. The child count must also equal Rows * Columns, so no bubble is left over.
  /// </summary>
  static void AssertFull(Scene s) {
    for (int r = 0; r < s.grid.Rows; r++) {
      for (int c = 0; c < s.grid.Columns; c++) {
        Bubble b = s.At(r, c);
        Assert.True(b != null && b.Row == r && b.Column == c);
        Assert.Equal(s.Cell(r, c).transform.position, b.transform.position);
      }
    }
    Assert.Equal(s.grid.Rows * s.grid.Columns, s.grid.GetComponentsInChildren<Bubble>().Length);
  }

  [Fact]
  public void ClickingAClusterRemovesItTheBubblesAboveFallNewOnesFillInAndItScores() {
    Scene s = Build();
    AssertFull(s);
    Assert.Equal("Score\n0", s.score.text);
    NoCluster(s);
    // An L of three in column 1 (rows 2 and 3) and row 3 (column 2).
    s.At(2, 1).Color = s.At(3, 1).Color = s.At(3, 2).Color = BubbleColor.Red;
    Bubble above = s.At(1, 1), aboveRight = s.At(2, 2), lone = s.At(0, 4);

    // A lone bubble is no cluster: it stays the same object and the score stays 0.
    Click(lone.gameObject);
    EngineHost.Advance(2);
    Assert.Same(lone, s.At(0, 4));
    Assert.Equal("Score\n0", s.score.text);

    // Once the bubble is destroyed, the engine's == reports it as null, which is what the check
    // below relies on.
    Bubble removed = s.At(3, 1);
    Click(s.At(2, 1).gameObject);
    EngineHost.Advance(2);
    Assert.True(removed == null);
    // Column 1 lost rows 2 and 3, so (1,1) falls two rows to (3,1). Column 2 lost only row 3, so
    // (2,2) falls one row to (3,2). The three-bubble cluster scores 30.
    Assert.Same(above, s.At(3, 1));
    Assert.Same(aboveRight, s.At(3, 2));
    AssertFull(s);
    Assert.Equal("Score\n30", s.score.text);
    Assert.True(s.At(0, 0).ButtonComponent.interactable);
  }

  [Fact]
  public void WithNoClusterLeftTheGameIsOverAndTryAgainResetsScoreAndGrid() {
    Scene s = Build();
    int over = -1;
    // The handler is kept so the finally block can take it off the static event, where it would
    // otherwise stay for other tests.
    EventsController.GameOverHandler h = score => over = score;
    EventsController.OnGameOver += h;
    try {
      NoCluster(s);
      s.At(0, 0).Color = s.At(0, 1).Color = BubbleColor.Red;
      Click(s.At(0, 0).gameObject);
      // After three frames the two refilled row-0 cells already hold bubbles. Recolouring them
      // green and blue restores the chessboard, so no cluster is left and the game ends on the 10
      // points for the pair.
      EngineHost.Step(3);
      // The two new bubbles of row 0 get colours that leave no cluster.
      s.At(0, 0).Color = BubbleColor.Green;
      s.At(0, 1).Color = BubbleColor.Blue;
      EngineHost.Advance(2);
      Assert.Equal(10, over);
      Assert.True(s.popup.activeSelf);
      Assert.Equal("Score\n10", s.score.text);

      // The old bubble is destroyed by Try Again, so the grid is rebuilt rather than recoloured.
      Bubble old = s.At(2, 2);
      Click(s.tryAgain.gameObject);
      EngineHost.Advance(3);
      Assert.False(s.popup.activeSelf);
      Assert.Equal("Score\n0", s.score.text);
      Assert.True(old == null);
      AssertFull(s);
      // Two side neighbours of the same colour show that the new grid is not the chessboard left
      // behind, where neighbours always differ.
      Assert.Equal(s.At(1, 4).Color, s.At(0, 4).Color);
    } finally {
      EventsController.OnGameOver -= h;
    }
  }

  [Fact]
  public void ClusterIsTheConnectedSameColourGroupAndNeighboursStayOnTheGrid() {
    Scene s = Build();
    NoCluster(s);
    s.At(1, 1).Color = s.At(1, 2).Color = s.At(2, 2).Color = s.At(0, 2).Color = BubbleColor.Red;
    s.At(1, 3).Color = BubbleColor.Red;
    s.At(2, 1).Color = BubbleColor.Red;
    HashSet<Bubble> expected = new HashSet<Bubble> { s.At(1, 1), s.At(1, 2), s.At(2, 2), s.At(0, 2), s.At(1, 3), s.At(2, 1) };
    // The red cells link only through side neighbours: (2,1)-(1,1)-(1,2), then (0,2), (2,2) and
    // (1,3). The surrounding green and blue keep the group at exactly six, from either end.
    Assert.True(expected.SetEquals(s.grid.GetCluster(2, 1)));
    Assert.Equal(6, s.grid.GetCluster(0, 2).Count);
    Assert.Single(s.grid.GetCluster(4, 4));

    // The neighbours come left, right, above, below, and cells off the grid are dropped: (0,0) has
    // only (0,1) and (1,0).
    Assert.Equal(new[] { s.At(0, 1), s.At(1, 0) }, s.grid.GetNeighbors(0, 0));
    Assert.Equal(new[] { s.At(2, 1), s.At(2, 3), s.At(1, 2), s.At(3, 2) }, s.grid.GetNeighbors(2, 2));
    s.grid.SetBubble(4, 3, null);
    Assert.Equal(new[] { s.At(3, 4) }, s.grid.GetNeighbors(4, 4));
    // With the flag set, an emptied cell on the grid gives null in its place, while cells off the
    // grid are still dropped. An empty cell has no cluster.
    Assert.Equal(new[] { null, s.At(3, 4) }, s.grid.GetNeighbors(4, 4, true));
    Assert.Empty(s.grid.GetCluster(4, 3));
    // Row 5 is one past the grid, and no bounds check guards it.
    Assert.Throws<System.IndexOutOfRangeException>(() => s.grid.GetNeighbors(5, 0));
  }

  [Fact]
  public void CreditsScrollToTheTopThenUnlockTheMiniGameWhoseScoresReachVCore() {
    Scene s = Build(withCredits: true);
    Assert.False(s.score.gameObject.activeSelf);
    NoCluster(s);
    s.At(0, 0).Color = s.At(0, 1).Color = BubbleColor.Red;
    Click(s.At(0, 0).gameObject);
    EngineHost.Advance(0.9f);
    Assert.Equal(-1500, s.content.anchoredPosition.y);
    // The click on the red pair did nothing while the credits had not scrolled up, so the game was
    // still locked.
    Assert.True(s.At(0, 0) != null && s.At(0, 0).Color == BubbleColor.Red);

    // VCore's mini-game achievement (250 stars, once) is kept apart from the other tests'.
    using (new OwnAchievements()) {
      int stars = VCore.get().getStarsCount();
      // Each frame until the score label shows, the group must stay locked and the score event is
      // raised. The star count checked after the loop shows that none of these events awarded
      // anything. The 3600-frame cap keeps the loop from hanging.
      for (int i = 0; i < 3600 && !s.score.gameObject.activeSelf; i++) {
        Assert.False(s.group.interactable);
        EventsController.TriggerOnScoreChanged(AchievementsManager.MINI_GAME_SCORE);
        EngineHost.Step(1);
      }
      Assert.InRange(s.content.anchoredPosition.y, 0, 20);
      Assert.True(s.group.interactable);
      Assert.Equal(stars, VCore.get().getStarsCount());
      // Once the game is unlocked, a single score event adds the 250 stars.
      EventsController.TriggerOnScoreChanged(AchievementsManager.MINI_GAME_SCORE);
      Assert.Equal(stars + 250, VCore.get().getStarsCount());
    }
  }
}
