// Stand-in for Unity's UnityEngine.ParticleSystem: holds whether it plays and draws nothing
// (engine stand-in: a plain replacement that lets the game's code run headless)
namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		[System.NonSerialized] bool playing;

		public bool isPlaying
		{
			get { return playing; }
		}

		public void Play()
		{
			playing = true;
		}

		public void Stop()
		{
			playing = false;
		}
	}
}
