// Stand-in for UnityEngine (Unity 4.x): physics types. Plain: bodies move by their velocity with no gravity or
// collisions, raycasts meet the bounds of the enabled colliders; collisions and triggers reach scripts only when the
// host delivers them.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

	public class Rigidbody : Component
	{
		[field: SerializeField] public float mass { get; set; } = 1f;
		[field: SerializeField] public bool isKinematic { get; set; }
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }

		public void AddForce(Vector3 force, ForceMode mode)
		{
			if (isKinematic) return;
			if (mode == ForceMode.Force || mode == ForceMode.Impulse) force = force / mass;
			if (mode == ForceMode.Force || mode == ForceMode.Acceleration) force = force * Time.fixedDeltaTime;
			velocity += force;
		}

		void FixedUpdate()
		{
			if (isKinematic) return;
			transform.position += velocity * Time.fixedDeltaTime;
			float w = angularVelocity.magnitude;
			if (w > 0f) transform.rotation = Quaternion.AngleAxis(w * Mathf.Rad2Deg * Time.fixedDeltaTime, angularVelocity / w) * transform.rotation;
		}
	}

	public class Collider : Behaviour
	{
		[field: SerializeField] public bool isTrigger { get; set; }
		public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
	}

	public class BoxCollider : Collider { }

	public class CharacterController : Collider
	{
		public Vector3 velocity { get; private set; }

		public bool SimpleMove(Vector3 speed)
		{
			velocity = speed;
			transform.position += speed * Time.deltaTime;
			return true;
		}
	}

	public class Collision
	{
		public Collision(GameObject gameObject, Vector3 relativeVelocity)
		{
			this.gameObject = gameObject;
			this.relativeVelocity = relativeVelocity;
		}

		public GameObject gameObject { get; }
		public Vector3 relativeVelocity { get; }
	}

	public enum ConfigurableJointMotion { Locked = 0, Free = 2 }

	// Plain: the joint's body keeps the pose relative to its connected body that it had when connected.
	public class Joint : Component
	{
		[SerializeField] Rigidbody _body;
		Vector3 _offset;
		Quaternion _turn;

		public Rigidbody connectedBody
		{
			get => _body;
			set
			{
				_body = value;
				if (value == null) return;
				_offset = value.transform.InverseTransformPoint(transform.position);
				_turn = Quaternion.Inverse(value.transform.rotation) * transform.rotation;
			}
		}

		void LateUpdate()
		{
			if (_body == null) return;
			transform.position = _body.transform.TransformPoint(_offset);
			transform.rotation = _body.transform.rotation * _turn;
		}
	}

	public class ConfigurableJoint : Joint
	{
		[field: SerializeField] public ConfigurableJointMotion xMotion { get; set; } = ConfigurableJointMotion.Free;
		[field: SerializeField] public ConfigurableJointMotion yMotion { get; set; } = ConfigurableJointMotion.Free;
		[field: SerializeField] public ConfigurableJointMotion zMotion { get; set; } = ConfigurableJointMotion.Free;
		[field: SerializeField] public ConfigurableJointMotion angularXMotion { get; set; } = ConfigurableJointMotion.Free;
		[field: SerializeField] public ConfigurableJointMotion angularYMotion { get; set; } = ConfigurableJointMotion.Free;
		[field: SerializeField] public ConfigurableJointMotion angularZMotion { get; set; } = ConfigurableJointMotion.Free;
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; internal set; }
		public Transform transform { get; internal set; }
	}

	// A collider's bounds are the axis-aligned box around its transform's unit cube. A ray meets the colliders on the
	// mask's layers, triggers too (as Unity 4's do), but not one it starts inside.
	public static class Physics
	{
		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
		{
			RaycastHit[] hits = RaycastAll(origin, direction, distance, layerMask);
			hitInfo = hits.Length > 0 ? hits[0] : default(RaycastHit);
			return hits.Length > 0;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask) => Raycast(ray.origin, ray.direction, out hitInfo, distance, layerMask);
		public static bool Raycast(Vector3 origin, Vector3 direction, float distance, int layerMask) => RaycastAll(origin, direction, distance, layerMask).Length > 0;
		public static RaycastHit[] RaycastAll(Ray ray) => RaycastAll(ray.origin, ray.direction, float.PositiveInfinity, ~(1 << 2));	// all but Ignore Raycast

		// Nearest first.
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance, int layermask)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			Vector3 d = direction.normalized;
			foreach (Collider c in Object.FindObjectsOfType(typeof(Collider)))
			{
				if (!c.enabled || (1 << c.gameObject.layer & layermask) == 0) continue;
				Matrix4x4 m = c.transform.localToWorldMatrix;
				Vector3 from = origin - m.MultiplyPoint3x4(Vector3.zero), normal = Vector3.zero;
				float near = float.NegativeInfinity, far = distance;
				if (!Slab(from.x, d.x, Half(m, 0), Vector3.right, ref near, ref far, ref normal) || !Slab(from.y, d.y, Half(m, 1), Vector3.up, ref near, ref far, ref normal)
					|| !Slab(from.z, d.z, Half(m, 2), Vector3.forward, ref near, ref far, ref normal) || near < 0f) continue;
				Rigidbody body = c.attachedRigidbody;
				hits.Add(new RaycastHit { point = origin + d * near, normal = normal, distance = near, collider = c, transform = body != null ? body.transform : c.transform });
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits.ToArray();
		}

		static float Half(Matrix4x4 m, int row) => 0.5f * (Mathf.Abs(m[row, 0]) + Mathf.Abs(m[row, 1]) + Mathf.Abs(m[row, 2]));

		// Narrows [near, far] to where the ray runs between the box's two faces across one axis, `from` being the origin's
		// offset from the box's centre along it; false when it never does.
		static bool Slab(float from, float d, float half, Vector3 axis, ref float near, ref float far, ref Vector3 normal)
		{
			if (d == 0f) return Mathf.Abs(from) <= half;
			float enter = (-half * Mathf.Sign(d) - from) / d, exit = (half * Mathf.Sign(d) - from) / d;
			if (enter > near)
			{
				near = enter;
				normal = axis * -Mathf.Sign(d);
			}
			far = Mathf.Min(far, exit);
			return near <= far;
		}

		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore) { }
	}
}
