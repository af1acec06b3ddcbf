/*
 * Wraps the background's Button so other code can add click handlers, and switches the button's
 * interactability and navigation in response to global events. Rearrange and scale start events
 * turn interactability off, and a rearrange finish turns it back on. Game over sets the navigation
 * mode to None, and a try-again click sets it back to Automatic. Handlers are attached in OnEnable
 * and removed in OnDisable, so a disabled background ignores these events.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace MiniBubbles
{
    public class BubbleBackground : MonoBehaviour
    {
        public Button ButtonComponent
        {
            get { return buttonComponent; }
        }

        private Button buttonComponent;

        #region MonoBehaviour Methods

        protected virtual void Awake()
        {
            // Cached in Awake, before OnEnable's handlers can use it. Unlike Bubble, this class
            // declares no RequireComponent, so the Button has to be on the object already.
            buttonComponent = GetComponent<Button>();
        }

        protected virtual void OnEnable()
        {
            EventsController.OnRearrangeAnimationStarted += DisableInteractability;
            EventsController.OnRearrangeAnimationFinished += EnableInteractability;
            EventsController.OnScaleAnimationStarted += DisableInteractability;
            EventsController.OnScaleAnimationFinished += DisableInteractability;
            EventsController.OnTryAgainButtonClicked += EnableAutomaticNavigation;
            EventsController.OnGameOver += DisableAutomaticNavigation;
        }

        protected virtual void OnDisable()
        {
            EventsController.OnRearrangeAnimationStarted -= DisableInteractability;
            EventsController.OnRearrangeAnimationFinished -= EnableInteractability;
            EventsController.OnScaleAnimationStarted -= DisableInteractability;
            EventsController.OnScaleAnimationFinished -= DisableInteractability;
            EventsController.OnTryAgainButtonClicked -= EnableAutomaticNavigation;
            EventsController.OnGameOver -= DisableAutomaticNavigation;
        }

        protected virtual void Destroy()
        {
            buttonComponent.onClick.RemoveAllListeners();
        }
        #endregion
        
        public void AddOnClickListenter(UnityAction action)
        {
            buttonComponent.onClick.AddListener(action);
        }
        
        private void EnableInteractability()
        {
            buttonComponent.interactable = true;
        }

        private void DisableInteractability()
        {
            buttonComponent.interactable = false;
        }

        private void EnableAutomaticNavigation()
        {
            // Navigation is a struct, so a copy is edited and then assigned back; changing the
            // property's value in place would not reach the button.
            var navigation = buttonComponent.navigation;
            navigation.mode = Navigation.Mode.Automatic;
            buttonComponent.navigation = navigation;
        }

        private void DisableAutomaticNavigation(int score)
        {
            // Same copy, edit and assign pattern. Mode None keeps directional navigation from
            // selecting this button after game over.
            var navigation = buttonComponent.navigation;
            navigation.mode = Navigation.Mode.None;
            buttonComponent.navigation = navigation;
        }
    }
}
