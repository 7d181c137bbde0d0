/*
 * A MonoBehaviour whose Start and Update bodies are empty, so it adds no behavior.
 */
using UnityEngine;
using UnityEngine.UI;

public class BannerAdsEvents : MonoBehaviour {

	void Start () {
	
	}
	
	void Update () {
	
	}

}
