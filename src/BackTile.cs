/*
 * Draws a background tile's border from four edge lines set through properties, plus four corner
 * pieces. Each corner shows only when both edges meeting at it are active. Every line setter
 * recomputes all four corners, so corners are never set directly.
 */
using UnityEngine;

public class BackTile : MonoBehaviour
{
	[SerializeField]
	private SpriteRenderer lineTop;
	[SerializeField]
	private SpriteRenderer lineBottom;
	[SerializeField]
	private SpriteRenderer lineLeft;
	[SerializeField]
	private SpriteRenderer lineRight;
	[SerializeField]
	private SpriteRenderer cornerTopLeft;
	[SerializeField]
	private SpriteRenderer cornerTopRight;
	[SerializeField]
	private SpriteRenderer cornerBottomLeft;
	[SerializeField]
	private SpriteRenderer cornerBottomRight;

	/// <summary>
	/// True only if every given renderer's GameObject is active; with no arguments it returns true.
	/// </summary>
	private bool GetActive(params SpriteRenderer[] sprites) {
		foreach (SpriteRenderer sprite in sprites) {
			if (!NGUITools.GetActive(sprite.gameObject))
				return false;
		}
		return true;
	}
	
	private void SetActive(SpriteRenderer sprite, bool value)
	{
		NGUITools.SetActive(sprite.gameObject, value);
	}

	private void SetCorners()
	{	
		// For example, top on and left off hides the top-left corner, and turning left on then
		// shows it.
		SetActive(cornerTopLeft, GetActive(lineTop, lineLeft));
		SetActive(cornerTopRight, GetActive(lineTop, lineRight));
		SetActive(cornerBottomLeft, GetActive(lineBottom, lineLeft));
		SetActive(cornerBottomRight, GetActive(lineBottom, lineRight));
	}

	public bool LineTop
	{
		get { return GetActive(lineTop); }
		set { SetActive(lineTop, value); SetCorners(); }
	}

	public bool LineBottom
	{
		get { return GetActive(lineBottom); }
		set { SetActive(lineBottom, value); SetCorners(); }
	}

	public bool LineLeft
	{
		get { return GetActive(lineLeft); }
		set { SetActive(lineLeft, value); SetCorners(); }
	}

	public bool LineRight
	{
		get { return GetActive(lineRight); }
		set { SetActive(lineRight, value); SetCorners(); }
	}
}
