// Stand-in for the After Effects animation runtime's sprite data asset (AESpriteData): a plain
// replacement that lets the game's code run headless. It is loaded with Resources.Load and only
// handed to AfterEffectAnimation.spriteDataFile; it holds no sprites.
public class AESpriteData : UnityEngine.Object
{
}
