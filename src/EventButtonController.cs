/*
 * Shows a tappable icon that switches between the master puzzle pack and the current event pack by
 * reloading the Overworld level. Update refreshes the icon and collider every frame from
 * PuzzlePackageManager and SceneManager. While an event pack is being played and a different event
 * pack becomes current, it starts one delayed reload into the new pack. After any reload the
 * button stays hidden for the rest of this object's life.
 */
using UnityEngine;
using System.Collections;

public class EventButtonController : MonoBehaviour
{
    private bool hideButton = false;
    PuzzlePackage currentEventPackage;
    bool triggeredReload;

    void Awake()
    {
        // Hidden until the first Update decides which icon, if any, to show.
        renderer.enabled = false;
    }

    void Update()
    {
        currentEventPackage = PuzzlePackageManager.Instance.CurrentEventPackage;

        // Set by Reload, so the button cannot be tapped again while the level change is in
        // progress.
        if(hideButton)
        {
            renderer.enabled = false;
            collider.enabled = false;
            return;
        }

        if (SceneManager.Instance.IsCurrentlyMaster)
        {
            if (currentEventPackage != null)
            {
                SpriteRenderer spriteRenderer = renderer as SpriteRenderer;
                spriteRenderer.enabled = true;
                spriteRenderer.sprite = currentEventPackage.icon;

                BoxCollider boxCollider = collider as BoxCollider;
                boxCollider.enabled = true;
                // The collider is resized to the sprite every frame so taps match the icon,
                // whatever its size.
                boxCollider.size = spriteRenderer.sprite.bounds.size;
            }
            else
            {
                renderer.enabled = false;
                collider.enabled = false;
            }
        }
        else
        {
            // In a non-master pack: if the current event pack has changed, switch to it once;
            // otherwise offer the master icon to go back.
            if (currentEventPackage != null && SceneManager.Instance.CurrentPackage != currentEventPackage)
            {
                if(!triggeredReload)
                {
                    triggeredReload = true;
                    StartCoroutine(DelayedReload());
                }
            }
            else
            {
                SpriteRenderer spriteRenderer = renderer as SpriteRenderer;
                spriteRenderer.enabled = true;
                spriteRenderer.sprite = SceneManager.Instance.MasterPackage.icon;

                BoxCollider boxCollider = collider as BoxCollider;
                boxCollider.enabled = true;
                boxCollider.size = spriteRenderer.sprite.bounds.size;
            }
        }
    }

    void ClickedButton(GameObject button)
    {
        if(SceneManager.Instance.IsCurrentlyMaster)
            SceneManager.Instance.CurrentPackage = PuzzlePackageManager.Instance.CurrentEventPackage;
        else
            SceneManager.Instance.CurrentPackage = SceneManager.Instance.MasterPackage;

        Reload();
    }

    IEnumerator DelayedReload()
    {
        // Waits out any level load in progress, then polls the field that Update refreshes each
        // frame until an event pack exists.
        while (SceneManager.Instance.IsLoadingLevel)
            yield return new WaitForEndOfFrame();

        while(currentEventPackage == null)
            yield return new WaitForEndOfFrame();

        SceneManager.Instance.CurrentPackage = currentEventPackage;
        Reload();
    }

    void Reload()
    {
        SceneManager.Instance.LoadLevel("Overworld");
        hideButton = true;
    }
}
