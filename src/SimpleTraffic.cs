/*
 * Drives one AI car along a chain of TrafficWaypoint triggers without wheel physics. Each expected
 * trigger advances _next and _forward, moves the car's registration to the new waypoint, and sets
 * the speed limit and turn signal. FixedUpdate snaps the car to the ground and eases speed toward
 * the limit. It casts throttled rays for vehicles ahead, slows by distance band, and asks
 * UpdateTrafficObstacles about stops, yields and characters. Stopped pairs are resolved through
 * Depends and Priority. It then sets the rigidbody velocity, steers toward _next, and updates
 * wheels, engine sound, brake lights and blinkers. Suspend, Resume, Reset and SetVisible are
 * driven from outside.
 */
using UnityEngine;

public class SimpleTraffic : MonoBehaviour
{
	//External
	public Transform[] Wheels;
	public float WheelRadius = 0.25f;
	public float MaxSpeed;
	
	public float BaseVolume = 0.2f;
	public float BasePitch = 1.0f;
	
	public LayerMask Ground;
	public float GroundOffset = 1.0f;
	
	//Traffic
	public LayerMask Traffic;
	public Transform RaycastOrigin;
	public Transform Raycast1;
	public Transform Raycast2;
	public float TravelDistance = 0.0f;

	/// <summary>
	/// Tags the current braking case: 1 for a stop waypoint, 2 for a yield at _next, 3 for a yield
	/// at _forward, 4 for a character, 0 for none.
	/// </summary>
	int _brakeType = 0;
	
	public int Priority;
	
	//Colors
	public Renderer Body;
	public int BodyColorSlot = 1;
	public Renderer BrakeLight;
	public Renderer TurnLeftLight;
	public Renderer TurnRightLight;
	
	//Internal
	Transform _transf;
	Rigidbody _body;
	TrafficWaypoint _next = null;
	TrafficWaypoint _forward = null;
	TrafficWaypoint _last = null;
	
	float _totalDistance = 0.0f;
	float _speedLimit = 0.0f;
	float _trafficCheckDistance = 0.0f;
	/// <summary>
	/// -1 means no braking is in progress; the StopVehicle methods recompute it when the braking
	/// case changes.
	/// </summary>
	float _brakeAmount = -1;
	
	/// <summary>
	/// Previous step's speed in km/h, while _desiredSpeed is in m/s.
	/// </summary>
	float _speed = 0.0f;
	/// <summary>
	/// Distance from RaycastOrigin to _next, measured in UpdateTrafficObstacles.
	/// </summary>
	float _distance = 0.0f;
	/// <summary>
	/// Gap between _next and _forward, taken when _forward was chosen.
	/// </summary>
	float _fwddistance = 0.0f;
	float _desiredSpeed = 0.0f;
	/// <summary>
	/// Set to break a standoff between stopped cars and cleared once no vehicle is ahead.
	/// </summary>
	bool _forced_drive = false;
	
	bool _visible = false;
	
	//Traffic Handling
	float _nextRay = 0.0f;
	RaycastHit _lastHit = new RaycastHit();
	RaycastHit _groundHit = new RaycastHit();
	bool _hit = false;
	
	Material _brakeMat = null;
	Material _turnLeftMat = null;
	Material _turnRightMat = null;
	
	float _brakeIntensity = 0;
	
	float _turnIntensity = 0;
	float _turnBlinkTime = 0;
	
	TurnDirection _turn = TurnDirection.None;
	
	// Use this for initialization
	void Awake () 
	{
		_transf = transform;
		_body = rigidbody;
	}
	
	/// <summary>
	/// True when other is registered on any waypoint listed in _next.AdditionalPriorities, meaning
	/// this car is yielding to other.
	/// </summary>
	bool Depends(SimpleTraffic other)
	{
		if (_next == null || _next.AdditionalPriorities.Length == 0)
			return false;
	
		foreach(TrafficWaypoint wp in _next.AdditionalPriorities)
		{
			foreach(SimpleTraffic st in wp.SimpleVehicles)
			{
				if (st == other)
					return true;
			}
		}
		
		return false;
	}
	
	void FixedUpdate()
	{
		if (_next != null)
		{
			float previousDesiredSpeed = _desiredSpeed;
			
			// Casts up to 5 units down, places the car GroundOffset above the hit point and tilts
			// its up axis onto the surface normal.
			if (Physics.Raycast(_transf.position, -_transf.up, out _groundHit, 5.0f, Ground.value))
			{
				_transf.position = _groundHit.point;
				_transf.Translate(_transf.up * GroundOffset, Space.World);

				Quaternion rot = Quaternion.FromToRotation(_transf.up, _groundHit.normal);
				_transf.rotation = rot * _transf.rotation;
			}
				
			//Speed: Check the vehicles vs the speedlimit
			_speed = _desiredSpeed * 3.6f;
			// Look-ahead grows with speed: 0 km/h gives 5, 36 km/h gives 18, and anything from 60
			// km/h up gives 30.
			_trafficCheckDistance = Mathf.Clamp(_speed / 2, 5, 30);
			
			Vector3 forward = _transf.forward;
			
			// nextdir is used for steering below. The speed limit is in km/h, and the car eases
			// toward it at 4 m/s² when slowing but only 2 m/s² when speeding up.
			Vector3 nextdir = _next.Transf.position - _transf.position;
			
			//Move and check speed
			float desiredtargetspeed = _speedLimit / 3.6f;
			
			//Let the speed decrease if needed easier then increase (drift)
			if (_desiredSpeed > desiredtargetspeed)
				_desiredSpeed = Mathf.MoveTowards(_desiredSpeed, desiredtargetspeed, Time.deltaTime * 4.0f);
			else
				_desiredSpeed = Mathf.MoveTowards(_desiredSpeed, desiredtargetspeed, Time.deltaTime * 2.0f);
			
			// Rays are recast 0.04 s after a hit and 0.08 s after a miss; between casts, _hit and
			// _lastHit are reused.
			if (_nextRay < Time.time)
			{
				// Casts forward from three origins; the first one that hits supplies _lastHit.
				if (Physics.Raycast(RaycastOrigin.position, forward, out _lastHit, _trafficCheckDistance, Traffic.value) ||
				    Physics.Raycast(Raycast1.position, forward, out _lastHit, _trafficCheckDistance, Traffic.value) ||
				    Physics.Raycast(Raycast2.position, forward, out _lastHit, _trafficCheckDistance, Traffic.value))
				{
					_nextRay = Time.time + .04f;
					_hit = true;
				}
				else
				{
					_hit = false;
					_nextRay = Time.time + .08f;
				}
			}
			
			float futurespeed = -1;
			// Bands by hit distance: 10 to 16 eases toward a third, 3 to 10 toward a quarter, 0.5
			// to 3 toward zero, and under 0.5 stops outright. A lower obstacle speed then wins. A
			// hit farther than 16 keeps _hit set, so UpdateTrafficObstacles is not consulted.
			if (_hit)
			{
				//We need to slow down
				if (_lastHit.distance < 16 && _lastHit.distance >= 10)
				{
					_desiredSpeed = Mathf.MoveTowards(_desiredSpeed, _desiredSpeed / 3, Time.deltaTime * 10);

					futurespeed = UpdateTrafficObstacles();
					if (futurespeed >= 0 && futurespeed < _desiredSpeed)
						_desiredSpeed = futurespeed;
				}
				else if (_lastHit.distance < 10 && _lastHit.distance >= 3)
				{
					_desiredSpeed = Mathf.MoveTowards(_desiredSpeed, _desiredSpeed / 4, Time.deltaTime * 12);

					futurespeed = UpdateTrafficObstacles();
					if (futurespeed >= 0 && futurespeed < _desiredSpeed)
						_desiredSpeed = futurespeed;
				}
				else if (_lastHit.distance < 3 && _lastHit.distance >= .5f)
				{
					_desiredSpeed = Mathf.MoveTowards(_desiredSpeed, 0, Time.deltaTime * 24);
					
					futurespeed = UpdateTrafficObstacles();
					if (futurespeed >= 0 && futurespeed < _desiredSpeed)
						_desiredSpeed = futurespeed;
				}
				else if (_lastHit.distance < .5f)
				{
					_desiredSpeed = 0;
				}
				
				// When forced, the car creeps toward 3 m/s. When both this car and the car it hit
				// are stopped, this car takes the lead if the other is yielding to it or this has
				// the higher Priority.
				if (_forced_drive)
				{
					_desiredSpeed = Mathf.MoveTowards(_desiredSpeed, 3, Time.deltaTime);
				}
				else if (_speed < 0.1f)
				{
					GameObject go = GetRigidbodyGameObject(_lastHit.transform);
					if (go != null)
					{
						SimpleTraffic st = go.GetComponent<SimpleTraffic>();
						if (st != null)
						{
							if (st._speed < 0.1f)
							{
								//Check dependency
								if (st.Depends(this))
								{
									_forced_drive = true;
								}
								else if (this.Priority > st.Priority)
								{
									_forced_drive = true;
								}
							}
						}
					}
				}
			}
			else
			{
				// With nothing ahead, any non-negative obstacle speed replaces the desired speed
				// outright.
				_forced_drive = false;

				//Check any other sign
				futurespeed = UpdateTrafficObstacles();
				if (futurespeed >= 0)
					_desiredSpeed = futurespeed;
			}
			
			if (_desiredSpeed > 0 && _visible)
			{
				//Wheel speed
				float amount = Time.deltaTime * _desiredSpeed;
				
				// Distance this step divided by wheel circumference gives the turns. For example,
				// 10 m/s over 0.02 s with radius 0.25 gives 0.2 / 1.571 ≈ 0.127 turns ≈ 46°.
				float wheelangle = amount / (WheelRadius * 2 * Mathf.PI);
				foreach(Transform w in Wheels)
					w.Rotate(360 * wheelangle, 0, 0);
			}

			//More sound the faster it drives
			if (previousDesiredSpeed != _desiredSpeed)
			{
				if (audio != null)
				{
					// Engine sound is updated only when speed changed. At 10 m/s with BaseVolume
					// 0.2 and BasePitch 1, volume is 0.2 × SoundFxVolume and pitch is 1.5.
					audio.volume = (Mathf.Clamp01(BaseVolume * _desiredSpeed / 10) * LocalPlayer.Instance().SoundFxVolume);
					audio.pitch = 0.5f + BasePitch * _desiredSpeed / 10;
				}
			}
			
			//Drive (use the newly speed!)
			_body.velocity = forward * _desiredSpeed;
			_body.angularVelocity = Vector3.zero;
			
			if (_desiredSpeed > 0.1f)
			{
				nextdir.y = 0;
				// Turn rate in degrees per second is the angle off × 2 up to 20 km/h, else the
				// angle × speed/10. For example, 30° at 50 km/h gives 150°/s.
				_transf.rotation = Quaternion.RotateTowards(_transf.rotation, Quaternion.LookRotation(nextdir), Time.deltaTime * Vector3.Angle(nextdir, forward) * (_speed <= 20 ? 2.0f  : _speed / 10.0f));
			}

			// The brake light turns on when speed dropped this step and off otherwise. The cached
			// intensity avoids repeated SetFloat calls.
			if (_brakeMat != null && previousDesiredSpeed > _desiredSpeed && _brakeIntensity != 1.0f)
			{
				_brakeIntensity = 1.0f;
				_brakeMat.SetFloat("_Intensity", _brakeIntensity);
			}
			else if (_brakeMat != null && previousDesiredSpeed <= _desiredSpeed && _brakeIntensity != 0.0f)
			{
				_brakeIntensity = 0.0f;
				_brakeMat.SetFloat("_Intensity", _brakeIntensity);
			}
			
			if (_turnLeftMat != null && _turnRightMat != null)
			{
				if (_turn != TurnDirection.None)
				{
					// Toggles the active side between 0 and 1 every 0.4 s and holds the other side
					// at 0.
					if (_turnBlinkTime < Time.time)
					{
						_turnBlinkTime = Time.time + .4f;
						
						_turnIntensity = 1.0f - _turnIntensity;
						if (_turn == TurnDirection.Left)
						{
							_turnLeftMat.SetFloat("_Intensity", _turnIntensity);
							_turnRightMat.SetFloat("_Intensity", 0.0f);
						}
						else
						{
							_turnLeftMat.SetFloat("_Intensity", 0.0f);
							_turnRightMat.SetFloat("_Intensity", _turnIntensity);
						}
					}
				}
				else if (_turnIntensity != 0)
				{
					_turnIntensity = 0;
					_turnRightMat.SetFloat("_Intensity", _turnIntensity);
					_turnLeftMat.SetFloat("_Intensity", _turnIntensity);
				}
			}
		}
	}
	
	/// <summary>
	/// Skips waypoints with a negative SpeedLimit. After 100 tries it returns whatever the last
	/// call gave.
	/// </summary>
	TrafficWaypoint GetNextWaypoint(TrafficWaypoint wp)
	{
		TrafficWaypoint next;
		
		int maxtry = 0;
		do
		{
			next = wp.GetNextWaypoint();
			
			maxtry++;
			if (maxtry > 100)
			{
				return next;
			}
			
		} while(next != null && next.SpeedLimit < 0);
		
		return next;
	}
	
	//wrap up everything
	public static GameObject GetRigidbodyGameObject(Transform tf)
	{
		// Returns tf if it has a rigidbody, else the nearest ancestor with one, else the root of
		// tf's hierarchy.
		Transform helper = tf;
		
		if (helper.rigidbody == null)
		{
			//Searching upwards..
			while(helper.parent != null)
			{
				helper = helper.transform.parent;
				if (helper.rigidbody != null)
					return helper.gameObject;
			}
		}
		
		return helper.gameObject;
	}
	
	/// <summary>
	/// A stopped car gets 10000, so braking is negligible; at or past the point it gets 0. For
	/// example, 20 m at 10 m/s gives 2.
	/// </summary>
	float GetTimeToImpact(float speed, float distance)
	{
		if (speed <= 0)
			return 10000;
		
		if (distance <= 0)
			return 0;
		
		return distance / speed;
	}
	
	/// <summary>
	/// True when SSTools.IsParentTransform links transf with the transform of _next or _forward.
	/// </summary>
	public bool IsDepending(Transform transf)
	{
		if (_next != null && SSTools.IsParentTransform(_next.Transf, transf))
			return true;
		
		if (_forward != null && SSTools.IsParentTransform(_forward.Transf, transf))
			return true;
		
		return false;
	}
	
	void OnTriggerEnter(Collider col)
	{
		// Only waypoints facing within 90° of the car count. The first one becomes _next and
		// replaces the unassigned int.MaxValue Priority with a random value.
		TrafficWaypoint wp = col.GetComponent<TrafficWaypoint>();
		if (wp != null)
		{
			if (Vector3.Angle(_transf.forward, wp.transform.forward) < 90.0f)
			{
				//First time?
				if (_next == null)
				{
					if (Priority == int.MaxValue)
						Priority = Random.Range(0, int.MaxValue);
					
					_next = wp;
				}
				
				// Only the expected waypoint advances the chain: the old _forward, or a fresh
				// lookup, becomes _next, and _forward moves one step beyond it. If no further
				// waypoint exists, the car is handed back through TrafficSystem.RemoveRunning.
				if (_next == wp)
				{
					_last = _next;	// just a little thing - use the last road
					
					//W8 for two, its the !second!
					TrafficWaypoint nextWaypoint;
					if (_forward != null)
						nextWaypoint = _forward;
					else
						nextWaypoint = GetNextWaypoint(_next);
					
					if (nextWaypoint != null)
					{
						//Find other
						_forward = GetNextWaypoint(nextWaypoint);
						if (_forward != null)
						{
							Vector3 dir = nextWaypoint.transform.position - _forward.transform.position;
							_fwddistance = dir.magnitude;
							UpdateNextWaypoint(nextWaypoint);
						}
						else
						{
							TrafficSystem.Instance().RemoveRunning(this.gameObject);
						}
					}
					else
					{
						_next = nextWaypoint;
						TrafficSystem.Instance().RemoveRunning(this.gameObject);
					}
					
					// The turn signal comes from the waypoint just passed, else _next, else
					// _forward.
					if (_last != null)
					{
						if (_last.Turn != TurnDirection.None)
						{
							_turn = _last.Turn;
						}
						else if (_next != null)
						{
							if (_next.Turn != TurnDirection.None)
							{
								_turn = _next.Turn;
							}
							else if (_forward != null)
							{
								_turn = _forward.Turn;
							}
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Unregisters from _next and clears both targets so the next trigger starts the chain afresh.
	/// Priority is kept.
	/// </summary>
	public void Reset()
	{
		if (_next != null)
			_next.RemoveSimpleVehicle(this);
		_next = null;
		_forward = null;
	}

	//Called from the System
	public void Resume()
	{
		// Undoes Suspend: audio, updates and rigidbody physics are turned back on.
		if (audio != null)
			audio.enabled = true;
		this.enabled = true;
		rigidbody.isKinematic = false;
	}
	
	public void SetVisible(bool visible)
	{
		_visible = visible;
	}

	// Use this for initialization
	void Start () 
	{
		//Set prio to max - ID
		Priority = int.MaxValue;
		
		// Priority was just set to int.MaxValue as the unassigned marker. Reading
		// Renderer.material gives each light its own instance, so intensity changes stay on this
		// car.
		if (BrakeLight != null)
		{
			_brakeMat = BrakeLight.material;
			BrakeLight.material = _brakeMat;
		}
			
		if (TurnLeftLight != null && TurnRightLight != null)
		{
			_turnLeftMat = TurnLeftLight.material;
			TurnLeftLight.material = _turnLeftMat;
			
			_turnRightMat = TurnRightLight.material;
			TurnRightLight.material = _turnRightMat;
		}
	}
	
	/// <summary>
	/// Fractional step: at 10 m/s, a tti of 2 and dt 0.02, the Lerp fraction is 0.1, giving 9 m/s.
	/// </summary>
	float StopVehicleImpact(float tti, int type)
	{
		if (_brakeAmount < 0 || type != _brakeType)
		{
			_brakeAmount = _desiredSpeed / tti;
			_brakeType = type;
		}
		
		return Mathf.Lerp(_desiredSpeed, 0, (_desiredSpeed / tti) * Time.deltaTime);
	}
	
	/// <summary>
	/// Fixed-size step: the same inputs take an absolute 0.1 off and give 9.9 m/s.
	/// </summary>
	float StopVehicleTime(float brakeTime, int type)
	{
		if (_brakeAmount < 0 || _brakeType != type)
		{
			_brakeAmount = _desiredSpeed / brakeTime;
			_brakeType = type;
		}
			
			return Mathf.MoveTowards(_desiredSpeed, 0, (_desiredSpeed / brakeTime) * Time.deltaTime);
	}
	
	/// <summary>
	/// Freezes the car: kinematic body, muted audio, and no FixedUpdate.
	/// </summary>
	public void Suspend()
	{
		rigidbody.isKinematic = true;
		
		if (audio != null)
			audio.enabled = false;
		this.enabled = false;
	}
	
	/// <summary>
	/// Needs _forward to be non-null. Moves the registration, adds the finished leg to
	/// TravelDistance and measures the new leg from the car.
	/// </summary>
	void UpdateNextWaypoint(TrafficWaypoint nextWaypoint)
	{
		_next.RemoveSimpleVehicle(this);
		nextWaypoint.AddSimpleVehicle(this);
		
		//Update
		_next = nextWaypoint;
		TravelDistance += _totalDistance;

		Vector3 dir = _next.transform.position - _transf.position;
		_totalDistance = dir.magnitude;
		
		// A lower limit ahead is blended in within 8 m. For example, next 50, forward 30, 4 m
		// apart gives 16/64 = 0.25 and a limit of 35.
		if (_forward.SpeedLimit < _next.SpeedLimit)
		{
			//Start braking in advance
			Vector3 nextdir = _forward.transform.position - _next.transform.position;
			float sqrdist = nextdir.sqrMagnitude;
			//Within 8 meters
			if (sqrdist < 8*8)
			{
				_speedLimit = Mathf.Lerp(_forward.SpeedLimit, _next.SpeedLimit, sqrdist / (8*8));
			}
			else
				_speedLimit = _next.SpeedLimit;
		}
		else
			_speedLimit = _next.SpeedLimit;
	}
	
	/// <summary>
	/// Returns -1 when nothing needs braking, else a target speed. Checks run in this order: a stop
	/// at _next, a yield at _next, a yield at _forward (half the gap added), then characters at
	/// _next. Otherwise it halves the limit if _forward has a stop or characters.
	/// </summary>
	float UpdateTrafficObstacles()
	{
		float futurespeed = -1;
		
		Vector3 dir = _next.Transf.position - RaycastOrigin.position;
		_distance = dir.magnitude;

		//Stop? - not dynamic brake
		if (_next.Stop) 
		{
			//Calc time to impact
			float tti = GetTimeToImpact(_desiredSpeed, _distance);
			futurespeed = StopVehicleImpact(tti, 1);

			//We passed the needed position, lets force stop by setting the velocity too
			if (_distance < 1)
			{
				// Within 1 unit of the stop point, the body is halted directly and 0 is returned.
				_body.velocity = Vector3.zero;
				_body.angularVelocity = Vector3.zero;
				futurespeed = 0;
			}
			return futurespeed;
		}
		
		//Other yield ways
		if (_next != null && _next.AdditionalPriorities != null && _next.AdditionalPriorities.Length > 0)
		{
			foreach(TrafficWaypoint wp in _next.AdditionalPriorities)
			{
				//Brake!
				if (wp.GetSimpleVehicleCount() > 0)
				{
					float tti = GetTimeToImpact(_desiredSpeed, _distance);
					
					return StopVehicleTime(tti, 2);
				}
			}
		}
		
		if (_forward != null && _forward.AdditionalPriorities != null && _forward.AdditionalPriorities.Length > 0)
		{
			foreach(TrafficWaypoint wp in _forward.AdditionalPriorities)
			{
				if (wp != null && wp.GetSimpleVehicleCount() > 0)
				{
					float tti = GetTimeToImpact(_desiredSpeed, _distance + _fwddistance / 2);
					return StopVehicleTime(tti, 3);
				}
			}
		}
		
		//Charachter on pathway
		if (_next.Characters.Count > 0)
		{
			//Calculate time to impact
			float tti = GetTimeToImpact(_desiredSpeed, _distance);
			return StopVehicleImpact(tti, 4);
		}
		else
		{
			if (_forward != null)
			{
				//Charachter on pathway
				if (_forward.Stop || _forward.Characters.Count > 0)
				{
					//Start braking in advance
					_speedLimit = _next.SpeedLimit / 2;
				}
				else
					_speedLimit = _next.SpeedLimit;
			}
			else
				_speedLimit = _next.SpeedLimit;
		}

		// Ends the braking case so the next braking event recomputes its rate.
		_brakeAmount = -1;
		_brakeType = 0;
		return futurespeed;
	}
}
