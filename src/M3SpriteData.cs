using UnityEngine;

public class M3SpriteData : MonoBehaviour {
	
	// The animator controller that every board slot plays its sprite animations with
	public RuntimeAnimatorController spriteAnimator;
	
	public static M3SpriteData Main {
		get {
			return Resources.Load<M3SpriteData>("M3SpriteData");
		}
	}
}
