// Stand-in for the game engine (UnityEngine): game objects, components and behaviours.
// It keeps the objects and their components and calls the scripts' messages.
using System;
using System.Collections.Generic;

namespace UnityEngine {
  public class GameObject : Object {
    internal readonly List<Component> components = new List<Component>();
    bool active = true;
    public string tag = "Untagged";
    public int layer;

    public GameObject() : this("New Game Object") {
    }

    public GameObject(string name, params Type[] types) {
      this.name = name;
      Engine.gameObjects.Add(this);
      AddComponent<Transform>();
      foreach (Type t in types) {
        AddComponent(t);
      }
    }

    public bool activeSelf {
      get { return active; }
    }

    public bool activeInHierarchy {
      get {
        if (destroyed || !active) {
          return false;
        }
        Transform p = transform.parent;
        return p == null || p.gameObject.activeInHierarchy;
      }
    }

    public Transform transform {
      get { return (Transform) components[0]; }
    }

    public GameObject gameObject {
      get { return this; }
    }

    internal void SetActiveQuietly(bool value) {
      active = value;
    }

    public void SetActive(bool value) {
      if (value == active) {
        return;
      }
      Engine.ChangeActivation(this, () => active = value);
    }

    /// <summary>
    /// Compares the text only, so a tag that is not defined simply gives false here, where Unity
    /// reports an error.
    /// </summary>
    public bool CompareTag(string t) {
      return tag == t;
    }

    public Component AddComponent(Type t) {
      if (t == typeof(RectTransform) && !(components[0] is RectTransform)) {
        // A RectTransform takes the place of the plain Transform.
        RectTransform rt = new RectTransform();
        rt.gameObject = this;
        rt.TakeOver(transform);
        components[0] = rt;
        return rt;
      }
      foreach (object a in t.GetCustomAttributes(typeof(RequireComponent), true)) {
        RequireComponent r = (RequireComponent) a;
        foreach (Type rt in new[] { r.m_Type0, r.m_Type1, r.m_Type2 }) {
          if (rt != null && GetComponent(rt) == null) {
            AddComponent(rt);
          }
        }
      }
      Component c = (Component) Activator.CreateInstance(t);
      c.gameObject = this;
      components.Add(c);
      if (activeInHierarchy) {
        Engine.Activate(c);
      }
      return c;
    }

    public T AddComponent<T>() where T : Component {
      return (T) AddComponent(typeof(T));
    }

    public Component GetComponent(Type t) {
      foreach (Component c in components) {
        if (t.IsInstanceOfType(c) && !c.destroyed) {
          return c;
        }
      }
      return null;
    }

    public T GetComponent<T>() {
      return (T) (object) GetComponent(typeof(T));
    }

    public T[] GetComponents<T>() {
      List<T> l = new List<T>();
      Collect(l, false);
      return l.ToArray();
    }

    internal void Collect<T>(List<T> l, bool deep, bool includeInactive = true) {
      if (!includeInactive && !activeInHierarchy) {
        return;
      }
      foreach (Component c in components) {
        if (c is T && !c.destroyed) {
          l.Add((T) (object) c);
        }
      }
      if (deep) {
        foreach (Transform child in transform.children) {
          child.gameObject.Collect(l, true, includeInactive);
        }
      }
    }

    public T GetComponentInChildren<T>(bool includeInactive = false) {
      T[] l = GetComponentsInChildren<T>(includeInactive);
      return l.Length > 0 ? l[0] : default(T);
    }

    public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
      List<T> l = new List<T>();
      Collect(l, true, includeInactive);
      return l.ToArray();
    }

    public T GetComponentInParent<T>() {
      for (Transform t = transform; t != null; t = t.parent) {
        if (t.gameObject.activeInHierarchy) {
          T c = t.gameObject.GetComponent<T>();
          if (c != null) {
            return c;
          }
        }
      }
      return default(T);
    }

    /// <summary>
    /// A message that no component handles is silently ignored here. With Unity's default options,
    /// SendMessage logs an error when there is no receiver.
    /// </summary>
    public void SendMessage(string methodName, object value = null) {
      Engine.SendMessage(this, methodName, value);
    }

    public void SendMessageUpwards(string methodName, object value = null) {
      for (Transform t = transform; t != null; t = t.parent) {
        Engine.SendMessage(t.gameObject, methodName, value);
      }
    }
  }

  public class Component : Object {
    internal bool awoken, live, started;

    public GameObject gameObject { get; internal set; }

    public Transform transform {
      get { return gameObject.transform; }
    }

    public Component GetComponent(Type t) {
      return gameObject.GetComponent(t);
    }

    public T GetComponent<T>() {
      return gameObject.GetComponent<T>();
    }

    public T[] GetComponents<T>() {
      return gameObject.GetComponents<T>();
    }

    public T GetComponentInChildren<T>(bool includeInactive = false) {
      return gameObject.GetComponentInChildren<T>(includeInactive);
    }

    public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
      return gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public T GetComponentInParent<T>() {
      return gameObject.GetComponentInParent<T>();
    }

    public void SendMessage(string methodName, object value = null) {
      gameObject.SendMessage(methodName, value);
    }

    public void SendMessageUpwards(string methodName, object value = null) {
      gameObject.SendMessageUpwards(methodName, value);
    }
  }

  public class Behaviour : Component {
    internal bool isEnabled = true;

    public bool enabled {
      get { return isEnabled; }
      set {
        if (value != isEnabled) {
          Engine.ChangeEnabled(this, value);
        }
      }
    }

    public bool isActiveAndEnabled {
      get { return isEnabled && gameObject != null && gameObject.activeInHierarchy; }
    }
  }

  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  public class RequireComponent : Attribute {
    public Type m_Type0, m_Type1, m_Type2;

    public RequireComponent(Type t) {
      m_Type0 = t;
    }

    public RequireComponent(Type t, Type t1) : this(t) {
      m_Type1 = t1;
    }

    public RequireComponent(Type t, Type t1, Type t2) : this(t, t1) {
      m_Type2 = t2;
    }
  }
}
