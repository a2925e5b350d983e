// Stand-in for the After Effects animation runtime's player (AfterEffectAnimation): a plain
// replacement that lets the game's code run headless. It draws nothing but keeps the clip's time:
// a clip runs from frame 0 to lastFrame at 30 frames a second scaled by timeScale, counted in
// Update; it starts over if Loop, otherwise it stops on lastFrame and calls OnAnimationComplete.
// The clip's length comes from its data file: a TextAsset whose text is the number of the last
// frame (e.g. "45"); a data file without a number (such as a blank placeholder) gives 30.
using System;
using System.Collections.Generic;
using UnityEngine;

public class AfterEffectAnimation : MonoBehaviour
{
	const float FRAMES_PER_SECOND = 30f;
	const int DEFAULT_LAST_FRAME = 30;

	static Dictionary<string, int> cachedLastFrames = new Dictionary<string, int>();

	public bool PlayOnStart = true;
	public bool Loop;
	public float timeScale = 1;
	public float pivotCenterX = 0.5f;
	public float pivotCenterY = 0.5f;
	public float opacity = 1;
	public Color MaterialColor = Color.white;
	public int lastFrame = DEFAULT_LAST_FRAME;
	public TextAsset dataFile;
	public AESpriteData spriteDataFile;
	public Action OnAnimationComplete;

	bool playing;
	int currentFrame;
	int startFrame;
	float playedFrames;

	public bool isPlaying
	{
		get { return playing; }
	}

	private void Start()
	{
		if (PlayOnStart)
		{
			OnAnimationDataChange();
			GoToAndPlay(0);
		}
	}

	private void Update()
	{
		if (!playing)
		{
			return;
		}
		playedFrames += Time.deltaTime * timeScale * FRAMES_PER_SECOND;
		int frame = startFrame + (int)playedFrames;
		if (frame < lastFrame)
		{
			currentFrame = frame;
		}
		else if (Loop && lastFrame > 0)
		{
			currentFrame = frame % lastFrame;
			startFrame = currentFrame;
			playedFrames -= (int)playedFrames;
		}
		else
		{
			currentFrame = lastFrame;
			playing = false;
			if (OnAnimationComplete != null)
			{
				OnAnimationComplete();
			}
		}
	}

	public void GoToAndPlay(int frame)
	{
		currentFrame = startFrame = frame;
		playedFrames = 0;
		playing = true;
	}

	public void GoToAndStop(int frame)
	{
		currentFrame = startFrame = frame;
		playedFrames = 0;
		playing = false;
	}

	/// <summary>Reads a data file ahead of its first play.</summary>
	public void CacheAnimationData(TextAsset data)
	{
		if (data != null)
		{
			cachedLastFrames[data.name] = ReadLastFrame(data);
		}
	}

	/// <summary>Takes up a new dataFile: its length, from frame 0, stopped.</summary>
	public void OnAnimationDataChange()
	{
		int last = DEFAULT_LAST_FRAME;
		if (dataFile != null && !cachedLastFrames.TryGetValue(dataFile.name, out last))
		{
			last = ReadLastFrame(dataFile);
			cachedLastFrames[dataFile.name] = last;
		}
		lastFrame = last;
		GoToAndStop(0);
	}

	static int ReadLastFrame(TextAsset data)
	{
		int last;
		if (data.text != null && int.TryParse(data.text.Trim(), out last) && last >= 0)
		{
			return last;
		}
		return DEFAULT_LAST_FRAME;
	}

	// Nothing is drawn headless: the colour, pivot and opacity are only held in their fields.
	public void UpdateColor()
	{
	}

	public void OnPivotPositionChnage()
	{
	}

	public void OnEditorFrameChange()
	{
	}
}
