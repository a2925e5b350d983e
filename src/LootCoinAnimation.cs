/*
 * Moves the object along an outward spiral in its parent's space. The radius grows by radiusRate
 * per second from zero up to endRadius while the angle turns angleRate degrees per second from
 * startAngle. With radiusRate 100 and endRadius 50 it reaches full radius after half a second and
 * then circles.
 */
using UnityEngine;

public class LootCoinAnimation : MonoBehaviour
{
    public float startAngle;
    public float endRadius;
    public float radiusRate;
    public float angleRate;

    private float distance = 0.0f;
    private float angle = 0.0f;

    void Start()
    {
        angle = startAngle;
        float rad = angle * Mathf.Deg2Rad;
        SetPosition(Mathf.Cos(rad) * distance, Mathf.Sin(rad) * distance);
    }

    void Update()
    {
        if (distance < endRadius)
        {
            distance = Mathf.Min(distance + radiusRate * Time.deltaTime, endRadius);
        }

        // Wrapping at 360 keeps the angle bounded over long runs.
        angle = (angle + angleRate * Time.deltaTime) % 360.0f;
        float rad = angle * Mathf.Deg2Rad;
        SetPosition(Mathf.Cos(rad) * distance, Mathf.Sin(rad) * distance);
    }

    private void SetPosition(float x, float y)
    {
        this.transform.localPosition = new Vector3(x, y, this.transform.localPosition.z);
    }
}
