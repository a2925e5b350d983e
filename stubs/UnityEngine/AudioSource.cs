// Stand-in for Unity's UnityEngine.AudioSource: plays nothing, but is playing for the clip's length
// (engine stand-in: a plain replacement that lets the game's code run headless)
using UnityEngine.Hosting;

namespace UnityEngine
{
	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool loop;
		public bool mute;
		[System.NonSerialized] bool playing;
		[System.NonSerialized] double endsAt;

		public bool isPlaying
		{
			get { return playing && (loop || Engine.unscaledTime < endsAt); }
		}

		public void Play()
		{
			if (clip == null)
				return;
			playing = true;
			endsAt = Engine.unscaledTime + clip.length;
		}

		public void Stop()
		{
			playing = false;
		}

	}
}
