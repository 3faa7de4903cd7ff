/*
 * Plays the game's music and sound effects from two AudioSources on one object that survives scene
 * loads. Each effect method builds a clip name and hands it to PlaySound, which plays it once only
 * while the sound setting is on. Victory music uses the separate music source and the music
 * setting.
 */
using UnityEngine;

// lives in the boot scene; clips are Resources/sounds/<name>
public class AudioManager : MonoBehaviour {

	public static AudioManager instance = null;

	private AudioSource mMusicSource;
	private AudioSource mSoundSource;

	void Awake() {
		// The first AudioManager claims the instance; any later copy that wakes up destroys its
		// whole object.
		if (instance == null) {
			instance = this;
			DontDestroyOnLoad(gameObject);
			mMusicSource = gameObject.AddComponent<AudioSource>();
			// Effects go through the second source as one-shots, so they never replace the clip
			// playing on the music source.
			mSoundSource = gameObject.AddComponent<AudioSource>();
		} else if (instance != this) {
			Destroy(gameObject);
		}
	}

	private void PlaySound(string name) {
		if (DBHandler.instance.soundOn) {
			// The clip is loaded from Resources on every call; nothing here caches it.
			mSoundSource.PlayOneShot(Resources.Load<AudioClip>("sounds/" + name));
		}
	}

	public void PlayVictoryMusic() {
		if (DBHandler.instance.musicOn) {
			mMusicSource.clip = Resources.Load<AudioClip>("sounds/victory");
			mMusicSource.Play();
		}
	}

	public void PlayPopWindowSoundWithDelay(float delay) {
		// Invoke finds the method by its name string, so renaming PlayPopWindowSound breaks this
		// call without a compile error.
		Invoke("PlayPopWindowSound", delay);
	}

	private void PlayPopWindowSound() { PlaySound("popwindow"); }

	/// <summary>
	/// The number is appended to the name, so star 2 plays "star2".
	/// </summary>
	public void PlayLevelCompleteStar(int star) { PlaySound("star" + star); }

	public void PlayIceBreakSound(int index) { PlaySound("icebreak" + index); }

	public void PlayButtonSound() { PlaySound("button"); }

	public void PlayIapSound() { PlaySound("iap"); }

	public void PlayHeartFullSound() { PlaySound("heartfull"); }

	public void PlayLandedSound() { PlaySound("landed"); }

	public void PlayBombSound() { PlaySound("bomb"); }

	public void PlaySuperBombSound() { PlaySound("superbomb"); }

	public void PlayColorBombSound() { PlaySound("colorbomb"); }

	public void PlayLineBlastSound() { PlaySound("lineblast"); }

	public void PlayCrossLineBlastSound() { PlaySound("crosslineblast"); }

	public void PlayElectricSound() { PlaySound("electric"); }

	public void PlayGreatSound() { PlaySound("great"); }

	public void PlayMiceHappySound() { PlaySound("micehappy"); }

	public void PlayRabbit1Sound() { PlaySound("rabbit1"); }

	public void PlayRestMoveToPropSound() { PlaySound("restmovetoprop"); }

	public void PlayRotateWheelSound() { PlaySound("rotatewheel"); }

	public void PlayNetBreakSound() { PlaySound("netbreak"); }

	public void PlayBeeGlueSound() { PlaySound("beeglue"); }

	public void PlayBeeSwimSound() { PlaySound("beeswim"); }

	public void PlayBoxBreakSound() { PlaySound("boxbreak"); }

	public void PlayChocolateBreakSound() { PlaySound("chocolatebreak"); }
}
