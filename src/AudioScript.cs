/*
 * Plays a clip from the attached AudioSource each time the object is enabled, after a delay,
 * through an AudioStuff helper that keeps the source's paused state in line with the global music
 * and game-sound switches. PlaySetupAudio builds the helper once, fills in the clip and then
 * schedules StartAudio. Each PlayAudio call reapplies the switches right after Play, so a sound
 * whose category is switched off ends up paused.
 */
using UnityEngine;

public class AudioScript : MonoBehaviour
{

    public audioTy audioType = audioTy.GameSound;
    public bool dontDestroy = false;
    public AudioClip audioClip;
    public float startTimer;

    AudioStuff audioControl;

    void Start()
    {
        if (dontDestroy == true)
        {
            DontDestroyOnLoad(gameObject);
        }
    }

    void OnEnable()
    {
        PlaySetupAudio();
    }
    public void PlaySetupAudio()
    {
        // audioControl starts as a default struct, so aSource is null until the first enable;
        // later enables reuse the same source.
        if (audioControl.aSource == null)
        {
            audioControl = new AudioStuff();
            audioControl.SetupAudio(null, GetComponent<AudioSource>(), GetComponent<AudioSource>().loop,
                GetComponent<AudioSource>().volume, audioType);
        }

        if (audioControl.aSource.clip == null)
        {
            audioControl.aSource.clip = audioClip;
        }
        // StartAudio runs startTimer seconds later.
        Invoke("StartAudio", startTimer);
    }

    void StartAudio()
    {
        if (audioType == audioTy.GameSound)
        {
            audioControl.PlayAudio(1);

            // The volume is overwritten after playing, so game sounds do not keep the AudioSource
            // volume copied in during setup.
            audioControl.aSource.volume = 0.65f;
        }
        else
        {
            audioControl.PlayAudio();
        }
    }


}

public struct AudioStuff{

	public bool setupIsDone;
	public AudioSource aSource;
	bool pauseAudio;

	audioTy audioType;

	public void SetupAudio (AudioClip clip, AudioSource source, bool aLoop, float extraVolume, audioTy audioT){

		audioType = audioT;

		aSource = source;
		aSource.clip = clip;
		aSource.loop = aLoop;

		SetupVolume ();

		// This runs after SetupVolume, so the caller's volume is the one that stays.
		aSource.volume = extraVolume;

		setupIsDone = true;
	}


	void SetupVolume(){
	

		// Types other than Music and GameSound leave the source and pauseAudio untouched.
		if (audioType == audioTy.Music) {
			if (GameCenter.Audio.musicAudio) {
				aSource.UnPause ();
			} else {
				aSource.Pause ();
			}

			pauseAudio = !GameCenter.Audio.musicAudio;
		} else  if (audioType == audioTy.GameSound) {
			if (GameCenter.Audio.gameAudio) {
				aSource.UnPause ();
			} else {
				aSource.Pause ();
			}
			pauseAudio = !GameCenter.Audio.gameAudio;
		}
	}

	public void ChangeAudioClip(AudioClip clip){

		// Clip changes are dropped while this sound's category is switched off.
		if (!pauseAudio) {
			aSource.clip = clip;

		}

	}

	public void PlayAudio(){


		if (!aSource.gameObject.activeSelf) {
			return;
		}
		
		aSource.Play ();
		// Called after Play so that a switched-off category pauses the sound that just started.
		SetupVolume ();
	}
	public void PlayAudio(float aPitch){
		if (!aSource.gameObject.activeSelf) {
			return;
		}

		// Example: a pitch of 1 at timeScale 0.5 plays at 0.5.
		aSource.pitch = aPitch * Time.timeScale;
		aSource.Play ();
		SetupVolume ();
	}
}
