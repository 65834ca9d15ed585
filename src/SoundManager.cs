/*
 * Plays the game's sounds through two AudioSources added in Start. One fires the four effect clips
 * as one-shots, which may overlap; the other holds the looping menu music, started and stopped on
 * demand. Clips load from Resources under "Sounds/", and every Play and Stop method relies on
 * Start having run first.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour {

	private static SoundManager _instance;
	public static SoundManager instance {
		get {
			return _instance;
		}
	}

	private AudioSource hEffectsSource;
	private AudioSource hMusicSource;

	private AudioClip hClick1;
	private AudioClip hAlert1;
	private AudioClip hAlert2;
	private AudioClip hVoiceOver;

	// Lasts across scenes (the Preloader keeps it)
	void Start () {
		_instance = this;

		hClick1 = LoadClip ("Click1");
		hAlert1 = LoadClip ("Alert1");
		hAlert2 = LoadClip ("Alert2");
		hVoiceOver = LoadClip ("VoiceOver");

		// The music has its own source, so stopping it leaves effects already playing untouched.
		hEffectsSource = gameObject.AddComponent<AudioSource> ();
		hMusicSource = gameObject.AddComponent<AudioSource> ();
		hMusicSource.clip = LoadClip ("MenuMusic");
		// The menu music loops until stopped
		hMusicSource.loop = true;
	}

	private AudioClip LoadClip (string clip_name) {
		// For example, "Click1" loads "Sounds/Click1".
		return (AudioClip)Resources.Load ("Sounds/" + clip_name, typeof (AudioClip));
	}

	public void PlayClick1 () {
		hEffectsSource.PlayOneShot (hClick1);
	}

	public void PlayAlert1 () {
		hEffectsSource.PlayOneShot (hAlert1);
	}

	public void PlayAlert2 () {
		hEffectsSource.PlayOneShot (hAlert2);
	}

	public void PlayVoiceOver () {
		hEffectsSource.PlayOneShot (hVoiceOver);
	}

	public void PlayMenuMusic () {
		hMusicSource.Play ();
	}

	public void StopMenuMusic () {
		hMusicSource.Stop ();
	}
}
