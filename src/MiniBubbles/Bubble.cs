/*
 * Holds a bubble's grid row, column and color, plus an IsMoving flag that other code sets and
 * reads, and gives access to its required Image, Button and RectTransform. Setting Color swaps the
 * sprite through spritesByColor, so Awake must cache the components before Init runs. While
 * enabled, the bubble listens to global animation events that switch its button's interactability.
 * Click handlers are added through AddOnClickListenter and all of them are removed when the object
 * is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace MiniBubbles
{
    [RequireComponent(typeof(Image))]
    [RequireComponent(typeof(Button))]
    public class Bubble : MonoBehaviour
    {
        public int Row
        {
            get { return row; }
            set { row = value; }
        }

        public int Column
        {
            get { return column; }
            set { column = value; }
        }

        public BubbleColor Color
        {
            get { return color; }
            set
            {
                color = value;
                // The sprite lookup runs on every assignment, including the one in Init, so it
                // relies on Awake having already cached imageComponent.
                imageComponent.sprite = spritesByColor.GetSprite(color);
            }
        }

        public bool IsMoving
        {
            get { return isMoving; }
            // AnimationController's moving-state routine writes this flag, and
            // BubbleAnimatorController reads it every frame.
            set { isMoving = value; }
        }

        public RectTransform RectTransform
        {
            get { return rectTransform; }
        }

        public Button ButtonComponent
        {
            get { return buttonComponent; }
        }

        [SerializeField] private BubbleSpritesByColor spritesByColor;
        
        private int row;
        private int column;
        private BubbleColor color;
        private bool isMoving;
        
        private Button buttonComponent;
        private Image imageComponent;
        private RectTransform rectTransform;

        #region MonoBehaviour Methods

        /// <summary>
        /// This method will be called when GameObject is initialized.
        /// </summary>
        protected virtual void Awake()
        {
            imageComponent = GetComponent<Image>();
            buttonComponent = GetComponent<Button>();
            // The explicit cast throws InvalidCastException if this object has a plain Transform
            // rather than a RectTransform.
            rectTransform = (RectTransform) transform;
        }

        /// <summary>
        /// This method is called when script is enabled.
        /// </summary>
        protected virtual void OnEnable()
        {
            // The OnDisable handlers mirror these, so a disabled bubble ignores the events. The
            // button is turned off when a rearrange or scale animation starts, and turned back on
            // when a rearrange finishes.
            EventsController.OnRearrangeAnimationStarted += DisableInteractability;
            EventsController.OnRearrangeAnimationFinished += EnableInteractability;
            EventsController.OnScaleAnimationStarted += DisableInteractability;
            EventsController.OnScaleAnimationFinished += DisableInteractability;
        }

        /// <summary>
        /// This method is called when script is disabled.
        /// </summary>
        protected virtual void OnDisable()
        {
            EventsController.OnRearrangeAnimationStarted -= DisableInteractability;
            EventsController.OnRearrangeAnimationFinished -= EnableInteractability;
            EventsController.OnScaleAnimationStarted -= DisableInteractability;
            EventsController.OnScaleAnimationFinished -= DisableInteractability;
        }

        protected virtual void OnDestroy()
        {
            // Clears every listener added through AddOnClickListenter, so the button no longer
            // holds the callers' delegates.
            buttonComponent.onClick.RemoveAllListeners();
        }

        #endregion

        /// <summary>
        /// Goes through the properties rather than the fields, so setting Color here also updates
        /// the sprite.
        /// </summary>
        public void Init(int row, int column, BubbleColor color) {
            Row = row;
            Column = column;
            Color = color;
        }

        /// <summary>
        /// Each call adds one more listener, and it stays until OnDestroy clears them all.
        /// </summary>
        public void AddOnClickListenter(UnityAction action)
        {
            buttonComponent.onClick.AddListener(action);
        }
        
        public override string ToString()
        {
            return $"[Bubble: Row={Row}, Col={Column}, Color={Color}]";
        }

        private void EnableInteractability()
        {
            buttonComponent.interactable = true;
        }

        private void DisableInteractability()
        {
            buttonComponent.interactable = false;
        }
    }
}
