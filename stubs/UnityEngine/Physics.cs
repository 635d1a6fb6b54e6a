// Stand-in for the game engine (UnityEngine): colliders, rigid bodies and raycasts, plain. Rays
// hit the world boxes of BoxColliders; a rigid body released from kinematic falls under gravity
// until it lands on a collider, when both receive OnCollisionEnter.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Only BoxColliders take part: rays test their rotated world boxes, and the fixed step moves
	/// bodies straight under gravity and stops them only on top of a box below, with no sideways
	/// contact, rotation or bounce, unlike Unity's full rigid-body simulation.
	/// </summary>
	public class Collider : Component
	{
		public bool enabled = true;
	}

	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		/// <summary>
		/// The box in the world: its centre, axes and half sizes.
		/// </summary>
		internal void WorldBox(out Vector3 a_centre, out Vector3[] a_axes, out Vector3 a_half)
		{
			Transform t = transform;
			Quaternion rotation = t.rotation;
			Vector3 scale = t.lossyScale;
			a_centre = t.TransformPoint(center);
			a_axes = new[] { rotation * Vector3.right, rotation * Vector3.up, rotation * Vector3.forward };
			a_half = new Vector3(Mathf.Abs(size.x * scale.x) / 2f, Mathf.Abs(size.y * scale.y) / 2f, Mathf.Abs(size.z * scale.z) / 2f);
		}

		internal bool Raycast(Ray a_ray, out float a_distance)
		{
			WorldBox(out Vector3 centre, out Vector3[] axes, out Vector3 half);
			float[] halves = { half.x, half.y, half.z };
			Vector3 p = centre - a_ray.origin;
			float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
			a_distance = 0f;
			for (int i = 0; i < 3; i++)
			{
				float e = Vector3.Dot(axes[i], p);
				float f = Vector3.Dot(axes[i], a_ray.direction);
				if (Mathf.Abs(f) > 1e-7f)
				{
					float t1 = (e + halves[i]) / f, t2 = (e - halves[i]) / f;
					if (t1 > t2)
					{
						float swap = t1; t1 = t2; t2 = swap;
					}
					tMin = Mathf.Max(tMin, t1);
					tMax = Mathf.Min(tMax, t2);
					if (tMin > tMax || tMax < 0f)
					{
						return false;
					}
				}
				else if (-e - halves[i] > 0f || -e + halves[i] < 0f)
				{
					return false;
				}
			}
			// A ray that starts inside a box hits its far face here, because tMin is negative and
			// tMax is used, whereas Unity's raycasts ignore colliders that contain the ray's
			// origin.
			a_distance = tMin > 0f ? tMin : tMax;
			return true;
		}

		/// <summary>
		/// The lowest and highest world y of the box, and its extent across x and z.
		/// </summary>
		internal void Bounds(out Vector3 a_min, out Vector3 a_max)
		{
			WorldBox(out Vector3 centre, out Vector3[] axes, out Vector3 half);
			Vector3 extent = Vector3.zero;
			float[] halves = { half.x, half.y, half.z };
			for (int i = 0; i < 3; i++)
			{
				extent += new Vector3(Mathf.Abs(axes[i].x), Mathf.Abs(axes[i].y), Mathf.Abs(axes[i].z)) * halves[i];
			}
			a_min = centre - extent;
			a_max = centre + extent;
		}
	}

	public sealed class PhysicMaterial : Object
	{
	}

	public class Rigidbody : Component
	{
		public bool isKinematic;
		public Vector3 velocity = Vector3.zero;
		internal bool sleeping;

		/// <summary>
		/// Moves the body at once here, while Unity applies the move during the next physics
		/// update.
		/// </summary>
		public void MovePosition(Vector3 a_position)
		{
			transform.position = a_position;
		}

		public void WakeUp()
		{
			sleeping = false;
		}
	}

	public class Collision
	{
		public Vector3 relativeVelocity;
		public Collider collider;
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public float distance;
		public Collider collider;

		public Transform transform
		{
			get { return collider.transform; }
		}
	}

	public static class Physics
	{
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		static IEnumerable<BoxCollider> ActiveBoxes()
		{
			return Engine.AllSceneObjects()
				.Where(go => go.activeInHierarchy)
				.SelectMany(go => go.GetComponents<BoxCollider>())
				.Where(c => c.enabled);
		}

		public static bool Raycast(Ray a_ray, out RaycastHit a_hit, float a_distance, int a_layerMask)
		{
			a_hit = new RaycastHit();
			float best = a_distance;
			bool found = false;
			foreach (BoxCollider box in ActiveBoxes())
			{
				if ((a_layerMask & (1 << box.gameObject.layer)) == 0)
				{
					continue;
				}
				if (box.Raycast(a_ray, out float distance) && distance <= best)
				{
					best = distance;
					a_hit.collider = box;
					a_hit.distance = distance;
					a_hit.point = a_ray.GetPoint(distance);
					found = true;
				}
			}
			return found;
		}

		/// <summary>
		/// One fixed step: each awake, non-kinematic body falls; crossing the top of another
		/// collider beneath it, it lands there and stops.
		/// </summary>
		internal static void Step(float a_deltaTime)
		{
			List<BoxCollider> boxes = null;
			foreach (Rigidbody body in Engine.AllSceneObjects().Where(go => go.activeInHierarchy).SelectMany(go => go.GetComponents<Rigidbody>()).ToList())
			{
				if (body.isKinematic || body.sleeping || body.destroyed)
				{
					continue;
				}
				boxes = boxes ?? ActiveBoxes().ToList();
				BoxCollider own = body.GetComponent<BoxCollider>();
				body.velocity += gravity * a_deltaTime;
				Vector3 move = body.velocity * a_deltaTime;
				if (own == null)
				{
					body.transform.position += move;
					continue;
				}
				own.Bounds(out Vector3 min, out Vector3 max);
				BoxCollider support = null;
				float supportTop = float.NegativeInfinity;
				foreach (BoxCollider other in boxes)
				{
					if (other == own || other.transform.IsChildOf(body.transform))
					{
						continue;
					}
					other.Bounds(out Vector3 otherMin, out Vector3 otherMax);
					Vector3 centre = (min + max) / 2f + move;
					bool under = centre.x >= otherMin.x && centre.x <= otherMax.x && centre.z >= otherMin.z && centre.z <= otherMax.z;
					if (under && otherMax.y <= min.y + 1e-4f && otherMax.y >= min.y + move.y && otherMax.y > supportTop)
					{
						support = other;
						supportTop = otherMax.y;
					}
				}
				if (support == null)
				{
					body.transform.position += move;
					continue;
				}
				Vector3 landed = body.transform.position + move;
				landed.y += supportTop - (min.y + move.y);
				body.transform.position = landed;
				Vector3 impact = -body.velocity;
				body.velocity = Vector3.zero;
				body.sleeping = true;
				Collision hitBody = new Collision { relativeVelocity = impact, collider = support };
				Collision hitSupport = new Collision { relativeVelocity = impact, collider = own };
				body.gameObject.SendMessage("OnCollisionEnter", hitBody, SendMessageOptions.DontRequireReceiver);
				support.gameObject.SendMessage("OnCollisionEnter", hitSupport, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
