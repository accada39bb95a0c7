// Stand-in for the Unity engine: audio sources, clips, the listener and the audio mixer, plain state the game's code runs on.
using System.Collections.Generic;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; set; }
	}

	public static class AudioListener
	{
		public static bool pause;
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f, pitch = 1f, spatialBlend, time;
		public bool loop, playOnAwake = true, ignoreListenerPause;
		bool playing, paused;
		public bool isPlaying => playing && !paused && (!AudioListener.pause || ignoreListenerPause);
		public void Play() { if (clip == null) return; playing = true; paused = false; time = 0f; }
		public void Stop() { playing = false; paused = false; time = 0f; }
		public void Pause() => paused = true;
		public void UnPause() => paused = false;
		internal override void Activated() { if (playOnAwake && enabled) Play(); }
		internal void Advance(float dt)
		{
			if (!isPlaying || !enabled || !go.activeInHierarchy) return;
			time += dt * Mathf.Abs(pitch);
			if (clip.length <= 0f) return;
			if (time >= clip.length) { if (loop) time %= clip.length; else Stop(); }
		}
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> values = new Dictionary<string, float>();
		/// <summary>
		/// Any name is accepted and stored here. Unity's AudioMixer.SetFloat returns false for a
		/// name that is not an exposed parameter.
		/// </summary>
		public bool SetFloat(string name, float value) { values[name] = value; return true; }
		public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
	}
}
