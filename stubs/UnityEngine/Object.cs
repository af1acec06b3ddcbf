// Stand-in for the game engine (UnityEngine): objects, game objects and components.
// It renders nothing; it keeps the objects and calls the scripts' messages.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
  [Flags]
  public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSave = 52, HideAndDontSave = 61 }

  public class Object {
    internal static readonly List<Object> all = new List<Object>();
    internal bool destroyed;

    public string name;
    public HideFlags hideFlags;

    public Object() {
      all.Add(this);
    }

    // A destroyed object compares equal to null and is false as a bool.
    public static implicit operator bool(Object o) {
      return !ReferenceEquals(o, null) && !o.destroyed;
    }

    public static bool operator ==(Object a, Object b) {
      bool an = !a, bn = !b;
      if (an || bn) {
        return an && bn;
      }
      return ReferenceEquals(a, b);
    }

    public static bool operator !=(Object a, Object b) {
      return !(a == b);
    }

    public override bool Equals(object o) {
      return o is Object ? this == (Object) o : (o == null && !this);
    }

    public override int GetHashCode() {
      return base.GetHashCode();
    }

    public static Object FindObjectOfType(Type t) {
      foreach (Object o in all) {
        if (o && t.IsInstanceOfType(o) && (!(o is Component) || ((Component) o).gameObject.activeInHierarchy)) {
          return o;
        }
      }
      return null;
    }

    public static void DontDestroyOnLoad(Object o) {
    }
  }

  public class Component : Object {
    public GameObject gameObject { get; internal set; }

    public Transform transform {
      get { return gameObject.transform; }
    }
  }

  public class Behaviour : Component {
    public bool enabled = true;
  }

  public class MonoBehaviour : Behaviour {
    internal void SendToSelf(string message) {
      MethodInfo m = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
      if (m != null) {
        m.Invoke(this, null);
      }
    }
  }

  public class Transform : Component {
  }

  public class GameObject : Object {
    internal readonly List<Component> components = new List<Component>();
    public bool activeSelf { get; private set; }

    public GameObject(string name) {
      this.name = name;
      activeSelf = true;
      AddComponent<Transform>();
    }

    public bool activeInHierarchy {
      get { return activeSelf && !destroyed; }
    }

    public Transform transform {
      get { return (Transform) components[0]; }
    }

    public T AddComponent<T>() where T : Component, new() {
      T c = new T();
      c.gameObject = this;
      components.Add(c);
      MonoBehaviour mb = c as MonoBehaviour;
      if (mb != null && activeInHierarchy) {
        mb.SendToSelf("Awake");
        mb.SendToSelf("OnEnable");
      }
      return c;
    }
  }
}
