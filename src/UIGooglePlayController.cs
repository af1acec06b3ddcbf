/*
 * Shows either the log-in or the log-out button, and sets the ranking and trophies buttons active
 * or inactive, according to the game-services login state. This happens once from the current
 * status and again each time VCore's login callback fires.
 */
using UnityEngine;
using UnityEngine.UI;
using Verto;

public class UIGooglePlayController : MonoBehaviour
{
    public Transform LogInButton;
    public Transform LogOutButton;
    public Button RankingButton;
    public Button TrophiesButton;
    public Color disabledColor;

    public void InitButton()
    {
        // The callback is registered before the current state is read, so later login changes also
        // update the buttons.
        VCore.get().setGamesLoginStatusCB(delegate (bool status)
        {
            if (status)
            {
                ActiveBtns();
            }
            else
            {
                UnactiveBtns();
            }
        });

        if (VCore.get().isLoggedInGameServices())
        {
            ActiveBtns();
        }
        else
        {
            UnactiveBtns();
        }
    }

    void ActiveBtns()
    {
        LogInButton.gameObject.SetActive(false);
        LogOutButton.gameObject.SetActive(true);
        SetButtonInteractableColors(RankingButton, true);
        SetButtonInteractableColors(TrophiesButton, true);
    }

    void UnactiveBtns()
    {
        LogOutButton.gameObject.SetActive(false);
        LogInButton.gameObject.SetActive(true);
        SetButtonInteractableColors(RankingButton, false);
        SetButtonInteractableColors(TrophiesButton, false);
    }

    public void GooglePlayLogInOut()
    {
        VCore.get().toggleGamesLoginStatus();
    }

    void SetButtonInteractableColors(Button button, bool interactable)
    {
        ColorBlock c = button.colors;
        // Index 0 is the button itself when it is a Selectable, so index 1 is the next Selectable
        // found beneath it; the button needs at least one such child.
        Selectable label = button.GetComponentsInChildren<Selectable>(true)[1];

        if (!interactable)
        {
            c.disabledColor = disabledColor;
        }
        else
        {
            c.disabledColor = c.normalColor;
        }

        button.colors = c;
        button.interactable = interactable;
        // The child's interactable state is always set to the opposite of the button's.
        label.interactable = !interactable;
    }
}
