/*
 * Shows a store price in a Text and widens the enclosing button to fit it. SetPrice sets things up
 * once, wraps the non-numeric parts of the price in smaller rich-text size tags, and then resizes
 * the text and button.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class UIStorePriceController : MonoBehaviour {

	private RectTransform buttonRect;
	private float minButtonWidth;
	private RectTransform textRect;
	private Text text;
	private float btWidthOffset;
	private bool isInIt;
	public float priceScale = 0.75f;

	/// <summary>
	/// Captures the button's width at the first SetPrice as the minimum width; SetUiSizes depends
	/// on these fields being set here first.
	/// </summary>
	private void InIt() {
		buttonRect = transform.GetComponentInParent<Button>().GetComponent<RectTransform>();
		minButtonWidth = buttonRect.sizeDelta.x;
		textRect = transform.GetComponent<RectTransform>();
		text = transform.GetComponent<Text>();
		text.supportRichText = true;
		// This is the padding between the text and the button edges: with a 200-wide button and a
		// 150-wide text it is 50.
		btWidthOffset = minButtonWidth - textRect.sizeDelta.x;
		isInIt = true;
	}

	public void SetPrice (string priceString) {
		if(!isInIt) InIt();
		text.text = ParsePriceString(priceString);
		SetUiSizes();
	}

	/// <summary>
	/// Digits, spaces, dots, commas and apostrophes stay full size, and each other run is shrunk;
	/// with fontSize 40, "$1.99" becomes "&lt;size=30&gt;$&lt;/size&gt;1.99".
	/// </summary>
	private string ParsePriceString (string stringToParse) {
		string finalString = string.Empty;
		bool needEnd = false;
		foreach (char c in stringToParse) {
			string n = c.ToString();
			if(char.IsDigit(c) || n == " " || n == "." || n == "," || n == "'") {
				if(needEnd) {
					finalString += "</size>";
					needEnd = false;
				}
				finalString += n;
			} else {
				if(!needEnd) {
					finalString += "<size=" + priceScale * text.fontSize + ">";
					needEnd = true;
				}
				finalString += n;
			}
		}
		// Closes a size tag left open when the string ends in a non-numeric run.
		if(needEnd) {
			finalString += "</size>";
		}
		return finalString;
	}

	/// <summary>
	/// Only grows the layout and never shrinks it: with a preferred width of 180 and padding of 50,
	/// 230 &gt; 200, so the text becomes 180 wide and the button 230.
	/// </summary>
	public void SetUiSizes () {
		float size = text.preferredWidth + btWidthOffset;
		if(size > minButtonWidth) {
			textRect.sizeDelta = new Vector2(text.preferredWidth, textRect.sizeDelta.y);
			buttonRect.sizeDelta = new Vector2(size, buttonRect.sizeDelta.y);
		}
	}
}
