/*
 * Reads gamepad axes into throttle, brake and steering values, and turns direction and horn button
 * presses into the callbacks bound by the base class.
 */
using UnityEngine;

public class GamepadPlayerInput : PlayerInput
{
	public override void BindCallbacks (SSTools.Callback dirleft, SSTools.Callback dirright, SSTools.CallbackArg horn)
	{
		base.BindCallbacks (dirleft, dirright, horn);
	}

	public override void GetInput (out float throttleInput, out float brakeInput, out float steerInput, out float handbrakeInput)
	{
		throttleInput = 0f;
		steerInput = 0f;
		brakeInput = 0f;
		handbrakeInput = 0f;
		
		float val = Input.GetAxisRaw("ThrottleAxis");
		// An axis only counts after it has once moved past 0.1, because an untouched axis reading
		// 0 would map to 0.5.
		if(Mathf.Abs(val) > 0.1f)
		{
			_throttleMoved = true;
		}
		val += 1f;
		if(_throttleMoved)
		{
			// Maps the raw range -1..1 to 0..1: -1 gives 0, 0 gives 0.5 and 1 gives 1.
			throttleInput = Mathf.Lerp(0f, 1f, val / 2f);
		}
		
		val = Input.GetAxisRaw("BrakeAxis");
		if(Mathf.Abs(val) > 0.1f)
		{
			_brakeMoved = true;
		}
		val += 1f;
		if(_brakeMoved)
		{
			brakeInput = Mathf.Lerp(0f, 1f, val / 2f);
		}
		
		steerInput += Input.GetAxisRaw("SteeringAxis");
		// Dead zone: any steering value smaller than 0.2 in either direction becomes 0.
		if(Mathf.Abs(steerInput) < 0.2f)
		{
			steerInput = 0f;
		}
	}

	protected override void Update ()
	{
		base.Update ();
		if(Input.GetButtonDown("DirLeft"))
		{
			_DirLeftAction();
		}
		if(Input.GetButtonDown("DirRight"))
		{
			_DirRightAction();
		}
		if(Input.GetButtonDown("Horn"))
		{
			_HornAction(true);
		}
		if(Input.GetButtonUp("Horn"))
		{
			_HornAction(false);
		}

	}
	private bool _brakeMoved;
	private bool _throttleMoved;
}
