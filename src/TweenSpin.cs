/*
 * Rotates a transform as an NGUI tween. It adds spinRate, scaled by the tween factor, to the Euler
 * angles captured when the component is enabled.
 */
using UnityEngine;

/// <summary>
/// 타이틀/프로그레스/로딩 화면 제작을 위한 깔끔하고 Tween 가능한 회전 스크립트.
/// 참고: 일반적으로 최고의 결과를 가지고 있는 UISprites를 처리하지만 모든 위젯에서 작동합니다.
/// </summary>

[AddComponentMenu("NGUI/Tween/Spin")]
public class TweenSpin : UITweener
{
  /// 회전 속도 (어느 정도 도 단위)
  public Vector3 spinRate;

  private Vector3 startRotation;

  private Transform mTrans;

  /// <summary>
  /// 캐쉬된 transform.
  /// </summary>

  public Transform cachedTransform { get { if (mTrans == null) mTrans = transform; return mTrans; } }

  /// <summary>
  /// 회전을 Quaternion(쿼터니언:복소수계로 표현한 회전.최단으로 방향전환하는 회전)형식으로 반환합니다.
  /// </summary>

  public Quaternion rotation { get { return cachedTransform.localRotation; } set { cachedTransform.localRotation = value; } }

  /// <summary>
  /// OnEnable.
  /// </summary>

  protected override void OnEnable () { 
    // Capturing the start here makes each play relative to the rotation the object had at that
    // moment.
    base.OnEnable (); startRotation = cachedTransform.localRotation.eulerAngles; 
  } // protected override void OnEnable()

  /// <summary>
  /// OnUpdate.
  /// </summary>

  protected override void OnUpdate (float factor, bool isFinished) { 
    // At factor 0.5 with spinRate (0,0,360), the object is turned 180 degrees about z from its
    // start. A rate of 720 makes two full turns over the tween.
    cachedTransform.localRotation = Quaternion.Euler (startRotation + spinRate * factor); 
  }

  /// <summary>
  /// 트윈 초기화.
  /// </summary>

  static public TweenSpin Begin (GameObject go, float duration, Vector3 rate)
  {
    TweenSpin comp = UITweener.Begin<TweenSpin>(go, duration);
    comp.spinRate = rate;
    return comp;
  } // static public TweenSpin Begin(GameObject go, float duration, Vector3 rate)
} // public class TweenSpin : UITweener
