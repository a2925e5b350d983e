// Stand-in for NGUI's widgets: UIWidget, UILabel, UISprite, UISlicedSprite, UITexture, UIAtlas, UIFont
// (NGUI stand-in: a plain replacement that lets the game's code run headless). Widgets hold their
// values and draw nothing; as in NGUI 2.x a widget's size is its transform's localScale.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	public Color color = Color.white;
	public int depth = 0;
	public Pivot pivot = Pivot.Center;

	public float alpha
	{
		get { return color.a; }
		set { Color c = color; c.a = value; color = c; }
	}

	// Lower-left corner of the widget's rectangle in its own unit space (the rectangle is 1x1 there).
	public Vector2 pivotCorner
	{
		get
		{
			int col = (int)pivot % 3, row = (int)pivot / 3;
			return new Vector2(-0.5f * col, -0.5f * (2 - row));
		}
	}
}

public class UILabel : UIWidget
{
	public string text = "";
	public UIFont font;
	public bool shrinkToFit = false;
}

public class UISprite : UIWidget
{
	public enum Type { Simple, Sliced, Tiled, Filled }

	public UIAtlas atlas;
	public string spriteName;
	[SerializeField] Type mType = Type.Simple;
	[SerializeField] float mFill = 1f;

	public virtual UISprite.Type type
	{
		get { return mType; }
		set { mType = value; }
	}

	// Kept within 0..1.
	public float fillAmount
	{
		get { return mFill; }
		set { mFill = value < 0f ? 0f : (value > 1f ? 1f : value); }
	}
}

public class UISlicedSprite : UISprite
{
	public override UISprite.Type type
	{
		get { return Type.Sliced; }
	}
}

public class UITexture : UIWidget
{
	public Texture mainTexture;
}

// An atlas: the names of the sprites it holds (UISpriteAnimation picks its frames from them).
public class UIAtlas : MonoBehaviour
{
	public System.Collections.Generic.List<string> spriteNames = new System.Collections.Generic.List<string>();
}

public class UIFont : MonoBehaviour
{
}
