/*
 * Plays each clip on a new temporary object with its own AudioSource, which is destroyed after the
 * clip's length, so overlapping sounds don't cut each other off; Awake stores the instance
 * statically.
 */
using UnityEngine;

public class AudioHandler : MonoBehaviour 
{

	public static AudioHandler instance;

	public AudioClip Button;
	public AudioClip CompleteTraining;
	public AudioClip Correct;
	public AudioClip LevelUp;
	public AudioClip Message;
	public AudioClip Wrong;
	public AudioClip ClockTick;
	// Use this for initialization
	void Awake () 
	{
		instance = this;

	}


	public void PlayAudio(AudioClip _clip)
	{
		GameObject _temp = new GameObject("AUD");
		AudioSource _tempSource = _temp.AddComponent<AudioSource>();
		_tempSource.clip = _clip;
		_tempSource.Play();
		Destroy(_temp,_clip.length);

	}
}
