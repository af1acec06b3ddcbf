/*
 * Fills a text label on each enable: "NEW BEST" in the highlight colour when a caller has set
 * NewBestScore, otherwise "BEST n" from GameController, or nothing when the best score is zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIBestScore : MonoBehaviour
{
	
	public Color bestColor;
	public Color newBestColor;
	[HideInInspector] public bool NewBestScore;
	
	Text txt;
	string prefix;
	
	void OnEnable()
	{
		if (txt == null)
			txt = transform.GetComponent<Text>();

		txt.text = string.Empty;

        if (NewBestScore)
        {
            txt.text = "NEW BEST";
            ChangeTextColor(newBestColor);
            // Clears the flag after one showing, so the next enable shows the stored best score.
            NewBestScore = false;
        }
        else
        {
            UpdateBestScore();
        }
	}

    void UpdateBestScore()
    {
        int score = GameController.Instance.GetPlayerBestScore();
        if (score == 0) txt.text = string.Empty;
        else
        {
            ChangeTextColor(bestColor);
            txt.text = string.Format("BEST {0}", score);
        }
    }
	
	void ChangeTextColor(Color newColor)
	{
		if (txt.color != newColor)
			txt.color = newColor;
	}
	
}
