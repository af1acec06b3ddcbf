/*
 * Multiplayer play overlay that is cleared on enable and disable and shows the WIN and LOSE labels
 * when a round ends.
 */
using UnityEngine;
using UnityEngine.UI;


public class UIMultiplayerGamePlay : MonoBehaviour {

    public Transform bgGradient;

    public Text txtP1;
    public Text txtP2;

    private void OnEnable(){
		ClearScreen ();	
    }

    public void InitStopGameUIByLoserId(int looserId)
    {
        bgGradient.gameObject.SetActive(true);

        // An id of 0 means player one lost; any id other than 0 or 1 shows the gradient but leaves
        // both labels empty.
        switch (looserId)
        {
            case 0:
                txtP1.text = "LOSE"; 
                txtP2.text = "WIN";
                break;
            case 1:
                txtP1.text = "WIN";
                txtP2.text = "LOSE";
                break;
        }

    }

	private void OnDisable(){
		ClearScreen ();
	}

	private void ClearScreen(){
		bgGradient.gameObject.SetActive(false);
		txtP1.text = string.Empty;
		txtP2.text = string.Empty;
	}
}
