using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class LevelTests
{
	[Fact]
	public void FirstLaunchOpensTheLevelAndAWordFillsItsRow()
	{
		Play.Start();
		Assert.Equal(2, SceneManager.GetActiveScene().buildIndex);
		string word = Play.Words[1];
		Assert.True(Host.Swipe(word));
		Assert.True(Play.GM.wordCompleted[1]);
		Assert.True(GameCenter.w_coins > 0);
		Play.NoErrors();
	}
}
