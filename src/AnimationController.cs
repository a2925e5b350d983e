/*
 * Exposes the most recently started instance through the static Main, which stays null until some
 * instance's Start has run.
 */
using UnityEngine;

public class AnimationController : MonoBehaviour
{
    public AnimationController() { }

    private static AnimationController main = null;
    public static AnimationController Main
    {
        get { return main; }
    }

    void Start()
    {
        main = this;
    }
}
