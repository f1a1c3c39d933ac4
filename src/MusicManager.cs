/*
 * Keeps one looping AudioSource on its object, added in Awake if missing and set not to play on
 * start, and publishes itself as static Instance. PlayTrack picks Tracks[(int)track], or silence
 * when Tracks is null or too short, and leaves a track that is already playing running.
 */
using UnityEngine;

// Plays the menu and world music tracks, one at a time, looped.
public class MusicManager : MonoBehaviour
{
	public enum TRACK
	{
		NEIGE
	}

	public static MusicManager Instance;

	public AudioClip[] Tracks;

	private AudioSource mAudioSource;

	private void Awake()
	{
		Instance = this;
		mAudioSource = GetComponent<AudioSource>();
		if (!mAudioSource)
			mAudioSource = gameObject.AddComponent<AudioSource>();
		mAudioSource.playOnAwake = false;
		mAudioSource.loop = true;
	}

	private void OnDestroy()
	{
		if (Instance == this)
			Instance = null;
	}

	public void PlayTrack(TRACK track)
	{
		AudioClip clip = Tracks != null && (int)track < Tracks.Length ? Tracks[(int)track] : null;
		if (mAudioSource.clip == clip && mAudioSource.isPlaying)
			return;
		mAudioSource.Stop();
		mAudioSource.clip = clip;
		if (clip)
			mAudioSource.Play();
	}

	public void Clear()
	{
		mAudioSource.Stop();
		mAudioSource.clip = null;
	}
}
