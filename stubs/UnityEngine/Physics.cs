// Stand-in for the engine's colliders (UnityEngine): world bounds, ray casts against a box or a
// sphere through the whole parent chain, and the overlap test Host uses for trigger events.
using System;

namespace UnityEngine
{
	public abstract class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;

		public abstract Bounds bounds { get; }

		/// <summary>
		/// A ray starting inside the collider does not hit it, as in the engine.
		/// </summary>
		public abstract bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance);

		internal bool Overlaps(Collider other)
		{
			var sphere = this as SphereCollider;
			var otherSphere = other as SphereCollider;
			if (sphere != null && otherSphere != null)
			{
				return Vector3.Distance(sphere.WorldCenter, otherSphere.WorldCenter) <= sphere.WorldRadius + otherSphere.WorldRadius;
			}
			if (sphere != null || otherSphere != null)
			{
				SphereCollider s = sphere ?? otherSphere;
				Bounds box = sphere != null ? other.bounds : bounds;
				return Vector3.Distance(box.ClosestPoint(s.WorldCenter), s.WorldCenter) <= s.WorldRadius;
			}
			return bounds.Intersects(other.bounds);
		}

		protected bool Hit(Ray ray, float distance, float maxDistance, out RaycastHit hitInfo)
		{
			hitInfo = new RaycastHit { point = ray.GetPoint(distance), distance = distance, collider = this };
			return distance >= 0 && distance <= maxDistance;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		public override Bounds bounds { get { return Renderer.WorldBounds(transform, new Bounds(center, size)); } }

		/// <summary>
		/// Slab test in the box's own space; a distance along the local ray is the world distance
		/// because the local ray is the image of a unit world step.
		/// </summary>
		public override bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			Vector3 origin = transform.InverseTransformPoint(ray.origin);
			Vector3 direction = transform.InverseTransformPoint(ray.origin + ray.direction) - origin;
			Vector3 lo = center - size * 0.5f, hi = center + size * 0.5f;
			float near = float.MinValue, far = float.MaxValue;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(direction[i]) < 1e-9f)
				{
					if (origin[i] < lo[i] || origin[i] > hi[i])
					{
						far = -1;
					}
					continue;
				}
				float t1 = (lo[i] - origin[i]) / direction[i], t2 = (hi[i] - origin[i]) / direction[i];
				near = Math.Max(near, Math.Min(t1, t2));
				far = Math.Min(far, Math.Max(t1, t2));
			}
			return Hit(ray, near, near <= far ? maxDistance : -1, out hitInfo);
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;

		internal Vector3 WorldCenter { get { return transform.TransformPoint(center); } }

		internal float WorldRadius
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
			}
		}

		public override Bounds bounds { get { return new Bounds(WorldCenter, Vector3.one * WorldRadius * 2); } }

		public override bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			Vector3 offset = ray.origin - WorldCenter;
			float r = WorldRadius, b = Vector3.Dot(offset, ray.direction), c = offset.sqrMagnitude - r * r;
			float discriminant = b * b - c;
			float distance = discriminant < 0 || c < 0 ? -1 : -b - (float)Math.Sqrt(discriminant);
			return Hit(ray, distance, maxDistance, out hitInfo);
		}
	}
}
