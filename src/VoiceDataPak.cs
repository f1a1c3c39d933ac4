/*
 * Asset that stores a serialized array of voice audio clips.
 */
using UnityEngine;

public class VoiceDataPak : ScriptableObject
{
	[SerializeField]
	public AudioClip[] voices;	
}
