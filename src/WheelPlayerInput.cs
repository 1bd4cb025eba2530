/*
 * Turns on-screen steering wheel, accelerator and brake widgets into driving input. Start hooks
 * the UI press and drag events, which set active flags and track a wheel angle in degrees. Each
 * Update eases the accel and brake values toward 1 while held and toward 0 when released, and
 * springs the wheel back to centre when it is not pressed. GetInput then reports these values and
 * maps the wheel angle to a steer value. Show resets the state whenever the controls are shown.
 */
using System;
using UnityEngine;

public class WheelPlayerInput : PlayerInput
{
	/// <summary>
	/// The wheel angle is clamped to plus or minus this many degrees, and reaching it gives full
	/// steer.
	/// </summary>
	public Single MaxSteerAngle = 500.0f;
	public GameObject WheelObject;
	public GameObject AccelObject;
	public GameObject BrakeObject;

	protected Single _accelValue;
	protected Single _brakeValue;
	protected Boolean _accelActive;
	protected Boolean _brakeActive;
	protected Boolean	_wheelActive;
	protected Single _prevWheelAngle;
	protected Single _wheelAngle;
	protected Transform _wheelTransf;
	protected UIWidget _wheelWidget;

	/// <summary>
	/// Steer is the wheel angle scaled to -1..1 with the sign flipped. With MaxSteerAngle 500, an
	/// angle of -250 gives 0.5 and 250 gives -0.5. Handbrake stays 0.
	/// </summary>
	public override void GetInput(out Single throttleInput, out Single brakeInput, out Single steerInput, out Single handbrakeInput)
	{
		throttleInput = 0.0f;
		steerInput = 0.0f;
		brakeInput = 0.0f;
		handbrakeInput = 0.0f;

		// Brake
		brakeInput += _brakeValue;
		
		// Steer
		steerInput += !(_wheelAngle > 0.0f) ? Mathf.Lerp(0.0f, 1.0f, _wheelAngle / -MaxSteerAngle) : Mathf.Lerp(0.0f, -1.0f, _wheelAngle / MaxSteerAngle);

		// Accel
		throttleInput += _accelValue;
	}

	void OnAccelPress(GameObject go, Boolean state)
	{
		_accelActive = state;
	}

	void OnBrakePress(GameObject go, Boolean state)
	{
		_brakeActive = state;
	}

	/// <summary>
	/// Measures the touch's unsigned angle from straight up around the widget centre. It adds the
	/// change since the last event, signed by which side of centre the touch is on, so the wheel
	/// follows the finger. Touches within 0.1 units of the centre are ignored.
	/// </summary>
	void OnWheelDrag(GameObject go, Vector2 delta)
	{	
		UIWidget wgt = _wheelWidget;

		RaycastHit hit = UICamera.lastHit;
		
		Vector3 vec = hit.point - wgt.worldCenter;
		
		if (vec.sqrMagnitude > 0.01f)
		{
			Single touchAngle = Vector3.Angle( Vector3.up, hit.point - wgt.worldCenter );

			if (hit.point.x > wgt.worldCenter.x)
				_wheelAngle -= touchAngle - _prevWheelAngle;
			else
				_wheelAngle += touchAngle - _prevWheelAngle;

			// Kept so the next drag event adds only the incremental change.
			_prevWheelAngle = touchAngle;

			// Clamp it
			if (_wheelAngle > MaxSteerAngle)
				_wheelAngle = MaxSteerAngle;

			if (_wheelAngle < -MaxSteerAngle)
				_wheelAngle = -MaxSteerAngle;

			// Transform the wheel
			_wheelTransf.rotation = Quaternion.Euler( new Vector3(0.0f, 0.0f, _wheelAngle) );
		}
	}

	/// <summary>
	/// Seeding the previous angle from the press point keeps the first drag from jumping by the
	/// whole touch angle.
	/// </summary>
	void OnWheelPress(GameObject go, Boolean state)
	{
		_wheelActive = state;

		if (state)
		{
			UIWidget wgt = _wheelWidget;

			RaycastHit hit = UICamera.lastHit;
			
			Vector3 vec = hit.point - wgt.worldCenter;
			
			if (vec.sqrMagnitude > 0.01f)
				_prevWheelAngle = Vector3.Angle( Vector3.up, hit.point - wgt.worldCenter );
		}
	}

	public override void Show(Boolean show)
	{
		base.Show(show);

		if (show)
		{
			// reset state
			_wheelAngle = 0.0f;
			_prevWheelAngle = 0.0f;
			_brakeActive = false;
			_brakeValue = 0.0f;
			_accelActive = false;
			_accelValue = 0.0f;
		}
	}

	protected override void Start()
	{
		base.Start();

		UIEventListener.Get(WheelObject).onDrag += OnWheelDrag;
		UIEventListener.Get(WheelObject).onPress += OnWheelPress;

		UIEventListener.Get(AccelObject).onPress += OnAccelPress;
		UIEventListener.Get(BrakeObject).onPress += OnBrakePress;

		_wheelTransf = WheelObject.transform;
		_wheelWidget = WheelObject.GetComponent<UIWidget>();
	}

	/// <summary>
	/// Accel rises from 0 to 1 in 0.5 s and falls in 0.25 s; brake rises in 0.8 s and falls in 0.5
	/// s.
	/// </summary>
	protected override void Update()
	{
		base.Update();
		
		if (_accelActive == false)
			_accelValue = Mathf.MoveTowards(_accelValue, 0.0f, Time.deltaTime * 4.0f);
		else
			_accelValue = Mathf.MoveTowards(_accelValue, 1.0f, Time.deltaTime * 2.0f);

		if (_brakeActive == false)
			_brakeValue = Mathf.MoveTowards(_brakeValue, 0.0f, Time.deltaTime * 2.0f);
		else
			_brakeValue = Mathf.MoveTowards(_brakeValue, 1.0f, Time.deltaTime * 1.25f);

		if (_wheelActive == false)
		{
			// An unpressed wheel returns at 270 degrees per second and stops at 0 rather than
			// overshooting.
			Single returnStep = Time.deltaTime * 270.0f;

			if (_wheelAngle > 0.0f)
			{
				_wheelAngle -= returnStep;

				if (_wheelAngle < 0.0f)
					_wheelAngle = 0.0f;
			}
			else
			{
				_wheelAngle += returnStep;
				if (_wheelAngle > 0.0f)
					_wheelAngle = 0.0f;
			}

			_wheelTransf.rotation = Quaternion.Euler( new Vector3(0.0f, 0.0f, _wheelAngle) );
		}
	}
}
