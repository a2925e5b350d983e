// Stand-in for NGUI's UIPanel, UIDraggablePanel, SpringPanel, UIGrid, UIRoot and UIAnchor (NGUI
// stand-in: a plain replacement that lets the game's code run headless). They lay out and move
// transforms as NGUI does; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	// Centre x, y and size x, y of the clipped area in the panel's space.
	public Vector4 clipRange;
	public float alpha = 1f;
}

// A scrolled panel: moving the content moves the clip area the other way, so the view stays put.
public class UIDraggablePanel : MonoBehaviour
{
	Vector3 mStart;
	bool mStartSet = false;

	public UIPanel panel { get { return GetComponent<UIPanel>(); } }

	void Awake()
	{
		Remember();
	}

	void Remember()
	{
		if (mStartSet) return;
		mStart = transform.localPosition;
		mStartSet = true;
	}

	// Scrolls back to where the panel started (where it stood when first awake or first reset).
	public void ResetPosition()
	{
		Remember();
		SpringPanel sp = GetComponent<SpringPanel>();
		if (sp != null) sp.enabled = false;
		MoveRelative(gameObject, mStart - transform.localPosition);
	}

	internal static void MoveRelative(GameObject go, Vector3 relative)
	{
		go.transform.localPosition = go.transform.localPosition + relative;
		UIPanel p = go.GetComponent<UIPanel>();
		if (p != null)
		{
			Vector4 c = p.clipRange;
			c.x -= relative.x;
			c.y -= relative.y;
			p.clipRange = c;
		}
	}
}

// Eases a panel's localPosition toward target, closing the share 1 - e^(-strength * dt) of the gap each frame.
public class SpringPanel : MonoBehaviour
{
	public Vector3 target;
	public float strength = 10f;

	void Update()
	{
		Vector3 before = transform.localPosition;
		Vector3 gap = target - before;
		bool arrived = gap.sqrMagnitude < 0.0001f;
		UIDraggablePanel.MoveRelative(gameObject, arrived ? gap : gap * (1f - (float)Math.Exp(-strength * Time.deltaTime)));
		if (arrived) enabled = false;
	}

	static public SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>();
		if (sp == null) sp = go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.enabled = true;
		return sp;
	}
}

// Lays out its children in cells, row after row (Horizontal) or column after column (Vertical),
// maxPerLine to a line (0: one line), from its origin rightward and downward.
public class UIGrid : MonoBehaviour
{
	public enum Arrangement { Horizontal, Vertical }

	public Arrangement arrangement = Arrangement.Horizontal;
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool repositionNow = false;
	public bool sorted = false;
	public bool hideInactive = true;

	void Start()
	{
		Reposition();
	}

	void Update()
	{
		if (repositionNow)
		{
			repositionNow = false;
			Reposition();
		}
	}

	public void Reposition()
	{
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < transform.childCount; ++i)
		{
			Transform t = transform.GetChild(i);
			if (!hideInactive || NGUITools.GetActive(t.gameObject)) list.Add(t);
		}
		if (sorted) list.Sort(delegate(Transform a, Transform b) { return string.CompareOrdinal(a.name, b.name); });

		int x = 0, y = 0;
		foreach (Transform t in list)
		{
			float z = t.localPosition.z;
			t.localPosition = arrangement == Arrangement.Horizontal
				? new Vector3(cellWidth * x, -cellHeight * y, z)
				: new Vector3(cellWidth * y, -cellHeight * x, z);
			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				++y;
			}
		}
	}
}

// The root of a UI: content is scaled so that the screen is activeHeight units tall.
public class UIRoot : MonoBehaviour
{
	public int manualHeight = 720;

	public int activeHeight { get { return manualHeight; } }
}

// Keeps its object on a side (or corner, or the centre) of a container widget, moved by relativeOffset
// times the container's size.
public class UIAnchor : MonoBehaviour
{
	public enum Side { BottomLeft, Left, TopLeft, Top, TopRight, Right, BottomRight, Bottom, Center }

	public UIWidget widgetContainer;
	public Side side = Side.Center;
	public Vector2 relativeOffset = Vector2.zero;

	void Update()
	{
		if (widgetContainer == null) return;
		float fx, fy;
		switch (side)
		{
			case Side.BottomLeft: fx = 0f; fy = 0f; break;
			case Side.Left: fx = 0f; fy = 0.5f; break;
			case Side.TopLeft: fx = 0f; fy = 1f; break;
			case Side.Top: fx = 0.5f; fy = 1f; break;
			case Side.TopRight: fx = 1f; fy = 1f; break;
			case Side.Right: fx = 1f; fy = 0.5f; break;
			case Side.BottomRight: fx = 1f; fy = 0f; break;
			case Side.Bottom: fx = 0.5f; fy = 0f; break;
			default: fx = 0.5f; fy = 0.5f; break;
		}
		Vector2 corner = widgetContainer.pivotCorner;
		Vector3 local = new Vector3(corner.x + fx + relativeOffset.x, corner.y + fy + relativeOffset.y, 0f);
		Vector3 pos = widgetContainer.transform.TransformPoint(local);
		pos.z = transform.position.z;
		transform.position = pos;
	}
}
