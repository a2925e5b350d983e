/*
 * Exposes the most recently started instance as Main and forwards Trigger to its sliderMessage,
 * which must be assigned.
 */
using UnityEngine;

public class ComicSlider : MonoBehaviour
{
    private static ComicSlider main = null;
    public static ComicSlider Main { get { return main; } }

    void Start()
    {
        main = this;
    }

    public SliderMessage sliderMessage;
    
    public void Trigger()
    {
        sliderMessage.Enqueue("");
    }
}
