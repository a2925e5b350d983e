/*
 * Shows and hides a single loading overlay through static calls. Show first reuses the registered
 * overlay. Failing that, it searches under the first child of the first GUI-layer camera, inactive
 * objects included. As a last resort it instantiates the UI/LoadingOverlay prefab there, then
 * activates the overlay. Hide only deactivates, so the same object is reused next time.
 */
using UnityEngine;

public class LoadingOverlay : MonoBehaviour
{
    private static LoadingOverlay instance = null;

    protected virtual void Awake()
    {
        instance = this;
    }

    protected virtual void OnDestroy()
    {
        // Only the registered overlay clears the static reference, so destroying another copy
        // leaves it intact.
        if (instance == this)
        {
            instance = null;
        }
    }

    public static void Show()
    {
        GameObject guiCanvas = null;
        if (instance == null)
        {
            foreach (Camera camera in Camera.allCameras)
            {
                if (camera.gameObject.layer == LayerMask.NameToLayer("GUI"))
                {
                    guiCanvas = camera.transform.GetChild(0).gameObject;
                    break;
                }
            }

            LoadingOverlay[] found = guiCanvas.GetComponentsInChildren<LoadingOverlay>(true);
            if (found.Length > 0)
            {
                instance = found[0];
            }
        }

        if (instance == null)
        {
            GameObject loadingPrefab = Resources.Load("UI/LoadingOverlay") as GameObject;
            instance = NGUITools.AddChild(guiCanvas, loadingPrefab, true, false).GetComponent<LoadingOverlay>();
        }

        if (instance != null)
        {
            NGUITools.SetActive(instance.gameObject, true);
        }
    }

    public static void Hide()
    {
        if (instance != null)
        {
            NGUITools.SetActive(instance.gameObject, false);
        }
    }
}
