/*
 * Keeps two saved RectTransform layouts, one for portrait and one for landscape. ApplyValues
 * captures the current layout into the set named by orient, and UseValues writes that set back.
 * Any string other than "portrait" or "landscape" leaves this object unchanged.
 */
using UnityEngine;
using UnityEngine.UI;


public class UIOrientationController : MonoBehaviour {
	public Vector3 portraitRectAnchoredPosition3D; // position
	public Vector2 portraitRectSizeDelta;	//width and height
	public Vector2 portraitRectAnchoredMin;
	public Vector2 portraitRectAnchoredMax;
	public Vector2 portraitRectAnchoredPivot;
	/// <summary>
	/// Saved from rectTrans.rotation, so the stored rotation is in world space, not local.
	/// </summary>
	public Quaternion portraitRectRotation;

	public Vector3 landscapeRectAnchoredPosition3D;
	public Vector2 landscapeRectSizeDelta;
	public Vector2 landscapeRectAnchoredMin;
	public Vector2 landscapeRectAnchoredMax;
	public Vector2 landscapeRectAnchoredPivot;
	public Quaternion landscapeRectRotation;

	public void ApplyValues(string orient, bool traverse = false){
		RectTransform rectTrans = transform.GetComponent<RectTransform>();
		if (orient == "portrait") {
			portraitRectAnchoredPosition3D = rectTrans.anchoredPosition3D;
			portraitRectSizeDelta = rectTrans.sizeDelta;
			portraitRectAnchoredMin = rectTrans.anchorMin;
			portraitRectAnchoredMax = rectTrans.anchorMax;
			portraitRectAnchoredPivot = rectTrans.pivot;
			portraitRectRotation = rectTrans.rotation;
		}
		if (orient ==  "landscape"){
			landscapeRectAnchoredPosition3D = rectTrans.anchoredPosition3D;
			landscapeRectSizeDelta = rectTrans.sizeDelta;
			landscapeRectAnchoredMin = rectTrans.anchorMin;
			landscapeRectAnchoredMax = rectTrans.anchorMax;
			landscapeRectAnchoredPivot = rectTrans.pivot;
			landscapeRectRotation = rectTrans.rotation;
		}

		// With traverse, the call also reaches every nested controller, because
		// GetComponentsInChildren returns all descendants. Each child is called without traverse,
		// so no controller is visited twice.
		if (!traverse) {
			return;
		}

		UIOrientationController[] orCtrlAll = transform.GetComponentsInChildren<UIOrientationController>(true);
		foreach (UIOrientationController orCtrl in orCtrlAll) {
			// GetComponentsInChildren includes this object's own component, which has already been
			// handled above.
			if (orCtrl.transform != this.transform) {
				orCtrl.ApplyValues (orient);
			}
		}
	}

	public void UseValues(string orient, bool traverse = false){
		RectTransform rectTrans = transform.GetComponent<RectTransform>();
		if (orient == "portrait"){
			rectTrans.anchoredPosition3D =	portraitRectAnchoredPosition3D;
			rectTrans.sizeDelta	= portraitRectSizeDelta;
			rectTrans.anchorMin	= portraitRectAnchoredMin;
			rectTrans.anchorMax	= portraitRectAnchoredMax;
			rectTrans.pivot	= portraitRectAnchoredPivot;
			rectTrans.rotation	= portraitRectRotation;
		}
		if (orient ==  "landscape"){
			rectTrans.anchoredPosition3D =	landscapeRectAnchoredPosition3D;
			rectTrans.sizeDelta	= landscapeRectSizeDelta;
			rectTrans.anchorMin	= landscapeRectAnchoredMin;
			rectTrans.anchorMax	= landscapeRectAnchoredMax;
			rectTrans.pivot	= landscapeRectAnchoredPivot;
			rectTrans.rotation	= landscapeRectRotation;
		}
		if (!traverse) {
			return;
		}

		UIOrientationController[] orCtrlAll = transform.GetComponentsInChildren<UIOrientationController>(true);
		foreach (UIOrientationController orCtrl in orCtrlAll) {
			// This object is skipped for the same reason as in ApplyValues; the descendants
			// receive the layout saved for orient.
			if (orCtrl.transform != this.transform) {
				orCtrl.UseValues (orient);
			}
		}
	}


}
