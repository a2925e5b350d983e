/*
 * Sets a material's tint, trying the _Color property before _TintColor.
 */
using UnityEngine;

public class AEUtil
{
	public static void ApplayColor(Material m, Color c)
	{
		if (m.HasProperty("_Color")) {
			m.color = c;
		} else if (m.HasProperty("_TintColor")) {
			m.SetColor("_TintColor", c);
		}
	}
}
