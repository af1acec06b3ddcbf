/*
 * Multiplayer game-over panel. On enable it clears both rematch flags and shows each player's win
 * points. A rematch tap counts only if it came from that player's own input type. Once both
 * players are ready, GameController continues the match.
 */
using UnityEngine;
using Verto;
using UnityEngine.UI;


public class UIMultiplayerGameOver : MonoBehaviour {

    public Text scoreP1;
    public Text scoreP2;

    public Button btnP1;
    public Button btnP2;

    public Text txtReadyP1;
    public Text txtReadyP2;

    private bool rematchP1;
    private bool rematchP2;

    void OnEnable(){
        rematchP1 = false;
        rematchP2 = false;

        txtReadyP1.gameObject.SetActive(false);
        txtReadyP2.gameObject.SetActive(false);

        btnP1.gameObject.SetActive(true);
        btnP2.gameObject.SetActive(true);

        CheckScore();
    }


    private void CheckScore(){


        int p1Score = LevelController.Instance.GetPlayer(0).winPoints;
        int p2Score = LevelController.Instance.GetPlayer(1).winPoints;


        scoreP1.text = p1Score.ToString();
        scoreP2.text = p2Score.ToString();
    }



    public void RematchP1(){
        // Ignores the tap if it did not come from player one's input type, so one player cannot
        // confirm for the other.
        if (!InputHelper.CheckInputByType(LevelController.Instance.GetPlayer(0).playerInputType))
        {
            return;
        }

        btnP1.gameObject.SetActive(false);
        txtReadyP1.gameObject.SetActive(true);

        rematchP1 = true;
        // Whichever player confirms second triggers the continue, so it runs once per showing of
        // the panel.
        if (rematchP2)
        {
            GameController.Instance.MultiplayerContinue();
        }
    }

    public void RematchP2()
    {
        if (!InputHelper.CheckInputByType(LevelController.Instance.GetPlayer(1).playerInputType))
        {
            return;
        }

        btnP2.gameObject.SetActive(false);
        txtReadyP2.gameObject.SetActive(true);

        rematchP2 = true;
        if (rematchP1)
        {
            GameController.Instance.MultiplayerContinue();
        }
    }


}
