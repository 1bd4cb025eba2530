/*
 * Keeps a camera behind and above a target each frame, with its heading taken from the target's
 * smoothed horizontal motion or from its yaw. A touch drag that starts in the middle of the screen
 * orbits the view, and the orbit holds for a while after the finger stops. A raycast from the
 * target toward the ideal camera spot pulls the camera in to the nearest blocking hit, eased in
 * over later frames. Reset must follow Start, which caches the transform that LateUpdate moves.
 */
using UnityEngine;

public class CameraSmoothFollow : MonoBehaviour {

	public Transform Target;
	public float Distance = 10.0f;
	public float Height = 5.0f;
	public float TargetHeightRatio = 0.5f;
	public float HeightDamping = 2.0f;
	public float RotationDamping = 3.0f;

	public bool FollowVelocity = true;
	public float VelocityDamping = 5.0f;

	public bool Orbit = true;
	public bool AutoRotateBack = true;

	public float FOV = 45;

	private Vector3 _lastPos = Vector3.zero;
	private Vector3 _currentVelocity = Vector3.zero;
	private float _wantedRotationAngle;
	private float _mouseX;
	private float _mouseY;
	private float _orbitTime;
	private Transform _transf;
	private bool _orbitActive;
	private int _orbitFingerId = -1;

	private bool _lockWhenOrbited;
	private bool _orbited;

	private float _dist;
	private float _wantedDistance;
	private float _wantedHeight;

	public LayerMask CollisionLayers;

	private float _sensitivity = 768f;

	void LateUpdate()
	{
		if (Target != null && Time.deltaTime != 0)
		{
			// Horizontal velocity comes from the move since the last frame. The heading only
			// updates above about 0.84 units per second (squared speed 0.7), so a stopped target
			// keeps its last heading.
			Vector3 positionDiff = (Target.position - _lastPos) / Time.deltaTime;
			positionDiff.y = 0f;
			if (positionDiff.sqrMagnitude > 0.7f)
			{
				_currentVelocity = Vector3.Lerp(_currentVelocity, positionDiff, VelocityDamping * Time.deltaTime);
				_wantedRotationAngle = Mathf.Atan2(_currentVelocity.x, _currentVelocity.z) * Mathf.Rad2Deg;
			}
			_lastPos = Target.position;

			if (!FollowVelocity)
				_wantedRotationAngle = Target.eulerAngles.y;

			// Distance eases toward the value the raycast picked on the previous frame, at three
			// times the height damping in units per second.
			_dist = Mathf.MoveTowards(_dist, _wantedDistance, Time.deltaTime * HeightDamping * 3);

			float currentRotationAngle = _transf.eulerAngles.y;
			float currentHeight = _transf.position.y;

			currentRotationAngle = Mathf.LerpAngle(currentRotationAngle, _wantedRotationAngle, RotationDamping * Time.deltaTime);
			currentHeight = Mathf.Lerp(currentHeight, _wantedHeight, HeightDamping * Time.deltaTime);

			var currentRotation = Quaternion.Euler(0, currentRotationAngle, 0);

			Vector3 cameraPos = Target.position;
			Quaternion orbitRotation = currentRotation;

			if (Orbit)
			{
				// control of the view angle
				if (Input.touchCount > 0)
				{
					// look for a new touch
					foreach (var touch in Input.touches)
					{
						// a new touch
						if (touch.phase == TouchPhase.Began && _orbitFingerId == -1 &&
						    // x margin
						    touch.position.x > Screen.width / 5 && touch.position.x < Screen.width / 5 * 4
						    // y margin
						    && touch.position.y > Screen.height / 5 && touch.position.y < Screen.height / 5 * 4)
						{
							_mouseX = _transf.eulerAngles.y;
							_mouseY = _transf.eulerAngles.x;
							_orbitActive = true;
							_orbitFingerId = touch.fingerId;
							_orbitTime = Time.time;

							_lastTouchPos = touch.position;

							_orbited = true;

							break;
						}

						// the touch moves
						if (touch.phase == TouchPhase.Moved && touch.fingerId == _orbitFingerId)
						{
							_orbitTime = Time.time;

							// The sensitivity is the width of the touch band, so a drag across all
							// of it turns 180 degrees. On a 1000-pixel screen the band is 600
							// pixels, and a 300-pixel drag adds 90 degrees.
							float diffX = (touch.position.x - _lastTouchPos.x) * 180 / _sensitivity;

							_lastTouchPos = touch.position;

							_mouseX += diffX;
						}

						// the touch is released
						if (touch.phase == TouchPhase.Ended && touch.fingerId == _orbitFingerId)
						{
							_orbitActive = false;
							_orbitFingerId = -1;
						}
					}
				}

				// The orbit angle is kept while a finger is down, for 1.5 seconds after the last
				// move, when auto return is off, or after an orbit while locked. Otherwise the
				// camera eases back to the follow heading.
				if (_orbitActive || Time.time - _orbitTime < 1.5f || !AutoRotateBack || (_lockWhenOrbited && _orbited))
				{
					currentRotationAngle = Mathf.LerpAngle(_transf.eulerAngles.y, _mouseX, Time.deltaTime * 4);
					orbitRotation = Quaternion.Euler(0, currentRotationAngle, 0);
				}
				else
				{
					_mouseX = 0;
				}
			}

			Vector3 rayPos = cameraPos;
			// The probe point uses the full Distance while the camera uses the eased distance, so
			// the obstruction test always checks the unblocked spot.
			rayPos -= orbitRotation * Vector3.forward * Distance;

			cameraPos -= orbitRotation * Vector3.forward * _dist;

			rayPos.y = Target.position.y + Height;
			cameraPos.y = currentHeight;

			Vector3 diffVector = rayPos - Target.position;

			// The nearest non-trigger hit, in whatever order the hits come, pulls the camera in to it;
			// with none, as when every hit is a trigger, the camera goes back out.
			bool blocked = false;
			var raycast = Physics.RaycastAll(Target.position, diffVector, diffVector.magnitude, CollisionLayers);
			if (raycast.Length > 0)
			{
				foreach (RaycastHit hit in raycast)
				{
					if (hit.collider.isTrigger || (blocked && hit.distance >= _wantedDistance)) continue;

					_wantedHeight = hit.point.y;
					_wantedDistance = hit.distance;
					blocked = true;
				}
			}
			if (!blocked)
			{
				_wantedDistance = Distance;

				_wantedHeight = Target.position.y + Height;
			}

			Vector3 lookTarget = Target.position + Vector3.up * Height * TargetHeightRatio;

			// When the camera is below the look point, it aims slightly under itself so it never
			// tilts upward.
			if (cameraPos.y < lookTarget.y)
			{
				lookTarget.y = cameraPos.y - 0.2f;
			}

			_transf.position = cameraPos;
			_transf.LookAt(lookTarget);
		}
	}

	void OnEnable()
	{
		camera.fieldOfView = FOV;
	}

	public void Reset()
	{
		if (Target != null)
		{
			_lastPos = Target.position;
			_wantedRotationAngle = Target.eulerAngles.y;
			_currentVelocity = Target.forward*2;

			_dist = Distance;
			_wantedHeight = Target.position.y + Height;
			_wantedDistance = Distance;

			// A damping of 1000 makes the lerps reach their targets in one typical frame, so the
			// single LateUpdate snaps the camera into place before the saved values come back.
			float t = HeightDamping;
			float r = RotationDamping;
			float v = VelocityDamping;

			HeightDamping = 1000;
			RotationDamping = 1000;
			VelocityDamping = 1000;

			LateUpdate();

			HeightDamping = t;
			RotationDamping = r;
			VelocityDamping = v;
		}
	}

	void Start()
	{
		_transf = transform;

		_sensitivity = Screen.width / 5 * 4 - Screen.width / 5;
	}

	private Vector2 _lastTouchPos;

	public bool LockWhenOrbited {
		set
		{
			// Clearing the flag means the lock only takes effect after the next touch orbit.
			_orbited = false;
			_lockWhenOrbited = value;
		}

	}
}
