// Stand-in for NGUI's NGUITools and NGUIMath (NGUI stand-in: a plain replacement that lets the game's
// code run headless), with the game's own AddChild overloads that take flags.
using UnityEngine;

static public class NGUITools
{
	// A new empty child at the parent's origin, on the parent's layer.
	static public GameObject AddChild(GameObject parent)
	{
		GameObject go = new GameObject();
		if (parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	static public T AddChild<T>(GameObject parent) where T : Component
	{
		GameObject go = AddChild(parent);
		go.name = typeof(T).Name;
		return go.AddComponent<T>();
	}

	static public GameObject AddChild(GameObject parent, GameObject prefab)
	{
		return AddChild(parent, prefab, true, false);
	}

	static public GameObject AddChild(GameObject parent, GameObject prefab, bool useParentLayer)
	{
		return AddChild(parent, prefab, useParentLayer, false);
	}

	// The game's own overload. Decided from its callers:
	// - Every overload keeps the prefab's local position, rotation and scale under the new parent:
	//   callers read them afterwards (BoardIndicatorLayer multiplies the label's prefab scale,
	//   BoardOverlayer keeps the health bar's z, MapAnimationRoot keeps its y and z scale, LevelNode's
	//   rating and boss sit at their prefab offsets).
	// - useParentLayer: the new object's root takes the parent's layer, as the two-argument overload
	//   does (indicators, map pages and nodes, the loading overlay: widgets drawn by the parent's
	//   camera). False keeps the prefab's own layers (board effects, pooled board animations, map
	//   animations, list cells).
	// - layerOnChildren (with useParentLayer): the whole new hierarchy takes the parent's layer, not
	//   the root alone (the boss health bar, whose child sprites must draw with the board overlay).
	static public GameObject AddChild(GameObject parent, GameObject prefab, bool useParentLayer, bool layerOnChildren)
	{
		GameObject go = Object.Instantiate(prefab) as GameObject;
		if (go != null && parent != null)
		{
			Transform t = go.transform;
			Vector3 pos = t.localPosition;
			Quaternion rot = t.localRotation;
			Vector3 scale = t.localScale;
			t.parent = parent.transform;
			t.localPosition = pos;
			t.localRotation = rot;
			t.localScale = scale;
			if (useParentLayer)
			{
				if (layerOnChildren) SetLayer(go, parent.layer);
				else go.layer = parent.layer;
			}
		}
		return go;
	}

	static void SetLayer(GameObject go, int layer)
	{
		go.layer = layer;
		Transform t = go.transform;
		for (int i = 0; i < t.childCount; ++i) SetLayer(t.GetChild(i).gameObject, layer);
	}

	static public void SetActive(GameObject go, bool state)
	{
		go.SetActive(state);
	}

	// Active in the hierarchy (the object and all its parents); false for null.
	static public bool GetActive(GameObject go)
	{
		return go != null && go.activeInHierarchy;
	}

	// Unparents a GameObject at once (so a loop over the parent's children ends), then destroys it at
	// the end of the frame.
	static public void Destroy(Object obj)
	{
		if (obj == null) return;
		GameObject go = obj as GameObject;
		if (go != null) go.transform.parent = null;
		Object.Destroy(obj);
	}

	static public void DestroyImmediate(Object obj)
	{
		if (obj != null) Object.DestroyImmediate(obj);
	}

	// The nearest T on go or one of its parents.
	static public T FindInParents<T>(GameObject go) where T : Component
	{
		if (go == null) return null;
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			T comp = t.GetComponent<T>();
			if (comp != null) return comp;
		}
		return null;
	}
}

static public class NGUIMath
{
	// The box around the rectangles of every active widget under t (t's own included), in t's local space.
	static public Bounds CalculateRelativeWidgetBounds(Transform t)
	{
		UIWidget[] widgets = t.GetComponentsInChildren<UIWidget>();
		if (widgets.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
		Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
		Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
		foreach (UIWidget w in widgets)
		{
			Vector2 c = w.pivotCorner;
			for (int i = 0; i < 4; ++i)
			{
				Vector3 p = t.InverseTransformPoint(w.transform.TransformPoint(new Vector3(c.x + (i & 1), c.y + (i >> 1), 0f)));
				min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
				max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
			}
		}
		return new Bounds((min + max) * 0.5f, max - min);
	}
}
