// Stand-in for Unity's Renderer and SpriteRenderer: they hold their values and draw nothing
// (engine stand-in: a plain replacement that lets the game's code run headless)
namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled = true;
		public string sortingLayerName = "Default";
		public int sortingOrder;
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
	}
}
