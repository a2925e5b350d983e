/*
 * Represents one map page. On Awake it takes its first child as the board and loads any named
 * animation prefabs missing under its animation root from Resources. Enable shows or hides the
 * board, assigning the package's map texture when the board is shown without one.
 */
using UnityEngine;

public class MapPage : MonoBehaviour {
	
	public const float	 	MAP_WIDTH = 640f;
	public const float		MAP_HEIGHT = 960f;
	
	public GameObject		mapBoard;
	public int				mapID;
	public MapAnimationRoot	mapAnimations;
	public string[]			mapAnimationNames;
	public PuzzlePackage	package;
	
	/*** Unity Routines ***/

	private void Awake()
	{
		mapBoard = transform.GetChild(0).gameObject;
		
		// find the animation objects, instantiate them if needed
		foreach ( string animationName in mapAnimationNames )
		{
			if ( mapAnimations.transform.FindChild( animationName ) == null )
			{
				GameObject prefab = Resources.Load<GameObject>( "Map/Animations/" + animationName );
				if ( prefab != null )
				{
					NGUITools.AddChild( mapAnimations.gameObject, prefab, false );
				}
			}
		}
	}
	
	public void Enable(bool enable)
	{
		NGUITools.SetActive( mapBoard, enable );
		if (enable)
		{
			UITexture texture = mapBoard.GetComponentInChildren<UITexture>();
			if ( texture.mainTexture == null )
			{
				texture.mainTexture = package.GetMapTexture( mapID );
			}
		}
	}
}
