/*
 * Multiplayer input selection. Each player confirms with a tap, which binds the detected device to
 * that player. When both players have confirmed, the multiplayer game starts.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISelectInput : MonoBehaviour {
    
    public Button btnP1;
    public Button btnP2;
    public Text txtReadyP1;
    public Text txtReadyP2;

    private bool isReadyP1 = false;
    private bool isReadyP2 = false;

    /// <summary>
    /// Resets both players to unconfirmed each time the screen is shown.
    /// </summary>
    void OnEnable(){
        btnP1.gameObject.SetActive(true);
        txtReadyP1.gameObject.SetActive(false);
        isReadyP1 = false;

        btnP2.gameObject.SetActive(true);
        txtReadyP2.gameObject.SetActive(false);
        isReadyP2 = false;
    }

    public void SelectInputP1(){
        InputHelper.InputTypes device = InputHelper.DetectInputType();

        // Touch is always accepted; any other device must be recognized and reported as available
        // by GameController, otherwise the tap is ignored.
        if ((device == InputHelper.InputTypes.TouchInput) || (device != InputHelper.InputTypes.Unknown && GameController.Instance.IsInputTypeAvailable(device)) )
        {
            LevelController.Instance.GetPlayer(0).playerInputType = device;

            btnP1.gameObject.SetActive(false);
            txtReadyP1.gameObject.SetActive(true);

            isReadyP1 = true;
            // The second player to confirm starts the game, whichever player that is.
            if (isReadyP2)
            {
                GameController.Instance.StartMultiplayerGame();
            }
        }
    }

    public void SelectInputP2()
    {
        InputHelper.InputTypes device = InputHelper.DetectInputType();

        // Same rule as for player one, using the device detected for this tap.
        if ((device == InputHelper.InputTypes.TouchInput) || (device != InputHelper.InputTypes.Unknown && GameController.Instance.IsInputTypeAvailable(device)))
        {
            LevelController.Instance.GetPlayer(1).playerInputType = device;

            btnP2.gameObject.SetActive(false);
            txtReadyP2.gameObject.SetActive(true);

            isReadyP2 = true;
            if (isReadyP1)
            {
                GameController.Instance.StartMultiplayerGame();
            }
        }
    }





}
