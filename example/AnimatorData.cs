// The animator controllers of the scene, as data: the states that a parameter change enters.
using UnityEngine;

namespace Example {
  static class AnimatorData {
    // A screen: "visible" true enters "Active", false enters "Inactive", where ScreenAnimHelper
    // turns the screen off.
    public static RuntimeAnimatorController Screen() {
      RuntimeAnimatorController c = new RuntimeAnimatorController("Screen");
      c.AddState("Inactive", new ScreenAnimHelper());
      c.AddState("Active");
      c.OnBool("visible", true, "Active");
      c.OnBool("visible", false, "Inactive");
      return c;
    }

    // The game-over buttons come in when "visible" is set.
    public static RuntimeAnimatorController Buttons() {
      RuntimeAnimatorController c = new RuntimeAnimatorController("Buttons");
      c.AddState("Hidden");
      c.AddState("Shown");
      c.OnBool("visible", true, "Shown");
      c.OnBool("visible", false, "Hidden");
      return c;
    }

    public static RuntimeAnimatorController Gift() {
      RuntimeAnimatorController c = new RuntimeAnimatorController("Gift");
      c.AddState("Idle");
      c.AddState("Gift Anim");
      return c;
    }

    public static RuntimeAnimatorController Star() {
      RuntimeAnimatorController c = new RuntimeAnimatorController("Star");
      c.AddState("Idle");
      c.AddState("Star Pickup");
      c.OnTrigger("Picked", "Star Pickup");
      return c;
    }

    public static RuntimeAnimatorController Bubble() {
      RuntimeAnimatorController c = new RuntimeAnimatorController("Bubble");
      c.AddState("Idle");
      c.AddState("Moving");
      c.OnBool("isMoving", true, "Moving");
      c.OnBool("isMoving", false, "Idle");
      return c;
    }
  }
}
