/*
 * Every frame, sets this object's UIPanel clip size to the assigned widget's local scale, keeping
 * the clip center where it is.
 */
using UnityEngine;

public class DraggablePanelFix : MonoBehaviour
{
    public UIWidget widgetContainer;

    private UIPanel panel;

    void Update()
    {
        if ( widgetContainer == null ) return;

        if ( panel == null )
        {
            panel = this.GetComponent<UIPanel>();
        }

        panel.clipRange = new Vector4( panel.clipRange.x, panel.clipRange.y, this.widgetContainer.transform.localScale.x, this.widgetContainer.transform.localScale.y );
    }
}
