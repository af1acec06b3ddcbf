/*
 * Shows one clickable text row that sends its index to the menu's handler when clicked. When not
 * selected, the row's text is dimmed to half opacity.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/**
 * CharacterMenu row
 */
public class CharacterRow : MonoBehaviour, IPointerClickHandler
{
	public int index; // row_i

	public CharacterMenu.SelectHandler handler;

	bool _selected;
	public bool selected {
		get {
			return _selected;
		}
		// Setting the value repaints at once. Start repaints values set before the first frame.
		set {
			_selected = value;
			UpdateSelected();
		}
	}

	// Use this for initialization
	void Start () 
	{
		UpdateSelected();
	}

	void OnDestroy() {// prevent memory leaks!
		handler = null;
	}

	public void OnPointerClick(PointerEventData click) 
	{
		handler(index);
	}

	public void UpdateSelected() 
	{
		Text text = this.GetComponent<Text> ();
		text.color = _selected ? Color.white : new Color (1.0f, 1.0f, 1.0f, 0.5f);
	}
}
