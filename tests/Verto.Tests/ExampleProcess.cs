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

// The start (example/) run as a child process on a data folder, with typed commands; after each
// command it prints a status line (screen=... score=... stars=...), read back as key=value pairs.
sealed class ExampleProcess : IDisposable {
	public readonly Process p;
	Dictionary<string, string> s = new Dictionary<string, string>();

	public ExampleProcess(string data) {
		// The example is built beside the tests, in the same configuration (bin/CONFIG/net10.0).
		DirectoryInfo bin = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)), root = bin;
		while (!File.Exists(Path.Combine(root.FullName, "Verto.csproj"))) {
			root = root.Parent;
		}
		ProcessStartInfo si = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
		foreach (string a in new[] { Path.Combine(root.FullName, "example", "bin", bin.Parent.Name, bin.Name, "example.dll"), "--data", data }) {
			si.ArgumentList.Add(a);
		}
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

	public ExampleProcess Do(params string[] cmds) {
		foreach (string c in cmds) {
			p.StandardInput.WriteLine(c);
			Read();
		}
		return this;
	}

	// What a `show` or `look` prints after its status line.
	public List<string> Out(string cmd) {
		Do(cmd).p.StandardInput.WriteLine("wait 0");
		return Read();
	}

	// The current screen's labels and buttons, as `show` prints them, without their indent.
	public List<string> Show() {
		return Out("show").ConvertAll(l => l.Trim());
	}

	public string this[string key] { get { return s[key]; } }
	public int Num(string key) { return s[key] == "" ? 0 : int.Parse(s[key]); }
	public float[] Pos() { return Array.ConvertAll(s["pos"].Split(','), v => float.Parse(v, CultureInfo.InvariantCulture)); }

	// The player's tile and the tiles ahead: x, z, corner, star.
	public List<(float x, float z, bool corner, bool star)> Look() {
		return Out("look").Select(l => {
			float[] v = Array.ConvertAll(l.Trim().Split(' ')[1].Split(','), x => float.Parse(x, CultureInfo.InvariantCulture));
			return (v[0], v[2], l.Contains(" corner"), l.Contains(" star"));
		}).ToList();
	}

	// Runs to the next corner ahead and taps on it, past its centre; gives whether the corner
	// holds a star, and the time waited.
	public (bool star, float wait) Turn() {
		var path = Look();
		var c = path[path.FindIndex(1, t => t.corner)];
		float[] at = Pos();
		// The way there is straight: its length is the larger of the two offsets.
		float wait = (Math.Max(Math.Abs(c.x - at[0]), Math.Abs(c.z - at[2])) + 0.1f) / 3.5f;
		Do("wait " + wait.ToString(CultureInfo.InvariantCulture), "tap");
		return (c.star, wait);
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

// A data folder for the example, and VCore's encrypted storage in it.
static class ExampleData {
	const string Name = "privateds", Key = "STORAGE_ENCRYPTION_KEY";

	// A fresh folder, with these values (key, value, ...) written as VCore keeps them.
	public static string Fresh(params object[] kv) {
		string d = Path.Combine(Path.GetTempPath(), "verto-example-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(d);
		return In(d, () => {
			if (kv.Length > 0) {
				EncryptedStorage st = new EncryptedStorage(Name, Key, false);
				for (int i = 0; i < kv.Length; i += 2) {
					st.set((string) kv[i], kv[i + 1]);
				}
				st.commit();
				NC.Eventually(() => new EncryptedStorage(Name, Key, false).get((string) kv[0], (object) null) != null);
			}
			return d;
		});
	}

	// A value VCore keeps in the folder.
	public static object Stored(string data, string key) {
		return In(data, () => new EncryptedStorage(Name, Key, false).get(key, (object) null));
	}

	// A value the game keeps in its public storage in the folder.
	public static object Public(string data, string key) {
		return In(data, () => new Storage("pstor").get(key, (object) null));
	}

	// `f`, with the engine's data folder set to `dir`, and put back.
	static T In<T>(string dir, Func<T> f) {
		string old = Application.persistentDataPath;
		EngineHost.SetPersistentDataPath(dir);
		try {
			return f();
		} finally {
			EngineHost.SetPersistentDataPath(old);
		}
	}
}
