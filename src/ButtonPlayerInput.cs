/*
 * Turns four on-screen press buttons into smoothed driving input. Start hooks a press handler to
 * each button, and each handler only records whether its button is held. Update then ramps the
 * steer, throttle and brake values toward their targets every frame. GetInput hands those ramped
 * values to the caller, and handbrake is always zero. Show(true) clears every value and flag so
 * that a reshown control starts from rest.
 */
using UnityEngine;

public class ButtonPlayerInput : PlayerInput
{
	public GameObject SteerLeftObject;
	public GameObject SteerRightObject;
	public GameObject AccelObject;
	public GameObject BrakeObject;

	/// <summary>
	/// These are ramped values: steer runs from -1 to 1, while throttle and brake run from 0 to 1.
	/// </summary>
	protected float _steerValue;
	protected float _accelValue;
	protected float _brakeValue;

	protected bool _steerLeftActive;
	protected bool _steerRightActive;
	protected bool _accelActive;
	protected bool _brakeActive;

	public override void GetInput (out float throttleInput, out float brakeInput,
									out float steerInput, out float handbrakeInput)
	{
		// Out parameters must all be assigned, so they start at zero, and handbrake is never
		// raised.
		throttleInput = 0;
		steerInput = 0;
		brakeInput = 0;
		handbrakeInput = 0;

		brakeInput += _brakeValue;
		steerInput += _steerValue;
		throttleInput += _accelValue;
	}

	public bool Accel
	{
		get { return _accelActive; }
	}

	public bool Brake
	{
		get { return _brakeActive; }
	}   

	private void OnAccelPress (GameObject go, bool state)
	{
		_accelActive = state;
	}

	private void OnBrakePress (GameObject go, bool state)
	{
		_brakeActive = state;
	}

	private void OnSteerLeftPress (GameObject go, bool state)
	{
		_steerLeftActive = state;
	}

	private void OnSteerRightPress (GameObject go, bool state)
	{
		_steerRightActive = state;
	}   

	public override void Show (bool show) 
	{
		base.Show(show);

		if(show)
		{
			_accelValue = 0;
			_accelActive = false;

			_brakeValue = 0;
			_brakeActive = false;

			_steerLeftActive = false;
			_steerRightActive = false;
			_steerValue = 0;
		}
	}

	protected override void Start ()
	{
		base.Start();

		UIEventListener ueLeft = UIEventListener.Get (SteerLeftObject);
		ueLeft.onPress += OnSteerLeftPress;

		UIEventListener ueRight = UIEventListener.Get (SteerRightObject);
		ueRight.onPress += OnSteerRightPress;

		UIEventListener ueAccel = UIEventListener.Get (AccelObject);
		ueAccel.onPress += OnAccelPress;

		UIEventListener ueBrake = UIEventListener.Get (BrakeObject);
		ueBrake.onPress += OnBrakePress;
	}

	protected override void Update ()
	{
		base.Update ();
		
		// Left wins when both sides are held. Steering moves 1 unit per second toward full lock
		// and recenters twice as fast, so going from -1 back to 0 takes 0.5 s.
		if(_steerLeftActive)
		{
			_steerValue = Mathf.MoveTowards(_steerValue, -1, Time.deltaTime);
		}
		else if(_steerRightActive)
		{
			_steerValue = Mathf.MoveTowards(_steerValue, 1, Time.deltaTime);
		}
		else
		{
			_steerValue = Mathf.MoveTowards(_steerValue, 0, Time.deltaTime * 2);
		}
		
		// Throttle reaches full in 0.5 s but drops to zero in 0.25 s.
		if(!_accelActive)
		{
			_accelValue = Mathf.MoveTowards(_accelValue, 0, Time.deltaTime * 4);
		}
		else
		{
			_accelValue = Mathf.MoveTowards(_accelValue, 1, Time.deltaTime * 2);
		}
		
		// Brake takes 0.8 s to reach full (1.25 per second) and releases in 0.25 s.
		if(!_brakeActive)
		{
			_brakeValue = Mathf.MoveTowards(_brakeValue, 0,  Time.deltaTime * 4);
		}
		else
		{
			_brakeValue = Mathf.MoveTowards(_brakeValue, 1,  Time.deltaTime * 1.25f);
		}
	}
}
