// Stand-in for Unity's physics queries: Collider, BoxCollider, Ray, RaycastHit, Physics.Raycast, LayerMask
// (engine stand-in: a plain replacement that lets the game's code run headless)
using System;
using UnityEngine.Hosting;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;

		// The distance along the ray to the collider, or -1 when the ray misses it.
		internal virtual float Intersect(Ray ray)
		{
			return -1f;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		internal override float Intersect(Ray ray)
		{
			Transform t = transform;
			Vector3 o = t.InverseTransformPoint(ray.origin);
			Vector3 d = t.InverseTransformPoint(ray.origin + ray.direction) - o;
			float[] lo = { center.x - size.x / 2f, center.y - size.y / 2f, center.z - size.z / 2f };
			float[] hi = { center.x + size.x / 2f, center.y + size.y / 2f, center.z + size.z / 2f };
			float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z };
			double tmin = 0, tmax = double.MaxValue;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(ds[i]) < 1e-9)
				{
					if (os[i] < lo[i] - 1e-5f || os[i] > hi[i] + 1e-5f)
						return -1f;
					continue;
				}
				double a = (lo[i] - os[i]) / ds[i], b = (hi[i] - os[i]) / ds[i];
				tmin = Math.Max(tmin, Math.Min(a, b));
				tmax = Math.Min(tmax, Math.Max(a, b));
				if (tmin > tmax + 1e-6)
					return -1f;
			}
			Vector3 local = o + d * (float)tmin;
			return (t.TransformPoint(local) - ray.origin).magnitude;
		}
	}

	public struct Ray
	{
		Vector3 originValue, directionValue;

		public Ray(Vector3 origin, Vector3 direction)
		{
			originValue = origin;
			directionValue = direction.normalized;
		}

		public Vector3 origin
		{
			get { return originValue; }
			set { originValue = value; }
		}

		public Vector3 direction
		{
			get { return directionValue; }
			set { directionValue = value.normalized; }
		}

	}

	public struct RaycastHit
	{
		public Collider collider;

		public Transform transform
		{
			get { return collider == null ? null : collider.transform; }
		}
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);

		public static bool Raycast(Ray ray, out RaycastHit hit)
		{
			return Raycast(ray, out hit, float.PositiveInfinity, DefaultRaycastLayers);
		}

		public static bool Raycast(Ray ray, out RaycastHit hit, float distance)
		{
			return Raycast(ray, out hit, distance, DefaultRaycastLayers);
		}

		public static bool Raycast(Ray ray, out RaycastHit hit, float distance, int layerMask)
		{
			hit = new RaycastHit();
			float best = float.PositiveInfinity;
			foreach (Object o in Engine.FindAll(typeof(Collider)))
			{
				Collider c = (Collider)o;
				if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0)
					continue;
				float d = c.Intersect(ray);
				if (d >= 0f && d <= distance && d < best)
				{
					best = d;
					hit.collider = c;
				}
			}
			return hit.collider != null;
		}
	}

	public struct LayerMask
	{
		static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "GUI", "Match3", "Map" };

		public int value;

		public static implicit operator int(LayerMask mask)
		{
			return mask.value;
		}

		public static implicit operator LayerMask(int mask)
		{
			return new LayerMask { value = mask };
		}

		public static int NameToLayer(string layerName)
		{
			int i = Array.IndexOf(names, layerName);
			return string.IsNullOrEmpty(layerName) ? -1 : i;
		}

	}
}
