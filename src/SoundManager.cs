using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One clip per SoundList entry (inspector list in enum order). Plain sounds play on the 2D music
/// source; placed sounds get their own source at the position, removed when the clip ends.
/// </summary>
public class SoundManager : MonoBehaviour
{
	public enum SoundList
	{
		MenuMusic,
		EnterVehicle,
		ExitVehicle,
		Radio_OnScene1,
		Radio_OnScene2,
		Radio_PromptJob1,
		Radio_PromptJob2,
		Radio_PromptJob3,
		Radio_PromptJob4,
		Radio_AcceptJob1,
		Radio_AcceptJob2
	}

	public static SoundManager Instance;

	public List<AudioClip> Sounds = new List<AudioClip>();
	public AudioSource MusicSource;

	void Awake()
	{
		Instance = Instance == null ? this : Instance;

		if (MusicSource == null)
			MusicSource = gameObject.AddComponent<AudioSource>();
	}

	public void PlaySound(SoundList Sound)
	{
		MusicSource.clip = Sounds[(int)Sound];
		MusicSource.loop = Sound == SoundList.MenuMusic;
		MusicSource.Play();
	}

	public void PlaySound(SoundList Sound, Vector3 Position, float Volume, float Pitch, bool Loop)
	{
		GameObject SoundObject = new GameObject("Sound_" + Sound);
		SoundObject.transform.position = Position;

		AudioSource Source = SoundObject.AddComponent<AudioSource>();
		Source.clip = Sounds[(int)Sound];
		Source.volume = Volume;
		Source.pitch = Pitch;
		Source.loop = Loop;
		Source.spatialBlend = 1;
		Source.Play();

		if (!Loop && Source.clip != null)
			Destroy(SoundObject, Source.clip.length / Pitch);
	}

	public void PauseSound(SoundList Sound)
	{
		// Only the 2D source plays a sound long enough to be paused.
		if (MusicSource.clip == Sounds[(int)Sound])
			MusicSource.Pause();
	}

	public void UnPauseSound(SoundList Sound)
	{
		// Only the 2D source plays a sound long enough to be paused.
		if (MusicSource.clip == Sounds[(int)Sound])
			MusicSource.UnPause();
	}
}
