/*
 * Plays sound effects on a pool of child AudioSources, caching clips loaded by name from "Audio/"
 * in Resources, and tracks one looping source per clip name. PlaySound loads or reuses the clip
 * and passes it to AssignAudioPool, which takes the first idle source. PlayLoop and
 * ScaleLoopVolume build on that same path. Main is set only once Start runs.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class AudioController : MonoBehaviour
{
	private static AudioController main = null;
	public static AudioController Main { get { return main; } }

	private AudioSource[] audioSources;
	private Dictionary<string, AudioClip> library = new Dictionary<string, AudioClip>();

	public GameObject musicSourcePrefab;
	private AudioSource musicSource;

	/// <summary>
	/// Maps a clip name to the source playing it in a loop; an entry lasts from PlayLoop until
	/// StopLoop.
	/// </summary>
	private Dictionary<string, AudioSource> loopingAudio = new Dictionary<string, AudioSource>();
	
	private void Start ()
	{
		main = this;
		this.audioSources = GetComponentsInChildren<AudioSource>();
	}
	
	public AudioSource PlayLoop(string clipName)
	{
		// A second PlayLoop for the same name returns the running source instead of starting
		// another copy.
		if (this.loopingAudio.ContainsKey(clipName))
			return this.loopingAudio[clipName];

		AudioSource source = this.PlaySound(clipName, true);
		if (source != null)
			this.loopingAudio.Add(clipName, source);
		return source;
	}
	
	public void StopLoop(string clipName)
	{
		if (this.loopingAudio.ContainsKey(clipName))
		{
			this.loopingAudio[clipName].Stop();
			// Clearing the clip after Stop leaves the source idle and empty, so AssignAudioPool
			// can hand it out again.
			this.loopingAudio[clipName].clip = null;
			this.loopingAudio.Remove(clipName);
		}
	}
	
	public void ScaleLoopVolume(string clipName, float volumeFactor)
	{
		if (volumeFactor > 0)
		{
			AudioSource source = PlayLoop(clipName);
			if (source != null)
				source.volume = Mathf.Lerp(.5f, 1, volumeFactor);			
		}
		else 
		{
			StopLoop (clipName);
		}
	}
	
	public AudioSource PlaySound(string clipName, bool loop=false)
	{
		if (SaveData.SoundMuted == 1)
			return null;

		// A clip that fails to load is not cached, so each later call tries Resources.Load again.
		if (!this.library.ContainsKey(clipName))
		{
			AudioClip loadedClip = Resources.Load("Audio/" + clipName, typeof(AudioClip)) as AudioClip;
			if (loadedClip != null)
				library.Add(clipName, loadedClip);
		}

		if (this.library.ContainsKey(clipName))
		{
			return this.AssignAudioPool(this.library[clipName], loop);
		}
		else 
			if(Debug.isDebugBuild)
				Debug.Log("AudioController::PlaySound - Could not find " + clipName);

		return null;
	}

	public void PlayTileSound(M3Slot.BasicSlotType type)
	{
		PlaySound(type.ToString().ToLower() + "_matched4");
	}

	private AudioSource AssignAudioPool(AudioClip clip, bool loop)
	{
		int busyChannels = 0; // number of channels that are busy
		foreach (AudioSource sourcebusycheck in this.audioSources)
		{
			if (sourcebusycheck.isPlaying)
				busyChannels++;
		}

		foreach (AudioSource source in this.audioSources)
		{
			if (!source.isPlaying)
			{
				source.volume = 1;
				
				if (loop)
				{
					source.clip = clip;
					source.loop = true;
					source.Play();
				}
				else 
				{
					source.clip = clip;
					source.loop = false;
					source.Play();
				}
				return source;
			}
		}

		// With every source busy, a looping sound gets a new pooled source, while a one-shot sound
		// is dropped and null is returned.
		if (loop)
		{
			AudioSource source = NGUITools.AddChild<AudioSource>(this.gameObject);
			Array.Resize(ref audioSources, audioSources.Length+1);
			audioSources[audioSources.Length -1] = source;
			source.volume = 1;
			source.clip = clip;
			source.loop = true;
			source.Play();
			return source;
		}
		
		return null;
	}

	
	public void PlayMusic(string clipName, bool loop = true)
	{
		AudioClip clip = Resources.Load("Audio/" + clipName, typeof(AudioClip)) as AudioClip;
		// The music source is created on the first call and reused; the clip itself is loaded
		// again on each call.
		if (musicSource == null)
			musicSource = NGUITools.AddChild(this.gameObject, musicSourcePrefab).GetComponent<AudioSource>();
		musicSource.clip = clip;
		musicSource.loop = loop;
		musicSource.Play();
		musicSource.mute = SaveData.MusicMuted == 1;
	}
}
