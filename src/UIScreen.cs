using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Rand = UnityEngine.Random;

using UnityStandardAssets.ImageEffects;
/// <summary>
/// UI screen.
/// </summary>
public class UIScreen : MonoBehaviour {

	public GameScreens screenId;
	/// <summary>
	/// Screens listed here stay visible when this one is shown on top of them.
	/// </summary>
	public List<GameScreens> overdub;
	public RawImage fxImage;

    public Transform firstSelected; // First button selected when it becomes visible
    public Transform[] firstSelectedAlternatives;

    private bool visible;
    private Animator animator;


	void Awake(){
        animator = GetComponent<Animator>();
	}

	public bool IsVisible(){
		return visible;
	}

    /// <summary>
    /// Showing activates the object, but hiding never deactivates it. Hiding relies on the
    /// animator's "visible" flag.
    /// </summary>
    public void Toggle(bool visible)
    {
        if (visible && !gameObject.activeInHierarchy) {
            gameObject.SetActive(true);
        }

		// The blur snapshot is refreshed on every toggle, whatever value is passed to ToggleBlur.
		if (fxImage != null) {
            ToggleBlur(false);
		}
		// set the status
		this.visible = visible;
        UpdateAnimationParams();

        if (visible) {
            SetFirstSelectedButton();
        }
    }

	private void UpdateAnimationParams(){
		if (animator != null) {
			//switch "visibility" to true or false
            animator.SetBool("visible", visible);
		}
	}

    private void ToggleBlur(bool active)
	{
        RenderTexture fxShot = UIController.SharedInstance ().GetFXSnapshot<BlurOptimized>();
        fxImage.texture = fxShot;
        fxImage.enabled = true;
	}

    // Can interact will be true by default, and whenever the screen is idle on the stack it should be false
    // Use the canvas group interactable property because Unity doesnt support smooth transitions from one canvas to another
    public void SetInteractable(bool canInteract)
    {
        GetComponent<CanvasGroup>().interactable = canInteract;
    }

    /// <summary>
    /// Selection applies only in key mode. If the main button is inactive, the first active
    /// alternative is used, and nothing is selected if all are inactive.
    /// </summary>
    public void SetFirstSelectedButton()
    {
        if (!UIController.SharedInstance().keysInput)
        {
            return;
        }
        if (firstSelected != null)
        {
            if (firstSelected.gameObject.activeInHierarchy)
            {
                GameController.Instance.SetEventSystemFirstSelectedButton(firstSelected);
            }
            else
            {
                // Use alternative first selected button if the main one is not active:
                foreach (Transform trans in firstSelectedAlternatives)
                {
                    if (trans.gameObject.activeInHierarchy)
                    {
                        GameController.Instance.SetEventSystemFirstSelectedButton(trans);
                        break;
                    }
                }
            }
        }
    }

}
