/*
 * Fits the camera to the screen shape and scrolls a background texture as the camera moves. Each
 * frame Update derives landscape or portrait from the camera aspect. On a change it resizes the
 * orthographic view, tells the UI and color controller, refreshes every PlayerCamera and then
 * notifies the home helper. LateUpdate turns each frame's movement into a texture offset on the
 * child mesh's shared material.
 */
using UnityEngine;

public class CameraController : MonoBehaviour {

	MeshRenderer backgroundRenderer;
	public Vector3 offset;
	public float parallaxFactor;
	public Camera mainCamera;
	public ScreenOrientation screenOrientation;
	private float defaultOrthoSize;
	private Vector3 oldPosition;

	void Awake () {
		offset = Vector3.zero - transform.position;
		oldPosition = transform.position;

		backgroundRenderer = GetComponentInChildren<MeshRenderer>();
		// Starts scrolling from a known offset; because the material is shared, every renderer
		// using it scrolls along.
		backgroundRenderer.sharedMaterial.mainTextureOffset = Vector2.zero;

		mainCamera = GetComponent<Camera>();
		defaultOrthoSize = mainCamera.orthographicSize;
	}
	
	// Update is called once per frame
	void Update () {
		if (UpdateScreenOrientation(Screen.orientation)) {
			MainHomeHelper home = FindObjectOfType<MainHomeHelper>();

			PlayerCamera[] cameras = FindObjectsOfType<PlayerCamera>();
			foreach (var item in cameras)
			{
				item.UpdateCamera();
			}

			if (home != null) {
				home.OrientationDidChange(screenOrientation);
			}
		}
	}

	bool UpdateScreenOrientation(ScreenOrientation orient) {
		float aspect = this.mainCamera.aspect;

		// 0 = Unkown
		// 1 = Portrait
		// 2 = PortraitUpsideDown
		// 3 = Landscape
		ScreenOrientation updatedOrientation = aspect >= 1f ? ScreenOrientation.Landscape : ScreenOrientation.Portrait;

		// default to last orientation
		if (updatedOrientation == screenOrientation) {
			return false;
		}

		// Player mode overrides the aspect-derived choice, so the stored state and UI are
		// landscape even on a tall screen, while the camera size below still follows the real
		// aspect.
		if (GameController.Instance.mode == GameController.modes.Player) {
			updatedOrientation = ScreenOrientation.Landscape;
		}
		
		screenOrientation = updatedOrientation;

		if (updatedOrientation == ScreenOrientation.Portrait) {
			UIController.SharedInstance().UpdateUIOrientation("portrait");
		} else if (updatedOrientation == ScreenOrientation.Landscape) {
			UIController.SharedInstance().UpdateUIOrientation("landscape");
		}

		// Wide screens scale the height by 1/aspect so the horizontal half-extent stays at the
		// default: default 5 and aspect 2 give size 2.5, and 2.5 × 2 = 5.
		if (aspect > 1f) {
			mainCamera.orthographicSize = (1f / aspect) * defaultOrthoSize;
		}
		else {
			mainCamera.orthographicSize = defaultOrthoSize;
		}

		GameController.Instance.colorController.SetBackgroundGradientScale(aspect);

		return true;
	}

	void LateUpdate() {
		// The move since the last frame scrolls the background.
    Vector3 positionInCameraSpace = transform.InverseTransformVector(transform.position - oldPosition);

    // The move is measured in the camera's own axes, then damped by the parallax factor and a
    // further 0.1.
    Vector3 parallaxDelta = (positionInCameraSpace * parallaxFactor) * 0.1f;
    Vector2 oldOffset = backgroundRenderer.sharedMaterial.mainTextureOffset;

    // Modulo 1 keeps the accumulated offset inside (-1, 1), e.g. 0.95 + 0.1 becomes 0.05; C# %
    // keeps the sign of the left side.
    backgroundRenderer.sharedMaterial.mainTextureOffset = new Vector2((oldOffset.x + parallaxDelta.x) % 1f,
                                                                     (oldOffset.y + parallaxDelta.y) % 1f);
    // Stored last so the next frame measures only its own movement.
    oldPosition = transform.position;
	}
}
