/*
 * Builds the options menu at start by cloning button templates into the layout.
 */
using UnityEngine;
using Verto;

public class UIOptionsController : MonoBehaviour {

	public Transform layout;

	public Transform GooglePlayButton;
	public Transform LeaderboarsButton;
	public Transform AchievementsButton;
	public Transform MoreGamesButton;
	public Transform AboutButton;
	public Transform OtherButtons;

	// Use this for initialization
	void Start () {
		// Clones are added in order: login or leaderboards and achievements first, then more
		// games, about and the other buttons, so this order sets the on-screen order.
		if (VCore.get().hasGameServices()) {
			if (VCore.get().mustShowGamesLoginButton()) {
				UIGooglePlayController authController = AddLayoutButton(GooglePlayButton).GetComponent<UIGooglePlayController>();
				authController.RankingButton = AddLayoutButton(LeaderboarsButton).GetComponent<UnityEngine.UI.Button>();
				authController.TrophiesButton = AddLayoutButton(AchievementsButton).GetComponent<UnityEngine.UI.Button>();
                authController.InitButton();
			} else {
				AddLayoutButton(LeaderboarsButton);
				AddLayoutButton(AchievementsButton);				
			}
		}
		if (VCore.get().hasMoreGames ()) {
			AddLayoutButton(MoreGamesButton);
		}
		AddLayoutButton (AboutButton);
		AddLayoutButton (OtherButtons);

        // Runs after the clones exist, so in key mode they get the highlight color too.
        UIController.SharedInstance().SetButtonsHighlightedColorByUI(layout);
	}

    Transform AddLayoutButton(Transform button)
	{
		Transform instance = Instantiate(button);
		// Passing false keeps the clone's local layout values relative to the layout instead of
		// its world position.
		instance.SetParent(layout, false);
		return instance;
	}
}
