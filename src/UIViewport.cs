/*
 * Fits this camera's viewport between two world-space markers as the source camera sees them. Each
 * LateUpdate projects both markers to screen pixels, turns them into a normalized viewport rect
 * and scales orthographic size with the rect's height, so content keeps its scale as the window
 * shrinks. Start must run first to cache the camera and pick a source camera.
 */
using UnityEngine;

[RequireComponent(typeof(Camera)), AddComponentMenu("NGUI/UI/Viewport Camera"), ExecuteInEditMode]
public class UIViewport : MonoBehaviour
{
    public float fullSize = 1f;
    public Camera sourceCamera;
    public Transform topLeft;
    public Transform bottomRight;
    private Camera mCam;

    private void LateUpdate()
    {
        if ((this.topLeft != null) && (this.bottomRight != null))
        {
            Vector3 topLeftPoint = this.sourceCamera.WorldToScreenPoint(this.topLeft.position);
            Vector3 bottomRightPoint = this.sourceCamera.WorldToScreenPoint(this.bottomRight.position);
            // Screen y grows upward, so the bottom-right marker gives the rect's y. For example, a
            // 1000x500 screen with markers at (100,400) and (600,100) gives (0.1, 0.2, 0.5, 0.6).
            Rect rect = new Rect(topLeftPoint.x / Screen.width, bottomRightPoint.y / Screen.height, (bottomRightPoint.x - topLeftPoint.x) / Screen.width, (topLeftPoint.y - bottomRightPoint.y) / Screen.height);
            float size = this.fullSize * rect.height;
            // Writes happen only on change, so the camera is not reset every frame.
            if (rect != this.mCam.rect)
            {
                this.mCam.rect = rect;
            }
            if (this.mCam.orthographicSize != size)
            {
                this.mCam.orthographicSize = size;
            }
        }
    }

    private void Start()
    {
        this.mCam = base.camera;
        if (this.sourceCamera == null)
        {
            // Falls back to the main camera when none is assigned.
            this.sourceCamera = Camera.main;
        }
    }
}
