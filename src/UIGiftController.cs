/*
 * On each enable, hides the gift button and registers a callback with VCore for the game-over
 * screen. When a gift is available, the callback shows the gift button and reveals the other
 * buttons a second later; otherwise it reveals them at once.
 */
using UnityEngine;
using Verto;

public class UIGiftController : MonoBehaviour
{
    public Transform giftButton;
    public Animator buttonsAnimator;
    public CanvasGroup buttonsCanvasGroup;

    void OnEnable()
    {
        CheckGiftStatus();
    }

    public void CheckGiftStatus()
    {
        giftButton.gameObject.SetActive(false);

        VCore.get().onGameOverScreenVisible(delegate()
        {
            if (VCore.get().hasGift())
            {
                giftButton.gameObject.SetActive(true);
                Invoke("ShowButtons", 1f);
            }
            else
            {
                ShowButtons();
            }
        }
        );

    }

    void ShowButtons()
    {
        buttonsAnimator.SetBool("visible", true);
    }

    void OnDisable()
    {
        // Leaves the buttons non-interactive after the screen is hidden.
        buttonsCanvasGroup.interactable = false;
    }

}
