using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using NativeComm.storage;
using UnityEngine;
using Xunit;

// J4 Save Me, J5 pause and restore, J6 back, through the start: the example run as a child
// process on a data folder, with stars or a saved state written beforehand as VCore keeps them.
public class SaveMeTests {
  sealed class Run : IDisposable {
    public readonly Process p;
    Dictionary<string, string> s = new Dictionary<string, string>();

    public Run(string data) {
      DirectoryInfo bin = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)), root = bin;
      while (!File.Exists(Path.Combine(root.FullName, "Verto.csproj"))) {
        root = root.Parent;
      }
      ProcessStartInfo si = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
      si.ArgumentList.Add(Path.Combine(root.FullName, "example", "bin", bin.Parent.Name, bin.Name, "example.dll"));
      si.ArgumentList.Add("--data");
      si.ArgumentList.Add(data);
      p = Process.Start(si);
      p.ErrorDataReceived += (o, e) => { };
      p.BeginErrorReadLine();
      Read();
    }

    // The lines before the next status line, which is parsed.
    List<string> Read() {
      List<string> lines = new List<string>();
      for (string l; (l = p.StandardOutput.ReadLine()) != null; lines.Add(l)) {
        if (l.StartsWith("screen=")) {
          s = Regex.Matches(l, "(\\w+)=(\"[^\"]*\"|\\S+)").ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value.Trim('"'));
          return lines;
        }
      }
      throw new InvalidOperationException("the example ended: " + string.Join("\n", lines));
    }

    public Run Do(params string[] cmds) {
      foreach (string c in cmds) {
        p.StandardInput.WriteLine(c);
        Read();
      }
      return this;
    }

    // What a show or look prints after its status line.
    public List<string> Out(string cmd) {
      Do(cmd).p.StandardInput.WriteLine("wait 0");
      return Read();
    }

    public string this[string key] { get { return s[key]; } }
    public int Num(string key) { return s[key] == "" ? 0 : int.Parse(s[key]); }
    public float[] Pos() { return Array.ConvertAll(s["pos"].Split(','), v => float.Parse(v, CultureInfo.InvariantCulture)); }

    // The player's tile and the tiles ahead: x, z, corner.
    public List<(float x, float z, bool corner)> Look() {
      return Out("look").Select(l => {
        float[] v = Array.ConvertAll(l.Trim().Split(' ')[1].Split(','), x => float.Parse(x, CultureInfo.InvariantCulture));
        return (v[0], v[2], l.Contains(" corner"));
      }).ToList();
    }

    // Runs to the next corner and taps on it, past its centre.
    public void Turn() {
      var path = Look();
      var c = path[path.FindIndex(1, t => t.corner)];
      float[] at = Pos();
      float d = Math.Max(Math.Abs(c.x - at[0]), Math.Abs(c.z - at[2]));
      Do("wait " + ((d + 0.1f) / 3.5f).ToString(CultureInfo.InvariantCulture), "tap");
    }

    // Runs off the path; Game Over follows after 1 s.
    public void Die() {
      for (int i = 0; i < 80 && s["level"] != "STOP"; i++) {
        Do("wait 0.1");
      }
      Do("wait 2");
      Assert.Equal("GameOver", s["screen"]);
    }

    // The player is shown when its tiles are, and runs 0.2 s later.
    public void RunsAgain() {
      for (int i = 0; i < 60 && s["player"].EndsWith("(hidden)"); i++) {
        Do("wait 0.05");
      }
      Assert.Equal("Idle", s["player"]);
      Do("wait 0.25");
      Assert.Equal("Active", s["player"]);
      Assert.Equal("IN_GAME", s["level"]);
    }

    public void Dispose() {
      try {
        p.StandardInput.Close();
        if (!p.WaitForExit(5000)) {
          p.Kill();
        }
      } catch (InvalidOperationException) {
      }
    }
  }

  const string Name = "privateds", Key = "STORAGE_ENCRYPTION_KEY";

  // A fresh data folder, with these values written into VCore's encrypted storage.
  static string Fresh(params object[] kv) {
    string d = Path.Combine(Path.GetTempPath(), "verto-saveme-" + Guid.NewGuid().ToString("N"));
    Directory.CreateDirectory(d);
    string old = Application.persistentDataPath;
    EngineHost.SetPersistentDataPath(d);
    try {
      if (kv.Length > 0) {
        EncryptedStorage st = new EncryptedStorage(Name, Key, false);
        for (int i = 0; i < kv.Length; i += 2) {
          st.set((string) kv[i], kv[i + 1]);
        }
        st.commit();
        NC.Eventually(() => new EncryptedStorage(Name, Key, false).get((string) kv[0], (object) null) != null);
      }
    } finally {
      EngineHost.SetPersistentDataPath(old);
    }
    return d;
  }

  static object Stored(string data, string key) {
    string old = Application.persistentDataPath;
    EngineHost.SetPersistentDataPath(data);
    try {
      return new EncryptedStorage(Name, Key, false).get(key, (object) null);
    } finally {
      EngineHost.SetPersistentDataPath(old);
    }
  }

  [Fact]
  public void J4_SaveMeCostsRisingStarsAndGoesOnFromWhereThePlayerDied() {
    using (Run g = new Run(Fresh("stars", 500))) {
      g.Do("tap", "click PlayButton", "wait 1").Turn();
      g.Die();
      Assert.Contains("  label SaveMeStars \"100\"", g.Out("show"));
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
      Assert.Equal("StoreStars", g.Do("click SaveMeButton")["screen"]);
      Assert.Equal(stars, g.Num("stars"));
    }
  }

  [Fact]
  public void J5_PauseSavesTheRunAndContinueResumesItAlsoAfterANewStart() {
    string data = Fresh();
    int score;
    using (Run g = new Run(data)) {
      g.Do("tap", "click PlayButton", "wait 1").Turn();
      score = g.Num("score");
      var at = g.Look()[0];
      g.Do("pause");
      Assert.Equal("PauseMenu", g["screen"]);
      Assert.Equal("PAUSE", g["level"]);
      g.Do("resume", "wait 1");
      Assert.Equal("PauseMenu", g["screen"]);

      g.Do("click ContinueButton");
      Assert.Equal("GamePlay", g["screen"]);
      Assert.InRange(g.Look().FindIndex(t => t.x == at.x && t.z == at.z), 0, 2);
      g.RunsAgain();
      Assert.Equal(score, g.Num("score"));
      g.Turn();
      score = g.Num("score");
      g.Do("pause");
    }
    using (Run g = new Run(data)) {
      Assert.Equal("PauseMenu", g["screen"]);
      Assert.Equal(score, g.Num("score"));
      g.Do("click ContinueButton").RunsAgain();
      g.Turn();
      Assert.True(g.Num("score") > score);
    }
  }

  [Fact]
  public void ARunSavedAfterADeathStartsAgainOnGameOverWithItsSaveMeCost() {
    string data = Fresh("stars", 500);
    int score;
    using (Run g = new Run(data)) {
      g.Do("tap", "click PlayButton", "wait 1").Turn();
      g.Die();
      g.Do("click SaveMeButton").RunsAgain();
      g.Die();
      score = g.Num("score");
      g.Do("pause");
    }
    using (Run g = new Run(data)) {
      Assert.Equal("GameOver", g["screen"]);
      Assert.Equal(score, g.Num("score"));
      Assert.Contains("  label SaveMeStars \"200\"", g.Do("wait 0.1").Out("show"));
    }
  }

  [Fact]
  public void ASavedStateThatCannotBeReadIsDroppedForAFreshStart() {
    string data = Fresh("gstate", "0s1|0|x", "gsdied", false);
    using (Run g = new Run(data)) {
      Assert.Equal("HowToPlay", g["screen"]);
      Assert.Equal("RESET", g["level"]);
      Assert.Equal("MainHome", g.Do("tap")["screen"]);
    }
    Assert.Null(Stored(data, "gstate"));
  }

  [Fact]
  public void J6_BackInARunWarnsFirstAndASecondBackWithinTwoSecondsGoesHome() {
    using (Run g = new Run(Fresh())) {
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
      Assert.Equal("VOID", g["level"]);
      g.Do("wait 3");
      Assert.Equal("MainHome", g["screen"]);
      Assert.Equal("RESET", g["level"]);
      Assert.Equal("Idle", g["player"]);
    }
  }

  [Fact]
  public void BackFromGameOverAndPauseGoesHomeFromCreditsToOptionsClosesAnOverlayAndQuitsOnHome() {
    using (Run g = new Run(Fresh())) {
      g.Do("tap", "click PlayButton", "wait 1", "pause", "key Cancel", "wait 3");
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
      g.p.StandardInput.WriteLine("key Cancel");
      Assert.True(g.p.WaitForExit(5000));
    }
  }
}
