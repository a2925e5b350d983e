/*
 * Animates a tutorial hint arrow by setting its tween target from a Direction, and for power-up
 * hints shows the arrow only while the board has a power-up active.
 */
using UnityEngine;

public class TutorialDoodad : MonoBehaviour
{
    public enum Direction
    {
        None,
        Right,
        Left,
        Up,
        Down,
        Point
    }

    public TweenPosition tweenPosition;
    // Only show this while a power-up is activated
    public bool isPowerUpTutorial;
    public Direction MoveDirection
    {
        get { return mDirection; }
        set { mDirection = value; StartTween(); }
    }

    private Direction mDirection;

    private void StartTween()
    {
        // Targets are 90 units along the chosen axis, or 30 right and 30 down for Point; None
        // leaves the previous target unchanged.
        if (mDirection == Direction.Right) tweenPosition.to = new Vector3(90, 0, 0);
        else if (mDirection == Direction.Left) tweenPosition.to = new Vector3(-90, 0, 0);
        else if (mDirection == Direction.Up) tweenPosition.to = new Vector3(0, 90, 0);
        else if (mDirection == Direction.Down) tweenPosition.to = new Vector3(0, -90, 0);
        else if (mDirection == Direction.Point) tweenPosition.to = new Vector3(30, -30, 0);
    }

    void Update()
    {
        // See if we need to deactivate tutorial
        if (isPowerUpTutorial)
            NGUITools.SetActive(tweenPosition.gameObject, M3Board.Main.PowerUpMode != M3Board.PowerUp.None);
    }

    public static GameObject Prefab
    {
        // Loads the prefab from Resources on every access.
        get { return Resources.Load("TutorialPieces/TutorialDoodad", typeof(GameObject)) as GameObject; }
    }
}
