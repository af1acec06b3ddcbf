// Stand-in for the game engine (UnityEngine.EventSystems): the EventSystem with the current and
// first-selected objects, the pointer and selection events, and the standalone input module.
// Without a renderer there is no raycast: the host names the object that a click lands on.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems {
  public interface IEventSystemHandler { }
  public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
  public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
  public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
  public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
  public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
  public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
  public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }

  public enum MoveDirection { Left, Up, Right, Down, None }

  public class BaseEventData {
    /// <summary>
    /// The event system argument is ignored, so the data carries none of the state Unity's event
    /// data takes from it, such as the current input module.
    /// </summary>
    public BaseEventData(EventSystem eventSystem) {
    }
  }

  public class PointerEventData : BaseEventData {
    public enum InputButton { Left, Right, Middle }

    public InputButton button;
    public GameObject pointerPress;

    public PointerEventData(EventSystem eventSystem) : base(eventSystem) {
    }
  }

  public class AxisEventData : BaseEventData {
    public MoveDirection moveDir;

    public AxisEventData(EventSystem eventSystem) : base(eventSystem) {
    }
  }

  public class UIBehaviour : MonoBehaviour {
    public virtual bool IsActive() {
      return isActiveAndEnabled;
    }
  }

  public abstract class BaseInputModule : UIBehaviour {
  }

  public class StandaloneInputModule : BaseInputModule {
  }

  public class EventSystem : UIBehaviour {
    static readonly List<EventSystem> systems = new List<EventSystem>();

    [SerializeField] GameObject m_FirstSelected;
    GameObject selected;
    bool selecting;

    public static EventSystem current {
      get { return systems.Count > 0 ? systems[0] : null; }
      set {
        systems.Remove(value);
        systems.Insert(0, value);
      }
    }

    public GameObject firstSelectedGameObject {
      get { return m_FirstSelected; }
      set { m_FirstSelected = value; }
    }

    public GameObject currentSelectedGameObject {
      get { return selected; }
    }

    public bool alreadySelecting {
      get { return selecting; }
    }

    public BaseInputModule currentInputModule {
      get { return GetComponent<BaseInputModule>(); }
    }

    void OnEnable() {
      systems.Add(this);
    }

    void OnDisable() {
      systems.Remove(this);
    }

    void Start() {
      if (selected == null && m_FirstSelected != null) {
        SetSelectedGameObject(m_FirstSelected);
      }
    }

    public void SetSelectedGameObject(GameObject selected) {
      SetSelectedGameObject(selected, new BaseEventData(this));
    }

    public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) {
      if (selecting || selected == this.selected) {
        return;
      }
      selecting = true;
      try {
        Execute<IDeselectHandler>(this.selected, h => h.OnDeselect(pointer));
        this.selected = selected;
        Execute<ISelectHandler>(selected, h => h.OnSelect(pointer));
      } finally {
        selecting = false;
      }
    }

    // Calls the handlers on the object's active components; an exception is logged.
    internal static bool Execute<T>(GameObject go, Action<T> call) where T : class, IEventSystemHandler {
      if (go == null || !go.activeInHierarchy) {
        return false;
      }
      bool found = false;
      foreach (Component c in go.GetComponents<Component>()) {
        T h = c as T;
        Behaviour b = c as Behaviour;
        if (h != null && (b == null || b.isActiveAndEnabled)) {
          found = true;
          try {
            call(h);
          } catch (Exception e) {
            Debug.LogException(e);
          }
        }
      }
      return found;
    }

    internal static GameObject Handler<T>(GameObject go) where T : class, IEventSystemHandler {
      for (Transform t = go.transform; t != null; t = t.parent) {
        foreach (Component c in t.GetComponents<Component>()) {
          Behaviour b = c as Behaviour;
          if (c is T && (b == null || b.isActiveAndEnabled)) {
            return t.gameObject;
          }
        }
      }
      return null;
    }

    // The input module's part of the frame: the clicks that the host named, then Submit and
    // the move axes for the selected object.
    internal static void Process() {
      EventSystem es = current;
      foreach (GameObject target in Input.clicks) {
        if (!target || !target.activeInHierarchy) {
          continue;
        }
        PointerEventData e = new PointerEventData(es);
        GameObject down = Handler<IPointerDownHandler>(target) ?? Handler<IPointerClickHandler>(target);
        e.pointerPress = down;
        Execute<IPointerDownHandler>(down, h => h.OnPointerDown(e));
        if (es != null) {
          es.SetSelectedGameObject(Handler<ISelectHandler>(target), e);
        }
        Execute<IPointerUpHandler>(down, h => h.OnPointerUp(e));
        Execute<IPointerClickHandler>(down, h => h.OnPointerClick(e));
      }
      if (es == null || es.selected == null) {
        return;
      }
      if (Input.GetButtonDown("Submit")) {
        Execute<ISubmitHandler>(es.selected, h => h.OnSubmit(new BaseEventData(es)));
      }
      Vector2 move = new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical"));
      // A move event goes out on every frame the axes are non-zero. Unity's standalone input
      // module applies a repeat delay and rate, and it also sends Cancel events, which are never
      // sent here.
      if (move != Vector2.zero) {
        AxisEventData a = new AxisEventData(es);
        a.moveDir = Math.Abs(move.x) > Math.Abs(move.y) ? (move.x > 0 ? MoveDirection.Right : MoveDirection.Left) : (move.y > 0 ? MoveDirection.Up : MoveDirection.Down);
        Execute<IMoveHandler>(es.selected, h => h.OnMove(a));
      }
    }
  }
}
