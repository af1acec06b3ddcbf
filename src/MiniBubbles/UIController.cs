/*
 * Shows the score and the game-over popup in response to events. OnEnable subscribes to the score
 * and game-over events and wires the try-again button, and OnDisable removes the same handlers.
 * Only the first instance in a scene is kept.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MiniBubbles {
	public class UIController : MonoBehaviour {

		#region Private Variables

		private int Score {
			set {
				if (scoreLabel != null) {
					// Write-only: each score goes straight into the label on two lines, and is
					// dropped when no label is assigned.
					scoreLabel.text = "Score\n" + value;
				}
			}
		}

		private static UIController Instance { get; set; }

		#endregion

		#region Inspector Variables

		[SerializeField]
		private Text scoreLabel;

		[SerializeField]
		private GameObject gameOverPopup;

		[SerializeField]
		private Button tryAgainButton;

		[SerializeField]
		private Button leaderboardsButton;

		#endregion


		
		#region Unity Methods

		protected virtual void Awake() {
			if (Instance != null) {
				Destroy(gameObject);
				return;
			}

			Instance = this;
		}

		protected virtual void OnEnable() {
			EventsController.OnScoreChanged += UpdateScoreLabel;
			EventsController.OnGameOver += ShowGameOverPopup;
			EventsController.OnGameOver += SetFocusOnTryAgainButton;

			// The popup is hidden before the try-again event is raised, because UnityEvent
			// listeners run in the order they were added.
			tryAgainButton.onClick.AddListener(HideGameOverPopup);
			tryAgainButton.onClick.AddListener(EventsController.TriggerOnTryAgainButtonClicked);
		}

		private void Start() {
			// Turned on only when game services are reported and a button is assigned; otherwise
			// it keeps its scene state.
			if (Verto.VCore.get().hasGameServices() && leaderboardsButton != null) {
				leaderboardsButton.gameObject.SetActive(true);
			}
		}

		protected virtual void OnDisable() {
			EventsController.OnScoreChanged -= UpdateScoreLabel;
			EventsController.OnGameOver -= ShowGameOverPopup;
			EventsController.OnGameOver -= SetFocusOnTryAgainButton;

			tryAgainButton.onClick.RemoveListener(HideGameOverPopup);
			tryAgainButton.onClick.RemoveListener(EventsController.TriggerOnTryAgainButtonClicked);
		}

		#endregion





		#region Private Methods

		private void UpdateScoreLabel(int score) {
			Score = score;
		}

		public void ShowGameOverPopup(int score) {
			gameOverPopup.SetActive(true);
		}

		public void HideGameOverPopup() {
			gameOverPopup.SetActive(false);
		}

		public void SetFocusOnTryAgainButton(int score) {
			// Gives gamepad and keyboard users focus on the button once the game ends.
			tryAgainButton.Select();
		}
		#endregion
	}
}
