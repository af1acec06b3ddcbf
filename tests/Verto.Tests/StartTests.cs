using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

// J1-J3 through the start: the example run as a child process with a fresh data folder and typed
// commands, read back from its status lines.
public class StartTests {
	sealed class Game : IDisposable {
		readonly Process p;
		public Dictionary<string, string> S = new Dictionary<string, string>();

		public Game(string data) {
			// The example is built beside the tests, in the same configuration (bin/CONFIG/net10.0).
			DirectoryInfo bin = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
			DirectoryInfo root = bin;
			while (!File.Exists(Path.Combine(root.FullName, "Verto.csproj"))) {
				root = root.Parent;
			}
			string dll = Path.Combine(root.FullName, "example", "bin", bin.Parent.Name, bin.Name, "example.dll");
			ProcessStartInfo si = new ProcessStartInfo("dotnet") {
				RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
			};
			si.ArgumentList.Add(dll);
			si.ArgumentList.Add("--data");
			si.ArgumentList.Add(data);
			p = Process.Start(si);
			p.ErrorDataReceived += (s, e) => { };
			p.BeginErrorReadLine();
			Read();
		}

		// The lines up to and including the next status line, which is parsed into S.
		List<string> Read() {
			List<string> lines = new List<string>();
			string l;
			while ((l = p.StandardOutput.ReadLine()) != null) {
				if (l.StartsWith("screen=")) {
					S = new Dictionary<string, string>();
					foreach (Match m in Regex.Matches(l, "(\\w+)=(\"[^\"]*\"|\\S+)")) {
						S[m.Groups[1].Value] = m.Groups[2].Value.Trim('"');
					}
					return lines;
				}
				lines.Add(l);
			}
			throw new InvalidOperationException("the example ended: " + string.Join("\n", lines));
		}

		public Game Do(string cmd) {
			p.StandardInput.WriteLine(cmd);
			Read();
			return this;
		}

		public string this[string key] { get { return S[key]; } }
		public int Num(string key) { return S[key] == "" ? 0 : int.Parse(S[key]); }

		public float[] Pos() {
			return Array.ConvertAll(S["pos"].Split(','), v => float.Parse(v, CultureInfo.InvariantCulture));
		}

		// The player's tile and the tiles ahead: position, corner, star.
		public List<(float x, float z, bool corner, bool star)> Look() {
			p.StandardInput.WriteLine("look");
			Read();
			p.StandardInput.WriteLine("wait 0");
			List<(float, float, bool, bool)> r = new List<(float, float, bool, bool)>();
			foreach (string l in Read()) {
				string[] w = l.Trim().Split(' ');
				float[] v = Array.ConvertAll(w[1].Split(','), x => float.Parse(x, CultureInfo.InvariantCulture));
				r.Add((v[0], v[2], l.Contains(" corner"), l.Contains(" star")));
			}
			return r;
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

	static string Fresh() {
		string d = Path.Combine(Path.GetTempPath(), "verto-start-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(d);
		return d;
	}

	// Runs to the next corner ahead and taps on it, past its centre.
	static (bool star, int score, int stars) TurnAtNextCorner(Game g) {
		var path = g.Look();
		int k = path.FindIndex(1, t => t.corner);
		float[] p = g.Pos();
		// The way there is straight: its length is the larger of the two offsets.
		float d = Math.Max(Math.Abs(path[k].x - p[0]), Math.Abs(path[k].z - p[2]));
		int score = g.Num("score"), stars = g.Num("stars");
		g.Do("wait " + ((d + 0.1f) / 3.5f).ToString(CultureInfo.InvariantCulture)).Do("tap");
		return (path[k].star, score, stars);
	}

	[Fact]
	public void J1_FirstStartShowsHowToPlayThenMainHome() {
		string data = Fresh();
		using (Game g = new Game(data)) {
			Assert.Equal("HowToPlay", g["screen"]);
			g.Do("tap");
			Assert.Equal("MainHome", g["screen"]);
			Assert.Equal("0", g["stars"]);
			Assert.Equal("", g["best"]);
			Assert.Equal("RESET", g["level"]);
		}
		using (Game g = new Game(data)) {
			Assert.Equal("MainHome", g["screen"]);
		}
	}

	[Fact]
	public void J2_RunTurnsAtCornersScoresPicksStarsAndDiesOffThePath() {
		string data = Fresh();
		int best;
		using (Game g = new Game(data)) {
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
		using (Game g = new Game(data)) {
			Assert.Equal("MainHome", g["screen"]);
			Assert.Equal("BEST " + best, g["best"]);
		}
	}

	[Fact]
	public void J3_HomeFromGameOverRebuildsTheLevelAndPlaysAgain() {
		using (Game g = new Game(Fresh())) {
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
