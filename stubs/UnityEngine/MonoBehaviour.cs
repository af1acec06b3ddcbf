// Stand-in for the game engine (UnityEngine): MonoBehaviour with coroutines (yield return null,
// WaitForSeconds, a nested IEnumerator or Coroutine, yield break) and Invoke by name.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
  public class MonoBehaviour : Behaviour {
    public Coroutine StartCoroutine(IEnumerator routine) {
      if (!gameObject.activeInHierarchy) {
        Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
        return null;
      }
      return Coroutines.Start(this, routine);
    }

    public void StopCoroutine(IEnumerator routine) {
      Coroutines.Stop(this, c => c.stack.Count > 0 && c.stack.ToArray()[c.stack.Count - 1] == routine);
    }

    public void StopAllCoroutines() {
      Coroutines.StopAll(this);
    }

    public void Invoke(string methodName, float time) {
      Invokes.Add(this, methodName, time);
    }
  }

  public class YieldInstruction {
  }

  public sealed class WaitForSeconds : YieldInstruction {
    internal readonly float seconds;

    public WaitForSeconds(float seconds) {
      this.seconds = seconds;
    }
  }

  public sealed class Coroutine : YieldInstruction {
    internal MonoBehaviour owner;
    internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
    internal object waitFor;
    internal float resumeAt;
    internal int frame;
    internal bool done;
  }

  internal static class Coroutines {
    static readonly List<Coroutine> running = new List<Coroutine>();

    internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine) {
      Coroutine c = new Coroutine { owner = owner };
      c.stack.Push(routine);
      running.Add(c);
      Step(c);
      return c;
    }

    // Runs the coroutine up to its next yield.
    static void Step(Coroutine c) {
      while (!c.done) {
        IEnumerator top = c.stack.Peek();
        bool more;
        try {
          more = top.MoveNext();
        } catch (Exception e) {
          Debug.LogException(e);
          c.done = true;
          break;
        }
        if (c.done) {
          break;
        }
        if (!more) {
          c.stack.Pop();
          c.done = c.stack.Count == 0;
          continue;
        }
        object y = top.Current;
        if (y is IEnumerator) {
          c.stack.Push((IEnumerator) y);
          continue;
        }
        c.waitFor = y;
        c.frame = Time.frameCount;
        WaitForSeconds w = y as WaitForSeconds;
        c.resumeAt = w != null ? Time.time + w.seconds : 0;
        return;
      }
      running.Remove(c);
    }

    static bool Ready(Coroutine c) {
      Coroutine other = c.waitFor as Coroutine;
      if (other != null) {
        return other.done;
      }
      return Time.frameCount > c.frame && Time.time + 0.0001f >= c.resumeAt;
    }

    internal static void Run() {
      foreach (Coroutine c in running.ToArray()) {
        if (!c.done && c.owner && Ready(c)) {
          Step(c);
        }
      }
    }

    internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> which) {
      foreach (Coroutine c in running.ToArray()) {
        if (c.owner == (object) owner && which(c)) {
          c.done = true;
          running.Remove(c);
        }
      }
    }

    internal static void StopAll(Component owner) {
      MonoBehaviour mb = owner as MonoBehaviour;
      if (mb != null) {
        Stop(mb, c => true);
      }
    }
  }

  internal static class Invokes {
    class Call {
      internal MonoBehaviour owner;
      internal string method;
      internal float at;
    }

    static readonly List<Call> calls = new List<Call>();

    internal static void Add(MonoBehaviour owner, string method, float time) {
      calls.Add(new Call { owner = owner, method = method, at = Time.time + time });
    }

    internal static void Run() {
      foreach (Call c in calls.ToArray()) {
        if (!c.owner) {
          calls.Remove(c);
        } else if (Time.time + 0.0001f >= c.at && calls.Contains(c)) {
          calls.Remove(c);
          Engine.Send(c.owner, c.method);
        }
      }
    }

    internal static void CancelAll(Component owner) {
      calls.RemoveAll(c => c.owner == (object) owner);
    }
  }
}
