// Stand-in for Unity's UnityEngine.AudioSource: plays nothing, but is playing for the clip's length
// (engine stand-in: a plain replacement that lets the game's code run headless)
using UnityEngine.Hosting;

namespace UnityEngine
{
	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public bool mute;
		public bool playOnAwake = true;
		bool playing;
		double startedAt, endsAt;

		public bool isPlaying
		{
			get { return playing && (loop || Engine.unscaledTime < endsAt); }
		}

		public float time
		{
			get { return isPlaying ? (float)(Engine.unscaledTime - startedAt) : 0f; }
		}

		public void Play()
		{
			if (clip == null)
				return;
			playing = true;
			startedAt = Engine.unscaledTime;
			endsAt = startedAt + clip.length;
		}

		public void Stop()
		{
			playing = false;
		}

		public void PlayOneShot(AudioClip oneShot, float volumeScale = 1f)
		{
		}
	}
}
