// Stand-in for Unity's UnityEngine.Camera: an orthographic camera looking down +z that draws nothing
// (engine stand-in: a plain replacement that lets the game's code run headless)
using System.Collections.Generic;
using UnityEngine.Hosting;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		public bool orthographic = true;
		public float orthographicSize = 5f;
		public float nearClipPlane = 0.3f;
		public float depth;
		public int cullingMask = -1;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		float aspectValue = -1f;

		public static Camera main
		{
			get
			{
				Camera first = null;
				foreach (Camera c in allCameras)
				{
					if (c.gameObject.tag == "MainCamera")
						return c;
					if (first == null)
						first = c;
				}
				return first;
			}
		}

		public static Camera[] allCameras
		{
			get
			{
				List<Camera> list = new List<Camera>();
				foreach (Object o in Engine.FindAll(typeof(Camera)))
					if (((Camera)o).enabled)
						list.Add((Camera)o);
				return list.ToArray();
			}
		}

		internal Rect pixelRect
		{
			get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
		}

		public float aspect
		{
			get { return aspectValue > 0f ? aspectValue : pixelRect.height > 0f ? pixelRect.width / pixelRect.height : 1f; }
			set { aspectValue = value; }
		}

		// Screen pixels to the camera's local plane (x right, y up, z along the view).
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			Rect r = pixelRect;
			float half = r.height / 2f;
			float unit = half > 0f ? orthographicSize / half : 0f;
			Vector3 local = new Vector3((p.x - r.x - r.width / 2f) * unit, (p.y - r.y - half) * unit, p.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToScreenPoint(Vector3 w)
		{
			Rect r = pixelRect;
			float half = r.height / 2f;
			Vector3 local = Quaternion.Inverse(transform.rotation) * (w - transform.position);
			float pixels = orthographicSize > 0f ? half / orthographicSize : 0f;
			return new Vector3(r.x + r.width / 2f + local.x * pixels, r.y + half + local.y * pixels, local.z);
		}

		public Ray ScreenPointToRay(Vector3 p)
		{
			return new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane)), transform.rotation * Vector3.forward);
		}

	}
}
