/*
 * Keeps a static handle, set in Start, to mute or unmute one music AudioSource.
 */
using UnityEngine;

public class MusicController : MonoBehaviour
{
	public AudioSource source;

	private static MusicController main = null;

	void Start() {
		main = this; 
	}

	public static MusicController Main { get { return main; } }

	public void Mute(bool bMute)
	{
		this.source.mute = bMute;
	}

}
