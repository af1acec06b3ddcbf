using UnityEngine;

/// <summary>
/// The player's camera template script. The template stands where it sees a player at the origin,
/// so its position is the offset it keeps from its player.
/// </summary>
public class PlayerCamera : MonoBehaviour {

	public PlayerController player;
	public float followSpeed = 5f;

	private Vector3 offset;
	private Camera playerCamera;

	void Awake () {
		offset = transform.position;
		playerCamera = GetComponent<Camera> ();
	}

	// A new camera takes its part of the screen once its player is in the game's list.
	void Start () {
		UpdateCamera ();
	}

	/// <summary>
	/// Puts the camera behind its player at once.
	/// </summary>
	public void AlignWithPlayer () {
		if (player != null) {
			transform.position = player.Transform.position + offset;
		}
	}

	// Follows the player while it runs; a stopped or dead player leaves the camera where it is.
	void LateUpdate () {
		if (player != null && player.playerState == PlayerController.playerStates.Active) {
			transform.position = Vector3.Lerp (transform.position, player.Transform.position + offset,
				Time.deltaTime * followSpeed);
		}
	}

	/// <summary>
	/// One player has the whole screen. Two players share it: side by side in landscape, player 1
	/// on the left, and one above the other in portrait, player 1 on top.
	/// </summary>
	public void UpdateCamera () {
		if (playerCamera == null || player == null) {
			return;
		}
		if (GameController.Instance.GetPlayersCount () < 2) {
			playerCamera.rect = new Rect (0f, 0f, 1f, 1f);
		} else if (Screen.width >= Screen.height) {
			playerCamera.rect = new Rect (0.5f * player.PlayerId, 0f, 0.5f, 1f);
		} else {
			playerCamera.rect = new Rect (0f, 0.5f * (1 - player.PlayerId), 1f, 0.5f);
		}
	}
}
