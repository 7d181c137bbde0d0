/*
 * Drives one word button: when it is enabled it gets a random tilt, then Update slides the word
 * along its local y axis up to wordRadios and parks the light there. Selecting and unselecting
 * replay animator clips, play sounds through GameManager and shift a pitch that every button
 * shares, so each selection in a row sounds higher. LeaveButton hides the button after a random
 * delay, and RefreshButton replays the entry slide.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class CircleWordScript : MonoBehaviour
{
	public AudioSource audioFx;
	public Animator selectButton;
	public LockTransform mainWord;
	public Text mainText;
	public GameObject lightRoot;
	public GameObject mainLightScale;
	public int wordRadios = 100;
	public ParticleSystem wordEffect;
	public float cardRotate;
	public bool selectWord;
	public AudioClip startupAudio,selectAudio,unSelectAudio;
	/// <summary>
	/// pitchEffect is static, so all buttons share it: each select adds 0.125, each unselect
	/// subtracts 0.125, and every Start resets it to that button's source pitch.
	/// </summary>
	static float pitchAudio=0,pitchEffect;
	private RectTransform wordRect;
	bool slideDone;
	float slideOffset;
	void Start()
	{
		GameManager._interface.PlaySounds(audioFx, startupAudio);
		if (pitchAudio == 0)
		{
			pitchAudio = audioFx.pitch;
		}
		pitchEffect = audioFx.pitch;
	}
	void OnEnable()
	{
		mainWord.vecTarget.z = UnityEngine.Random.Range(-15f, 15f);
		wordRect = mainWord.gameObject.GetComponent<RectTransform>();
		wordRect.anchoredPosition = new Vector2(0, 0);
		transform.eulerAngles = new Vector3(0, 0, cardRotate);
	}
	void Update()
	{
		if (slideDone)
		{
			return;
		}
		// At 450 units per second, a wordRadios of 100 is reached in about 0.22 s, and that frame
		// snaps to exactly wordRadios instead of overshooting.
		slideOffset += 450 * Time.smoothDeltaTime;
		if (slideOffset >= wordRadios)
		{
			slideDone = true;
			wordRect.anchoredPosition = new Vector2(0, wordRadios);
			lightRoot.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, wordRadios);
		}
		else
		{
			wordRect.anchoredPosition = new Vector2(0, slideOffset);
		}
	}
	public void SetWord(string wordStr)
	{
		mainText.text = wordStr;
	}
	public string GetWord()
	{
		return mainText.text;
	}
	public void SelectButtonAnimation()
	{
		// Turning the animator off and on again resets its state, so Play starts the clip from
		// time 0 even while it is still running.
		selectButton.enabled = false;
		selectButton.enabled = true;
		selectButton.Play("ButtonCircle", 0, 0);
		GameManager._interface.PlaySounds(audioFx, selectAudio);
		pitchEffect += 0.125f;
		GameManager._interface.AudioPitch(audioFx, pitchEffect);
	}
	public void UnselectButton(bool bySound = false)
	{
		selectWord = false;
		lightRoot.SetActive(false);
		selectButton.enabled = false;
		selectButton.enabled = true;
		selectButton.Play("FailedClick", 0, 0);
		if (bySound)
		{
			GameManager._interface.PlaySounds(audioFx, selectAudio);
		}
		pitchEffect -= 0.125f;
		GameManager._interface.AudioPitch(audioFx, pitchEffect);
	}
	public void LeaveButton()
	{
		// The random 0.81 to 1.25 s delay staggers buttons that leave at the same time.
		Invoke("LeaveButtonLerp", UnityEngine.Random.Range(0.81f, 1.25f));
	}
	void LeaveButtonLerp()
	{
		// Deactivating and reactivating the particle object restarts the effect from its
		// beginning.
		wordEffect.gameObject.SetActive(false);
		wordEffect.gameObject.SetActive(true);
		wordEffect.Play(true);
		selectButton.Play("HideWord", 0, 0);
		GameManager._interface.PlaySounds(audioFx, GameManager._interface.closeButtonSelectAudio);
		this.audioFx.volume = 0.5f;
		this.audioFx.pitch = 1;
	}
	public void RefreshButton()
	{
		RefreshButtonLerp();
	}
	void RefreshButtonLerp()
	{
		wordEffect.gameObject.SetActive(false);
		wordEffect.gameObject.SetActive(true);
		wordEffect.Play(true);
		selectButton.enabled = false;
		selectButton.enabled = true;
		selectButton.Play("ButtonCircle", 0, 0);
		// Clearing slideDone and slideOffset lets Update replay the slide, and OnEnable picks a new random
		// tilt.
		slideDone = false;
		slideOffset = 0;
		OnEnable();
	}
}
