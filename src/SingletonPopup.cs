/*
 * Keeps one popup GameObject per popup type T in a static field, which Awake sets and OnDestroy
 * clears when that object goes. Display reuses the stored object or finds an existing T under the
 * GUI panel, and only when neither exists does it instantiate the resource there. It then shows
 * the popup through OverlayPopup, and Dismiss hides it the same way.
 */
using UnityEngine;

public class SingletonPopup<T> : MonoBehaviour where T : SingletonPopup<T> {

    /// <summary>
    /// Because the field is static inside a generic class, each T has its own separate instance.
    /// </summary>
    static GameObject instance = null;

    protected virtual void Awake() {
        instance = gameObject;
    }

    protected virtual void OnDestroy() {
        if (instance == gameObject) {
            instance = null;
        }
    }

    protected static void Dismiss() {
        OverlayPopup.Dismiss(instance);
    }

    protected static T Display(string resourcePath, bool upDirection = false) {

		GameObject guiPanel = null;

        // search existing
        if (instance == null) {
            // find GUI panel
			foreach (Camera cam in Camera.allCameras) {
				// The GUI panel is the first child of the first camera on the GUI layer. If no
				// such camera exists, guiPanel stays null.
				if (cam.gameObject.layer == LayerMask.NameToLayer("GUI")) {
					guiPanel = cam.transform.GetChild(0).gameObject;
					break;
				}
			}

            // Passing true includes inactive children, so a hidden popup already in the scene is
            // reused before a new one is loaded.
            T[] popups = guiPanel.GetComponentsInChildren<T>(true);
            if (popups.Length > 0) {
                instance = popups[0].gameObject;
            }
        }

        // create new popup
        if (instance == null) {
			instance = NGUITools.AddChild(guiPanel, Resources.Load(resourcePath) as GameObject);
        }

        OverlayPopup.Display(instance, upDirection);

        return instance.GetComponent<T>();
    }
}
