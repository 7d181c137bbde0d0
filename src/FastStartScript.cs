/*
 * At startup it sets up encrypted values. It then loads the fastLevelLoadID scene if the saved
 * "tut" value is 0 or missing, and otherwise the next scene in build order.
 */
using UnityEngine;
using UnityEngine.SceneManagement;


public class FastStartScript : MonoBehaviour
{
	public int fastLevelLoadID;
	// Use this for initialization
	void Start()
	{
		GameCenter.SetupEncryptValue();
		var tutorialStep = PlayerPrefs.GetInt("tut", 0);
		if(tutorialStep == 0)
		{
			SceneManager.LoadSceneAsync(fastLevelLoadID);
		}
		else
		{
			SceneManager.LoadSceneAsync(SceneManager.GetActiveScene().buildIndex + 1);
		}
	}
}
