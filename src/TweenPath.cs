/*
 * Moves a transform along a polyline at constant speed as an NGUI tween. Setting Positions or
 * Speed, enabling the component, or calling Begin rebuilds the cumulative distance table and sets
 * duration to total length divided by speed. Each update turns the tween factor into a distance
 * along the path. It then finds the segment containing that distance and interpolates linearly
 * between the segment's endpoints.
 */
using UnityEngine;

/// <summary>
/// 프라이팬의 모양​​이나 마법사의 귀여움과 같은, 2D 게임 또는 저 훌륭한 운동 시나리오를 만들기 위해 여러 점의 포인트에서 전송할 때. TweenPosition의 약간 원시적 버전.
/// </summary>

[AddComponentMenu("NGUI/Tween/Path")]
public class TweenPath : UITweener
{
  private Vector3[] positions;
  private float speed;
  private float[] magnitudes;
  private Transform mTrans;

  /// <summary>
  /// 캐쉬 된 transform.
  /// </summary>

  public Transform cachedTransform { get { if (mTrans == null) mTrans = transform; return mTrans; } }

  /// <summary>
  /// move의 sequences를 설정합니다.
  /// </summary>

  public Vector3[] Positions {
    get { return positions; }
    set { positions = value; SetupMagnitudes (); SetupDuration (); }
  }

  /// <summary>
  /// move의 속도를 설정합니다.
  /// </summary>

  public float Speed {
    get { return speed; }
    set { speed = value; SetupMagnitudes (); SetupDuration (); }
  }

  /// <summary>
  /// queue로 각 queue까지의 거리를 확인합니다.
  /// </summary>

  void SetupMagnitudes ()
  {
    if (positions == null) return; //안전장치

    magnitudes = new float[positions.Length];

    for (int i = 0, imax = positions.Length; i < imax; ++i) {
      // magnitudes holds cumulative distances. For points (0,0,0), (3,4,0) and (3,10,0) it is 0,
      // 5, 11.
      if (i == 0) magnitudes [i] = 0f;
      else magnitudes [i] = (positions [i] - positions [i - 1]).magnitude + magnitudes [i - 1];
    } // for
  }

  /// <summary>
  /// move에 걸리는 시간을 결정(duration)합니다.
  /// </summary>

  void SetupDuration ()
  {
    if (magnitudes == null) return;

    // With the example total of 11 and a speed of 2, the duration is 5.5 seconds.
    duration = magnitudes [magnitudes.Length - 1] / speed;
  } // void SetupDuration()

  protected override void OnEnable ()
  {
    base.OnEnable ();
		
    SetupMagnitudes ();
    SetupDuration ();
  } // protected override void OnEnable()

  /// <summary>
  /// 매 프레임 호출됩니다.
  /// </summary>

  protected override void OnUpdate (float factor, bool isFinished)
  {
    //queue보다 factor가 작은 경우
    if (factor <= 0f) {
      cachedTransform.localPosition = positions [0];//start지점으로
    }

    //queue보다 factor가 큰 경우
    else if (factor >= 1f) {
      cachedTransform.localPosition = positions [positions.Length - 1];//종료지점
    }

    else {
      // Example: factor 0.5 over a length of 11 gives d = 5.5, which lies in the segment from 5 to
      // 11. That gives df = 0.5/6, so the position is one twelfth of the way from (3,4,0) to
      // (3,10,0), which is (3,4.5,0).
      float d = factor * magnitudes [magnitudes.Length - 1];
      int cur = 0;
			
      for (int i = 1, imax = magnitudes.Length; i < imax; ++i) {
        // The strict comparison puts a distance that lands exactly on a vertex into the following
        // segment, with df 0, so the result is that vertex.
        if (d < magnitudes [i]) {
          cur = i;
          break;
        }
      } //for
			
      float df = (d - magnitudes [cur - 1]) / (magnitudes [cur] - magnitudes [cur - 1]);

			cachedTransform.localPosition = positions[cur - 1] * (1f - df) + positions[cur] * df;
    }
  } // protected override void OnUpdate()

  /// <summary>
  /// Tween을 시작합니다.
  /// </summary>

  static public TweenPath Begin (GameObject go, float speed, Vector3[] positions)
  {
    TweenPath comp = UITweener.Begin<TweenPath>(go, 1.0f);

    comp.positions = positions;
    comp.SetupMagnitudes ();
    comp.speed = speed;
    comp.SetupDuration ();
    
    //speed가 0이하면 없앤다
    if (comp.speed <= 0f) {
      comp.Sample (1f, true);
      comp.enabled = false;
    }

    return comp;
  } // static public TweenPath Begin(GameObject go, float speed, Vector3[] positions)

  /// <summary>
  /// Tween을 시작한다.
  /// </summary>

  static public TweenPath Begin(GameObject go, float minSpeed, float maxSpeed, float thresoldDistance, Vector3[] positions)
  {
    TweenPath comp = UITweener.Begin<TweenPath>(go, 1.0f);

    comp.positions = positions;
    comp.SetupMagnitudes ();
    // Speed scales with path length up to thresoldDistance. With min 2, max 10 and threshold 20, a
    // path of length 5 gives f = 0.25 and speed 4. Any path of 20 or more moves at 10.
    float f = Mathf.Clamp (comp.magnitudes [comp.magnitudes.Length - 1] / thresoldDistance, 0f, 1f);
    comp.speed = (maxSpeed - minSpeed) * f + minSpeed;
    comp.SetupDuration ();
    
    //speed가 0이하면 없앤다
    if (comp.speed <= 0f) {
      comp.Sample (1f, true);
      comp.enabled = false;
    }

    return comp;
  } // static public TweenPath Begin(GameObject go, float minSpeed, float maxSpeed, float thresoldDistance, Vector3[] positions)
} // public class TweenPath : UITweener
