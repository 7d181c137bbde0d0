/*
 * Holds a shop or offer item's ID and its UI references. Each setter writes only when its Text is
 * assigned, so an item without that field ignores the call.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemScript : MonoBehaviour
{
	public int itemID;
	public Vector4 advID;
	public Text textUI, mainTextUI, mainTextUI2;
	public Image orginalUI, warningUI, progressUI;
	public Slider progressSliderUI;
	public Button buttonItem;
	public GameObject[] eventShow, eventHidden;

	public void SetText(string text)
	{
		if (textUI) textUI.text = text;
	}

	public void SetMainText(string text)
	{
		if (mainTextUI) mainTextUI.text = text;
	}

	public void SetMainText2(string text)
	{
		if (mainTextUI2) mainTextUI2.text = text;
	}
}
