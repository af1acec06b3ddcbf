// Stand-in for the game engine (UnityEngine): the frame loop that the engine runs, its messages
// (Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy), activation,
// destruction at the end of the frame, and Time. Internal: the host drives it through EngineHost.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
  public static class Time {
    public static float time { get; internal set; }
    public static float deltaTime { get; internal set; } = 1f / 60;
    public static float unscaledDeltaTime { get { return deltaTime; } }
    public static int frameCount { get; internal set; }
  }

  internal static class Engine {
    internal static readonly List<GameObject> gameObjects = new List<GameObject>();
    static readonly List<KeyValuePair<Object, float>> toDestroy = new List<KeyValuePair<Object, float>>();
    static readonly Dictionary<Type, Dictionary<string, MethodInfo>> methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();

    internal static MethodInfo FindMethod(Type type, string name) {
      Dictionary<string, MethodInfo> m;
      if (!methods.TryGetValue(type, out m)) {
        methods[type] = m = new Dictionary<string, MethodInfo>();
      }
      MethodInfo found;
      if (!m.TryGetValue(name, out found)) {
        for (Type t = type; found == null && t != null && t != typeof(Object); t = t.BaseType) {
          foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
            if (mi.Name == name && mi.GetParameters().Length <= 1 && !mi.IsAbstract) {
              found = mi;
              break;
            }
          }
        }
        m[name] = found;
      }
      return found;
    }

    // Calls a message if the object has it; an exception is logged and the loop goes on.
    internal static bool Send(object target, string message, object arg = null) {
      MethodInfo m = FindMethod(target.GetType(), message);
      if (m == null) {
        return false;
      }
      try {
        object[] args = m.GetParameters().Length == 0 ? null : new[] { arg };
        object r = m.Invoke(target, args);
        MonoBehaviour mb = target as MonoBehaviour;
        if (r is IEnumerator && mb != null) {
          mb.StartCoroutine((IEnumerator) r);
        }
      } catch (TargetInvocationException e) {
        Debug.LogException(e.InnerException);
      }
      return true;
    }

    internal static void SendMessage(GameObject go, string message, object arg) {
      if (!go.activeInHierarchy) {
        return;
      }
      foreach (Component c in go.components.ToArray()) {
        if (c is MonoBehaviour && !c.destroyed) {
          Send(c, message, arg);
        }
      }
    }

    static bool IsEnabled(Component c) {
      Behaviour b = c as Behaviour;
      return b == null || b.isEnabled;
    }

    // The game object has become active in the hierarchy (or the component was just added).
    internal static void Activate(Component c) {
      if (!c.awoken) {
        c.awoken = true;
        Send(c, "Awake");
      }
      if (!c.live && !c.destroyed && IsEnabled(c) && c.gameObject.activeInHierarchy) {
        c.live = true;
        Send(c, "OnEnable");
      }
    }

    static void Deactivate(Component c, bool stopRoutines) {
      if (stopRoutines) {
        Coroutines.StopAll(c);
      }
      if (c.live) {
        c.live = false;
        Send(c, "OnDisable");
      }
    }

    static void Subtree(Transform t, List<KeyValuePair<GameObject, bool>> l) {
      l.Add(new KeyValuePair<GameObject, bool>(t.gameObject, t.gameObject.activeInHierarchy));
      foreach (Transform c in t.children) {
        Subtree(c, l);
      }
    }

    // Applies a change (SetActive, SetParent) and sends OnEnable or OnDisable where the
    // objects' activity in the hierarchy changed.
    internal static void ChangeActivation(GameObject go, Action change) {
      List<KeyValuePair<GameObject, bool>> l = new List<KeyValuePair<GameObject, bool>>();
      Subtree(go.transform, l);
      change();
      foreach (KeyValuePair<GameObject, bool> p in l) {
        bool now = p.Key.activeInHierarchy;
        if (now == p.Value) {
          continue;
        }
        foreach (Component c in p.Key.components.ToArray()) {
          if (c.destroyed) {
            continue;
          }
          if (now && p.Key.activeInHierarchy) {
            Activate(c);
          } else if (!now) {
            Deactivate(c, true);
          }
        }
      }
    }

    internal static void ChangeEnabled(Behaviour b, bool value) {
      b.isEnabled = value;
      if (b.gameObject == null || !b.gameObject.activeInHierarchy) {
        return;
      }
      if (value) {
        Activate(b);
      } else {
        Deactivate(b, false);
      }
    }

    internal static void ScheduleDestroy(Object o, float delay) {
      toDestroy.Add(new KeyValuePair<Object, float>(o, Time.time + delay));
    }

    internal static void DestroyNow(Object o) {
      if (o.destroyed) {
        return;
      }
      GameObject go = o as GameObject;
      Component comp = o as Component;
      if (go != null) {
        List<KeyValuePair<GameObject, bool>> l = new List<KeyValuePair<GameObject, bool>>();
        Subtree(go.transform, l);
        foreach (KeyValuePair<GameObject, bool> p in l) {
          foreach (Component c in p.Key.components.ToArray()) {
            DestroyComponent(c);
          }
        }
        go.transform.parentTransform?.children.Remove(go.transform);
        foreach (KeyValuePair<GameObject, bool> p in l) {
          p.Key.destroyed = true;
          foreach (Component c in p.Key.components) {
            c.destroyed = true;
          }
        }
      } else if (comp != null) {
        if (comp is Transform) {
          Debug.LogError("Can't destroy Transform component of '" + comp.name + "'.");
          return;
        }
        DestroyComponent(comp);
        comp.destroyed = true;
        comp.gameObject.components.Remove(comp);
      } else {
        Send(o, "OnDisable");
        Send(o, "OnDestroy");
        o.destroyed = true;
      }
    }

    static void DestroyComponent(Component c) {
      Deactivate(c, true);
      Invokes.CancelAll(c);
      if (c.awoken) {
        Send(c, "OnDestroy");
      }
    }

    static Component[] Live() {
      List<Component> l = new List<Component>();
      foreach (GameObject go in gameObjects.ToArray()) {
        if (go.activeInHierarchy) {
          foreach (Component c in go.components) {
            if (c.live && !c.destroyed) {
              l.Add(c);
            }
          }
        }
      }
      return l.ToArray();
    }

    static void Pass(string message) {
      foreach (Component c in Live()) {
        if (c.live && c.started && !c.destroyed) {
          Send(c, message);
        }
      }
    }

    internal static void SendToAll(string message, object arg) {
      foreach (Component c in Live()) {
        if (c.live && !c.destroyed && c is MonoBehaviour) {
          Send(c, message, arg);
        }
      }
    }

    // One frame of the engine's loop.
    internal static void Frame() {
      Time.frameCount++;
      // Each frame advances time by exactly one target-frame interval (or 1/60). Unity advances it
      // by the measured real time.
      Time.deltaTime = Application.targetFrameRate > 0 ? 1f / Application.targetFrameRate : 1f / 60;
      Time.time += Time.deltaTime;
      Input.BeginFrame();
      foreach (Component c in Live()) {
        if (c.live && !c.started && !c.destroyed) {
          c.started = true;
          Send(c, "Start");
        }
      }
      // FixedUpdate runs exactly once per frame here. Unity runs it zero or more times per frame,
      // on its own fixed timestep.
      Pass("FixedUpdate");
      foreach (Component c in Live()) {
        Rigidbody r = c as Rigidbody;
        // This is the only physics: a non-kinematic body moves by its velocity. Unlike Unity,
        // there is no gravity, drag, force or collision.
        if (r != null && !r.isKinematic) {
          r.transform.position += r.velocity * Time.deltaTime;
        }
      }
      EventSystems.EventSystem.Process();
      Pass("Update");
      Invokes.Run();
      Coroutines.Run();
      foreach (Component c in Live()) {
        Animator a = c as Animator;
        if (a != null) {
          a.Evaluate();
        }
      }
      Pass("LateUpdate");
      EndOfFrame();
    }

    static void EndOfFrame() {
      List<KeyValuePair<Object, float>> due = toDestroy.FindAll(p => p.Value <= Time.time + 0.0001f);
      toDestroy.RemoveAll(p => p.Value <= Time.time + 0.0001f);
      foreach (KeyValuePair<Object, float> p in due) {
        if (p.Key) {
          DestroyNow(p.Key);
        }
      }
      if (due.Count > 0) {
        Object.all.RemoveAll(o => o.destroyed);
        gameObjects.RemoveAll(o => o.destroyed);
      }
    }
  }
}
