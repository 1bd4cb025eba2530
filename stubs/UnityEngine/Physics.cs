// Stand-in for UnityEngine (Unity 4.x): physics types. Plain: bodies move by their velocity with no gravity or
// collisions, raycasts hit nothing; collisions and triggers reach scripts only when the host delivers them.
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
		public Vector3 normal { get; }
		public float distance { get; }
		public Collider collider { get; }
		public Transform transform { get; }
	}

	public static class Physics
	{
		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
		{
			hitInfo = default(RaycastHit);
			return false;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask)
		{
			hitInfo = default(RaycastHit);
			return false;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, float distance, int layerMask) => false;
		public static RaycastHit[] RaycastAll(Ray ray) => new RaycastHit[0];
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance, int layermask) => new RaycastHit[0];
		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore) { }
	}
}
