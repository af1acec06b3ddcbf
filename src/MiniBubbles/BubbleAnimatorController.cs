/*
 * Copies the sibling Bubble's IsMoving flag into the Animator's isMoving bool every frame, so the
 * animation follows the moving state that AnimationController sets.
 */
using UnityEngine;

namespace MiniBubbles
{
    public class BubbleAnimatorController : MonoBehaviour
    {
        /// <summary>
        /// Hashed once, so each frame's SetBool skips the string lookup.
        /// </summary>
        private static readonly int IsMovingHash = Animator.StringToHash("isMoving");
        
        private Animator animator;
        
        private Bubble bubble;

        #region MonoBehaviour Methods

        protected virtual void Awake()
        {
            animator = GetComponent<Animator>();
            
            bubble = GetComponent<Bubble>();
        }
        
        protected virtual void Update()
        {
            Animate();
        }
        
        #endregion
        
        private void Animate()
        {
            animator.SetBool(IsMovingHash, bubble.IsMoving);
        }
    }
}
