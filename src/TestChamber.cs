/*
 * Logs the text Disable when the component is disabled, but only in debug builds.
 */
using UnityEngine;


public class TestChamber : MonoBehaviour
{
	
	void OnEnable ()
	{
	    
	}
	
	void OnDisable() 
	{
		if ( Debug.isDebugBuild ) 
		{
			Debug.Log("Disable");
		}// if ( Debug.isDebugBuild ) 
	}// void OnDisable() 
}
