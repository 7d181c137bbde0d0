/*
 * Sets its RectTransform's width to padding plus letterWidth for each character, and checks every
 * LateUpdate whether the Text's string has changed.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fits the typed word's background to the text.
/// </summary>
public class TextMaterial : MonoBehaviour
{
	public Text textUI;
	public float letterWidth = 40, padding = 60;
	string lastText;

	public void ScaleUpdate()
	{
		RectTransform rect = GetComponent<RectTransform>();
		if (!textUI || !rect) return;
		lastText = textUI.text;
		int letters = string.IsNullOrEmpty(lastText) ? 0 : lastText.Length;
		// With 3 letters the width is 60 + 3 × 40 = 180, and the height is kept.
		rect.sizeDelta = new Vector2(padding + letters * letterWidth, rect.sizeDelta.y);
	}

	void LateUpdate()
	{
		if (textUI && textUI.text != lastText) ScaleUpdate();
	}
}
