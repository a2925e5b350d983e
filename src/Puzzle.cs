/*
 * Tracks the active puzzle in the static Main and scales it to 0.65 on start.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Puzzle : MonoBehaviour 
{
	public PuzzlePackage Package;
	public PuzzleCard Card;
	
	private static Puzzle main = null;
	public static Puzzle Main
	{
		get
		{ 
			// Falls back to a scene search when Awake has not run yet or the stored puzzle was
			// destroyed.
			if (main == null)
				main = FindObjectOfType<Puzzle>();
			
			return main; 
		}
	}
	
	void Awake()
	{
		main = this;
	}
	
	void Start()
	{
		transform.localScale = new Vector3(0.650f, 0.650f, 1.000f);
	}
	
	void OnDestroy()
	{
		// Clears the static only when this instance is the one stored in it.
		if (main == this)
			main = null;
	}
}
