/*
 * Deactivates the Animator's GameObject whenever its state machine enters a state named Inactive.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScreenAnimHelper: StateMachineBehaviour {
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        if (stateInfo.IsName("Inactive")) {
            animator.gameObject.SetActive(false);
        }
    }
}
