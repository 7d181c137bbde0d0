/*
 * A banner component whose click handler passes a URL to Application.OpenURL.
 */
using UnityEngine;
using UnityEngine.UI;

public class BannerAdsRun : MonoBehaviour {

	void Start () {
	
	}
	
	void Update () {
	
	}

	public void OnClickBanner(){
		
		Application.OpenURL(string.Empty);
		
	}

}
