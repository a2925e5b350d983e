using System.Collections;
using UnityEngine;

public class BoardIndicatorLayer : MonoBehaviour
{
    // Public Member data
    public GameObject textIndicatorPrefab;
    public GameObject spriteIndicatorPrefab;
    public Sprite grenadeSprite;
    public Sprite bodyguardSprite;

    // Private Member Data
    private Camera layerCamera;

    // Display Complete delegate
    public delegate void DisplayCompleteDelegate();

    // Singleton support
    private static BoardIndicatorLayer main = null;
    public static BoardIndicatorLayer Main { get { return main; } }

    void Awake()
    {
        main = this;

        layerCamera = gameObject.GetComponentInChildren<Camera>();
    }

    public void DisplayScore(M3Slot slot, string msg, float size)
    {
        if (slot.suppressScore)
        {
            return;
        }

        var textObject = DisplayText(slot, msg, size, null);

        StartCoroutine(EndDisplayScore(textObject));
    }

    public void DisplayScoreObjective(M3Slot slot, string msg, float size, DisplayCompleteDelegate onDisplayComplete)
    {
        if (slot.suppressScore)
        {
            return;
        }

        var textObject = DisplayText(slot, msg, size, onDisplayComplete);

        StartCoroutine(EndDisplayScoreObjective(textObject, onDisplayComplete));
    }

    private GameObject DisplayText(M3Slot slot, string msg, float size, DisplayCompleteDelegate onDisplayComplete)
    {
        var slotCamera = M3Camera.Main.camera;
        var textObject = NGUITools.AddChild(gameObject, textIndicatorPrefab, true, false);
        var slotPosition = slotCamera.WorldToScreenPoint(slot.transform.position);
        textObject.transform.position = layerCamera.ScreenToWorldPoint(slotPosition);

        textObject.transform.localPosition = new Vector3(textObject.transform.localPosition.x, textObject.transform.localPosition.y, 0);

        var label = textObject.GetComponent<UILabel>();
        label.text = msg;
        label.transform.localScale = new Vector3(label.transform.localScale.x * size, label.transform.localScale.y * size, 1);

        return textObject;
    }

    private IEnumerator EndDisplayScore(GameObject scoreObject)
    {
        TweenPosition.Begin(scoreObject, 1, new Vector3(scoreObject.transform.localPosition.x, scoreObject.transform.localPosition.y + 40, scoreObject.transform.localPosition.z));

        yield return new WaitForSeconds(1.1f);

        NGUITools.Destroy(scoreObject);
    }

    private IEnumerator EndDisplayScoreObjective(GameObject scoreObject, DisplayCompleteDelegate onDisplayComplete)
    {
        TweenPosition.Begin(scoreObject, 1, new Vector3(scoreObject.transform.localPosition.x, scoreObject.transform.localPosition.y + 40, scoreObject.transform.localPosition.z));

        yield return new WaitForSeconds(1.1f);

        var tp = TweenPosition.Begin(scoreObject, 0.5f, new Vector3(-175, 470, scoreObject.transform.localPosition.z));
        tp.method = UITweener.Method.EaseIn;

        var ts = TweenScale.Begin(scoreObject, 0.5f, Vector3.zero);
        ts.method = UITweener.Method.EaseIn;

        yield return new WaitForSeconds(0.5f);

        NGUITools.Destroy(scoreObject);

        if (onDisplayComplete != null)
        {
            onDisplayComplete();
        }
    }

    public void DisplayKillObjective(M3Slot slot, DisplayCompleteDelegate onDisplayComplete)
    {
        var killObject = DisplayImageObjective(slot);

        var color = killObject.GetComponent<SpriteRenderer>().color;
        color.a = 0.75f;
        killObject.GetComponent<SpriteRenderer>().color = color;

        StartCoroutine(EndDisplayKillObjective(killObject, onDisplayComplete));
    }

    public void DisplayGemObjective(M3Slot slot, DisplayCompleteDelegate onDisplayComplete)
    {
        var gemObject = DisplayImageObjective(slot);

        StartCoroutine(EndDisplayGemObjective(gemObject, onDisplayComplete));
    }

    public void DisplayTimeBonus(M3Slot slot, DisplayCompleteDelegate onDisplayComplete)
    {
        var timeObject = DisplayImageObjective(slot);

        StartCoroutine(EndDisplayTimeBonus(timeObject, onDisplayComplete));
    }

    private GameObject DisplayImageObjective(M3Slot slot)
    {
        var scoreCamera = M3Camera.Main.camera;
        var scoreObject = NGUITools.AddChild(gameObject, spriteIndicatorPrefab, true, false);
        var scorePosition = scoreCamera.WorldToScreenPoint(slot.transform.position);
        scoreObject.transform.position = layerCamera.ScreenToWorldPoint(scorePosition);

        scoreObject.transform.localPosition = new Vector3(scoreObject.transform.localPosition.x, scoreObject.transform.localPosition.y, 0);

        var sprite = scoreObject.GetComponent<SpriteRenderer>();
        sprite.sprite = ((SpriteRenderer)slot.renderer).sprite;

        return scoreObject;
    }

    private IEnumerator EndDisplayKillObjective(GameObject killObject, DisplayCompleteDelegate onDisplayComplete)
    {
        var preTween = TweenScale.Begin(killObject, 0.5f, new Vector3(1.5f, 1.5f, 1));
        preTween.from = Vector3.zero;
        preTween.method = UITweener.Method.EaseIn;

        yield return new WaitForSeconds(0.5f);

        var tp = TweenPosition.Begin(killObject, 0.5f, new Vector3(-175, 470, killObject.transform.localPosition.z));
        tp.method = UITweener.Method.EaseIn;

        var ts = TweenScale.Begin(killObject, 0.5f, Vector3.zero);
        ts.method = UITweener.Method.EaseIn;

        yield return new WaitForSeconds(0.5f);

        NGUITools.Destroy(killObject);

        if (onDisplayComplete != null)
        {
            onDisplayComplete();
        }
    }

    private IEnumerator EndDisplayGemObjective(GameObject gemObject, DisplayCompleteDelegate onDisplayComplete)
    {
        var preTween = TweenScale.Begin(gemObject, 0.5f, Vector3.one);
        preTween.from = Vector3.zero;
        preTween.method = UITweener.Method.EaseIn;

        yield return new WaitForSeconds(0.5f);

        var tp = TweenPosition.Begin(gemObject, 0.5f, new Vector3(-160, 470, gemObject.transform.localPosition.z));
        tp.method = UITweener.Method.EaseIn;

        var ts = TweenScale.Begin(gemObject, 0.5f, Vector3.zero);
        ts.method = UITweener.Method.EaseIn;

        yield return new WaitForSeconds(0.5f);

        NGUITools.Destroy(gemObject);

        if (onDisplayComplete != null)
        {
            onDisplayComplete();
        }
    }

    private IEnumerator EndDisplayTimeBonus(GameObject timeObject, DisplayCompleteDelegate onDisplayComplete)
    {
        var preTween = TweenScale.Begin(timeObject, 0.5f, Vector3.one * 2f);
        preTween.from = Vector3.zero;
        preTween.method = UITweener.Method.EaseIn;

        yield return new WaitForSeconds(0.5f);

        var tp = TweenPosition.Begin(timeObject, 0.5f, new Vector3(160, 470, timeObject.transform.localPosition.z));
        tp.method = UITweener.Method.EaseIn;

        var ts = TweenScale.Begin(timeObject, 0.5f, Vector3.zero);
        ts.method = UITweener.Method.EaseIn;

        yield return new WaitForSeconds(0.5f);

        NGUITools.Destroy(timeObject);

        if (onDisplayComplete != null)
        {
            onDisplayComplete();
        }
    }

    public void DisplayGrenadePowerup(M3Slot slot, DisplayCompleteDelegate onDisplayComplete)
    {
        var imageObject = NGUITools.AddChild(gameObject, spriteIndicatorPrefab, true, false);
        imageObject.transform.localPosition = new Vector3(125, -430, 0);

        imageObject.GetComponent<SpriteRenderer>().sprite = grenadeSprite;

        StartCoroutine(EndDisplayPowerup(imageObject, slot, onDisplayComplete));
    }

    public void DisplayBodyguardPowerup(M3Slot slot, DisplayCompleteDelegate onDisplayComplete)
    {
        var imageObject = NGUITools.AddChild(gameObject, spriteIndicatorPrefab, true, false);
        imageObject.transform.localPosition = new Vector3(225, -430, 0);

        imageObject.GetComponent<SpriteRenderer>().sprite = bodyguardSprite;

        StartCoroutine(EndDisplayPowerup(imageObject, slot, onDisplayComplete));
    }

    private IEnumerator EndDisplayPowerup(GameObject imageObject, M3Slot slot, DisplayCompleteDelegate onDisplayComplete)
    {
        var slotCamera = M3Camera.Main.camera;
        var screenPoint = slotCamera.WorldToScreenPoint(slot.transform.position);
        var target = transform.InverseTransformPoint(layerCamera.ScreenToWorldPoint(screenPoint));
        target.z = 0;

        var tp = TweenPosition.Begin(imageObject, 0.5f, target);
        tp.method = UITweener.Method.EaseIn;

        var ts = TweenScale.Begin(imageObject, 0.5f, Vector3.one);
        ts.from = Vector3.zero;
        ts.method = UITweener.Method.EaseIn;

        yield return new WaitForSeconds(0.5f);

        NGUITools.Destroy(imageObject);

        if (onDisplayComplete != null)
        {
            onDisplayComplete();
        }
    }
}
