// Stand-in for the FingerGestures input library (FingerGestures.Finger, FingerEvent and its finger
// down, motion and up events, TapGesture, ScreenRaycaster). A plain replacement that lets the game's
// code run headless: the host makes the touches through FingerGesturesInput, which sends each event by
// name to the receivers, as a detector configured with that message name would.
using System.Collections.Generic;
using UnityEngine;

public class FingerGestures : MonoBehaviour
{
	public class Finger
	{
		public Vector2 StartPosition { get; internal set; }
		public Vector2 Position { get; internal set; }

		// The move since the last frame.
		public Vector2 DeltaPosition { get; internal set; }

		public float DistanceFromStart
		{
			get { return Vector2.Distance(StartPosition, Position); }
		}
	}

	internal static readonly List<Finger> Down = new List<Finger>();
	static FingerGestures instance;

	// Runs the per-frame work: a finger's delta lasts for the one frame after it moved.
	internal static void Run()
	{
		if (instance == null)
		{
			GameObject go = new GameObject("FingerGestures");
			DontDestroyOnLoad(go);
			instance = go.AddComponent<FingerGestures>();
		}
	}

	void LateUpdate()
	{
		foreach (Finger finger in Down)
		{
			finger.DeltaPosition = Vector2.zero;
		}
	}
}

public class FingerEvent
{
	public FingerGestures.Finger Finger { get; internal set; }

	// What the receiver's ScreenRaycaster hit under the finger (no collider when nothing or no raycaster).
	public RaycastHit Hit { get; internal set; }
}

public class FingerDownEvent : FingerEvent
{
}

public class FingerMotionEvent : FingerEvent
{
}

public class FingerUpEvent : FingerEvent
{
}

public class TapGesture
{
	public Vector2 Position { get; internal set; }
}

// Casts a screen point into the scene through its cameras (the main camera when none are set).
public class ScreenRaycaster : MonoBehaviour
{
	public Camera[] Cameras;

	public bool Raycast(Vector2 screenPos, out RaycastHit hit)
	{
		Camera[] cameras = Cameras != null && Cameras.Length > 0 ? Cameras : new Camera[] { Camera.main };
		foreach (Camera camera in cameras)
		{
			if (camera != null && Physics.Raycast(camera.ScreenPointToRay(screenPos), out hit))
			{
				return true;
			}
		}
		hit = new RaycastHit();
		return false;
	}
}

// The host's touch screen: each call makes one event and sends it by the given message name to each
// receiver (the names its detectors are set to send). Call between frames: a move is seen by the
// next frame's Update through Finger.DeltaPosition.
public static class FingerGesturesInput
{
	public static FingerGestures.Finger FingerDown(Vector2 position, string message, params GameObject[] receivers)
	{
		FingerGestures.Run();
		FingerGestures.Finger finger = new FingerGestures.Finger();
		finger.StartPosition = position;
		finger.Position = position;
		FingerGestures.Down.Add(finger);
		Send<FingerDownEvent>(finger, message, receivers);
		return finger;
	}

	public static void FingerMove(FingerGestures.Finger finger, Vector2 position, string message, params GameObject[] receivers)
	{
		finger.DeltaPosition += position - finger.Position;
		finger.Position = position;
		Send<FingerMotionEvent>(finger, message, receivers);
	}

	public static void FingerUp(FingerGestures.Finger finger, string message, params GameObject[] receivers)
	{
		FingerGestures.Down.Remove(finger);
		Send<FingerUpEvent>(finger, message, receivers);
	}

	public static void Tap(Vector2 position, string message, params GameObject[] receivers)
	{
		TapGesture gesture = new TapGesture();
		gesture.Position = position;
		foreach (GameObject receiver in receivers)
		{
			receiver.SendMessage(message, gesture, SendMessageOptions.DontRequireReceiver);
		}
	}

	static void Send<T>(FingerGestures.Finger finger, string message, GameObject[] receivers) where T : FingerEvent, new()
	{
		foreach (GameObject receiver in receivers)
		{
			T e = new T();
			e.Finger = finger;
			ScreenRaycaster raycaster = receiver.GetComponent<ScreenRaycaster>();
			RaycastHit hit;
			if (raycaster != null && raycaster.Raycast(finger.Position, out hit))
			{
				e.Hit = hit;
			}
			receiver.SendMessage(message, e, SendMessageOptions.DontRequireReceiver);
		}
	}
}
