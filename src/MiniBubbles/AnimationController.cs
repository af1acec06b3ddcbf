using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MiniBubbles
{
    /// <summary>
    /// Single shared animator of bubble movement and resizing; a second instance destroys its own
    /// GameObject in Awake.
    /// </summary>
    public class AnimationController : MonoBehaviour
    {
        public static AnimationController Instance { get; private set; }

        [Tooltip("The translation speed of the bubbles in cells per second")]
        [SerializeField] private float cellsPerSecond = 10;

        [Tooltip("In meters/second")]
        [SerializeField] private float scaleSpeed = 10;

        [SerializeField] private AnimationCurve speedEaseCurve;

        [SerializeField] private TranslationMethod translationMethod = TranslationMethod.MoveTowards;
        [SerializeField] private ScalingMethod scalingMethod = ScalingMethod.Normal;

        private float translationSpeedInMetersPerSecond;
        private float scaleSpeedInPixelsPerSecond;

        /// <summary>
        /// Holds at most one running translation per transform, so a new Translate cancels the old
        /// one instead of two routines fighting over the position.
        /// </summary>
        private Dictionary<Transform, IEnumerator> translationRoutinesByTransform;

        /// <summary>
        /// Likewise one running scale routine per transform, and one moving-state routine per bubble.
        /// </summary>
        private Dictionary<Transform, IEnumerator> scaleRoutinesByTransform;
        private Dictionary<Bubble, IEnumerator> movingStateRoutinesByBubble;

        public enum TranslationMethod
        {
            Lerp,
            MoveTowards,
        }

        public enum ScalingMethod
        {
            Lerp,
            Normal,
        }

        #region MonoBehaviour Methods

        protected virtual void Awake()
        {
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            
            translationRoutinesByTransform = new Dictionary<Transform, IEnumerator>();
            scaleRoutinesByTransform = new Dictionary<Transform, IEnumerator>();
            movingStateRoutinesByBubble = new Dictionary<Bubble, IEnumerator>();
        }

        protected virtual void OnEnable()
        {
            EventsController.OnGridControllerStarted += InitializeAnimationSpeeds;
        }

        protected virtual void OnDisable()
        {
            EventsController.OnGridControllerStarted -= InitializeAnimationSpeeds;
        }

        #endregion
        
        /// <summary>
        /// Animate the translation of the given transform to the targetPosition with a MoveTowards animation.
        /// </summary>
        /// <param name="trans">The transform of the GameObject you wish to translate.</param>
        /// <param name="targetPosition">The target position.</param>
        /// <param name="immediate">If true, snaps the GameObject directly to the target position.</param>
        /// <returns>The time the animation takes (in seconds).</returns>
        public float Translate(Transform trans, Vector3 targetPosition, bool immediate = false)
        {
            float distance = Vector3.Distance(trans.position, targetPosition);
            // Example: 3 meters at 10 cells per second with 0.5-meter cells (5 m/s) gives 0.6
            // seconds. The ease curve and Lerp mode are not counted, so this is only an estimate.
            float translationTime = distance / translationSpeedInMetersPerSecond;
            
            if (immediate)
            {
                translationTime = 0;
            }
            
            IEnumerator translationRoutine = null;
            // The old routine must be stopped and removed before Add, because Dictionary.Add
            // throws on a key that is already present.
            if (translationRoutinesByTransform.ContainsKey(trans))
            {
                translationRoutine = translationRoutinesByTransform[trans];
                StopCoroutine(translationRoutine);
                translationRoutinesByTransform.Remove(trans);
            }
            
            translationRoutine = TranslateRoutine(trans, targetPosition, immediate);
            StartCoroutine(translationRoutine);
            translationRoutinesByTransform.Add(trans, translationRoutine);
            
            return translationTime;
        }
        
        /// <summary>
        /// Animate the scale of the given transform to the targetScale with a MoveTowards animation.
        /// </summary>
        /// <param name="trans">The transform of the GameObject you wish to scale.</param>
        /// <param name="targetScale">The target scale.</param>
        /// <param name="immediate">If true, scales the GameObject directly to the target scale.</param>
        /// <returns>The time the animation takes (in seconds).</returns>
        public float Scale(Transform trans, Vector3 targetScale, bool immediate = false)
        {
            // Uses the raw scaleSpeed, not the per-pixel speed, because localScale has no pixel
            // unit. Example: a scale change of length 1 at speed 10 takes 0.1 seconds.
            float scalingTime = Vector3.Magnitude(trans.localScale - targetScale) / scaleSpeed;

            if (immediate)
            {
                scalingTime = 0;
            }
            
            StartScaleRoutine(trans, ScaleRoutine(trans, targetScale, immediate));
            
            return scalingTime;
        }
        
        /// <summary>
        /// Animate the size of the given RectTransform to the targetSize with a MoveTowards animation.
        /// Should be used for UI elements, otherwise use the <see cref="Scale"/> method.
        /// </summary>
        /// <param name="trans">The transform of the GameObject you wish to scale.</param>
        /// <param name="targetSize">The target size.</param>
        /// <param name="immediate">If true, scales the GameObject directly to the target scale.</param>
        /// <returns>The time the animation takes (in seconds).</returns>
        public float ScaleRT(RectTransform trans, Vector2 targetSize, bool immediate = false)
        {
            // Example: shrinking by a 100-pixel size difference at 1000 pixels per second reports
            // 0.1 seconds.
            float scalingTime = (trans.GetSize() - targetSize).magnitude / scaleSpeedInPixelsPerSecond;

            if (immediate)
            {
                scalingTime = 0;
            }
            
            StartScaleRoutine(trans, ScaleRoutineRT(trans, targetSize, immediate));
            
            return scalingTime;
        }

        /// <summary>
        /// Starts a scale routine, stopping the one still running on the same transform.
        /// </summary>
        private void StartScaleRoutine(Transform trans, IEnumerator scaleRoutine)
        {
            if (scaleRoutinesByTransform.ContainsKey(trans))
            {
                StopCoroutine(scaleRoutinesByTransform[trans]);
            }

            scaleRoutinesByTransform[trans] = scaleRoutine;
            StartCoroutine(scaleRoutine);
        }

        /// <summary>
        /// Calls the <see cref="Scale"/> method for every <see cref="GameObject"/> in the given list.
        /// </summary>
        /// <param name="bubbles">The list which contains the bubbles.</param>
        /// <param name="targetScale">The target scale.</param>
        /// <param name="immediate">If true, the bubbles will snap to the target size directly.</param>
        /// <returns>The longest animation duration.</returns>
        public float ScaleCluster(List<Bubble> bubbles, Vector3 targetScale, bool immediate = false)
        {
            // With an empty list this returns float.MinValue, not zero, so callers waiting on the
            // result must guard against it.
            float longestAnimDuration = float.MinValue;
            
            foreach (Bubble bubble in bubbles)
            {
                longestAnimDuration = Mathf.Max(longestAnimDuration, Scale(bubble.transform, targetScale, immediate));
            }

            return longestAnimDuration;
        }
        
        /// <summary>
        /// Calls the <see cref="ScaleRT"/> method for every <see cref="GameObject"/> in the given list.
        /// </summary>
        /// <param name="bubbles">The list which contains the bubbles.</param>
        /// <param name="targetSize">The target size.</param>
        /// <param name="immediate">If true, the bubbles will snap to the target size directly.</param>
        /// <returns>The longest animation duration.</returns>
        public float ScaleClusterRT(List<Bubble> bubbles, Vector2 targetSize, bool immediate = false)
        {
            float longestAnimDuration = float.MinValue;
            
            foreach (Bubble bubble in bubbles)
            {
                longestAnimDuration = Mathf.Max(longestAnimDuration, ScaleRT(bubble.RectTransform, targetSize, immediate));
            }

            return longestAnimDuration;
        }

        /// <summary>
        /// Translates the given <see cref="Bubble"/> and updates its IsMove state accordingly.
        /// </summary>
        /// <param name="bubble">The <see cref="Bubble"/> to translate.</param>
        /// <param name="targetPosition">The target position.</param>
        /// <param name="instant">The translation speed of the animation is determined by the distance to the target.
        /// If instant is true, the <see cref="Bubble"/> jumps directly to the target position without an animation.</param>
        /// <returns>The duration of the translation animation.</returns>
        public float TranslateBubble(Bubble bubble, Vector3 targetPosition, bool instant = false)
        {
            float translationAnimLength = Translate(bubble.transform, targetPosition, instant);
            // Runs separately from the translation, so IsMoving clears after the estimated time,
            // not when the transform actually arrives. A new move stops the earlier one's routine.
            if (movingStateRoutinesByBubble.ContainsKey(bubble))
            {
                StopCoroutine(movingStateRoutinesByBubble[bubble]);
            }

            movingStateRoutinesByBubble[bubble] = UpdateBubbleMovingStateRoutine(bubble, translationAnimLength);
            StartCoroutine(movingStateRoutinesByBubble[bubble]);
            return translationAnimLength;
        }
        
        private IEnumerator TranslateRoutine(Transform trans, Vector3 targetPosition, bool immediate = false)
        {
            Vector3 startPosition = trans.position;
            float wholeDistance = Vector3.Distance(startPosition, targetPosition);
            float currentDistance = wholeDistance;

            // The 0.01 threshold stops the loop before the move gets endlessly small; the snap
            // below then closes the gap exactly.
            while (!immediate && currentDistance > 0.01f)
            {
                float speedCurveY = 1;

                // Goes from 0 at the start to 1 at the target, so the ease curve is read as
                // progress along the path. A zero-length move skips the loop, so the 0/0 case is
                // never computed.
                float normalizedDistance = 1 - (currentDistance / wholeDistance);

                if (speedEaseCurve != null)
                {
                    speedCurveY = speedEaseCurve.Evaluate(normalizedDistance);
                }
                
                if (translationMethod == TranslationMethod.MoveTowards)
                {
                    trans.position = Vector3.MoveTowards(trans.position, targetPosition,
                        translationSpeedInMetersPerSecond * speedCurveY * Time.deltaTime);
                }
                else if (translationMethod == TranslationMethod.Lerp)
                {
                    // Lerp here uses cellsPerSecond as a per-frame fraction, so each frame covers
                    // a share of the remaining distance rather than a fixed number of meters.
                    trans.position = Vector3.Lerp(trans.position, targetPosition,
                        cellsPerSecond * speedCurveY * Time.deltaTime);
                }

                currentDistance = Vector3.Distance(trans.position, targetPosition);
                yield return null;
            }

            trans.position = targetPosition;
            // Removes this routine's own entry once it finishes, so the next Translate starts
            // fresh. A routine stopped early never reaches this line.
            translationRoutinesByTransform.Remove(trans);
        }

        private IEnumerator UpdateBubbleMovingStateRoutine(Bubble bubble, float movingAnimationLength)
        {
            // A zero duration, as with immediate moves, never sets IsMoving, so the animator flag
            // only turns on for real motion.
            if (movingAnimationLength > 0)
            {
                bubble.IsMoving = true;
                yield return new WaitForSeconds(movingAnimationLength);
            }
            bubble.IsMoving = false;
            movingStateRoutinesByBubble.Remove(bubble);
        }
        
        private IEnumerator ScaleRoutine(Transform trans, Vector3 targetScale, bool immediate = false)
        {
            // The transform can be destroyed mid-animation; the null check keeps the routine from
            // touching it afterwards.
            while (!immediate && trans != null && Vector3.Magnitude(trans.localScale - targetScale) > 0.01f)
            {
                if (scalingMethod == ScalingMethod.Lerp)
                {
                    trans.localScale = Vector3.Lerp(trans.localScale, targetScale, scaleSpeed * Time.deltaTime);
                }
                else if (scalingMethod == ScalingMethod.Normal)
                {
                    trans.localScale = Vector3.MoveTowards(trans.localScale, targetScale, scaleSpeed * Time.deltaTime);
                }
                yield return null;
            }

            if (trans != null)
            {
                trans.localScale = targetScale;
            }
            scaleRoutinesByTransform.Remove(trans);
        }

        private IEnumerator ScaleRoutineRT(RectTransform trans, Vector2 targetSize, bool immediate = false)
        {
            // RectTransform sizes are in pixels, so the stop threshold is one pixel rather than
            // 0.01.
            while (!immediate && (trans != null && (trans.GetSize() - targetSize).magnitude > 1))
            {
                if (scalingMethod == ScalingMethod.Lerp)
                {
                    Vector2 newSize = Vector3.Lerp(trans.GetSize(), targetSize,
                        scaleSpeed * Time.deltaTime);
                    trans.SetSize(newSize);
                }
                else if (scalingMethod == ScalingMethod.Normal)
                {
                    Vector2 newSize = Vector3.MoveTowards(trans.GetSize(), targetSize,
                        scaleSpeedInPixelsPerSecond * Time.deltaTime);
                    trans.SetSize(newSize);
                }

                yield return null;
            }

            if (trans != null)
            {
                trans.SetSize(targetSize);
            }
            scaleRoutinesByTransform.Remove(trans);
        }

        private void InitializeAnimationSpeeds()
        {
            // Speeds depend on the grid's cell size, so until the grid-started event fires both
            // stay zero and any duration divided by them is infinite or NaN.
            translationSpeedInMetersPerSecond = cellsPerSecond * GridController.Instance.CellHeightInMeters;
            scaleSpeedInPixelsPerSecond = scaleSpeed * GridController.Instance.CellHeightInPixels;
        }
    }
}
