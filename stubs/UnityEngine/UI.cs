// Stand-in for the game engine's UI (UnityEngine.UI, with Canvas and CanvasGroup): graphics keep
// their values and draw nothing; Button invokes onClick when clicked or submitted while it is
// active and interactable (a parent CanvasGroup can block that); selection goes through the
// EventSystem, and automatic navigation picks the nearest selectable in the direction moved.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine {
  public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

  public class Canvas : Behaviour {
    public RenderMode renderMode;
    public Camera worldCamera;
  }

  public class CanvasGroup : Behaviour {
    public float alpha = 1;
    public bool interactable = true;
    public bool ignoreParentGroups;
  }

  public class Sprite : Object {
    public Texture2D texture;
    public Rect rect;

    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) {
      // The pivot argument is dropped in this stub, while the engine's Sprite.Create keeps it as
      // the sprite's pivot.
      return new Sprite { texture = texture, rect = rect };
    }
  }
}

namespace UnityEngine.UI {
  public class Graphic : UIBehaviour {
    public Color color = Color.white;
    Material m_Material;
    static Material defaultMaterial;

    // As the engine's: the default UI material while none is set.
    public Material material {
      get { return m_Material ?? (defaultMaterial = defaultMaterial ?? new Material(Shader.Find("UI/Default"))); }
      set { m_Material = value; }
    }
  }

  public class MaskableGraphic : Graphic {
  }

  public class Text : MaskableGraphic {
    public string text = "";
    public int fontSize = 14;
    public bool supportRichText = true;

    // Without a font: half the font size for each character shown (rich text tags not counted).
    public float preferredWidth {
      get {
        string shown = supportRichText ? System.Text.RegularExpressions.Regex.Replace(text ?? "", "<[^>]*>", "") : text ?? "";
        return shown.Length * fontSize * 0.5f;
      }
    }
  }

  public class Image : MaskableGraphic {
    public Sprite sprite;
  }

  public class RawImage : MaskableGraphic {
    public Texture texture;
  }

  public struct ColorBlock {
    public Color normalColor, highlightedColor, disabledColor;

    public static ColorBlock defaultColorBlock {
      get {
        return new ColorBlock { normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f), disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f) };
      }
    }
  }

  public struct Navigation {
    public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

    public Mode mode;
    public Selectable selectOnUp, selectOnDown, selectOnLeft, selectOnRight;

    public static Navigation defaultNavigation {
      get { return new Navigation { mode = Mode.Automatic }; }
    }
  }

  public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, ISelectHandler, IDeselectHandler, IMoveHandler {
    static readonly List<Selectable> selectables = new List<Selectable>();

    [SerializeField] bool m_Interactable = true;
    public ColorBlock colors = ColorBlock.defaultColorBlock;
    public Navigation navigation = Navigation.defaultNavigation;
    public Graphic targetGraphic;

    public bool interactable {
      get { return m_Interactable; }
      set { m_Interactable = value; }
    }

    protected virtual void Awake() {
      if (targetGraphic == null) {
        targetGraphic = GetComponent<Graphic>();
      }
    }

    protected virtual void OnEnable() {
      selectables.Add(this);
    }

    protected virtual void OnDisable() {
      selectables.Remove(this);
    }

    // Interactable, and no parent CanvasGroup blocks interaction.
    public virtual bool IsInteractable() {
      if (!m_Interactable) {
        return false;
      }
      for (Transform t = transform; t != null; t = t.parent) {
        CanvasGroup g = t.GetComponent<CanvasGroup>();
        if (g != null && g.enabled) {
          if (!g.interactable) {
            return false;
          }
          if (g.ignoreParentGroups) {
            break;
          }
        }
      }
      return true;
    }

    public virtual void Select() {
      EventSystem es = EventSystem.current;
      if (es != null && !es.alreadySelecting) {
        es.SetSelectedGameObject(gameObject);
      }
    }

    /// <summary>
    /// These four handlers are empty in this stub, whereas the engine's Selectable updates its
    /// transition state (such as the color tint) in them and selects itself on a left press.
    /// </summary>
    public virtual void OnPointerDown(PointerEventData eventData) {
    }

    public virtual void OnPointerUp(PointerEventData eventData) {
    }

    public virtual void OnSelect(BaseEventData eventData) {
    }

    public virtual void OnDeselect(BaseEventData eventData) {
    }

    public virtual void OnMove(AxisEventData eventData) {
      Vector3 dir = eventData.moveDir == MoveDirection.Left ? Vector3.left : eventData.moveDir == MoveDirection.Right ? Vector3.right :
        eventData.moveDir == MoveDirection.Up ? Vector3.up : Vector3.down;
      Selectable next = FindSelectable(dir);
      if (next != null && EventSystem.current != null) {
        EventSystem.current.SetSelectedGameObject(next.gameObject, eventData);
      }
    }

    Selectable FindSelectable(Vector3 dir) {
      Navigation n = navigation;
      if (n.mode == Navigation.Mode.Explicit) {
        return dir.x < 0 ? n.selectOnLeft : dir.x > 0 ? n.selectOnRight : dir.y > 0 ? n.selectOnUp : n.selectOnDown;
      }
      if (n.mode == Navigation.Mode.None || (n.mode == Navigation.Mode.Horizontal && dir.x == 0) || (n.mode == Navigation.Mode.Vertical && dir.y == 0)) {
        return null;
      }
      Selectable best = null;
      float bestScore = float.NegativeInfinity;
      foreach (Selectable s in selectables) {
        if (s == this || !s.IsInteractable() || s.navigation.mode == Navigation.Mode.None || !s.isActiveAndEnabled) {
          continue;
        }
        // Distances here run between transform positions, whereas the engine measures from a point
        // on this selectable's rect edge in the move direction to the other's rect center.
        Vector3 d = s.transform.position - transform.position;
        float dot = Vector3.Dot(dir, d);
        if (dot <= 0) {
          continue;
        }
        float score = dot / d.sqrMagnitude;
        if (score > bestScore) {
          bestScore = score;
          best = s;
        }
      }
      return best;
    }
  }

  public class Button : Selectable, IPointerClickHandler, ISubmitHandler {
    [Serializable]
    public class ButtonClickedEvent : UnityEvent {
    }

    public ButtonClickedEvent onClick = new ButtonClickedEvent();

    void Press() {
      if (IsActive() && IsInteractable()) {
        onClick.Invoke();
      }
    }

    public virtual void OnPointerClick(PointerEventData eventData) {
      if (eventData.button == PointerEventData.InputButton.Left) {
        Press();
      }
    }

    public virtual void OnSubmit(BaseEventData eventData) {
      Press();
    }
  }

  public class ScrollRect : UIBehaviour {
    public RectTransform content;

    // 0 is the bottom end and 1 the top, as the content's position.
    public float verticalNormalizedPosition = 1;
  }
}
