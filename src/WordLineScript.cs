using UnityEngine;

/// <summary>
/// One answer row: its letter cells in character order.
/// </summary>
public class WordLineScript : MonoBehaviour
{
	public WordWriteText[] totalWords = new WordWriteText[0];
	public int coinsStarsNumber;
	public bool canChallengeDisaplay = true;

	public bool displayWordsCompleted
	{
		get
		{
			foreach (WordWriteText cell in totalWords)
			{
				if (!cell.displayWord) return false;
			}
			return true;
		}
	}

	/// <summary>
	/// Reveals the first hidden cell; true if one was revealed. The word is not marked found.
	/// </summary>
	public bool SetDisplayConnectWord()
	{
		foreach (WordWriteText cell in totalWords)
		{
			if (!cell.displayWord)
			{
				cell.Show();
				return true;
			}
		}
		return false;
	}

	public void WriteLine()
	{
		foreach (WordWriteText cell in totalWords)
		{
			cell.Show();
		}
	}
}
