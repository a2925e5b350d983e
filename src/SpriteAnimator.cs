using UnityEngine;

/// <summary>
/// can be used to animate a SpriteRenderer
/// </summary>
[RequireComponent( typeof( SpriteRenderer ) )]
[ExecuteInEditMode()]
public class SpriteAnimator : MonoBehaviour
{
	#region Public Getters/Setters

	/// <summary>
	/// the animation sprites
	/// </summary>
	/// <value>The frames.</value>
	public Sprite[] Frames
	{
		get
		{
			return frames;
		}
		set
		{
			frames = value;
			SortFrames();
		}
	}


	/// <summary>
	/// the number of frames the animation should play at per second
	/// </summary>
	public int FPS
	{
		get
		{
			return fps;
		}
		set
		{
			fps = value;
		}
	}


	/// <summary>
	/// if a prefix is supplied the order of the frames will be determined from left to right alphabetically
	/// </summary>
	/// <value>The prefix.</value>
	public string Prefix
	{
		get
		{
			return prefix;
		}
		set
		{
			prefix = value;
			SortFrames();
		}
	}


	/// <summary>
	/// should the animation loop
	/// </summary>
	/// <value><c>true</c> if loop; otherwise, <c>false</c>.</value>
	public bool Loop
	{
		get
		{
			return loop;
		}
		set
		{
			loop = value;
		}
	}


	/// <summary>
	/// should the animation start when Awake is called
	/// </summary>
	/// <value><c>true</c> if play the timer is on awake; otherwise, <c>false</c>.</value>
	public bool PlayOnAwake
	{
		get
		{
			return playOnAwake;
		}
		set
		{
			playOnAwake = value;
		}
	}


	/// <summary>
	/// should the animator turn off the SpriteRenderer when the animation has finished
	/// </summary>
	/// <value><c>true</c> if hide when finished; otherwise, <c>false</c>.</value>
	public bool HideWhenFinished
	{
		get
		{
			return hideWhenFinished;
		}
		set
		{
			hideWhenFinished = value;
		}
	}

	#endregion


	#region Private Variables

	// SpriteRenderer frames
	[SerializeField] Sprite[] frames;
	
	// speed of the animation
	[SerializeField] int fps;
	
	// if a prefix is supplied the order of the frames will be determined from left to right alphabetically
	[SerializeField] string prefix = string.Empty;
	
	// should the animation loop
	[SerializeField] bool loop = true;
	
	// should the animation start when Awake is called
	[SerializeField] bool playOnAwake = true;
	
	// should the animator turn off the SpriteRenderer when the animation has finished
	[SerializeField] bool hideWhenFinished = true;
	
	private int currentFrame;
	private float currentTime;
	private bool shouldPlay; // should the animation advance frames
	private bool isPlaying;

	#endregion


	void Awake()
	{
		if( playOnAwake )
		{
			Play();
		}
		else
		{
			Stop();
		}
	}


	void Update()
	{
		if( shouldPlay )
		{
			// if we are not looping and we are at the end of the animation just stop
			if( !loop && currentFrame >= frames.Length - 1 )
			{
				isPlaying = false;

				if( hideWhenFinished )
				{
					( (SpriteRenderer)renderer ).enabled = false;
				}
			}
			else
			{
				isPlaying = true;
				currentTime -= Time.deltaTime;
				if( currentTime <= 0f )
				{
					currentFrame = ( currentFrame + 1 ) % frames.Length;
					currentTime = 1f / fps;
				}

				( (SpriteRenderer)renderer ).sprite = frames[currentFrame];
			}
		}
	}


	/// <summary>
	/// sorts the sprites in the order they should play
	/// </summary>
	void SortFrames()
	{
	}


	#region Public

	/// <summary>
	/// Plays the animation from the beginning
	/// </summary>
	public void Play()
	{
		if( isPlaying ) return;

		( (SpriteRenderer)renderer ).enabled = true;
		shouldPlay = true;
		Reset();
	}
	
	
	/// <summary>
	/// stops playing the animation and resets to the first frame
	/// </summary>
	public void Stop()
	{
		shouldPlay = false;
		isPlaying = false;
		
		if( hideWhenFinished )
		{
			( (SpriteRenderer)renderer ).enabled = false;
		}
	}
	
	
	/// <summary>
	/// resets the animator to the first frame without affecting whether the animation is playing
	/// </summary>
	public void Reset()
	{
		currentFrame = 0;
		currentTime = 1f / fps;
	}

	#endregion
}
