/*
 * A three-sprite health bar: SetSize scales all three, with the outline 4 units larger per axis (a
 * 2-unit border), and Percentage reads or sets the foreground fill.
 */
using UnityEngine;

public class BossHealthBar : MonoBehaviour {

    public UISprite outlineSprite;
    public UISprite backgroundSprite;
    public UISprite foregroundSprite;

	public void SetSize(Vector2 size)
    {
        // Example: size (100,10) gives outline (104,14), while background and foreground are
        // (100,10).
        outlineSprite.transform.localScale = new Vector3(size.x + 4f, size.y + 4f, 1f);
        backgroundSprite.transform.localScale = new Vector3(size.x, size.y, 1f);
        foregroundSprite.transform.localScale = new Vector3(size.x, size.y, 1f);
    }

    public float Percentage
    {
        get
        {
            return foregroundSprite.fillAmount;
        }
        set
        {
            // Values are clamped to 0..1, so 1.3 stores 1 and -0.2 stores 0.
            foregroundSprite.fillAmount = Mathf.Clamp(value, 0f, 1f);
        }
    }
}
