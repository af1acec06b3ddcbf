/*
 * Save-me button that polls GameController every frame while it is enabled.
 */
using UnityEngine;
using UnityEngine.UI;


public class UISaveMeController : MonoBehaviour {

	public Color activeColor;
	public Color inactiveColor;

	public Text starsText;
	public Image starsImg;

    private bool updateUI;

    void OnEnable()
    {
        updateUI = true;
    }

    public void TappedSaveMe(){
        if (GameController.Instance.HasStarsForSaveMe()) {
            // After an affordable tap, polling stops, so the button keeps its current look until
            // the next OnEnable.
            updateUI = false;
		}
        GameController.Instance.SaveMe();
	}

	void Update()
	{
        if (updateUI) {
            SetButtonActive(GameController.Instance.IsSaveMeAvailable());
        }
	}

	private void SetUiColors(Color color){
		starsText.color = color;
		starsImg.color = color;
	}

	private void SetButtonActive(bool active)
    {
		if (active) {
			starsText.text = GameController.Instance.GetSaveMeStars ().ToString ();
			// The stars count is always shown; the color tells whether the player can afford it.
			if (GameController.Instance.HasStarsForSaveMe ()) {
				SetUiColors (activeColor);
			} else {
				SetUiColors (inactiveColor);
			}
		}

        // Disables the Image and Button instead of deactivating this GameObject, so Update keeps
        // running and the button can come back.
        transform.GetComponent<Image>().enabled = active;
        transform.GetComponent<Button>().interactable = active;

		Transform[] elements = transform.GetComponentsInChildren<Transform> (true);
		foreach(Transform element in elements){
			if(element != transform)
                element.gameObject.SetActive(active);
		}
    }
}
