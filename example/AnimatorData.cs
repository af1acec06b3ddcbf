// The animator controllers of the scene, as data: the states that a parameter change enters.
using UnityEngine;

namespace Example {
  static class AnimatorData {
    // A screen: "visible" true enters "Active", false enters "Inactive", where ScreenAnimHelper
    // turns the screen off.
    public static RuntimeAnimatorController Screen() {
      RuntimeAnimatorController c = Controller("Screen", "Start");
      c.AddTransition("visible", true, "Active");
      c.AddTransition("visible", false, "Inactive");
      c.AddStateMachineBehaviour<ScreenAnimHelper>();
      return c;
    }

    // The game-over buttons come in when "visible" is set; their clip made them interactable.
    public static RuntimeAnimatorController Buttons() {
      RuntimeAnimatorController c = Controller("Buttons", "Hidden");
      c.AddTransition("visible", true, "Shown");
      c.AddStateMachineBehaviour<ButtonsShown>();
      return c;
    }

    // In place of the buttons' clip, which animated their canvas group.
    public class ButtonsShown : StateMachineBehaviour {
      public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        if (stateInfo.IsName("Shown")) {
          animator.GetComponent<CanvasGroup>().interactable = true;
        }
      }
    }

    // The gift button plays "Idle" and "Gift Anim" by name.
    public static RuntimeAnimatorController Gift() {
      return Controller("Gift", "Idle");
    }

    public static RuntimeAnimatorController Star() {
      RuntimeAnimatorController c = Controller("Star", "Idle");
      c.AddTransition("Picked", true, "Star Pickup");
      return c;
    }

    public static RuntimeAnimatorController Bubble() {
      RuntimeAnimatorController c = Controller("Bubble", "Idle");
      c.AddTransition("isMoving", true, "Moving");
      c.AddTransition("isMoving", false, "Idle");
      return c;
    }

    static RuntimeAnimatorController Controller(string name, string defaultState) {
      RuntimeAnimatorController c = new RuntimeAnimatorController();
      c.name = name;
      c.defaultState = defaultState;
      return c;
    }
  }
}
