// The game's scene, built in code in place of the engine's scene file: only the objects, fields,
// names and templates that the scripts look up. Art is blank placeholders.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

namespace Example {
  /// <summary>
  /// Build creates one instance, and Program keeps it to read game, mainCamera and bestLabels for
  /// its status line and its show command. Every GameObject made here hangs under a root that Root
  /// makes inactive, so no component's Awake runs while fields are still being filled in.
  /// </summary>
  public class Scene {
    // Skins as the store sells them: name and price in stars ("default" is owned from the start).
    public static readonly string[] SkinNames = { "default", "blue", "red", "gold" };
    static readonly int[] SkinPrices = { 1, 250, 500, 1000 };

    /// <summary>
    /// Created in BuildAll. Build fills its scoreLabels and starLabels after the whole UI is built.
    /// </summary>
    public GameController game;
    /// <summary>
    /// Must exist before the screens are built, because Btn is given this controller's methods as
    /// click listeners.
    /// </summary>
    public global::UIController ui;
    public CameraController mainCamera;
    /// <summary>
    /// Every label made by Best, in build order: the main home one first, then the game-over one.
    /// Program.Shown chooses among them by the current screen.
    /// </summary>
    public readonly List<Text> bestLabels = new List<Text>();
    /// <summary>
    /// Assigned in Credits.
    /// </summary>
    public MiniBubbles.GridController grid;

    /// <summary>
    /// The roots that Build activates, in the order they were made: EventSystem, Main Camera,
    /// GameController, then Canvas.
    /// </summary>
    readonly List<GameObject> roots = new List<GameObject>();
    /// <summary>
    /// Parent of every template. Its root is never activated, so templates keep their components
    /// dormant until they are copied.
    /// </summary>
    Transform templates;

    public static Scene Build() {
      Scene s = new Scene();
      s.BuildAll();
      // The arrays are copied only here, after BuildAll has finished. Labels added to the lists
      // later would not reach GameController.
      s.game.scoreLabels = s.game_scoreLabels.ToArray();
      s.game.starLabels = s.game_starLabels.ToArray();
      // Like a scene load: every object and field is in place before the first Awake.
      foreach (GameObject root in s.roots) {
        // Activating a root wakes every descendant whose own active flag is set. Objects set
        // inactive by name stay off: the main home service buttons, CountDown, LayoutTemplates,
        // the bubble popup and its leaderboard button.
        root.SetActive(true);
      }
      return s;
    }

    void BuildAll() {
      // Made first, because every Template call parents to this transform.
      templates = Root("Templates").transform;
      roots.Remove(templates.gameObject); // stays inactive: templates are copied, never run

      GameObject es = Root("EventSystem");
      Add<EventSystem>(es);
      Add<StandaloneInputModule>(es);

      GameObject cam = Root("Main Camera");
      // The MainCamera tag is what Unity's Camera.main looks up.
      cam.tag = "MainCamera";
      Camera c = Add<Camera>(cam);
      c.orthographic = true;
      // With an orthographic camera this is half the visible height, so 5 shows 10 world units top
      // to bottom. Program's show command prints the live value.
      c.orthographicSize = 5f;
      cam.transform.position = new Vector3(0f, 10f, -10f);
      Add<BlurOptimized>(cam).enabled = false;
      GameObject bg = Child("Background", cam.transform);
      Add<MeshFilter>(bg).mesh = Quad();
      // As a child of the camera, the background quad moves with it.
      Add<MeshRenderer>(bg).sharedMaterial = new Material(Shader.Find("Unlit/Background"));

      mainCamera = Add<CameraController>(cam);
      mainCamera.parallaxFactor = 1f;

      GameObject go = Root("GameController");
      game = Add<GameController>(go);
      // The canvas is built after game exists, because Best with gameOver true stores its
      // controller in game.bestScoreController.
      BuildCanvas();
      BuildGame(go);
    }

    // ---------------------------------------------------------------- game, level, sound, colours

    void BuildGame(GameObject go) {
      game.buildVersion = "1.0";
      game.newBestParticle = Add<ParticleSystem>(Child("NewBestParticle", go.transform));

      GameObject colors = Child("ColorController", go.transform);
      ColorController cc = Add<ColorController>(colors);
      cc.backgroundMaterial = new Material(Shader.Find("Custom/Background Gradient"));
      cc.tileMaterial = new Material(Shader.Find("Custom/Tile"));
      cc.goldTileMaterial = new Material(Shader.Find("Custom/Tile"));
      // Four colour sets, each derived from one main and one light colour by Palette.
      cc.palette = new[] {
        Palette(new Color(0.20f, 0.40f, 0.80f), new Color(0.90f, 0.90f, 0.90f)),
        Palette(new Color(0.80f, 0.30f, 0.30f), new Color(0.95f, 0.85f, 0.80f)),
        Palette(new Color(0.20f, 0.60f, 0.30f), new Color(0.85f, 0.95f, 0.85f)),
        Palette(new Color(0.50f, 0.30f, 0.70f), new Color(0.90f, 0.85f, 0.95f)),
      };
      game.colorController = cc;

      // The music's sources exist before SoundController's Start sets their mute from the
      // saved sound setting.
      GameObject music = Child("MusicController", go.transform);
      MusicController mc = Add<MusicController>(music);
      mc.mixer = new AudioMixer { name = "Music" };
      // Four clips of 8 seconds each. See Clip.
      mc.musicClips = new[] { Clip("Loop Intro"), Clip("Loop A"), Clip("Loop B"), Clip("Loop C") };
      mc.snapshots.mixer = mc.mixer;
      mc.snapshots.menuSnap = new AudioMixerSnapshot { name = "Menu" };
      mc.snapshots.inGameSnap = new AudioMixerSnapshot { name = "InGame" };
      mc.snapshots.gameOverSnap = new AudioMixerSnapshot { name = "GameOver" };
      mc.loopType = MusicController.QLoopType.Straight;
      game.musicController = mc;

      GameObject sound = Child("SoundController", go.transform);
      SoundController sc = Add<SoundController>(sound);
      // Each source sits on its own child object, named after its sound.
      sc.starSource = Add<AudioSource>(Child("Star", sound.transform));
      sc.bestSource = Add<AudioSource>(Child("Best", sound.transform));
      sc.deathSource = Add<AudioSource>(Child("Death", sound.transform));
      sc.buttonAccept = Add<AudioSource>(Child("ButtonAccept", sound.transform));
      sc.buttonCancel = Add<AudioSource>(Child("ButtonCancel", sound.transform));
      game.soundController = sc;

      // The level is built before the player template is assigned.
      BuildLevel(Child("LevelController", go.transform));
      game.playerPFB = PlayerTemplate();
    }

    /// <summary>
    /// Derives the whole set by linear mixing. For main (0.2,0.4,0.8) and light (0.9,0.9,0.9):
    /// backgroundB = (0.69,0.75,0.87), tilesB = (0.44,0.58,0.86), tilesC = (0.14,0.28,0.56) and
    /// uiElements = (0.84,0.88,0.96). Alpha stays 1 throughout.
    /// </summary>
    static ColorController.ColorSet Palette(Color main, Color light) {
      ColorController.ColorSet s = new ColorController.ColorSet();
      s.backgroundA = light;
      s.backgroundB = Color.Lerp(light, main, 0.3f);
      s.tilesA = main;
      s.tilesB = Color.Lerp(main, Color.white, 0.3f);
      s.tilesC = Color.Lerp(main, Color.black, 0.3f);
      s.uiElements = Color.Lerp(main, Color.white, 0.8f);
      s.BgGradientA = main;
      s.BgGradientB = light;
      return s;
    }

    static AudioClip Clip(string name) {
      // The arguments are Unity's samples per channel, channel count, frequency and stream flag.
      // 44100 × 8 = 352800 samples at 44100 Hz makes 8 seconds of stereo, not streamed.
      return AudioClip.Create(name, 44100 * 8, 2, 44100, false);
    }

    void BuildLevel(GameObject go) {
      LevelController lc = Add<LevelController>(go);

      // The tile: a flat quad with four vertex colours, copied from a pool.
      GameObject quad = Template("Tile");
      // Quad builds its mesh in the xy plane. A 90 degree turn about x lays it in the xz plane,
      // where the level's tile positions lie.
      quad.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
      Add<MeshFilter>(quad).mesh = Quad();
      Add<MeshRenderer>(quad).material = new Material(Shader.Find("Custom/Tile"));
      lc.quadX_3D = quad;

      // The star stands half a tile above its tile; its animator plays the pickup.
      GameObject star = Template("Star");
      star.transform.position = new Vector3(0f, 0.5f, 0f);
      GameObject starArt = Child("StarArt", star.transform);
      Add<MeshRenderer>(starArt).material = new Material(Shader.Find("Custom/Star"));
      Add<Animator>(starArt).runtimeAnimatorController = AnimatorData.Star();
      // A single star template.
      lc.stars = new[] { star.transform };

      // Rocks: the pillar under a run of tiles, one template per run length, with the point
      // their break-up particles start from.
      lc.rocks = new Transform[3];
      for (int i = 0; i < lc.rocks.Length; i++) {
        // Array index i holds the template named Rock(i+1), so rocks[0] is Rock1.
        GameObject rock = Template("Rock" + (i + 1));
        Add<MeshRenderer>(rock).material = new Material(Shader.Find("Custom/Rock"));
        // The particle point sits half a unit below the rock's origin.
        Child("particle", rock.transform).transform.localPosition = new Vector3(0f, -0.5f, 0f);
        lc.rocks[i] = rock.transform;
      }
      // These two systems live under LevelController, not under the templates, so they become
      // active with the scene.
      lc.rockPSs = new[] {
        Add<ParticleSystem>(Child("RockParticles1", go.transform)),
        Add<ParticleSystem>(Child("RockParticles2", go.transform)),
      };
      lc.starsInMultiplayer = false;
      lc.levelDesign = Design();
    }

    // The level design in its plainest working form: flat segments of floor tiles and one zone
    // that runs calm segments and then difficult ones.
    LevelDesign Design() {
      // Tile positions are whole units in x and z, with y always 0. Positive z is the forward run
      // and x is the sideways one.
      LevelDesign d = new LevelDesign();
      d.segments = new Segments();
      d.segments.start = Segs(Seg("Start", Line(0, 0, 7)));
      d.segments.calmA = Segs(Seg("CalmA", Line(0, 0, 4)));
      d.segments.calmB = Segs(Seg("CalmB", Line(0, 0, 5)));
      d.segments.calmC = Segs(Seg("CalmC", Line(0, 0, 3)));
      // Runs along z to (0,2), then turns to run along x, so the path changes direction once.
      d.segments.diffA = Segs(Seg("DiffA", P(0, 0), P(0, 1), P(0, 2), P(1, 2), P(2, 2)));
      // Changes direction twice: at (0,1) it moves to x, and at (2,1) it returns to z.
      d.segments.diffB = Segs(Seg("DiffB", P(0, 0), P(0, 1), P(1, 1), P(2, 1), P(2, 2), P(2, 3)));
      // Changes direction at (0,1) and again at (1,1).
      d.segments.diffC = Segs(Seg("DiffC", P(0, 0), P(0, 1), P(1, 1), P(1, 2), P(1, 3)));
      d.segments.special = Segs(Special());

      Zone calm = new Zone();
      calm.countFrom = 3;
      calm.countTo = 5;
      // The type strings are spelled exactly like the Segments fields filled above, so renaming a
      // field means changing these strings too.
      calm.segments = new List<ZoneConfig> { Config("calmA", 50, 2, "calmB", "calmC") };
      calm.anomalies = new Anomalies();
      Zone diff = new Zone();
      diff.countFrom = 4;
      diff.countTo = 6;
      diff.checkPreviousZone = true;
      // The difficult zone mixes one calm entry with one difficult entry.
      diff.segments = new List<ZoneConfig> { Config("calmA", 30, 1, "calmB"), Config("diffA", 30, 1, "diffB", "diffC") };
      diff.anomalies = new Anomalies();
      d.zones = new List<Zone> { calm, diff };

      d.starsRange = 4;
      d.starsOffset = 1;
      d.specStep = 8;
      d.specPreOffset = 6;
      return d;
    }

    /// <summary>
    /// The arguments fill ZoneConfig fields in order. Every child gets the same chance of 30. With
    /// no children given, the list is empty but never null.
    /// </summary>
    static ZoneConfig Config(string type, int repeat, int max, params string[] children) {
      ZoneConfig c = new ZoneConfig();
      c.type = type;
      c.repeat = repeat;
      c.max = max;
      c.children = new List<ZoneChild>();
      foreach (string child in children) {
        ZoneChild z = new ZoneChild();
        z.type = child;
        z.chance = 30;
        c.children.Add(z);
      }
      return c;
    }

    /// <summary>
    /// Copies the array into a new list.
    /// </summary>
    static List<GameObject> Segs(params GameObject[] s) {
      return new List<GameObject>(s);
    }

    static Vector3 P(float x, float z) {
      return new Vector3(x, 0f, z);
    }

    /// <summary>
    /// Builds n tiles in a straight run along z from (x,z). For example, Line(0,0,4) gives (0,0,0),
    /// (0,0,1), (0,0,2) and (0,0,3).
    /// </summary>
    static Vector3[] Line(float x, float z, int n) {
      Vector3[] r = new Vector3[n];
      for (int i = 0; i < n; i++) {
        r[i] = P(x, z + i);
      }
      return r;
    }

    // A segment template: its children are floor tiles (turned 90 degrees about x) in path order.
    GameObject Seg(string name, params Vector3[] tiles) {
      // The segment's root is a template, so its tiles stay inactive until the segment is copied.
      GameObject seg = Template(name);
      Tiles(seg.transform, tiles);
      return seg;
    }

    /// <summary>
    /// Children are named T0, T1 and so on in array order, so child index equals path order.
    /// localPosition is used, so positions are relative to the parent.
    /// </summary>
    static void Tiles(Transform parent, Vector3[] tiles) {
      for (int i = 0; i < tiles.Length; i++) {
        GameObject t = Child("T" + i, parent);
        t.transform.localPosition = tiles[i];
        t.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
      }
    }

    // The special segment: the main path in three parts (Ent1, Main, Ent2) and the gold
    // alternative path (Alt) that leaves the end of Ent1 and meets the start of Ent2.
    GameObject Special() {
      // The main path runs along x=0 from z 0 to 7.
      GameObject seg = Template("Special");
      Tiles(Child("Ent1", seg.transform).transform, new[] { P(0, 0), P(0, 1) });
      Tiles(Child("Main", seg.transform).transform, new[] { P(0, 2), P(0, 3), P(0, 4), P(0, 5) });
      Tiles(Child("Ent2", seg.transform).transform, new[] { P(0, 6), P(0, 7) });
      // Alt starts at (1,1), beside Ent1's last tile (0,1), and ends at (1,6), beside Ent2's first
      // tile (0,6). Its 8 tiles take the place of Main's 4.
      Tiles(Child("Alt", seg.transform).transform, new[] { P(1, 1), P(2, 1), P(2, 2), P(2, 3), P(2, 4), P(2, 5), P(2, 6), P(1, 6) });
      return seg;
    }

    // The player template: a body that moves by velocity, one child per skin, the camera and
    // explosion templates.
    Transform PlayerTemplate() {
      // Like the other templates, it stays dormant until copied.
      GameObject player = Template("Player");
      // Gravity is off, so only the velocity set by scripts moves the body.
      Add<Rigidbody>(player).useGravity = false;
      foreach (string skin in SkinNames) {
        GameObject s = Child(skin, player.transform);
        // Each skin child gets its own material.
        Add<MeshRenderer>(s).material = new Material(Shader.Find("Custom/Particle Additive Overlay"));
      }
      PlayerController pc = Add<PlayerController>(player);
      pc.speed = 3.5f;
      // An empty array rather than null.
      pc.trailShaders = new Shader[0];

      GameObject explosion = Template("Explosion");
      Add<MeshRenderer>(explosion).material = new Material(Shader.Find("Particles/Additive"));
      // Sets the template's own active flag false, and a copy keeps that flag, so a copied
      // explosion starts hidden even when it is placed in an active hierarchy.
      explosion.SetActive(false);
      pc.explosion = explosion.transform;

      // The player camera has its own orthographic camera, the same size as the main one.
      GameObject cam = Template("PlayerCamera");
      Camera c = Add<Camera>(cam);
      c.orthographic = true;
      c.orthographicSize = 5f;
      Add<PlayerCamera>(cam);
      pc.camPFB = cam.transform;
      return player.transform;
    }

    static Mesh Quad() {
      Mesh m = new Mesh();
      // A 1 × 1 square centred on its origin. Tiles placed one unit apart by P therefore meet edge
      // to edge.
      m.vertices = new[] { new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f) };
      // Four colours, one per vertex, in the same order as the vertices.
      m.colors = new Color[4];
      return m;
    }

    // ---------------------------------------------------------------- the UI

    void BuildCanvas() {
      // A UI root, so it gets a RectTransform like every screen below it.
      GameObject canvas = Root("Canvas", true);
      Add<Canvas>(canvas);
      ui = Add<global::UIController>(canvas);
      ui.buttonHighlightedColor = new Color(1f, 0.8f, 0.2f);

      // Screens become canvas children in this order. Program's click prefers a matching button
      // under the current screen over others with the same name.
      MainHome(canvas.transform);
      HowToPlay(canvas.transform);
      GamePlay(canvas.transform);
      PauseMenu(canvas.transform);
      GameOver(canvas.transform);
      MultiplayerGamePlay(canvas.transform);
      SelectInput(canvas.transform);
      MultiplayerGameOver(canvas.transform);
      Options(canvas.transform);
      MoreGames(canvas.transform);
      Credits(canvas.transform);
      StoreTrails(canvas.transform);
      StoreStars(canvas.transform);
      RemoveAds(canvas.transform);
    }

    /// <summary>
    /// Every screen gets a CanvasGroup and an animator whose "visible" parameter drives Active and
    /// Inactive. firstSelectedAlternatives starts empty rather than null, because screens such as
    /// GamePlay and MultiplayerGamePlay never call First. overdub holds the screen ids passed after
    /// the screen's own.
    /// </summary>
    GameObject Screen(Transform canvas, GameScreens id, params GameScreens[] overdub) {
      GameObject go = UI(id.ToString(), canvas);
      Add<CanvasGroup>(go);
      Add<Animator>(go).runtimeAnimatorController = AnimatorData.Screen();
      UIScreen s = Add<UIScreen>(go);
      s.screenId = id;
      s.overdub = new List<GameScreens>(overdub);
      s.firstSelectedAlternatives = new Transform[0];
      return go;
    }

    /// <summary>
    /// first must not be null, because its transform is read at once. With no alternatives given,
    /// the array is replaced by an empty one.
    /// </summary>
    static void First(GameObject screen, Button first, params Button[] alternatives) {
      UIScreen s = screen.GetComponent<UIScreen>();
      s.firstSelected = first.transform;
      s.firstSelectedAlternatives = Array.ConvertAll(alternatives, b => b.transform);
    }

    void MainHome(Transform canvas) {
      GameObject s = Screen(canvas, GameScreens.MainHome);
      Text title = Label("Title", s.transform, "VERTO");
      // No uiType is set on the title, so it keeps that field's default.
      Add<UIColorManager>(title.gameObject);
      Text stars = Label("Stars", s.transform, "0");
      // The first entry in bestLabels, and not handed to game.bestScoreController.
      Best(s.transform, false);

      GameObject prompt = UI("TapToPlay", s.transform);
      CanvasGroup promptGroup = Add<CanvasGroup>(prompt);
      Label("TapToPlayText", prompt.transform, "CLICK TO PLAY");
      UIOrientationController oc = Add<UIOrientationController>(prompt);
      // Portrait puts the prompt 300 units below the anchor. Landscape moves it 200 right and 200
      // down.
      Orientation(oc, prompt.GetComponent<RectTransform>(), new Vector3(0f, -300f, 0f), new Vector3(200f, -200f, 0f));

      // Program's click command finds buttons by these GameObject names. For example, "click
      // PlayButton". The same names also appear on other screens.
      Button play = Btn("PlayButton", s.transform, ui.TappedPlay);
      Button multi = Btn("MultiplayerButton", s.transform, ui.TappedMultiplayer);
      Button trails = Btn("StoreTrailsButton", s.transform, ui.TappedStoreTrails);
      Button removeAds = Btn("RemoveAdsButton", s.transform, ui.TappedRemoveAds);
      Button starsBtn = Btn("StoreStarsButton", s.transform, ui.TappedStoreStars);
      Btn("OptionsButton", s.transform, ui.TappedOptions);
      // The leaderboards where the platform has game services, else the share button.
      UIGooglePlayServicesButtonsController gs = Add<UIGooglePlayServicesButtonsController>(s);
      gs.playServicesButton = Btn("LeaderboardsButton", s.transform, ui.TappedLeaderboards).transform;
      gs.alternativeButton = Btn("ShareButton", s.transform, ui.TappedShare).transform;
      // Both start inactive, and Program's click skips inactive buttons, so neither can be clicked
      // until something activates it.
      gs.playServicesButton.gameObject.SetActive(false);
      gs.alternativeButton.gameObject.SetActive(false);
      Btn("MenuButton", s.transform, ui.TappedToggleSubmenuDrawer);

      MainHomeHelper h = Add<MainHomeHelper>(s);
      h.tapToPlayPrompt = promptGroup;
      h.MultiplayerButton = multi.GetComponent<RectTransform>();
      h.RemoveAdsButton = removeAds.GetComponent<RectTransform>();
      h.StoreStarsButton = starsBtn.GetComponent<RectTransform>();
      // The trails button is the only alternative to Play as first selection.
      First(s, play, trails);
      game_starLabels.Add(stars);
    }

    void HowToPlay(Transform canvas) {
      GameObject s = Screen(canvas, GameScreens.HowToPlay);
      Label("Title", s.transform, "HOW TO PLAY");
      HowToHelper h = Add<HowToHelper>(s);
      // All three tutorial labels are built active.
      h.touchTutorial = Label("TouchTutorial", s.transform, "TAP TO TURN AT EACH CORNER").GetComponent<RectTransform>();
      h.desktopTutorial = Label("DesktopTutorial", s.transform, "CLICK OR PRESS SPACE TO TURN AT EACH CORNER").GetComponent<RectTransform>();
      h.tvTutorial = Label("TvTutorial", s.transform, "PRESS THE BUTTON TO TURN AT EACH CORNER").GetComponent<RectTransform>();
      First(s, Btn("OKButton", s.transform, ui.TappedHowToPlayOK));
    }

    /// <summary>
    /// No buttons on this screen. Its labels join the lists that Status reads for score and stars.
    /// </summary>
    void GamePlay(Transform canvas) {
      GameObject s = Screen(canvas, GameScreens.GamePlay);
      game_scoreLabels.Add(Label("Score", s.transform, ""));
      game_starLabels.Add(Label("Stars", s.transform, "0"));
    }

    void PauseMenu(Transform canvas) {
      GameObject s = Screen(canvas, GameScreens.PauseMenu);
      Colored(s.transform, "Background", UIColorManager.UiTypes.Background);
      Colored(s.transform, "Header", UIColorManager.UiTypes.Header);
      Label("Title", s.transform, "PAUSED");
      // The blur image is a child of the pause screen, and the screen's fxImage points to it.
      s.GetComponent<UIScreen>().fxImage = Add<RawImage>(UI("Blur", s.transform));
      Button cont = Btn("ContinueButton", s.transform, ui.TappedContinue);
      Btn("HomeButton", s.transform, ui.TappedHomeMain);
      First(s, cont);
    }

    void GameOver(Transform canvas) {
      // Adds one score label and one star label to the game's lists, and builds the best label
      // that feeds game.bestScoreController.
      GameObject s = Screen(canvas, GameScreens.GameOver);
      Label("Title", s.transform, "GAME OVER");
      game_scoreLabels.Add(Label("Score", s.transform, ""));
      game_starLabels.Add(Label("Stars", s.transform, "0"));
      Best(s.transform, true);

      // The gift button shows first; the other buttons come in with their animator.
      GameObject gift = UI("Gift", s.transform);
      GiftButtonController gc = Add<GiftButtonController>(gift);
      gc.anim = Add<Animator>(gift);
      gc.anim.runtimeAnimatorController = AnimatorData.Gift();
      gc.txtStars = Label("GiftStars", gift.transform, "+0");
      // The listener is bound to this gc instance.
      gc.button = Btn("GiftButton", gift.transform, gc.Click);

      GameObject buttons = UI("Buttons", s.transform);
      // The CanvasGroup is added before the animator. ButtonsShown then finds it with GetComponent
      // when Shown is entered and sets it interactable again. While the group is not interactable,
      // Selectable.IsInteractable is false, so Program's click skips every button under it.
      CanvasGroup group = Add<CanvasGroup>(buttons);
      Animator buttonsAnimator = Add<Animator>(buttons);
      buttonsAnimator.runtimeAnimatorController = AnimatorData.Buttons();
      Add<UIGameOverButtonsController>(buttons);
      Button home = Btn("HomeButton", buttons.transform, ui.TappedHomeMain);

      // Made without a listener, because the controller that handles the click is added to the
      // button's own object afterwards.
      Button saveMe = Btn("SaveMeButton", buttons.transform, null);
      Add<Image>(saveMe.gameObject);
      UISaveMeController sm = Add<UISaveMeController>(saveMe.gameObject);
      saveMe.onClick.AddListener(sm.TappedSaveMe);
      sm.activeColor = Color.white;
      sm.inactiveColor = new Color(1f, 1f, 1f, 0.4f);
      sm.starsText = Label("SaveMeStars", saveMe.transform, "100");
      sm.starsImg = Add<Image>(UI("SaveMeStar", saveMe.transform));

      Btn("StoreTrailsButton", buttons.transform, ui.TappedStoreTrails);
      Btn("ShareButton", buttons.transform, ui.TappedShare);
      Btn("LeaderboardsButton", buttons.transform, ui.TappedLeaderboards);

      UIGiftController g = Add<UIGiftController>(s);
      g.giftButton = gift.transform;
      g.buttonsAnimator = buttonsAnimator;
      g.buttonsCanvasGroup = group;
      // Home is selected first, with the gift button as the alternative.
      First(s, home, gc.button);
    }

    void MultiplayerGamePlay(Transform canvas) {
      GameObject s = Screen(canvas, GameScreens.MultiplayerGamePlay);
      UIMultiplayerGamePlay m = Add<UIMultiplayerGamePlay>(s);
      m.bgGradient = Add<Image>(UI("BgGradient", s.transform)).transform;
      m.txtP1 = Label("P1", s.transform, "");
      m.txtP2 = Label("P2", s.transform, "");

      GameObject count = UI("CountDown", s.transform);
      UICountDown cd = Add<UICountDown>(count);
      cd.textLabel = Label("CountDownText", count.transform, "");
      // The countdown starts hidden.
      count.SetActive(false);
    }

    void SelectInput(Transform canvas) {
      GameObject s = Screen(canvas, GameScreens.SelectInput);
      Label("Title", s.transform, "PRESS TO JOIN");
      UISelectInput si = Add<UISelectInput>(s);
      si.btnP1 = Btn("P1Button", s.transform, si.SelectInputP1);
      si.btnP2 = Btn("P2Button", s.transform, si.SelectInputP2);
      si.txtReadyP1 = Label("P1Ready", s.transform, "READY");
      si.txtReadyP2 = Label("P2Ready", s.transform, "READY");
      // The home button is created inline and serves only as the second alternative.
      First(s, si.btnP1, si.btnP2, Btn("HomeButton", s.transform, ui.TappedHomeMain));
    }

    void MultiplayerGameOver(Transform canvas) {
      GameObject s = Screen(canvas, GameScreens.MultiplayerGameOver);
      UIMultiplayerGameOver m = Add<UIMultiplayerGameOver>(s);
      m.scoreP1 = Label("P1Score", s.transform, "0");
      m.scoreP2 = Label("P2Score", s.transform, "0");
      m.btnP1 = Btn("P1Rematch", s.transform, m.RematchP1);
      m.btnP2 = Btn("P2Rematch", s.transform, m.RematchP2);
      m.txtReadyP1 = Label("P1Ready", s.transform, "READY");
      m.txtReadyP2 = Label("P2Ready", s.transform, "READY");
      First(s, m.btnP1, m.btnP2, Btn("HomeButton", s.transform, ui.TappedHomeMain));
    }

    void Options(Transform canvas) {
      GameObject s = Screen(canvas, GameScreens.Options);
      Label("Title", s.transform, "OPTIONS");
      UIOptionsController o = Add<UIOptionsController>(s);
      o.layout = UI("Layout", s.transform).transform;

      // The layout's buttons are copied from these templates when the screen starts.
      GameObject parts = UI("LayoutTemplates", s.transform);
      // Being inactive, the template buttons below report IsActive false, so Program's click
      // cannot reach them. Only the copies made for the layout can be clicked.
      parts.SetActive(false);

      GameObject gp = UI("GamesLogin", parts.transform);
      UIGooglePlayController gpc = Add<UIGooglePlayController>(gp);
      gpc.LogInButton = Btn("LogInButton", gp.transform, gpc.GooglePlayLogInOut).transform;
      // Log-in and log-out share one handler.
      gpc.LogOutButton = Btn("LogOutButton", gp.transform, gpc.GooglePlayLogInOut).transform;
      gpc.disabledColor = new Color(1f, 1f, 1f, 0.4f);
      o.GooglePlayButton = gp.transform;

      o.LeaderboarsButton = LabelledBtn("LeaderboardsButton", parts.transform, ui.TappedLeaderboards).transform;
      o.AchievementsButton = LabelledBtn("AchievementsButton", parts.transform, ui.TappedAchievements).transform;
      o.MoreGamesButton = Btn("MoreGamesButton", parts.transform, ui.TappedMoreGames).transform;
      o.AboutButton = Btn("AboutButton", parts.transform, ui.TappedCredits).transform;

      GameObject other = UI("OtherButtons", parts.transform);
      Button sound = Btn("SoundButton", other.transform, null);
      UISoundButton sb = Add<UISoundButton>(sound.gameObject);
      // The listener is added after the component exists, as with SaveMe.
      sound.onClick.AddListener(sb.SoundOnOff);
      // The icons' art is a label each, so `show` tells which one is on.
      sb.iconOn = Label("SoundOn", sound.transform, "SOUND ON").transform;
      sb.iconOff = Label("SoundOff", sound.transform, "SOUND OFF").transform;
      Btn("ShareButton", other.transform, ui.TappedShare);
      o.OtherButtons = other.transform;

      First(s, Btn("CloseButton", s.transform, ui.TappedClose));
    }

    void MoreGames(Transform canvas) {
      GameObject s = Screen(canvas, GameScreens.MoreGames);
      Label("Title", s.transform, "MORE GAMES");
      // First is set before the close button exists, so only MoreGameButton is the screen's first
      // selection.
      First(s, Btn("MoreGameButton", s.transform, ui.TappedCobraRunGame));
      Btn("CloseButton", s.transform, ui.TappedClose);
    }

    void Credits(Transform canvas) {
      GameObject s = Screen(canvas, GameScreens.Credits);
      CreditsHelper ch = Add<CreditsHelper>(s);
      GameObject content = UI("Content", s.transform);
      ch.contentWrapper = content.GetComponent<RectTransform>();
      // The credits content starts 1600 units below its anchor.
      ch.contentWrapper.anchoredPosition = new Vector2(0f, -1600f);
      Label("CreditsText", content.transform, "CREDITS");
      ch.versionLabel = Label("Version", content.transform, "");

      // The bubble mini-game under the credits: grid, animation and its own UI controller.
      GameObject mini = UI("BubblesGame", s.transform);
      Add<CanvasGroup>(mini);
      GameObject holder = UI("Bubbles", mini.transform);
      RectTransform holderRect = holder.GetComponent<RectTransform>();
      // The bubble holder is 500 by 500 units.
      holderRect.sizeDelta = new Vector2(500f, 500f);
      ch.bubblesScoreLabel = Label("BubblesScore", mini.transform, "Score\n0");

      GameObject popup = UI("GameOverPopup", mini.transform);
      Label("GameOverText", popup.transform, "NO MORE MOVES");
      Button tryAgain = Btn("TryAgainButton", popup.transform, null);
      Button miniBoard = Btn("MiniGameLeaderboardButton", popup.transform, ui.TappedMiniGameLeaderboard);
      // Both the popup and its leaderboard button start hidden. Program's bubble command checks
      // that the grid's object is active in the hierarchy.
      miniBoard.gameObject.SetActive(false);
      popup.SetActive(false);

      grid = Add<MiniBubbles.GridController>(mini);
      // Set uses reflection, so these strings must match the field names exactly. A typo fails
      // only at build time, when Set runs.
      Set(grid, "rows", 5);
      Set(grid, "columns", 5);
      Set(grid, "bubblesPadding", 10f);
      Set(grid, "bubblesHolder", holderRect);
      Set(grid, "bubblePrefab", BubbleTemplate());
      Set(grid, "bubbleBackgroundPrefab", BubbleBackgroundTemplate());
      MiniBubbles.AnimationController anim = Add<MiniBubbles.AnimationController>(mini);
      MiniBubbles.UIController mui = Add<MiniBubbles.UIController>(mini);
      Set(mui, "scoreLabel", ch.bubblesScoreLabel);
      Set(mui, "gameOverPopup", popup);
      Set(mui, "tryAgainButton", tryAgain);
      Set(mui, "leaderboardsButton", miniBoard);
      // The mini-game component is added last, after the grid, animation and UI controllers it
      // sits beside.
      Add<MiniBubbles.BubblesMiniGame>(mini);

      First(s, Btn("CloseButton", s.transform, ui.TappedClose));
    }

    GameObject BubbleTemplate() {
      // A UI template, so copies get a RectTransform. Unity names the copies "Bubble(Clone)",
      // which is why Program's click also accepts the "(Clone)" suffix and show groups the bubbles
      // into one line with a count.
      GameObject b = Template("Bubble", true);
      Add<Image>(b);
      Add<Button>(b);
      Add<Animator>(b).runtimeAnimatorController = AnimatorData.Bubble();
      MiniBubbles.BubbleSpritesByColor sprites = ScriptableObject.CreateInstance<MiniBubbles.BubbleSpritesByColor>();
      // Each colour fills a field named colour + "Sprite", for example redSprite. Each sprite
      // covers its whole 8×8 texture, with the pivot at the centre.
      foreach (string c in new[] { "red", "green", "blue", "yellow", "magenta" }) {
        Set(sprites, c + "Sprite", Sprite.Create(new Texture2D(8, 8), new Rect(0f, 0f, 8f, 8f), new Vector2(0.5f, 0.5f)));
      }
      Set(Add<MiniBubbles.Bubble>(b), "spritesByColor", sprites);
      Add<MiniBubbles.BubbleAnimatorController>(b);
      return b;
    }

    GameObject BubbleBackgroundTemplate() {
      // The background tile is a UI template with its own Image and Button.
      GameObject b = Template("BubbleBackground", true);
      Add<Image>(b);
      Add<Button>(b);
      Add<MiniBubbles.BubbleBackground>(b);
      return b;
    }

    void StoreTrails(Transform canvas) {
      // This screen's overdub holds GameOver.
      GameObject s = Screen(canvas, GameScreens.StoreTrails, GameScreens.GameOver);
      Label("Title", s.transform, "TRAILS");
      game_starLabels.Add(Label("Stars", s.transform, "0"));
      GameObject scroll = UI("Scroll", s.transform);
      Add<ScrollRect>(scroll);
      UIScrollController sc = Add<UIScrollController>(scroll);
      GameObject layout = UI("Layout", scroll.transform);
      // The layout is 600 by 1200, and rows sit 200 apart downward.
      layout.GetComponent<RectTransform>().sizeDelta = new Vector2(600f, 1200f);
      sc.layout = layout.transform;
      sc.offset = 100f;
      for (int i = 0; i < SkinNames.Length; i++) {
        string skin = SkinNames[i];
        GameObject row = UI("Trail_" + skin, layout.transform);
        // Row i sits at y = -200i, so the four skins sit at 0, -200, -400 and -600.
        row.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -200f * i);
        UIStoreTrailsButton t = Add<UIStoreTrailsButton>(row);
        t.ide = skin;
        t.priceStars = SkinPrices[i];
        t.frame = UI("Frame", row.transform).transform;
        t.frameWhite = UI("FrameWhite", row.transform).transform;
        // Button names carry the skin. For example, "click Buy_red" or "click Select_gold". Buy
        // and Select call the same SelectTrail. Current has no listener.
        t.buttonBuy = Btn("Buy_" + skin, row.transform, t.SelectTrail);
        Label("Price", t.buttonBuy.transform, "");
        t.buttonSelect = Btn("Select_" + skin, row.transform, t.SelectTrail);
        t.buttonCurrent = Btn("Current_" + skin, row.transform, null);
      }
      Button close = Btn("CloseButton", s.transform, ui.TappedClose);
      First(s, close);
    }

    void StoreStars(Transform canvas) {
      // This screen's overdub holds both GameOver and StoreTrails.
      GameObject s = Screen(canvas, GameScreens.StoreStars, GameScreens.GameOver, GameScreens.StoreTrails);
      Label("Title", s.transform, "STARS");
      game_starLabels.Add(Label("Stars", s.transform, "0"));
      UIStoreStarsController c = Add<UIStoreStarsController>(s);
      c.storeStatus = Label("StoreStatus", s.transform, "Loading ...");
      GameObject scroll = UI("Scroll", s.transform);
      c.scrollRect = scroll.transform;
      // Each name becomes one 300×100 button, made by StoreButton in this order.
      string[] names = { "Buy200", "Buy700", "Buy1600", "Buy3000" };
      c.buttons = new UIStoreStarsButton[names.Length];
      for (int i = 0; i < names.Length; i++) {
        c.buttons[i] = StoreButton(names[i], scroll.transform);
      }
      First(s, Btn("CloseButton", s.transform, ui.TappedClose));
    }

    void RemoveAds(Transform canvas) {
      GameObject s = Screen(canvas, GameScreens.RemoveAds);
      Label("Title", s.transform, "REMOVE ADS");
      UIRemoveAdsController c = Add<UIRemoveAdsController>(s);
      c.storeStatus = Label("StoreStatus", s.transform, "Loading ...");
      GameObject group = UI("Buttons", s.transform);
      c.buttonsGroup = group.transform;
      c.button = StoreButton("BuyRemoveAds", group.transform);
      // The restore button sits in the same group as the buy button.
      Btn("RestoreButton", group.transform, c.RestorePurchases);
      First(s, Btn("CloseButton", s.transform, ui.TappedClose));
    }

    /// <summary>
    /// The listener is added after the store component exists on the same object. The price label
    /// is 200×80 with font size 40.
    /// </summary>
    UIStoreStarsButton StoreButton(string name, Transform parent) {
      Button b = Btn(name, parent, null);
      b.GetComponent<RectTransform>().sizeDelta = new Vector2(300f, 100f);
      UIStoreStarsButton sb = Add<UIStoreStarsButton>(b.gameObject);
      b.onClick.AddListener(sb.BuyProduct);
      Text price = Label("Price", b.transform, "");
      price.GetComponent<RectTransform>().sizeDelta = new Vector2(200f, 80f);
      price.fontSize = 40;
      sb.price = Add<UIStorePriceController>(price.gameObject);
      return sb;
    }

    /// <summary>
    /// Every best label joins bestLabels. Only the game-over one becomes game.bestScoreController,
    /// so a second call with true would replace the first.
    /// </summary>
    Text Best(Transform parent, bool gameOver) {
      Text t = Label("Best", parent, "");
      UIBestScore b = Add<UIBestScore>(t.gameObject);
      b.bestColor = Color.white;
      b.newBestColor = new Color(1f, 0.8f, 0.2f);
      bestLabels.Add(t);
      if (gameOver) {
        game.bestScoreController = b;
      }
      return t;
    }

    // An image that takes the current colour set's header or background colour when it is shown.
    static void Colored(Transform parent, string name, UIColorManager.UiTypes type) {
      // A plain UI image that takes its colour from UIColorManager.
      GameObject go = UI(name, parent);
      Add<Image>(go);
      Add<UIColorManager>(go).uiType = type;
    }

    /// <summary>
    /// Only the anchored position differs between the two orientations. Size, anchors, pivot and
    /// rotation are copied from the rect's current values into both, and the rect itself is placed
    /// at the portrait position.
    /// </summary>
    static void Orientation(UIOrientationController oc, RectTransform r, Vector3 portrait, Vector3 landscape) {
      r.anchoredPosition3D = portrait;
      oc.portraitRectAnchoredPosition3D = portrait;
      oc.landscapeRectAnchoredPosition3D = landscape;
      oc.portraitRectSizeDelta = oc.landscapeRectSizeDelta = r.sizeDelta;
      oc.portraitRectAnchoredMin = oc.landscapeRectAnchoredMin = r.anchorMin;
      oc.portraitRectAnchoredMax = oc.landscapeRectAnchoredMax = r.anchorMax;
      oc.portraitRectAnchoredPivot = oc.landscapeRectAnchoredPivot = r.pivot;
      oc.portraitRectRotation = oc.landscapeRectRotation = Quaternion.identity;
    }

    // ---------------------------------------------------------------- building blocks

    // Labels are collected while the UI is built and handed to GameController at the end.
    readonly List<Text> game_scoreLabels = new List<Text>();
    readonly List<Text> game_starLabels = new List<Text>();

    GameObject Root(string name, bool ui = false) {
      GameObject go = new GameObject(name);
      // Deactivated before any component is added, so Unity does not run Awake on components added
      // here.
      go.SetActive(false);
      if (ui) {
        // Adding a RectTransform replaces the object's plain Transform.
        go.AddComponent<RectTransform>();
      }
      roots.Add(go);
      return go;
    }

    static GameObject Child(string name, Transform parent) {
      GameObject go = new GameObject(name);
      // With worldPositionStays false, the child keeps its zero local position, so it sits at the
      // parent's origin.
      go.transform.SetParent(parent, false);
      return go;
    }

    static GameObject UI(string name, Transform parent) {
      GameObject go = new GameObject(name);
      // The RectTransform is added before parenting, so the object enters the canvas hierarchy
      // already as a UI element.
      go.AddComponent<RectTransform>();
      go.transform.SetParent(parent, false);
      return go;
    }

    GameObject Template(string name, bool ui = false) {
      // ui picks a RectTransform template. Either way, the template is parented under the inactive
      // Templates root.
      return ui ? UI(name, templates) : Child(name, templates);
    }

    static T Add<T>(GameObject go) where T : Component {
      return go.AddComponent<T>();
    }

    static Text Label(string name, Transform parent, string text) {
      Text t = Add<Text>(UI(name, parent));
      t.text = text;
      return t;
    }

    /// <summary>
    /// A null onClick leaves the button with no listener. Callers pass null when the handler's
    /// component is added to the button afterwards.
    /// </summary>
    static Button Btn(string name, Transform parent, UnityAction onClick) {
      GameObject go = UI(name, parent);
      Button b = Add<Button>(go);
      if (onClick != null) {
        b.onClick.AddListener(onClick);
      }
      return b;
    }

    // A button with a second Selectable for its label, as the games-login controller expects.
    static Button LabelledBtn(string name, Transform parent, UnityAction onClick) {
      Button b = Btn(name, parent, onClick);
      Add<Selectable>(UI("Label", b.transform));
      return b;
    }

    // Sets a serialized field, private or not, as the scene file would.
    static void Set(object target, string field, object value) {
      // Finds instance fields, public or not, on the runtime type. A private field declared only
      // in a base class is not found. A misspelled name makes GetField return null, so SetValue
      // then throws, and a value of the wrong type makes SetValue throw an ArgumentException.
      FieldInfo f = target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
      f.SetValue(target, value);
    }
  }
}
