/*
 * Drives a CarController from a PlayerInput and tracks distance, fuel use and the shown gear.
 * Awake caches the transform and drivetrain, and Initialize must run next: it binds the input
 * callbacks, copies the light materials, picks a camera and sets the distance baseline that
 * FixedUpdate relies on. The GetInput override returns pedals and a target gear to the base class.
 * It merges a gear pressed on a button, cruise control, the reverse logic of the automatic gearbox
 * and speed-based shifting. FixedUpdate then adds up metres and burned fuel and sends a changed
 * gear to the input display.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// The player's vehicle: drives the CarController from a PlayerInput and applies the garage
/// properties. Cameras 0 cabin (CameraFreeView), 1 top (CameraTopFollow), 2 chase
/// (CameraSmoothFollow), all scripts on the game manager's MainCamera.
/// </summary>
public class VehicleInputManager : CarController
{
	public Transform CabinView;			// free view target, the camera hangs on its parent
	public Transform TopView;			// the camera hangs here in top view
	public Renderer[] PaintRenderers;	// first material is the paint
	public MeshFilter[] FrontWheels;
	public MeshFilter[] RearWheels;		// second material is WheelProperties.SecondMaterial
	public GameObject[] Headlamps;
	public GameObject Horn;				// plays while active
	public GameObject[] ExteriorObjects;
	public AccessoryProperties[] Accessories;
	public float ShiftSpeed = 5f;		// m/s to leave first gear; the other shift points scale with the ratios

	protected Transform _transf;
	protected CargoBase _cargo;

	const int CameraCount = 3;

	private PlayerInput _input;
	private int _gearbox;
	private int _targetGear = -1;
	private int _shownGear = -1;
	private float _lastBrake;
	private bool _headlamps;
	private bool _cruise;
	private float _cruiseSpeed;
	private SSTools.CallbackArg _cruiseCallback;
	private TurnSignals _signals;
	private int _activeCamera;
	private Transform _camera;
	private MonoBehaviour _cameraScript;
	private CameraSmoothFollow _follow;
	private CameraFreeView _freeView;
	private CameraTopFollow _topFollow;
	private float _distance;
	private Vector3 _lastPos;
	private float _fuelConsumed;
	private float _lastFuel;
	private TrafficWaypoint _waypoint;
	private float _waypointTime;

	#region Public

	public void Initialize(VehicleProperties vp, PlayerInput input, int camera, int gearbox)
	{
		SetProperties(vp);
		// Set after SetProperties, which may have replaced the gear ratios.
		drivetrain.gear = drivetrain.first;
		_gearbox = gearbox;
		_input = input;
		_input.BindCallbacks(OnDirLeft, OnDirRight, OnHorn);
		_input.GearboxAction = OnGearbox;
		_input.SetGearbox(gearbox, drivetrain);
		// -1 means no gear shown yet; FixedUpdate sends the gear whenever it differs from this
		// value.
		_shownGear = -1;

		_signals = GetComponent<TurnSignals>();
		_input.ShowDirections(_signals != null);
		_input.ShowHorn(Horn != null);
		if (_signals != null)
		{
			_signals.Initialize(OwnMaterial(_signals.DirLeftMat), OwnMaterial(_signals.DirRightMat));
			_signals.SetSignalsCallback(_input.SetDirLights);
		}
		ReverseLights rl = GetComponent<ReverseLights>();
		if (rl != null)
			rl.Initialize(OwnMaterial(rl.ReverseMat));

		// The game manager must be a CarGameManager; otherwise the as cast gives null and this
		// line throws.
		Camera cam = (GameManager.Instance() as CarGameManager).MainCamera;
		_camera = cam.transform;
		_follow = cam.GetComponent<CameraSmoothFollow>();
		_freeView = cam.GetComponent<CameraFreeView>();
		_topFollow = cam.GetComponent<CameraTopFollow>();
		// The three camera scripts must be fetched before this call, because SelectCamera disables
		// all of them.
		SelectCamera(camera);

		ResetDistancePosition();
	}

	public void SetProperties(VehicleProperties vp)
	{
		EngineProperties e = vp.GetEngine();
		if (e.Gears != null && e.Gears.Length > 0)
			drivetrain.gearRatios = e.Gears;
		FuelTank tank = drivetrain.fuelTanks[0];
		tank.tankCapacity = e.Tank;
		// Fuel is clamped to the tank, e.g. 120 litres in a 100 litre tank gives 100. _lastFuel is
		// reset so that this change is not counted as consumption.
		tank.currentFuel = Mathf.Clamp(vp.Fuel, 0, e.Tank);
		_lastFuel = tank.currentFuel;

		PaintProperties p = vp.GetPaint();
		if (p != null)
			SetPaint(p);
		WheelProperties w = vp.GetWheel();
		if (w != null)
			SetWheels(w);
		foreach (AccessoryProperties a in Accessories)
		{
			if (a.Model != null)
				a.Model.SetActive(vp.GetAccessory(a.Slot) == a.ID);
		}
	}

	public void SetPaint(PaintProperties p)
	{
		foreach (Renderer r in PaintRenderers)
			r.material = p.Mat;
	}

	public void SetWheels(WheelProperties p)
	{
		foreach (MeshFilter mf in FrontWheels)
			SetWheel(mf, p.FrontMesh, p.SecondMaterial);
		foreach (MeshFilter mf in RearWheels)
			SetWheel(mf, p.RearMesh, p.SecondMaterial);
	}

	public void ShowHeadlamps(bool show)
	{
		_headlamps = show;
		foreach (GameObject go in Headlamps)
			go.SetActive(show);
	}

	public bool ChangeHeadlights()
	{
		ShowHeadlamps(!_headlamps);
		return _headlamps;
	}

	public int ChangeCamera()
	{
		SelectCamera(_activeCamera + 1);
		return _activeCamera;
	}

	public int ActiveCamera
	{
		get { return _activeCamera; }
	}

	public MonoBehaviour CameraScript
	{
		get { return _cameraScript; }
	}

	public void SetCruiseControl(SSTools.CallbackArg callback)
	{
		_cruiseCallback = callback;
		// Each call toggles cruise control and records the current speed, even when turning it
		// off. The callback is stored so that StopCruise can report a brake-out later.
		_cruise = !_cruise;
		_cruiseSpeed = drivetrain.velo;
		callback(_cruise);
	}

	public void AddFuel(int liters)
	{
		FuelTank tank = drivetrain.fuelTanks[0];
		// Capped at capacity: 90 + 20 in a 100 litre tank gives 100. The baseline moves with the
		// refill.
		tank.currentFuel = Mathf.Min(tank.currentFuel + liters, tank.tankCapacity);
		_lastFuel = tank.currentFuel;
	}

	public float GetFuelLevel()
	{
		return drivetrain.fuelTanks[0].currentFuel;
	}

	public float GetFuelConsumed()
	{
		return _fuelConsumed;
	}

	public void ResetFuelConsumed()
	{
		_fuelConsumed = 0;
	}

	/// <summary>
	/// Metres moved since the last reset, summed from the position at each fixed step.
	/// </summary>
	public int TravelDistance
	{
		// Truncated, so 12.9 m reads as 12.
		get { return (int)_distance; }
		set
		{
			_distance = value;
			ResetDistancePosition();
		}
	}

	public void ResetDistancePosition()
	{
		_lastPos = _transf.position;
	}

	public float Velocity
	{
		get { return drivetrain.velo; }
	}

	/// <summary>
	/// The nearest waypoint under or ahead of the vehicle that points the way it faces, looked up twice a second;
	/// the last one found stays until another is found.
	/// </summary>
	public TrafficWaypoint Waypoint
	{
		get
		{
			if (Time.time >= _waypointTime)
			{
				_waypointTime = Time.time + 0.5f;
				TrafficWaypoint w = FindWaypoint();
				if (w != null)
					_waypoint = w;
			}
			return _waypoint;
		}
	}

	public virtual CargoBase Cargo
	{
		get { return _cargo; }
	}

	public virtual void AttachCargo(CargoBase cb)
	{
		_cargo = cb;
	}

	public virtual CargoBase DetachCargo()
	{
		CargoBase cb = _cargo;
		_cargo = null;
		return cb;
	}

	#endregion

	#region Input

	/// <summary>
	/// Gearbox 0: gears by speed; at a stop a fresh brake press selects reverse, where the pedals
	/// swap, and the throttle selects first again. 1: drive/reverse buttons, gears by speed in
	/// drive. 2: gear buttons only.
	/// </summary>
	protected override void GetInput(out float throttleInput, out float brakeInput, out float steerInput, out float handbrakeInput,
									out float clutchInput, out bool startEngineInput, out int targetGear)
	{
		_input.GetInput(out throttleInput, out brakeInput, out steerInput, out handbrakeInput);
		clutchInput = 0;
		startEngineInput = false;

		// A gear chosen on a button is used for one step only and then cleared.
		int gear = _targetGear >= 0 ? _targetGear : drivetrain.gear;
		_targetGear = -1;
		float v = drivetrain.velo;
		// The raw pedals are kept because cruise control and the reverse swap below overwrite
		// throttleInput and brakeInput.
		float pedalThrottle = throttleInput;
		float pedalBrake = brakeInput;

		if (_cruise)
		{
			// Any brake ends cruise control. Otherwise the throttle is raised to the speed
			// shortfall, clamped to 0..1: cruising at 20 and moving at 19.6 gives at least 0.4,
			// and at or above 20 the player's own throttle is used.
			if (brakeInput > 0)
				StopCruise();
			else if (gear >= drivetrain.first)
				throttleInput = Mathf.Max(throttleInput, Mathf.Clamp01(_cruiseSpeed - v));
		}

		if (_gearbox == (int)GearboxType.eAutomatic)
		{
			if (gear == drivetrain.firstReverse)
			{
				throttleInput = pedalBrake;
				brakeInput = pedalThrottle;
				// Back to first only while barely rolling backwards (above -0.5 m/s), with
				// throttle alone pressed.
				if (v > -0.5f && pedalThrottle > 0 && pedalBrake == 0)
					gear = drivetrain.first;
			}
			else if (v < 0.5f && pedalBrake > 0 && _lastBrake == 0 && pedalThrottle == 0)
				gear = drivetrain.firstReverse;
		}
		if (_gearbox != (int)GearboxType.eClutch && gear >= drivetrain.first)
			gear = AutoGear(gear, v);

		// The raw brake, not the swapped one, so the fresh-press test compares pedal to pedal.
		_lastBrake = pedalBrake;
		targetGear = gear;
	}

	private int AutoGear(int gear, float v)
	{
		float[] r = drivetrain.gearRatios;
		// Example with ShiftSpeed 5, a first-gear ratio of 3 and a next ratio of 2: first = 15. It
		// shifts up above 15/3 = 5 m/s in first and above 7.5 in the next gear, and shifts down
		// from that gear below 0.6 × 15/3 = 3 m/s. The gap between 3 and 5 stops hunting between
		// gears, and each call moves at most one gear.
		float first = ShiftSpeed * r[drivetrain.first];
		if (gear + 1 < r.Length && v > first / r[gear])
			return gear + 1;
		if (gear > drivetrain.first && v < 0.6f * first / r[gear - 1])
			return gear - 1;
		return gear;
	}

	private void OnGearbox(bool absolute, int gear)
	{
		if (absolute)
			_targetGear = gear;
		else
			_targetGear = gear > 0 ? Mathf.Max(drivetrain.gear, drivetrain.first) : drivetrain.firstReverse;
	}

	private void StopCruise()
	{
		_cruise = false;
		_cruiseCallback(false);
	}

	private void OnDirLeft()
	{
		// Pressing one side toggles it and turns the other side off.
		_signals.SetDirLights(!_signals.Left, false);
	}

	private void OnDirRight()
	{
		_signals.SetDirLights(false, !_signals.Right);
	}

	private void OnHorn(object state)
	{
		Horn.SetActive((bool)state);
	}

	#endregion

	#region Private

	private void SelectCamera(int idx)
	{
		// Wraps the index, so 3 becomes 0. All three scripts are disabled first so only the chosen
		// one runs.
		_activeCamera = idx % CameraCount;
		_follow.enabled = false;
		_freeView.enabled = false;
		_topFollow.enabled = false;

		if (_activeCamera == 0)
		{
			_camera.parent = CabinView.parent;
			_freeView.Target = CabinView;
			_freeView.Controller = this;
			_cameraScript = _freeView;
		}
		else if (_activeCamera == 1)
		{
			_camera.parent = TopView;
			// The top view snaps exactly onto TopView.
			_camera.localPosition = Vector3.zero;
			_camera.localRotation = Quaternion.identity;
			_cameraScript = _topFollow;
		}
		else
		{
			// The chase camera is detached to the scene root and follows the vehicle from there.
			_camera.parent = null;
			_follow.Target = _transf;
			_follow.LockWhenOrbited = false;
			_cameraScript = _follow;
		}
		_cameraScript.enabled = true;

		if (_cameraScript == _topFollow)
			_topFollow.Reset();
		else if (_cameraScript == _follow)
			StartCoroutine(ResetFollow());
	}

	// CameraSmoothFollow.Reset needs its Start to have run.
	private IEnumerator ResetFollow()
	{
		yield return null;
		// Checked again because the camera may have been switched during the frame waited.
		if (_cameraScript == _follow)
			_follow.Reset();
	}

	// Gives this vehicle its own copy of a light material, so blinking does not reach other vehicles.
	private Material OwnMaterial(Material m)
	{
		Material copy = new Material(m);
		// Includes inactive children. The array is read, edited and assigned back because
		// sharedMaterials returns a copy.
		foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
		{
			Material[] ms = r.sharedMaterials;
			for (int i = 0; i < ms.Length; i++)
			{
				if (ms[i] == m)
					ms[i] = copy;
			}
			r.sharedMaterials = ms;
		}
		return copy;
	}

	private void SetWheel(MeshFilter mf, Mesh mesh, Material second)
	{
		mf.sharedMesh = mesh;
		Material[] ms = mf.renderer.sharedMaterials;
		// Only wheel renderers with a second slot take SecondMaterial.
		if (ms.Length > 1)
		{
			ms[1] = second;
			mf.renderer.sharedMaterials = ms;
		}
	}

	private TrafficWaypoint FindWaypoint()
	{
		TrafficWaypoint best = null;
		float bestDist = float.MaxValue;
		Vector3 pos = _transf.position;
		Vector3 fwd = _transf.forward;
		// Scans every waypoint in the scene, which is why Waypoint throttles the lookup. Squared
		// distance is enough to order them, and a waypoint behind the vehicle or facing more than
		// 90° away is skipped. No match gives null.
		foreach (TrafficWaypoint w in FindObjectsOfType(typeof(TrafficWaypoint)))
		{
			Vector3 d = w.Transf.position - pos;
			if (d.sqrMagnitude < bestDist && Vector3.Dot(d, fwd) >= 0 && Vector3.Angle(fwd, w.Transf.forward) < 90f)
			{
				best = w;
				bestDist = d.sqrMagnitude;
			}
		}
		return best;
	}

	#endregion

	#region Unity methods

	void Awake()
	{
		_transf = transform;
		// Cached here so that Initialize and ResetDistancePosition can use the transform and
		// drivetrain.
		drivetrain = GetComponent<Drivetrain>();
	}

	protected override void FixedUpdate()
	{
		// The base step runs first, so distance and fuel include this step's motion.
		base.FixedUpdate();

		Vector3 pos = _transf.position;
		_distance += (pos - _lastPos).magnitude;
		_lastPos = pos;

		float fuel = GetFuelLevel();
		if (fuel < _lastFuel)
			_fuelConsumed += _lastFuel - fuel;
		_lastFuel = fuel;

		if (drivetrain.gear != _shownGear)
		{
			_shownGear = drivetrain.gear;
			_input.SetGear(_shownGear);
		}
	}

	#endregion
}
