// Stand-in for the game engine (UnityEngine): Transform, with a real parent and child hierarchy
// and local and world values, and RectTransform, whose layout fields are plain values.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
  public class Transform : Component, IEnumerable {
    internal Transform parentTransform;
    internal readonly List<Transform> children = new List<Transform>();
    public Vector3 localPosition;
    public Quaternion localRotation = Quaternion.identity;
    public Vector3 localScale = Vector3.one;

    internal void TakeOver(Transform t) {
      localPosition = t.localPosition;
      localRotation = t.localRotation;
      localScale = t.localScale;
      parentTransform = t.parentTransform;
      children.AddRange(t.children);
      foreach (Transform c in children) {
        c.parentTransform = this;
      }
      if (parentTransform != null) {
        parentTransform.children[parentTransform.children.IndexOf(t)] = this;
      }
      awoken = live = started = true;
      t.destroyed = true;
    }

    public Transform parent {
      get { return parentTransform; }
      set { SetParent(value, true); }
    }

    public Transform root {
      get { return parentTransform == null ? this : parentTransform.root; }
    }

    public int childCount {
      get { return children.Count; }
    }

    public Vector3 position {
      get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
      set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
    }

    public Quaternion rotation {
      get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
      set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
    }

    public Vector3 eulerAngles {
      get { return rotation.eulerAngles; }
      set { rotation = Quaternion.Euler(value); }
    }

    public Vector3 lossyScale {
      get { return parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); }
    }

    public void SetParent(Transform p) {
      SetParent(p, true);
    }

    public void SetParent(Transform p, bool worldPositionStays) {
      if (p == parentTransform) {
        return;
      }
      Vector3 pos = position, scale = lossyScale;
      Quaternion rot = rotation;
      Engine.ChangeActivation(gameObject, () => {
        parentTransform?.children.Remove(this);
        parentTransform = p;
        p?.children.Add(this);
      });
      if (worldPositionStays) {
        position = pos;
        rotation = rot;
        Vector3 ps = p == null ? Vector3.one : p.lossyScale;
        localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
      }
    }

    static float Div(float a, float b) {
      return b == 0 ? 0 : a / b;
    }

    public Vector3 TransformPoint(Vector3 p) {
      Vector3 v = localPosition + localRotation * Vector3.Scale(localScale, p);
      return parentTransform == null ? v : parentTransform.TransformPoint(v);
    }

    public Vector3 InverseTransformPoint(Vector3 p) {
      Vector3 v = parentTransform == null ? p : parentTransform.InverseTransformPoint(p);
      v = Quaternion.Inverse(localRotation) * (v - localPosition);
      return new Vector3(Div(v.x, localScale.x), Div(v.y, localScale.y), Div(v.z, localScale.z));
    }

    public Vector3 TransformDirection(Vector3 d) {
      return rotation * d;
    }

    public Vector3 InverseTransformVector(Vector3 v) {
      return InverseTransformPoint(v) - InverseTransformPoint(Vector3.zero);
    }

    public Transform GetChild(int index) {
      return children[index];
    }

    // A path of child names separated by '/'.
    public Transform Find(string path) {
      Transform t = this;
      foreach (string part in path.Split('/')) {
        t = t.children.Find(c => c.name == part);
        if (t == null) {
          return null;
        }
      }
      return t;
    }

    public Transform FindChild(string path) {
      return Find(path);
    }

    public bool IsChildOf(Transform p) {
      for (Transform t = this; t != null; t = t.parentTransform) {
        if (t == p) {
          return true;
        }
      }
      return false;
    }

    public IEnumerator GetEnumerator() {
      return children.ToArray().GetEnumerator();
    }
  }

  public class RectTransform : Transform {
    public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
    public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
    public Vector2 pivot = new Vector2(0.5f, 0.5f);
    public Vector2 sizeDelta = new Vector2(100, 100);

    // The position relative to the anchors, kept as the local position's x and y.
    public Vector2 anchoredPosition {
      // This stub makes anchoredPosition equal to localPosition, whereas the engine derives
      // localPosition from it plus the anchors' place in the parent's rect and the pivot.
      get { return new Vector2(localPosition.x, localPosition.y); }
      set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
    }

    public Vector3 anchoredPosition3D {
      get { return localPosition; }
      set { localPosition = value; }
    }

    public Rect rect {
      // The size here is sizeDelta alone, and the anchors are ignored, whereas in the engine
      // stretched anchors (anchorMin differing from anchorMax) add the parent rect's size.
      get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); }
    }
  }
}
