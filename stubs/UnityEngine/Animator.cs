// Stand-in for the game engine (UnityEngine): Animator, which keeps its parameters and plays no
// animation. Its controller holds the scene's data: transitions that enter a named state when a
// parameter takes a value, and the StateMachineBehaviours whose OnStateEnter is then called.
// The animator checks the transitions once a frame, after Update, and starts again from the
// default state when its object is activated.
using System.Collections.Generic;

namespace UnityEngine {
  public class RuntimeAnimatorController : Object {
    internal class Transition {
      internal string parameter, state;
      internal object value;
    }

    internal readonly List<Transition> transitions = new List<Transition>();
    internal readonly List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
    public string defaultState = "Default";

    // The parameter's value (a bool, float, int, or true for a trigger) enters the state.
    public void AddTransition(string parameter, object value, string state) {
      transitions.Add(new Transition { parameter = parameter, value = value, state = state });
    }

    public T AddStateMachineBehaviour<T>() where T : StateMachineBehaviour {
      T b = ScriptableObject.CreateInstance<T>();
      behaviours.Add(b);
      return b;
    }
  }

  public struct AnimatorStateInfo {
    internal string stateName;

    public bool IsName(string name) {
      return name == stateName;
    }
  }

  public abstract class StateMachineBehaviour : ScriptableObject {
    public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
    }
  }

  public class Animator : Behaviour {
    static readonly Dictionary<int, string> names = new Dictionary<int, string>();
    [System.NonSerialized] Dictionary<string, object> parameters = new Dictionary<string, object>();
    [System.NonSerialized] HashSet<string> triggers = new HashSet<string>();
    public RuntimeAnimatorController runtimeAnimatorController;
    [System.NonSerialized] string state;

    public static int StringToHash(string name) {
      int h = name.GetHashCode();
      names[h] = name;
      return h;
    }

    static string Name(int hash) {
      string n;
      return names.TryGetValue(hash, out n) ? n : hash.ToString();
    }

    void OnEnable() {
      state = runtimeAnimatorController != null ? runtimeAnimatorController.defaultState : null;
    }

    public void SetBool(string name, bool value) { parameters[name] = value; }
    public bool GetBool(string name) { object v; return parameters.TryGetValue(name, out v) && (bool) v; }
    public void SetBool(int id, bool value) { SetBool(Name(id), value); }
    public void SetTrigger(string name) { triggers.Add(name); }
    public void SetTrigger(int id) { SetTrigger(Name(id)); }

    public void Play(string stateName, int layer = -1, float normalizedTime = 0) {
      Enter(stateName);
    }

    void Enter(string next) {
      state = next;
      AnimatorStateInfo info = new AnimatorStateInfo { stateName = next };
      if (runtimeAnimatorController != null) {
        foreach (StateMachineBehaviour b in runtimeAnimatorController.behaviours.ToArray()) {
          try {
            b.OnStateEnter(this, info, 0);
          } catch (System.Exception e) {
            Debug.LogException(e);
          }
        }
      }
    }

    // The first transition whose parameter has its value, into another state, is taken; a
    // parameter never set has its type's default value, and a trigger is used up.
    internal void Evaluate() {
      if (runtimeAnimatorController == null) {
        return;
      }
      foreach (RuntimeAnimatorController.Transition t in runtimeAnimatorController.transitions) {
        object v;
        if (triggers.Contains(t.parameter)) {
          v = true;
        } else if (!parameters.TryGetValue(t.parameter, out v)) {
          v = System.Activator.CreateInstance(t.value.GetType());
        }
        if (Equals(v, t.value) && t.state != state) {
          triggers.Remove(t.parameter);
          Enter(t.state);
          return;
        }
      }
    }
  }
}
