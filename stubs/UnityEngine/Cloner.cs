// Stand-in for the game engine (UnityEngine): Instantiate's copy. It copies the whole object tree
// with its components and their serialized fields (a script's public or [SerializeField] fields;
// all of an engine component's fields but [NonSerialized] ones), pointing references inside the
// copied tree at the copies. Awake and OnEnable run once the whole tree is copied.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine {
  internal static class Cloner {
    internal static Object Clone(Object original, Action<Transform> place) {
      if (!original) {
        throw new ArgumentException("The Object you want to instantiate is null.");
      }
      GameObject go = original as GameObject ?? (original as Component)?.gameObject;
      Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
      if (go == null) {
        Object o = (Object) Activator.CreateInstance(original.GetType());
        map[original] = o;
        CopyFields(original, o, map);
        o.name = original.name + "(Clone)";
        Engine.Send(o, "Awake");
        Engine.Send(o, "OnEnable");
        return o;
      }
      List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
      GameObject copy = CopyTree(go.transform, null, map, pairs);
      copy.name = go.name + "(Clone)";
      foreach (KeyValuePair<Component, Component> p in pairs) {
        CopyFields(p.Key, p.Value, map);
      }
      place?.Invoke(copy.transform);
      foreach (KeyValuePair<Component, Component> p in pairs) {
        if (!p.Value.destroyed && p.Value.gameObject.activeInHierarchy) {
          Engine.Activate(p.Value);
        }
      }
      return (Object) map[original];
    }

    // Builds the copies, inactive to messages until the whole tree exists.
    static GameObject CopyTree(Transform t, Transform parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs) {
      GameObject src = t.gameObject;
      GameObject go = new GameObject(src.name);
      go.tag = src.tag;
      go.layer = src.layer;
      map[src] = go;
      if (t is RectTransform) {
        go.AddComponent<RectTransform>();
      }
      Transform ct = go.transform;
      map[t] = ct;
      pairs.Add(new KeyValuePair<Component, Component>(t, ct));
      ct.localPosition = t.localPosition;
      ct.localRotation = t.localRotation;
      ct.localScale = t.localScale;
      ct.parentTransform = parent;
      parent?.children.Add(ct);
      go.SetActiveQuietly(src.activeSelf);
      foreach (Component c in src.components) {
        if (c is Transform || c.destroyed) {
          continue;
        }
        Component cc = (Component) Activator.CreateInstance(c.GetType());
        cc.gameObject = go;
        go.components.Add(cc);
        map[c] = cc;
        pairs.Add(new KeyValuePair<Component, Component>(c, cc));
      }
      foreach (Transform child in t.children) {
        CopyTree(child, ct, map, pairs);
      }
      return go;
    }

    static bool IsEngine(Type t) {
      return t.Assembly == typeof(Object).Assembly;
    }

    static bool Serialized(FieldInfo f) {
      if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsStatic || f.IsLiteral || f.IsDefined(typeof(CompilerGeneratedAttribute), false)) {
        return false;
      }
      if (IsEngine(f.DeclaringType)) {
        return true;
      }
      if (f.IsInitOnly || (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false))) {
        return false;
      }
      return SerializableType(f.FieldType);
    }

    static bool SerializableType(Type t) {
      if (t.IsArray) {
        return SerializableType(t.GetElementType());
      }
      if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
        return SerializableType(t.GetGenericArguments()[0]);
      }
      // Lists and arrays count as serializable at any nesting here. Unity does not serialize a
      // list or array whose elements are themselves lists or arrays.
      return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || IsEngine(t)
        || (t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && !t.IsGenericType);
    }

    static void CopyFields(object from, object to, Dictionary<object, object> map) {
      for (Type t = from.GetType(); t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(object) && t != typeof(Transform); t = t.BaseType) {
        foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
          if (Serialized(f)) {
            f.SetValue(to, Copy(f.GetValue(from), map));
          }
        }
      }
      Behaviour b = from as Behaviour;
      if (b != null) {
        ((Behaviour) to).isEnabled = b.isEnabled;
      }
    }

    static object Copy(object v, Dictionary<object, object> map) {
      if (v == null) {
        return null;
      }
      Type t = v.GetType();
      object mapped;
      if (v is Object) {
        return map.TryGetValue(v, out mapped) ? mapped : v;
      }
      if (t.IsPrimitive || t.IsEnum || v is string || (t.IsValueType && IsEngine(t))) {
        return v;
      }
      // Runtime listeners added with AddListener are copied here, and pointed at the copies. In
      // Unity they are not serialized, so an instantiated copy keeps only the persistent
      // listeners.
      if (v is UnityEventBase) {
        // Listeners on objects inside the copied tree are pointed at the copies.
        UnityEventBase e = (UnityEventBase) Activator.CreateInstance(t);
        foreach (Delegate d in ((UnityEventBase) v).listeners) {
          e.listeners.Add(d.Target != null && map.TryGetValue(d.Target, out mapped) ? Delegate.CreateDelegate(d.GetType(), mapped, d.Method) : d);
        }
        return e;
      }
      if (v is Array) {
        Array a = (Array) ((Array) v).Clone();
        for (int i = 0; i < a.Length; i++) {
          a.SetValue(Copy(a.GetValue(i), map), i);
        }
        return a;
      }
      if (v is IList && t.IsGenericType) {
        IList l = (IList) Activator.CreateInstance(t);
        foreach (object o in (IList) v) {
          l.Add(Copy(o, map));
        }
        return l;
      }
      if (!IsEngine(t) && t.IsDefined(typeof(SerializableAttribute), false)) {
        object c = t.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(t) : RuntimeHelpers.GetUninitializedObject(t);
        // Nested [Serializable] objects are copied to any depth here. Unity stops serializing such
        // nesting beyond a fixed depth limit.
        CopyFields(v, c, map);
        return c;
      }
      return v;
    }
  }
}
