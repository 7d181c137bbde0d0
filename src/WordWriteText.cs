using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One letter cell of a word row: the letter stays hidden until Show.
/// </summary>
public class WordWriteText : MonoBehaviour
{
	public Text letterText;
	public bool displayWord;

	public void SetLetter(string letter)
	{
		LetterText().text = letter;
		LetterText().gameObject.SetActive(displayWord);
	}

	public void Show()
	{
		displayWord = true;
		LetterText().gameObject.SetActive(true);
	}

	Text LetterText()
	{
		if (!letterText)
		{
			GameObject letterObj = new GameObject("Letter");
			letterObj.transform.SetParent(transform, false);
			letterText = letterObj.AddComponent<Text>();
		}
		return letterText;
	}
}
