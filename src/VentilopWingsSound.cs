/*
 * Plays a randomly picked wing clip through the linked audio source whenever OnVentilopWingDown
 * runs.
 */
using UnityEngine;

public class VentilopWingsSound : MonoBehaviour 
{
	public AudioSource LinkedAudioSource;

	public AudioClip[] WingSounds;

	void OnVentilopWingDown()
	{
		// Integer Random.Range excludes the upper bound, so the index is always valid unless the
		// array is empty.
		LinkedAudioSource.clip = WingSounds[Random.Range(0, WingSounds.Length)];
		LinkedAudioSource.Play();
	}
}
