using UnityEngine;

public class CameraFreeView : MonoBehaviour {
	/* Camera Freelook settings */
	public float sensitivityH = 5f; //MouseRotation sensitivity horizontal
	public float sensitivityV = 5f;	//MouseRotation sensitivity vertical
	public float dampingH = 4f; //MouseRotation damping horizontal
	public float dampingV = 4f;	//MouseRotation damping vertical
	
	public float moveSpeed = 2f; //FreeMoveSpeed
	public float moveDamping = 5f; //FreeMoveDamping
	
	public float minV = -30f;
	public float maxV = 50f;
	public float minH = -180f;
	public float maxH = 180f;

	public float FOV = 60f; // the Field of View to use
	public float LookTurnDegrees = 10f;

	public bool AutoRotateBack = false;

	// internal, make sure camera's rotation is persistent with different behaviours.
	private float m_rotH = 0f;
	private float m_rotV = 0f;

	private Vector3 m_Pos = Vector3.zero;
	private int _fingerId = -1;
	private float _sensitivity = 768f; // default sensitivity
	private float _LookTime;
	private Transform _transf, _target;
	private CarController _controller;

	private float _restRotationX;
	private float _restRotationY;
	private float _defaultRotationX;
	private float _defaultRotationY;

	// tween to shift to the side window view
	private TweenTransform _tt;
	private float _sample;
	private bool _outside;
	private Vector2 _lastTouchPos;

	private void Awake() {
		SetLocalEulerAngles(transform.localEulerAngles);
		_transf = transform;
		_tt = GetComponent<TweenTransform>();
		_tt.enabled = false;

		// use the central region of the screen as sensible region
		_sensitivity = (Screen.width / 5) * 4 - Screen.width / 5;
	}

	/// <summary>
	/// Brings a into [min, min+360) by whole turns. If it then lies above max, the nearer bound
	/// around the circle is returned. With -30..50, 100 gives 50 and 200 gives -30.
	/// </summary>
	private float ClampAngle (float a, float min, float max) {
		while (max < min) max +=360f;
		while (a > max) a-=360f;
		while (a < min) a+=360f;
		if (a <= max) return a;
		if (((a-(max+min)*0.5f))<180) return max;
		return min;
	}

	private void LateUpdate () {
		// check if we need to turn the look right now?
		if (Mathf.Abs(_controller.steerInput) > 0.1f) {
			// Steering beyond the 0.1 dead zone turns the rest look toward the steering side, up
			// to LookTurnDegrees at full input.
			_restRotationY = Mathf.LerpAngle(0f,LookTurnDegrees,Mathf.Abs(_controller.steerInput));
			if (_controller.steerInput < 0f) _restRotationY = -_restRotationY;
		} else {
			// recover initial angle
			_restRotationY = _defaultRotationY;
		}
		// the X axis should always be the same?
		_restRotationX = _defaultRotationX;

		if (GameManager.Instance().IsGamepad()) {
			// updates according to the relative movement of the mouse..
			float camX = Input.GetAxis("Mouse X") * sensitivityH;
			float camY = Input.GetAxis("Mouse Y") * sensitivityV;
			if (camX != 0f || camY != 0f) {
				_LookTime = Time.time;
				m_rotH -= camX;
				m_rotV -= camY;
			}
		}

		// Detect a new touch inside the safe area
		if (Input.touchCount > 0) {
			foreach (Touch t in Input.touches) {
				if (t.phase == TouchPhase.Began) {
					if (t.position.x <= (Screen.width / 5)) continue;
					if (t.position.x >= (Screen.width / 5) * 4) continue;
					if (t.position.y <= (Screen.height / 5)) continue;
					if (t.position.y >= (Screen.height / 5) * 4) continue;
					// Only one look finger is tracked. Other new touches are ignored until that
					// finger ends.
					if (_fingerId != -1) continue;

					_fingerId = t.fingerId;
					_LookTime = Time.time;
					// back up
					_lastTouchPos = t.position;
					break;
				} else if (t.phase == TouchPhase.Moved) {
					if (t.fingerId == _fingerId) {
						_LookTime = Time.time;
						// calculate the movement delta
						float deltaTouchX = ((t.position.x - _lastTouchPos.x) * 180)/_sensitivity;
						float deltaTouchY = ((t.position.y - _lastTouchPos.y) * 180)/_sensitivity;

						// add the delta setting to both horizontal and vertical rotations
						m_rotH += deltaTouchX;
						m_rotV -= deltaTouchY;

						// reset for next round..
						_lastTouchPos = t.position;
					}
				} else if (t.phase == TouchPhase.Ended && t.fingerId == _fingerId) {
					_fingerId = -1;
				}
			}
		}

		m_rotV = ClampAngle(m_rotV, minV, maxV);

		// if swapped to the right...
		if (m_rotH < -60 && _tt.to != null) {
			if (!_outside) {
				_outside = true;
				// Change look position..
				Transform t = _tt.from;
				t.position = _transf.position;
				t.rotation = _transf.rotation;
				_tt.from = t;
				_sample = 0f;
			}
			// within range..
			m_rotH = ClampAngle(m_rotH, -160, maxH);
			// scale the path according to the swap range
			float _tscale = 1f - (160f - Mathf.Abs(m_rotH))/100f;
			_sample = Mathf.MoveTowards(_sample,_tscale,Time.deltaTime*2f);
			_tt.Sample(_sample, false);
		} else if (_outside) {
			// move back to the center gradually
			_sample = Mathf.MoveTowards(_sample,0f,Time.deltaTime*4f);
			_tt.Sample(_sample, false);
			// Once fully back, the camera is placed at the target and the angles are re-read from
			// it, so free look continues from this pose.
			if (_sample == 0f) {
				// move back..
				_outside = false;
				_transf.localPosition = _target.localPosition;
				_transf.rotation = _tt.from.rotation;
				m_rotH = _transf.localEulerAngles.y;
				m_rotV = _transf.localEulerAngles.x;
			}
		} else if (Time.time - _LookTime < 2f || !AutoRotateBack) {
			m_rotH = ClampAngle(m_rotH, minH, maxH);
			m_rotV = ClampAngle(m_rotV, minV, maxV);
			_transf.localEulerAngles = new Vector3(Mathf.LerpAngle(_transf.localEulerAngles.x,m_rotV, dampingV*Time.deltaTime),Mathf.LerpAngle(_transf.localEulerAngles.y,m_rotH, dampingH*Time.deltaTime),_transf.localEulerAngles.z);
		} else {
			// change the rest rotation to the requirement
			_transf.localEulerAngles  = new Vector3(Mathf.LerpAngle(_transf.localEulerAngles.x, _restRotationX, dampingV*Time.deltaTime),Mathf.LerpAngle(_transf.localEulerAngles.y,_restRotationY,dampingH*Time.deltaTime), _transf.localEulerAngles.z);
			// update the rotation indicators
			m_rotH = _transf.localEulerAngles.y;
			m_rotV = _transf.localEulerAngles.x;
		}
	}

	/// <summary>
	/// Reset reads _target and LateUpdate reads _controller, so both must be set by the time the
	/// component is enabled.
	/// </summary>
	private void OnEnable() {
		// each time when enabled, reset to the latest target situation..
		Reset();
	}

	public void Reset() {
		// save then cache the last rotation value to prevent interrupting..
		SetLocalEulerAngles(_target.localEulerAngles);
		_transf.localPosition = _target.localPosition;
		// internal states moves are insensible
		camera.fieldOfView = FOV;

		// restore soft move...
		float sh = dampingH;
		float sv = dampingV;
		float sm = moveDamping;
		dampingH = 1000;
		dampingV = 1000;
		moveDamping = 1000;
		// With damping at 1000, the lerp factor reaches 1 for any frame of at least a millisecond,
		// so the view jumps straight to its goal. The damping values are restored afterwards.
		LateUpdate();
		dampingH = sh;
		dampingV = sv;
		moveDamping = sm;
	}

	private void SetLocalEulerAngles(Vector3 Angles) {
		m_rotH= Angles.y;
		m_rotV = Angles.x;
		_defaultRotationX = Angles.x;
		_defaultRotationY = Angles.y;
	}

	public CarController Controller {
		set { _controller = value; }
	}

	public Transform Target {
		set {
			_target = value;

			// adding the tween animation end points
			if (_target.childCount > 1) {
				_tt.from = _target.GetChild(0);
				_tt.to = _target.GetChild(1);
			}
		}
	}
}
