// Stand-in for the game engine (UnityEngine): the base Object with the engine's null semantics,
// Instantiate, Destroy and the object queries, and ScriptableObject.
using System;
using System.Collections.Generic;

namespace UnityEngine {
  [Flags]
  public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSave = 52, HideAndDontSave = 61 }

  public class Object {
    internal static readonly List<Object> all = new List<Object>();
    internal bool destroyed;
    string objName = "";

    public HideFlags hideFlags;

    // A component's name is its game object's name.
    public string name {
      get { Component c = this as Component; return c != null && c.gameObject != null ? c.gameObject.name : objName; }
      set { Component c = this as Component; if (c != null && c.gameObject != null) { c.gameObject.name = value; } else { objName = value; } }
    }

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

    static bool Found(Object o, Type t) {
      if (!o || !t.IsInstanceOfType(o)) {
        return false;
      }
      Component c = o as Component;
      return c == null ? !(o is GameObject) || ((GameObject) o).activeInHierarchy : c.gameObject.activeInHierarchy;
    }

    public static Object FindObjectOfType(Type t) {
      foreach (Object o in all) {
        if (Found(o, t)) {
          return o;
        }
      }
      return null;
    }

    public static T FindObjectOfType<T>() where T : Object {
      return (T) FindObjectOfType(typeof(T));
    }

    public static Object[] FindObjectsOfType(Type t) {
      return all.FindAll(o => Found(o, t)).ToArray();
    }

    public static T[] FindObjectsOfType<T>() where T : Object {
      return Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T) o);
    }

    /// <summary>
    /// This stub does nothing here, whereas the engine marks the object so that it survives loading
    /// a new scene.
    /// </summary>
    public static void DontDestroyOnLoad(Object o) {
    }

    // Destroy happens at the end of the frame, or once the delay has passed.
    public static void Destroy(Object o, float t = 0) {
      if (o) {
        Engine.ScheduleDestroy(o, t);
      }
    }

    public static Object Instantiate(Object original) {
      return Cloner.Clone(original, null);
    }

    public static T Instantiate<T>(T original) where T : Object {
      return (T) Cloner.Clone(original, null);
    }

    public static T Instantiate<T>(T original, Transform parent) where T : Object {
      return Instantiate(original, parent, false);
    }

    public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object {
      return (T) Cloner.Clone(original, t => t.SetParent(parent, worldPositionStays));
    }

    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
      return (T) Cloner.Clone(original, t => { t.position = position; t.rotation = rotation; });
    }

    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object {
      return (T) Cloner.Clone(original, t => { t.SetParent(parent, false); t.position = position; t.rotation = rotation; });
    }
  }

  public class ScriptableObject : Object {
    public static ScriptableObject CreateInstance(Type t) {
      ScriptableObject o = (ScriptableObject) Activator.CreateInstance(t);
      o.name = "";
      Engine.Send(o, "Awake");
      Engine.Send(o, "OnEnable");
      return o;
    }

    public static T CreateInstance<T>() where T : ScriptableObject {
      return (T) CreateInstance(typeof(T));
    }
  }
}
